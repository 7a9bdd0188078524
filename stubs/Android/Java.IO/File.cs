// Stand-in for the Android platform: java.io.File over the host's file system.
using System.IO;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string sPath) { Path = sPath; }
		public File(File aParent, string sChild) { Path = System.IO.Path.Combine(aParent.Path, sChild); }

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public bool IsDirectory => Directory.Exists(Path);
		public bool IsFile => System.IO.File.Exists(Path);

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

		public override string ToString() => Path;
	}
}
