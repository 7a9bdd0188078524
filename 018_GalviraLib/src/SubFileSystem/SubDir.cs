using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Galvira.SubFileSystem
{
	/// <summary>
	/// A folder inside an open SubFile: files and sub-folders by name (case is ignored). Its
	/// contents live in memory and are written with the SubFile.
	/// </summary>
	public class SubDir
	{
		private SubFile m_aFile;
		private List<SubDirEntry> m_vEntries = new List<SubDirEntry>();

		internal SubDir(SubFile aFile)
		{
			m_aFile = aFile;
		}

		/// <summary>
		/// Returns the sub-folder, made when missing and fCreate is set; else null.
		/// </summary>
		public SubDir GetSubDir(string sName, bool fCreate)
		{
			SubDirEntry aEntry = GetEntry(sName);
			if (aEntry != null)
				return (aEntry.Dir);
			if (!fCreate)
				return (null);
			aEntry = new SubDirEntry(this, sName, null, new SubDir(m_aFile));
			_Add(aEntry);
			return (aEntry.Dir);
		}

		public SubDir OpenDirectory(string sName, bool create)
		{
			return (GetSubDir(sName, create));
		}

		/// <summary>
		/// Returns a read-only stream on the file's contents, or null when there is no such file.
		/// </summary>
		public Stream OpenRead(string sName)
		{
			SubDirEntry aEntry = GetEntry(sName);
			if (aEntry == null || aEntry.Data == null)
				return (null);
			return (new MemoryStream(aEntry.Data, false));
		}

		/// <summary>
		/// Returns a stream whose contents replace the file when it is closed. Every file is kept
		/// in the encrypted body, whatever fEncrypt says.
		/// </summary>
		public Stream OpenWrite(string sName, bool fEncrypt)
		{
			return (new WriteStream(this, sName));
		}

		public SubDirEntry GetEntry(string sName)
		{
			foreach (SubDirEntry aEntry in m_vEntries)
				if (String.Equals(aEntry.Name, sName, StringComparison.OrdinalIgnoreCase))
					return (aEntry);
			return (null);
		}

		public IList GetEntries()
		{
			return (new List<SubDirEntry>(m_vEntries));
		}

		internal void Remove(SubDirEntry aEntry)
		{
			if (m_vEntries.Remove(aEntry))
				m_aFile.SetBodyModified();
		}

		internal void Write(BinaryWriter aWriter)
		{
			aWriter.Write(m_vEntries.Count);
			foreach (SubDirEntry aEntry in m_vEntries)
			{
				aWriter.Write(aEntry.Name);
				aWriter.Write(aEntry.Dir != null);
				if (aEntry.Dir != null)
					aEntry.Dir.Write(aWriter);
				else
				{
					aWriter.Write(aEntry.Data.Length);
					aWriter.Write(aEntry.Data);
				}
			}
		}

		internal void Read(BinaryReader aReader)
		{
			int nCount = aReader.ReadInt32();
			for (int i = 0; i < nCount; i++)
			{
				string sName = aReader.ReadString();
				if (aReader.ReadBoolean())
				{
					SubDir aDir = new SubDir(m_aFile);
					aDir.Read(aReader);
					m_vEntries.Add(new SubDirEntry(this, sName, null, aDir));
				}
				else
				{
					m_vEntries.Add(new SubDirEntry(this, sName, aReader.ReadBytes(aReader.ReadInt32()), null));
				}
			}
		}

		private void _Add(SubDirEntry aEntry)
		{
			m_vEntries.Add(aEntry);
			m_aFile.SetBodyModified();
		}

		/// <summary>
		/// Collects what is written and stores it as the file's contents on close.
		/// </summary>
		private sealed class WriteStream : MemoryStream
		{
			private SubDir m_aDir;
			private string m_sName;

			public WriteStream(SubDir aDir, string sName)
			{
				m_aDir = aDir;
				m_sName = sName;
			}

			protected override void Dispose(bool fDisposing)
			{
				if (m_aDir != null)
				{
					byte[] vbData = ToArray();
					SubDirEntry aEntry = m_aDir.GetEntry(m_sName);
					if (aEntry != null)
						m_aDir.m_vEntries.Remove(aEntry);
					m_aDir._Add(new SubDirEntry(m_aDir, m_sName, vbData, null));
					m_aDir = null;
				}
				base.Dispose(fDisposing);
			}
		}
	}

	/// <summary>
	/// A file or folder in a SubDir.
	/// </summary>
	public class SubDirEntry
	{
		private SubDir m_aParent;
		private string m_sName;

		internal SubDirEntry(SubDir aParent, string sName, byte[] vbData, SubDir aDir)
		{
			m_aParent = aParent;
			m_sName = sName;
			Data = vbData;
			Dir = aDir;
		}

		public string Name
		{
			get { return (m_sName); }
		}

		internal byte[] Data { get; private set; }

		internal SubDir Dir { get; private set; }

		public void Delete()
		{
			m_aParent.Remove(this);
		}
	}
}
