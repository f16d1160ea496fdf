// Stand-in for the Android host: java.io.File on System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        private static readonly List<string> _deleteOnExit = new List<string>();

        public static readonly string Separator = "/";

        public File(string path)
        {
            Path = path;
        }

        /// <summary>
        /// A rooted child replaces the parent here, as Path.Combine does ("/a" with "/b" gives
        /// "/b"), while Java joins them into "/a/b".
        /// </summary>
        public File(File parent, string child) : this(parent == null ? child : System.IO.Path.Combine(parent.Path, child))
        {
        }

        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool IsDirectory => Directory.Exists(Path);

        public string CanonicalPath
        {
            get
            {
                try
                {
                    string canonical = "/";
                    foreach (string part in AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries))
                    {
                        canonical = System.IO.Path.Combine(canonical, part);
                        FileSystemInfo info = Directory.Exists(canonical) ? new DirectoryInfo(canonical) : new FileInfo(canonical);
                        if (info.Exists && info.LinkTarget != null)
                        {
                            canonical = info.ResolveLinkTarget(true).FullName;
                        }
                    }
                    return canonical;
                }
                catch (System.Exception e)
                {
                    throw new IOException(e.Message, e);
                }
            }
        }

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath)))
            {
                return false;
            }
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(Path))
                {
                    System.IO.File.Delete(Path);
                    return true;
                }
                if (Directory.Exists(Path))
                {
                    Directory.Delete(Path, false);
                    return true;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public void DeleteOnExit()
        {
            lock (_deleteOnExit)
            {
                if (_deleteOnExit.Count == 0)
                {
                    // Paths are deleted in the order they were registered, while Java deletes them
                    // in reverse order. A directory registered before its files therefore stays
                    // behind here, because its non-empty Delete fails.
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => _deleteOnExit.ForEach(p => new File(p).Delete());
                }
                _deleteOnExit.Add(AbsolutePath);
            }
        }

        public File[] ListFiles() => ListFiles(null);

        public File[] ListFiles(IFileFilter filter)
        {
            if (!IsDirectory)
            {
                return null;
            }
            return Directory.GetFileSystemEntries(Path).Select(p => new File(p)).Where(f => filter == null || filter.Accept(f)).ToArray();
        }

        public Task<File[]> ListFilesAsync(IFileFilter filter) => Task.Run(() => ListFiles(filter));

        /// <summary>
        /// The prefix length is not checked here, while Java throws IllegalArgumentException for a
        /// prefix shorter than three characters.
        /// </summary>
        public static File CreateTempFile(string prefix, string suffix)
        {
            string dir = System.IO.Path.Combine(Android.StandIn.Host.DataDir, "cache");
            Directory.CreateDirectory(dir);
            string path;
            do
            {
                path = System.IO.Path.Combine(dir, prefix + Random.Shared.NextInt64(long.MaxValue) + (suffix ?? ".tmp"));
            } while (System.IO.File.Exists(path));
            System.IO.File.Create(path).Dispose();
            return new File(path);
        }

        public override string ToString() => Path;
        public override bool Equals(object obj) => obj is File f && f.Path == Path;
        public override int GetHashCode() => Path.GetHashCode();
    }

    public partial interface IFileFilter : Android.Runtime.IJavaObject
    {
        bool Accept(File pathname);
    }

    public abstract partial class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);

        public virtual void Flush()
        {
        }

        public virtual void Close()
        {
        }

        protected override void Dispose(bool disposing)
        {
            Close();
        }
    }

    public partial class FileOutputStream : OutputStream
    {
        private readonly FileStream _stream;

        public FileOutputStream(File file)
        {
            try
            {
                _stream = new FileStream(file.Path, FileMode.Create, FileAccess.Write);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException(file.Path + ": " + e.Message);
            }
        }

        public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
        public override void Flush() => _stream.Flush();
        public override void Close() => _stream.Dispose();
    }
}
