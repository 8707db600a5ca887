using System;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Sends file storage commands over a pipe and turns pipe file events into
    /// DirectoryChangedMessage broadcasts.
    /// </summary>
    public class FileStorageAPI : IFileStorage
    {
        private readonly IPipeProtocolClient<FileStorageParams, FileStorageParams> _client;
        private readonly IMessenger _messenger;
        private readonly object _lock;

        public FileStorageAPI(
            IPipeProtocolClient<FileStorageParams, FileStorageParams> client,
            FoundationPipe pipe, IConverterService converter, IMessenger messenger)
        {
            _messenger = messenger;

            _lock = new object();

            _client = client;
            _client.SetPipe(pipe);

            // A single listener serves all four events; BroadcastDirectoryChangedEvent tells them
            // apart by event id.
            FoundationEventListener listener = (eventId, sourceAddress, sourcePort, data) =>
            {
                BroadcastDirectoryChangedEvent(converter, eventId, data);
            };
            pipe.AddFoundationEventListener(
                FileStorageConstants.FILE_CREATED_EVENT, listener);
            pipe.AddFoundationEventListener(
                FileStorageConstants.FILE_MODIFIED_EVENT, listener);
            pipe.AddFoundationEventListener(
                FileStorageConstants.FILE_DELETED_EVENT, listener);
            pipe.AddFoundationEventListener(
                FileStorageConstants.DIR_DELETED_EVENT, listener);
        }

        /// <summary>
        /// Every request method below takes a timeout that defaults to -1 and passes it unchanged
        /// to the client.
        /// </summary>
        public Task<FileStorageParams> GetFoundationDir(
            CancellationToken token, int timeout = -1)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.GET_FOUNDATION_DIR };
            return SendRequestBlocking(request, token, timeout);
        }

        public Task<FileStorageParams> GetModuleDir(
            CancellationToken token, int timeout = -1)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.GET_MODULE_DIR };
            return SendRequestBlocking(request, token, timeout);
        }

        public Task<FileStorageParams> GetFileStorageDir(
            String packageName, CancellationToken token, int timeout = -1)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.GET_FILE_STORAGE_DIR, path = packageName };
            return SendRequestBlocking(request, token, timeout);
        }

        public Task<FileStorageParams> GetFiles(
            string path, CancellationToken token, int timeout = -1)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.GET_FILES, path = path };
            return SendRequestBlocking(request, token, timeout);
        }

        public Task<FileStorageParams> GetFileHandle(
            string path, CancellationToken token, int timeout = -1)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.GET_FILE_HANDLE, path = path };
            return SendRequestBlocking(request, token, timeout);
        }

        /// <summary>
        /// Uploads run as StartFileTransfer for an id, then ContinueFileTransfer for each chunk,
        /// then FinishFileTransfer to commit the file to its path.
        /// </summary>
        public Task<FileStorageParams> StartFileTransfer(
            CancellationToken token, int timeout = -1)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.START_FILE_TRANSFER };
            return SendRequestBlocking(request, token, timeout);
        }

        /// <summary>
        /// The progress handler is accepted but never used here.
        /// </summary>
        public Task<FileStorageParams> ContinueFileTransfer(
            Int16 id, long currentByte, byte[] data, CancellationToken token,
            int timeout = -1,
            ProgressUpdatedEventHandler handler = null)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.CONTINUE_FILE_TRANSFER, id = id, currentByte = currentByte, data = data };
            return SendRequestBlocking(request, token, timeout);
        }

        public Task<FileStorageParams> FinishFileTransfer(
            Int16 id, string path, bool overwrite, CancellationToken token, int timeout = -1,
            ProgressUpdatedEventHandler handler = null)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.FINISH_FILE_TRANSFER, id = id, path = path, overwrite = overwrite };
            return SendRequestBlocking(request, token, timeout);
        }

        /// <summary>
        /// currentByte is the offset to read from and requestSize the number of bytes wanted, for
        /// example offset 30000 and size 30000 for the second chunk.
        /// </summary>
        public Task<FileStorageParams> PullFileChunk(
            string path, long currentByte, int requestSize,
            CancellationToken token, int timeout = -1,
            ProgressUpdatedEventHandler handler = null)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.PULL_FILE_CHUNK, path = path, currentByte = currentByte, requestSize = requestSize };
            return SendRequestBlocking(request, token, timeout);
        }

        public Task<FileStorageParams> StartDirectoryWatch(
            string path, int interval, CancellationToken token, int timeout = -1)
        {
            // The watch interval travels in the requestSize field, since the params have no
            // separate field for it.
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.START_DIR_WATCH, path = path, requestSize = interval };
            return SendRequestBlocking(request, token, timeout);
        }

        public Task<FileStorageParams> StopDirectoryWatch(
            string path, CancellationToken token, int timeout = -1)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.STOP_DIR_WATCH, path = path };
            return SendRequestBlocking(request, token, timeout);
        }

        public Task<FileStorageParams> Delete(
            string path, CancellationToken token, int timeout = -1)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.DELETE_FILE, path = path };
            return SendRequestBlocking(request, token, timeout);
        }

        public Task<FileStorageParams> GetUniquePath(
            string path, CancellationToken token, int timeout = -1)
        {
            FileStorageParams request = new FileStorageParams() { command = FileStorageConstants.GET_UNIQUE_PATH, path = path };
            return SendRequestBlocking(request, token, timeout);
        }

        // ----------------------------------------
        // Private
        // ----------------------------------------

        private Task<FileStorageParams> SendRequestBlocking(
            FileStorageParams request, CancellationToken token, int timeout)
        {
            // The lock makes every command wait for the previous reply, so one slow or timed-out
            // request holds back all the others, and each waiting call ties up a pool thread.
            return Task.Run(() =>
            {
                // Ensure the requests are sent one-by-one
                lock (_lock)
                {
                    return _client.SendRequest(request, token, timeout).Result;
                }
            });
        }

        private void BroadcastDirectoryChangedEvent(
            IConverterService converter, String eventId, byte[] data)
        {
            // The payload is deserialized before the event id is checked, so a bad payload throws
            // and no message is sent.
            FileStorageFile deserialized = converter.FromBytes<FileStorageFile>(data);
            DirectoryChangedEvent e;
            switch (eventId)
            {
                case FileStorageConstants.FILE_CREATED_EVENT:
                    e = DirectoryChangedEvent.FileCreated;
                    break;
                case FileStorageConstants.FILE_MODIFIED_EVENT:
                    e = DirectoryChangedEvent.FileModified;
                    break;
                case FileStorageConstants.FILE_DELETED_EVENT:
                    e = DirectoryChangedEvent.FileDeleted;
                    break;
                // Any id other than the three file events maps to DirectoryDeleted; only
                // DIR_DELETED_EVENT is registered to reach this.
                default:
                    e = DirectoryChangedEvent.DirectoryDeleted;
                    break;
            }
            _messenger.Send<DirectoryChangedMessage>(new DirectoryChangedMessage(e, deserialized));
        }
    }
}
