// IBulkFileStorage of the instrument stand-in: the carrier's file storage, served from a folder of its own
// through 005's bulk pipe protocol. Requests and replies carry the fields of 006's FileStorageParams; paths
// are the carrier's ("/" is the storage folder).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;

namespace Instrument
{
    public class FileStorageRequest
    {
        public string command;
        public int errorCode;
        public string reason;
        public string path;
        public StoredFile[] files;
        public byte[] data;
        public short id;
        public int requestSize;
        public long currentByte;
        public long totalBytes;
        public bool overwrite;
    }

    public class StoredFile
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
    }

    public class FileStorageService
    {
        public const string MODULE_DIR = "/module";
        public const string FILES_DIR = "/files";

        private const int IO_EXCEPTION = 9;
        private const int START_NEVER_CALLED = 7;
        private const int FILE_DOES_NOT_EXIST = 12;
        private const int FILE_STORAGE_EXCEPTION = 13;
        private const int DIRECTORY_NOT_FOUND = 14;
        private const int PATH_NOT_SET = 16;
        private const int WATCH_ALREADY_EXISTS = 18;

        private readonly string _root;
        private readonly IConverterService _converter;
        private readonly object _lock = new object();
        private readonly Dictionary<short, MemoryStream> _transfers = new Dictionary<short, MemoryStream>();
        private readonly Dictionary<string, FileSystemWatcher> _watches = new Dictionary<string, FileSystemWatcher>();
        private short _nextTransfer = 1;
        private FoundationPipe _pipe;
        private string _requester;

        public FileStorageService(string root, IConverterService converter)
        {
            _root = Path.GetFullPath(root);
            _converter = converter;
            Directory.CreateDirectory(_root);
            Directory.CreateDirectory(Local(MODULE_DIR));
            Directory.CreateDirectory(Local(FILES_DIR));
        }

        public void Serve(FoundationPipe pipe)
        {
            _pipe = pipe;
            var server = new DispatchingBulkServer(_converter);
            server.SetRequestListener(request => new ResponsePointer<FileStorageRequest> { Response = Handle(request) });
            server.SetPipe(pipe);
            server.Dispatch(pipe, address => _requester = address);
        }

        public FileStorageRequest Handle(FileStorageRequest request)
        {
            var reply = new FileStorageRequest { command = request.command, id = request.id, path = request.path };
            try
            {
                lock (_lock)
                {
                    switch (request.command)
                    {
                        case "getFoundationDir":
                            reply.path = "/";
                            break;
                        case "getModuleDir":
                            reply.path = MODULE_DIR;
                            break;
                        case "getFileStorageDir":
                            RequirePath(request);
                            reply.path = FILES_DIR + "/" + request.path.Trim('/');
                            Directory.CreateDirectory(Local(reply.path));
                            break;
                        case "getFiles":
                            RequirePath(request);
                            string dir = Local(request.path);
                            if (!Directory.Exists(dir))
                                return Fail(reply, DIRECTORY_NOT_FOUND, "No directory " + request.path);
                            reply.files = Directory.EnumerateFileSystemEntries(dir).OrderBy(p => p, StringComparer.Ordinal).Select(Describe).ToArray();
                            break;
                        case "getFileHandle":
                            RequirePath(request);
                            reply.files = new[] { Describe(Local(request.path)) };
                            break;
                        case "getUniquePath":
                            RequirePath(request);
                            reply.path = UniquePath(request.path);
                            break;
                        case "deleteFile":
                            RequirePath(request);
                            string target = Local(request.path);
                            if (File.Exists(target))
                                File.Delete(target);
                            else if (Directory.Exists(target))
                                Directory.Delete(target, true);
                            else
                                return Fail(reply, FILE_DOES_NOT_EXIST, "No file " + request.path);
                            break;
                        case "startFileTransfer":
                            reply.id = _nextTransfer++;
                            reply.currentByte = 0;
                            _transfers[reply.id] = new MemoryStream();
                            break;
                        case "continueFileTransfer":
                            MemoryStream transfer;
                            if (!_transfers.TryGetValue(request.id, out transfer))
                                return Fail(reply, START_NEVER_CALLED, "No transfer " + request.id);
                            transfer.Position = request.currentByte;
                            if (request.data != null)
                                transfer.Write(request.data, 0, request.data.Length);
                            reply.currentByte = transfer.Position;
                            reply.totalBytes = transfer.Length;
                            break;
                        case "finishFileTransfer":
                            RequirePath(request);
                            if (!_transfers.TryGetValue(request.id, out transfer))
                                return Fail(reply, START_NEVER_CALLED, "No transfer " + request.id);
                            string destination = Local(request.path);
                            if (File.Exists(destination) && !request.overwrite)
                                return Fail(reply, FILE_STORAGE_EXCEPTION, request.path + " exists");
                            Directory.CreateDirectory(Path.GetDirectoryName(destination));
                            File.WriteAllBytes(destination, transfer.ToArray());
                            _transfers.Remove(request.id);
                            reply.totalBytes = transfer.Length;
                            break;
                        case "pullFileChunk":
                            RequirePath(request);
                            string source = Local(request.path);
                            if (!File.Exists(source))
                                return Fail(reply, FILE_DOES_NOT_EXIST, "No file " + request.path);
                            using (var stream = File.OpenRead(source))
                            {
                                stream.Position = Math.Min(request.currentByte, stream.Length);
                                var buffer = new byte[Math.Max(0, Math.Min(request.requestSize, stream.Length - stream.Position))];
                                int read = stream.Read(buffer, 0, buffer.Length);
                                reply.data = buffer.Take(read).ToArray();
                                reply.currentByte = stream.Position;
                                reply.totalBytes = stream.Length;
                            }
                            break;
                        case "startDirWatch":
                            RequirePath(request);
                            if (_watches.ContainsKey(request.path))
                                return Fail(reply, WATCH_ALREADY_EXISTS, "Already watching " + request.path);
                            if (!Directory.Exists(Local(request.path)))
                                return Fail(reply, DIRECTORY_NOT_FOUND, "No directory " + request.path);
                            _watches.Add(request.path, Watch(Local(request.path)));
                            break;
                        case "stopDirWatch":
                            RequirePath(request);
                            FileSystemWatcher watcher;
                            if (_watches.TryGetValue(request.path, out watcher))
                            {
                                watcher.Dispose();
                                _watches.Remove(request.path);
                            }
                            break;
                        default:
                            return Fail(reply, FILE_STORAGE_EXCEPTION, "Unknown command " + request.command);
                    }
                }
            }
            catch (PathNotSetException)
            {
                return Fail(reply, PATH_NOT_SET, "The request has no path.");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return Fail(reply, IO_EXCEPTION, e.Message);
            }
            return reply;
        }

        private static FileStorageRequest Fail(FileStorageRequest reply, int code, string reason)
        {
            reply.errorCode = code;
            reply.reason = reason;
            return reply;
        }

        private static void RequirePath(FileStorageRequest request)
        {
            if (string.IsNullOrEmpty(request.path))
                throw new PathNotSetException();
        }

        /// <summary>Maps a carrier path onto the storage folder; a path leading out of it is refused.</summary>
        private string Local(string remotePath)
        {
            string local = Path.GetFullPath(Path.Combine(_root, remotePath.TrimStart('/')));
            if (local != _root && !local.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new ArgumentException("Path outside the storage: " + remotePath);
            return local;
        }

        private string Remote(string localPath)
        {
            string relative = Path.GetRelativePath(_root, localPath).Replace(Path.DirectorySeparatorChar, '/');
            return relative == "." ? "/" : "/" + relative;
        }

        private StoredFile Describe(string localPath)
        {
            bool isDirectory = Directory.Exists(localPath);
            bool exists = isDirectory || File.Exists(localPath);
            return new StoredFile
            {
                name = Path.GetFileName(localPath),
                path = Remote(localPath),
                size = exists && !isDirectory ? new FileInfo(localPath).Length : 0,
                freeSpace = new DriveInfo(_root).AvailableFreeSpace,
                exists = exists,
                isDirectory = isDirectory,
                canRead = exists,
                canWrite = true,
                canExecute = isDirectory
            };
        }

        private string UniquePath(string remotePath)
        {
            if (!File.Exists(Local(remotePath)) && !Directory.Exists(Local(remotePath)))
                return remotePath;
            string folder = remotePath.Substring(0, remotePath.LastIndexOf('/') + 1);
            string name = Path.GetFileNameWithoutExtension(remotePath);
            string extension = Path.GetExtension(remotePath);
            for (int n = 1; ; n++)
            {
                string candidate = string.Format("{0}{1} ({2}){3}", folder, name, n, extension);
                if (!File.Exists(Local(candidate)) && !Directory.Exists(Local(candidate)))
                    return candidate;
            }
        }

        private FileSystemWatcher Watch(string localDir)
        {
            var watcher = new FileSystemWatcher(localDir);
            watcher.Created += (s, e) => SendChange("lanlador.file.created", e.FullPath);
            watcher.Changed += (s, e) => SendChange("lanlador.file.modified", e.FullPath);
            watcher.Deleted += (s, e) => SendChange("lanlador.file.deleted", e.FullPath);
            watcher.EnableRaisingEvents = true;
            return watcher;
        }

        private void SendChange(string eventId, string localPath)
        {
            if (_pipe == null || _requester == null)
                return;
            _pipe.WriteEvent(_requester, eventId, _converter.ToBytes(Describe(localPath)));
        }

        private class PathNotSetException : Exception
        {
        }

        /// <summary>
        /// The bulk server answers a request on the thread that delivered its last packet and then
        /// waits there for the client's acknowledgements, which arrive on that same delivery thread.
        /// So data packets are handed to a worker of their own, while acknowledgements go straight in.
        /// </summary>
        private class DispatchingBulkServer : BulkPipeProtocolServer<FileStorageRequest, FileStorageRequest>
        {
            private readonly IConverterService _converter;
            private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

            public DispatchingBulkServer(IConverterService converter) : base(converter)
            {
                _converter = converter;
                var worker = new Thread(() => { foreach (Action action in _work.GetConsumingEnumerable()) action(); })
                {
                    IsBackground = true,
                    Name = "IBulkFileStorage"
                };
                worker.Start();
            }

            public void Dispatch(FoundationPipe pipe, Action<string> onRequester)
            {
                pipe.SetOnDataReceived((address, port, data) =>
                {
                    onRequester(address);
                    BulkPacket packet = _converter.FromBytes<BulkPacket>(data);
                    if (packet.Command == 2)
                        OnDataReceived(address, port, data);
                    else
                        _work.Add(() =>
                        {
                            try { OnDataReceived(address, port, data); }
                            catch (Exception e) { Logger.GetLogger().Log("[IBulkFileStorage] request failed: {0}", e); }
                        });
                });
            }
        }
    }
}
