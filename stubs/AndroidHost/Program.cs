// The host's part: a console program that does the device's part and runs the app. It reads commands from
// stdin or --script FILE and prints the screen after each (see Host.Commands); --data DIR sets the app's data folder.
using System;
using System.IO;
using System.Reflection;

namespace AndroidHost
{
	public static class Program
	{
		public static int Main(string[] vArgs)
		{
			string sData = null, sScript = null;
			for (int i = 0; i < vArgs.Length; i++)
			{
				if (vArgs[i] == "--data" && i + 1 < vArgs.Length) sData = vArgs[++i];
				else if (vArgs[i] == "--script" && i + 1 < vArgs.Length) sScript = vArgs[++i];
				else
				{
					Console.Error.WriteLine("usage: AndroidHost [--data DIR] [--script FILE]");
					Console.Error.WriteLine("commands: " + Host.Commands);
					return 2;
				}
			}
			var aHost = new Host(Assembly.Load("Galvira"), sData ?? Path.Combine(Environment.CurrentDirectory, "galvira-data"));
			bool fStarted = aHost.Start();
			foreach (string sMessage in aHost.Messages)
				Console.WriteLine(sMessage);
			if (!fStarted)
				return 1;
			Console.WriteLine(aHost.Screen);
			var aInput = sScript != null ? new StreamReader(sScript) : Console.In;
			string sLine;
			while ((sLine = aInput.ReadLine()) != null)
			{
				sLine = sLine.Trim();
				if (sLine.Length == 0 || sLine.StartsWith("#"))
					continue;
				if (sLine == "quit")
					break;
				Console.WriteLine("> " + sLine);
				Console.WriteLine(aHost.Execute(sLine));
				if (aHost.Activity == null)
					break;
			}
			return 0;
		}
	}
}
