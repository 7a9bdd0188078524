/*
 * Appends error reports to "<AppBaseName>Error.txt" in the given folder, each one preceded by a
 * header line with the time, the app build and the runtime version.
 */
using System;
using System.IO;

namespace Galvira.AppBase
{
	internal class AppLogging
	{
		private string m_sFileName;

		public AppLogging(string sDirectoryPath, string sAppBaseName)
		{
			if (sDirectoryPath == null)
				sDirectoryPath = "";

			// A null or empty folder leaves a bare file name, which is relative to the current
			// directory.
			if (sDirectoryPath != "" && !Directory.Exists(sDirectoryPath))
				Directory.CreateDirectory(sDirectoryPath);

			m_sFileName = Path.Combine(sDirectoryPath, sAppBaseName + "Error.txt");
		}

		public string FileName
		{
			get
			{
				return m_sFileName;
			}
		}

		public void Exception(Exception x, string sMethodName)
		{
			Message(string.Format("Exception in {0}:\n{1}", sMethodName, x.ToString()));
		}

		public void Message(string sMessage)
		{
			// Any failure while writing, including a missing App singleton, is swallowed, so a
			// failed log write does not reach the caller.
			try
			{
				TextWriter aStream = File.AppendText(m_sFileName);
				aStream.WriteLine("---------- " + DateTime.Now.ToString() + " Build Version: " + App.Singleton.AppBuild
						+ ".NET " + Environment.Version.ToString() + "----------");
				aStream.WriteLine(sMessage);
				aStream.Close();
			}
			catch { }
		}
	}
}
