namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Error codes in the errorCode field of file storage replies. IO failure, missing module and
    /// missing file carry the service's numbers from FileStorageConstants.
    /// </summary>
    public enum FileStorageErrorCode
    {
        NoError = 0,
        FileStorageIOException = FileStorageConstants.IO_EXCEPTION,
        NoModule = FileStorageConstants.NO_MODULE,
        FileNotFoundException = FileStorageConstants.FILE_DOES_NOT_EXIST,
        FileStorageException = 13,
        DirectoryNotFoundException = 14,
        Busy = 15,
        PathNotSet = 16,
        PathNotFound = 17,
        WatchAlreadyExists = 18,
        BufferOverflow = 19,
        ProgressCallbackException = 20
    }
}
