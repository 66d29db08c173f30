// Stand-in for the Java bindings of Mono.Android: Java.Lang.Object and Java.IO.File over System.IO.
using System;
using System.IO;
using System.Linq;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			Path = path.Length > 1 ? path.TrimEnd('/') : path;
		}

		public string Path { get; private set; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public string Name => System.IO.Path.GetFileName(Path);

		public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

		public bool Mkdirs()
		{
			if (Directory.Exists(Path))
				return false;
			Directory.CreateDirectory(Path);
			return true;
		}

		public bool CreateNewFile()
		{
			if (Exists())
				return false;
			System.IO.File.WriteAllBytes(Path, new byte[0]);
			return true;
		}

		/// <summary>Null when this is not a folder, as on Android.</summary>
		public File[] ListFiles()
		{
			if (!Directory.Exists(Path))
				return null;
			// The entries come sorted by ordinal path, while Java gives no guaranteed order.
			return Directory.GetFileSystemEntries(Path).OrderBy(p => p, StringComparer.Ordinal).Select(p => new File(p)).ToArray();
		}
	}
}
