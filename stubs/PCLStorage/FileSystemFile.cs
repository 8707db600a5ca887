// Stands in for PCLStorage's FileSystemFile: an IFile over a path of the local file system (System.IO).
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public string Path { get; private set; }

        /// <summary>
        /// Read opens an existing file for reading; ReadAndWrite opens it, creating it when missing.
        /// The stream starts at the beginning of the file.
        /// </summary>
        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            Stream stream = fileAccess == FileAccess.Read
                ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read)
                : new FileStream(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.None);
            return Task.FromResult(stream);
        }
    }
}
