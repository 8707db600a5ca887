// Stands in for Mono.Android's Java.IO types: IOException and File over System.IO.
using System.IO;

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

    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string parent, string child)
        {
            _path = Path.Combine(parent, child);
        }

        public string AbsolutePath
        {
            get { return Path.GetFullPath(_path); }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(_path) || Directory.Exists(_path);
        }
    }
}
