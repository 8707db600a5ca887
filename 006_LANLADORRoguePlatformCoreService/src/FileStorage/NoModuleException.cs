namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Raised when the file storage service reports that no module is present.
    /// </summary>
    public class NoModuleException : FileStorageException
    {
        public NoModuleException()
            : base("")
        { }

        public NoModuleException(string message)
            : base(message)
        { }
    }
}
