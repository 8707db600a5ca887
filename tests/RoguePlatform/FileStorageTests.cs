/*
 * Tests FileStorageClient against FileStorageService, a small bulk file-storage server inside the
 * test that works on a temporary folder. StartAsync makes an instrument node that serves the
 * folder and an app node with a client. It links them over TCP on loopback and waits until the
 * client reports ready. The tests cover listing, whole and resumed pulls, pulls from an offset,
 * pushes larger than one chunk, and how service error codes become exceptions. Params and
 * FileEntry are the wire shapes, and both sides encode them with the one JSON converter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;
using LANLADOR.RoguePlatform.CoreServices;
using LANLADOR.RoguePlatform.CoreServices.FileStorage;
using PCLStorage;
using Xunit;

namespace Gemini.Tests.RoguePlatform
{
    /// <summary>The file storage client against a bulk file-storage service on another Foundation node.</summary>
    public class FileStorageTests
    {
        /// <summary>
        /// Client and service share this converter, so both encode packets as UTF-8 JSON in the
        /// same way.
        /// </summary>
        private static readonly IConverterService Converter = new JsonConverterService() { ByteEncoding = Encoding.UTF8 };

        [Fact]
        public async Task ClientListsReadsAndWritesTheNodesFiles()
        {
            var (client, dir, instrument) = await StartAsync("30201", "30202");
            using (instrument)
            {
                // The fixed seed makes the 70000 bytes the same on every run.
                var data = new byte[70000];
                new Random(7).NextBytes(data);
                File.WriteAllBytes(Path.Combine(dir, "b.bin"), data);

                var files = await client.GetFiles(dir, CancellationToken.None);
                // The listing holds a.txt from StartAsync plus b.bin, and it is sorted because the
                // directory order is not fixed.
                Assert.Equal(new[] { "a.txt", "b.bin" }, files.Select(f => f.name).OrderBy(n => n));

                // The pulled file goes into its own temporary folder, apart from the served one.
                var local = new FileSystemFile(Path.Combine(Directory.CreateTempSubdirectory().FullName, "b.bin"));
                Assert.True(await client.PullFile(Path.Combine(dir, "b.bin"), local, CancellationToken.None));
                Assert.Equal(data, File.ReadAllBytes(local.Path));

                Assert.True(await client.PushBytes(Encoding.UTF8.GetBytes("written"), Path.Combine(dir, "c.txt"), CreationCollisionOption.FailIfExists, CancellationToken.None));
                Assert.Equal("written", File.ReadAllText(Path.Combine(dir, "c.txt")));
            }
        }

        [Fact]
        public async Task ServiceErrorsBecomeFileStorageExceptions()
        {
            var (client, dir, instrument) = await StartAsync("30211", "30212");
            using (instrument)
            {
                // The service answers a missing folder with DirectoryNotFoundException's code, and
                // the client raises it as FileStorageIOException.
                await Assert.ThrowsAsync<FileStorageIOException>(() => client.GetFiles(Path.Combine(dir, "missing"), CancellationToken.None));
                // a.txt already exists and overwrite is not set, so finishFileTransfer returns an
                // error code.
                var e = await Assert.ThrowsAsync<FileStorageIOException>(() => client.PushBytes(new byte[] { 1 }, Path.Combine(dir, "a.txt"), CreationCollisionOption.FailIfExists, CancellationToken.None));
                Assert.Equal("File already exists", e.Message);
                // The refused push leaves the served file's contents unchanged.
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "a.txt")));
            }
        }

        [Fact]
        public async Task PushedFileLargerThanOneChunkArrivesWhole()
        {
            var (client, dir, instrument) = await StartAsync("30221", "30222");
            using (instrument)
            {
                var data = new byte[70000];
                new Random(11).NextBytes(data);
                var local = Path.Combine(Directory.CreateTempSubdirectory().FullName, "d.bin");
                File.WriteAllBytes(local, data);

                Assert.True(await client.PushFile(new FileSystemFile(local), Path.Combine(dir, "d.bin"), CreationCollisionOption.FailIfExists, CancellationToken.None));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "d.bin")));
            }
        }

        [Fact]
        public async Task PullResumingAPartialLocalFileGivesTheWholeFile()
        {
            var (client, dir, instrument) = await StartAsync("30231", "30232");
            using (instrument)
            {
                var data = new byte[70000];
                new Random(13).NextBytes(data);
                File.WriteAllBytes(Path.Combine(dir, "e.bin"), data);
                var local = Path.Combine(Directory.CreateTempSubdirectory().FullName, "e.bin");
                // The local copy holds only the first 40000 bytes, and the pull must add the
                // remaining 30000.
                File.WriteAllBytes(local, data.Take(40000).ToArray());

                Assert.True(await client.PullFile(Path.Combine(dir, "e.bin"), new FileSystemFile(local), CancellationToken.None));
                Assert.Equal(data, File.ReadAllBytes(local));
            }
        }

        [Fact]
        public async Task PullBytesWithProgressFromAnOffsetFillsTheArrayFromItsStart()
        {
            var (client, dir, instrument) = await StartAsync("30241", "30242");
            using (instrument)
            {
                var data = new byte[70000];
                new Random(17).NextBytes(data);
                File.WriteAllBytes(Path.Combine(dir, "f.bin"), data);

                var local = new byte[40000];
                // The call returns the file's total of 70000 bytes. The 40000-byte array gets
                // bytes 30000 to 69999, starting at index 0.
                Assert.Equal(70000, await client.PullBytes(Path.Combine(dir, "f.bin"), local, CancellationToken.None, 30000, p => { }));
                Assert.Equal(data.Skip(30000), local);
            }
        }

        /// <summary>An instrument node serving IBulkFileStorage on a folder holding a.txt, and a ready client on an app node linked to it over TCP.</summary>
        private static async Task<(FileStorageClient, string, TcpNode)> StartAsync(string instrumentAddress, string appAddress)
        {
            // Each call gets a fresh folder that holds a.txt containing "alpha".
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "a.txt"), "alpha");
            var instrument = new TcpNode(instrumentAddress, true);
            // The service object is not stored, and it stays reachable through the pipe and queue
            // callbacks and its worker thread.
            new FileStorageService(instrument.CreateServicePipe("IBulkFileStorage", 30, "files"));

            var app = new TcpNode(appAddress, false);
            var messenger = new Messenger();
            var ready = new TaskCompletionSource<bool>();
            // The last argument keeps the lambda strongly held, so the collection below cannot
            // drop it. ready completes on the first ClientStatusChangedMessage that reports
            // IsReady.
            messenger.Register<ClientStatusChangedMessage>(ready, m => { if (m.IsReady) ready.TrySetResult(true); }, true);
            var interfaces = new FoundationInterfaceService(app);
            interfaces.SetInterfaceServiceNotification(new FoundationInterfaceNotificationService(messenger));
            var client = new FileStorageClient(messenger, interfaces, Converter);
            // Client calls wait 5000 for a reply.
            client.SetClientTimeout(5000);

            // The client keeps listening for its interface after a collection.
            GC.Collect();
            // Finalizers run too, so all collection work has finished before the link is made.
            GC.WaitForPendingFinalizers();
            // The app node opens the TCP link to the instrument's port on loopback.
            new TcpDataLinkCreator(app.Router).CreateDataLink(new TcpSocket(), "127.0.0.1", instrument.Port, "app");
            // Waits until the app node sees its peer and then asks for discovery, so the client
            // can find the IBulkFileStorage interface and report ready.
            await app.PeerSeen.Task.WaitAsync(TimeSpan.FromSeconds(5));
            app.RequestDiscoveryUpdate();
            await ready.Task.WaitAsync(TimeSpan.FromSeconds(5));
            return (client, dir, instrument);
        }

        /// <summary>Reply and request of the bulk file-storage protocol, as the service sees them.</summary>
        public class Params : FoundationInterfaceDataTransferObject
        {
            public string path;
            public FileEntry[] files;
            public byte[] data;
            /// <summary>
            /// The upload id that startFileTransfer issues and later transfer steps send back.
            /// </summary>
            public short id;
            public int requestSize;
            /// <summary>
            /// The byte offset: where a pull chunk starts, or how much has been uploaded so far.
            /// </summary>
            public long currentByte;
            public long totalBytes;
            public bool overwrite;
        }

        public class FileEntry
        {
            public string name;
            public string path;
            public long size;
            public long freeSpace;
            public bool exists;
            public bool isDirectory;
        }

        /// <summary>
        /// A small bulk file-storage service over a folder of this machine. Requests are handled on one worker
        /// thread, so the server's wait for acknowledgements does not hold up the link's reading thread.
        /// </summary>
        private class FileStorageService : BulkPipeProtocolServer<Params, Params>
        {
            /// <summary>
            /// Incoming non-acknowledgement packets as address, port and bytes, waiting for the
            /// worker thread.
            /// </summary>
            private readonly BlockingCollection<Tuple<string, int, byte[]>> _queue = new BlockingCollection<Tuple<string, int, byte[]>>();
            /// <summary>
            /// Uploads in progress by id, buffered in memory until finishFileTransfer writes them
            /// out.
            /// </summary>
            private readonly Dictionary<short, MemoryStream> _uploads = new Dictionary<short, MemoryStream>();
            /// <summary>
            /// Counts upload ids upward, so the first transfer gets 1.
            /// </summary>
            private short _lastId;

            public FileStorageService(FoundationPipe pipe) : base(Converter)
            {
                SetPipe(pipe);
                // Each request is answered with Handle's reply, error code included.
                SetRequestListener(request => new ResponsePointer<Params>() { Response = Handle(request) });
                pipe.SetOnDataReceived((address, port, data) =>
                {
                    // Acknowledgements go straight to the server on the link's thread, because the
                    // worker may itself be blocked waiting for one. Everything else is queued.
                    if (Converter.FromBytes<BulkPacket>(data).Command == BulkConstants.RESPOND_COMMAND) OnDataReceived(address, port, data);
                    else _queue.Add(Tuple.Create(address, port, data));
                });
                // One background thread drains the queue in arrival order, so an upload's chunks
                // are appended in the order they came.
                new Thread(() => { foreach (var item in _queue.GetConsumingEnumerable()) OnDataReceived(item.Item1, item.Item2, item.Item3); }) { IsBackground = true }.Start();
            }

            private Params Handle(Params r)
            {
                // Every reply echoes the request's command, path and id.
                var reply = new Params() { command = r.command, path = r.path, id = r.id };
                switch (r.command)
                {
                    case "getFiles":
                        if (!Directory.Exists(r.path)) return Error(reply, FileStorageErrorCode.DirectoryNotFoundException);
                        reply.files = Directory.GetFileSystemEntries(r.path).Select(Describe).ToArray();
                        break;
                    case "getFileHandle":
                        reply.files = new[] { Describe(r.path) };
                        break;
                    case "startFileTransfer":
                        reply.id = ++_lastId;
                        // A new empty buffer under the new id, which the client must send with
                        // each later chunk.
                        _uploads[reply.id] = new MemoryStream();
                        break;
                    case "continueFileTransfer":
                        _uploads[r.id].Write(r.data, 0, r.data.Length);
                        // The reply reports the total uploaded so far.
                        reply.currentByte = _uploads[r.id].Length;
                        break;
                    case "finishFileTransfer":
                        // An existing file without overwrite set gets the IO error code and is not
                        // written.
                        if (File.Exists(r.path) && !r.overwrite) return Error(reply, FileStorageErrorCode.FileStorageIOException);
                        File.WriteAllBytes(r.path, _uploads[r.id].ToArray());
                        _uploads.Remove(r.id);
                        break;
                    case "pullFileChunk":
                        using (var file = File.OpenRead(r.path))
                        {
                            file.Position = r.currentByte;
                            // The chunk is the smaller of requestSize and the bytes left. For
                            // example, at offset 65536 of 70000 with a 32768 request, it is 4464
                            // bytes.
                            reply.data = new byte[Math.Min(r.requestSize, file.Length - r.currentByte)];
                            file.ReadExactly(reply.data, 0, reply.data.Length);
                            // The reply's offset is where the next chunk starts. When it equals
                            // the file's length, the file is done.
                            reply.currentByte = file.Position;
                        }
                        break;
                    default:
                        // Any other command gets the generic FileStorageException code.
                        return Error(reply, FileStorageErrorCode.FileStorageException);
                }
                return reply;
            }

            private static Params Error(Params reply, FileStorageErrorCode code)
            {
                reply.errorCode = (int)code;
                return reply;
            }

            private static FileEntry Describe(string path)
            {
                var info = new FileInfo(path);
                // Free space is always reported as 1 GiB, and the size is 0 for folders and
                // missing paths.
                return new FileEntry() { name = info.Name, path = path, exists = info.Exists, isDirectory = Directory.Exists(path), size = info.Exists ? info.Length : 0, freeSpace = 1L << 30 };
            }
        }
    }
}
