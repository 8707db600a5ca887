// Stands in for Mono.Android's Java.IO types over System.IO: IOException, File, FileOutputStream and the readers.
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }

        public IOException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string path)
        {
            _path = path;
        }

        public File(string parent, string child)
        {
            _path = System.IO.Path.Combine(parent, child);
        }

        public File(File parent, string child) : this(parent.Path, child)
        {
        }

        public string Path
        {
            get { return _path; }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(_path.TrimEnd('/')); }
        }

        public string AbsolutePath
        {
            // GetFullPath also resolves "." and ".." segments, where Java's getAbsolutePath only
            // prefixes the working folder and leaves them in.
            get { return System.IO.Path.GetFullPath(_path); }
        }

        public string Parent
        {
            // For a bare name such as "a.txt", GetDirectoryName gives an empty string, so
            // ParentFile then wraps "". Java's getParent gives null there.
            get { return System.IO.Path.GetDirectoryName(_path); }
        }

        public File ParentFile
        {
            get { return Parent == null ? null : new File(Parent); }
        }

        public bool IsDirectory
        {
            get { return Directory.Exists(_path); }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(_path) || Directory.Exists(_path);
        }

        public long Length()
        {
            return System.IO.File.Exists(_path) ? new FileInfo(_path).Length : 0;
        }

        public bool CreateNewFile()
        {
            if (Exists())
                return false;
            try
            {
                System.IO.File.Create(_path).Dispose();
                return true;
            }
            catch (DirectoryNotFoundException e)
            {
                throw new IOException(e.Message, e);
            }
            catch (System.UnauthorizedAccessException e)
            {
                throw new IOException(e.Message, e);
            }
        }

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            try
            {
                Directory.CreateDirectory(_path);
                return true;
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(_path))))
                return false;
            return Mkdirs();
        }

        /// <summary>Moves the file or folder to dest's path; false when it can't (no such file, dest exists, another file system).</summary>
        public bool RenameTo(File dest)
        {
            try
            {
                if (System.IO.File.Exists(_path))
                    System.IO.File.Move(_path, dest.Path, true);
                else if (Directory.Exists(_path))
                    Directory.Move(_path, dest.Path);
                else
                    return false;
                return true;
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(_path))
                    System.IO.File.Delete(_path);
                else if (Directory.Exists(_path))
                    Directory.Delete(_path);
                else
                    return false;
                return true;
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>The folder's files and folders, or null when it is not a folder (as in Java).</summary>
        public File[] ListFiles()
        {
            return Directory.Exists(_path) ? Directory.GetFileSystemEntries(_path).Select(p => new File(p)).ToArray() : null;
        }

        /// <summary>
        /// These three change no permissions and ignore their arguments, only reporting whether the
        /// path exists; Java's setters change the permission bits.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly) { return Exists(); }
        public bool SetWritable(bool writable, bool ownerOnly) { return Exists(); }
        public bool SetExecutable(bool executable, bool ownerOnly) { return Exists(); }

        public override string ToString()
        {
            return _path;
        }
    }

    public class FileOutputStream : FileStream
    {
        /// <summary>
        /// A folder that is missing or not writable surfaces as .NET's DirectoryNotFoundException
        /// or UnauthorizedAccessException from FileStream, not as Java's FileNotFoundException.
        /// </summary>
        public FileOutputStream(string name, bool append) : base(name, append ? FileMode.Append : FileMode.Create, FileAccess.Write)
        {
        }

        public FileOutputStream(File file) : this(file.Path, false)
        {
        }
    }

    public class InputStreamReader : Java.Lang.Object
    {
        public InputStreamReader(Stream input)
        {
            Reader = new StreamReader(input);
        }

        internal StreamReader Reader { get; }
    }

    public class BufferedReader : Java.Lang.Object
    {
        private readonly StreamReader _reader;

        public BufferedReader(InputStreamReader reader)
        {
            _reader = reader.Reader;
        }

        /// <summary>The next line, or null at the end.</summary>
        public string ReadLine()
        {
            return _reader.ReadLine();
        }

        public void Close()
        {
            _reader.Dispose();
        }
    }
}
