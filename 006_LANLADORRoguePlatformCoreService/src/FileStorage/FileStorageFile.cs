namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Describes one file or directory as sent by the service; the lowercase public fields match
    /// the serialized names.
    /// </summary>
    public class FileStorageFile   
    {
        public string name;
        public string path;
        public long size;
        public long freeSpace;

        public bool exists;

        public bool isDirectory;
        public bool canRead;
        public bool canWrite;
        public bool canExecute;

        internal FileStorageFile()
        {
        }
    }
}
