namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Raised for input or output failures reported by the file storage service.
    /// </summary>
    public class FileStorageIOException : FileStorageException
    {
        public FileStorageIOException()
            : base("")
        { }

        public FileStorageIOException(string message)
            : base(message)
        { }
    }
}
