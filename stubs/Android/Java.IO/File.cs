// Stand-in for the Android platform: java.io.File over the host's file system.
using System;
using System.IO;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string sPath) { Path = sPath; }
		public File(File aParent, string sChild) { Path = System.IO.Path.Combine(aParent.Path, sChild); }
		public File(string sParent, string sChild) { Path = System.IO.Path.Combine(sParent, sChild); }

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public string CanonicalPath => AbsolutePath;
		public string Name => System.IO.Path.GetFileName(Path);
		public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
		public File ParentFile => Parent == null ? null : new File(Parent);
		public bool IsDirectory => Directory.Exists(Path);
		public bool IsFile => System.IO.File.Exists(Path);
		public long Length() => IsFile ? new FileInfo(Path).Length : 0;
		public bool Exists() => IsFile || IsDirectory;

		public bool Delete()
		{
			if (IsFile) { System.IO.File.Delete(Path); return true; }
			if (IsDirectory && Directory.GetFileSystemEntries(Path).Length == 0) { Directory.Delete(Path); return true; }
			return false;
		}

		public bool Mkdirs()
		{
			if (IsDirectory) return false;
			Directory.CreateDirectory(Path);
			return true;
		}

		public bool Mkdir() => Mkdirs();

		public File[] ListFiles()
		{
			if (!IsDirectory) return null;
			return Array.ConvertAll(Directory.GetFileSystemEntries(Path), s => new File(s));
		}

		public override string ToString() => Path;
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string sMessage) : base(sMessage) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException() { }
		public FileNotFoundException(string sMessage) : base(sMessage) { }
	}
}
