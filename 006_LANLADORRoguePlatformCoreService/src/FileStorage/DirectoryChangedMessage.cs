namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Broadcast through the messenger for each file or directory change event received from the
    /// pipe.
    /// </summary>
    public class DirectoryChangedMessage
    {
        public DirectoryChangedEvent Event { get; private set; }
        public FileStorageFile File { get; private set; }

        internal DirectoryChangedMessage(DirectoryChangedEvent dce, FileStorageFile file)
        {
            Event = dce;
            File = file;
        }
    }
}
