using System;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// A single shape used for both requests and responses; each command fills only the fields it
    /// needs.
    /// </summary>
    public class FileStorageParams : FoundationInterfaceDataTransferObject
    {
        public String path;

        public FileStorageFile[] files;

        public byte[] data;
        /// <summary>
        /// Transfer id returned by StartFileTransfer and passed back with each chunk and on finish.
        /// </summary>
        public Int16 id;
        /// <summary>
        /// Holds the chunk size for pulls, and the watch interval for StartDirectoryWatch.
        /// </summary>
        public int requestSize;
        public long currentByte;
        public long totalBytes;

        public bool overwrite;

        internal FileStorageParams()
        {
        }
    }
}
