namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Signals that the file storage client is not ready to take requests.
    /// </summary>
    public class ClientNotReadyException : FileStorageException
    {
        public ClientNotReadyException() : base() { }
    }
}
