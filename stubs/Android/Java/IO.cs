// Stands in for Java.IO: File and the file streams, working on System.IO.
using System.IO;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string pathname)
		{
			Path = pathname;
		}

		public File(string parent, string child)
		{
			// as in Java, the child is taken relative to the parent even when it starts with a separator
			Path = parent == null ? child : System.IO.Path.Join(parent, child);
		}

		public File(File parent, string child) : this(parent?.Path, child)
		{
		}

		public string Path { get; }

		public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));

		public File ParentFile
		{
			get
			{
				string parent = System.IO.Path.GetDirectoryName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
				return string.IsNullOrEmpty(parent) ? null : new File(parent);
			}
		}

		private bool IsDirectory => Directory.Exists(Path);

		private bool IsFile => System.IO.File.Exists(Path);

		public virtual bool Exists()
		{
			return IsFile || IsDirectory;
		}

		public virtual long Length()
		{
			return IsFile ? new FileInfo(Path).Length : 0;
		}

		public virtual bool Mkdirs()
		{
			if (Exists())
			{
				return false;
			}
			// Directory.CreateDirectory throws when the folder cannot be made, whereas Java's
			// mkdirs returns false.
			Directory.CreateDirectory(Path);
			return true;
		}

		// As in Java, a directory is deleted only when empty.
		public virtual bool Delete()
		{
			// Only IOException is turned into false; an UnauthorizedAccessException, for example,
			// escapes here, while Java's delete returns false on any failure.
			try
			{
				if (IsFile)
				{
					System.IO.File.Delete(Path);
					return true;
				}
				if (IsDirectory)
				{
					Directory.Delete(Path, false);
					return true;
				}
			}
			catch (IOException)
			{
			}
			return false;
		}

		public virtual bool RenameTo(File dest)
		{
			try
			{
				if (IsFile)
				{
					System.IO.File.Move(Path, dest.Path, true);
					return true;
				}
				if (IsDirectory)
				{
					Directory.Move(Path, dest.Path);
					return true;
				}
			}
			catch (IOException)
			{
			}
			return false;
		}

		public override string ToString()
		{
			return Path;
		}
	}

	public abstract class InputStream : Java.Lang.Object
	{
		public abstract int Read();

		// Reads up to b.Length bytes; -1 at the end of the stream.
		public virtual int Read(byte[] b)
		{
			return Read(b, 0, b.Length);
		}

		public virtual int Read(byte[] b, int off, int len)
		{
			int count = 0;
			while (count < len)
			{
				int next = Read();
				if (next < 0)
				{
					break;
				}
				b[off + count++] = (byte)next;
			}
			return count == 0 && len > 0 ? -1 : count;
		}

		public virtual void Close()
		{
		}
	}

	public abstract class OutputStream : Java.Lang.Object
	{
		public abstract void Write(int b);

		public virtual void Write(byte[] b)
		{
			Write(b, 0, b.Length);
		}

		public virtual void Write(byte[] b, int off, int len)
		{
			for (int index = off; index < off + len; index++)
			{
				Write(b[index]);
			}
		}

		public virtual void Close()
		{
		}
	}

	public class FileInputStream : InputStream
	{
		private readonly FileStream stream;

		public FileInputStream(File file)
		{
			// A missing file throws .NET's FileNotFoundException or DirectoryNotFoundException,
			// not Java's FileNotFoundException.
			stream = new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		public override int Read()
		{
			return stream.ReadByte();
		}

		public override int Read(byte[] b, int off, int len)
		{
			int count = 0;
			while (count < len)
			{
				int read = stream.Read(b, off + count, len - count);
				if (read == 0)
				{
					break;
				}
				count += read;
			}
			return count == 0 && len > 0 ? -1 : count;
		}

		public override void Close()
		{
			stream.Dispose();
		}
	}

	public class FileOutputStream : OutputStream
	{
		private readonly FileStream stream;

		public FileOutputStream(File file)
		{
			stream = new FileStream(file.Path, FileMode.Create, FileAccess.Write, FileShare.Read);
		}

		public override void Write(int b)
		{
			stream.WriteByte((byte)b);
		}

		public override void Write(byte[] b, int off, int len)
		{
			stream.Write(b, off, len);
		}

		public override void Close()
		{
			stream.Dispose();
		}
	}
}
