using System;

namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Base type for file storage failures; the parameterless form has an empty message.
    /// </summary>
    public class FileStorageException : Exception
    {
        public FileStorageException()
            : base("")
        { }

        public FileStorageException(string message)
            : base(message)
        { }
    }
}
