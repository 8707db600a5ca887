using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;
using GalaSoft.MvvmLight.Messaging;
using PCLStorage;

namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// FileStorageClient acts as a middleman between the user and the underlying network service.
    /// All the specified methods must be called, with the exception of <see cref="SetClientTimeout"/> and <see cref="IsClientReady"/>
    /// by the Rogue <see cref="FileStorageService"/>. The user should interact with the <see cref="FileStorageService"/>.
    /// </summary>
    public class FileStorageClient : IFileStorageClient
    {
        /// <summary>
        /// Static variable that can be passed in to the <see cref="FileStorageClient"/> functions as the timeout parameter
        /// to force the function to wait indefinitely.
        /// </summary>
        public static int NO_TIMEOUT = -1;

        /// <summary>
        /// Underlying interface used to perform the specified transactions.
        /// </summary>
        private IFileStorage _api;

        /// <summary>
        /// Client's specified timeout value that will be sent to the network service for the maximum number of ms to wait
        /// until the colluding response is received from the remote unit. Default value is <see cref="NO_TIMEOUT"/>, meaning
        /// the call to the underlying <see cref="IFileStorage"/> methods will wait indefinitely until a response is received.
        /// </summary>
        private int _clientTimeout;

        /// <summary>
        /// MVVMLight Messenger used for passing messages between potentially unrelated parties.
        /// </summary>
        private readonly IMessenger _messenger;

        /// <summary>
        /// Initializes the <see cref="FileStorageClient"/> by instantiating an instance of the <see cref="IBulkPipeProtocolClient{T}"/>
        /// with generic type <see cref="FileStorageParams"/>. Registers the underlying network service with the
        /// <see cref="IFoundationInterfaceService"/>. Also subscribes to the MVVMLight messaging service for interface events.
        /// </summary>
        /// <param name="messenger">MVVMLight messenger service for passing messages between potentially unrelated parties</param>
        /// <param name="interfaceService">Foundation service for registering and retrieving network services</param>
        /// <param name="converter">Foundation service for converting objects to and from JSON</param>
        public FileStorageClient(IMessenger messenger, IFoundationInterfaceService interfaceService, IConverterService converter)
        {
            // Every call without its own timeout falls back to this value, so a new client waits
            // indefinitely until SetClientTimeout changes it.
            _messenger = messenger;
            // NO_TIMEOUT is a public static field that is not readonly, so this default is
            // whatever value it holds when the client is constructed.
            _clientTimeout = NO_TIMEOUT;

            // The interface may already be up before this client exists. Without this lookup the
            // client would stay not ready until the next InterfaceAvailableMessage.
            if (interfaceService.IsAvailable<IFileStorage>())
            {
                _api = interfaceService.GetInstance<IFileStorage>();
            }

            // The messenger holds this client as recipient, and both handlers replace or clear
            // _api. Readiness therefore follows the interface's lifetime rather than the
            // construction order. Both handlers capture interfaceService, so they are kept alive
            // (keepTargetAlive); the messenger would otherwise hold them only weakly.
            _messenger.Register<InterfaceAvailableMessage>(this, obj =>
            {
                // This id must match the one passed to Register below, or the client never sees
                // its own interface come and go.
                if (obj.InterfaceId.Equals("IBulkFileStorage"))
                {
                    // A fresh instance is fetched on every availability message, so a re-added
                    // interface replaces any earlier API object.
                    _api = interfaceService.GetInstance<IFileStorage>();
                    // Subscribers are told after _api is updated, so a listener that calls
                    // IsClientReady sees the new state.
                    BroadcastStatusChanged();
                }
            }, true);

            // Removal clears _api, which makes every public call throw ClientNotReadyException
            // until the interface is offered again.
            _messenger.Register<InterfaceRemovedMessage>(this, obj =>
            {
                if (obj.InterfaceId.Equals("IBulkFileStorage"))
                {
                    // Only the reference is dropped here; nothing is closed or disposed through
                    // it.
                    _api = null;
                    BroadcastStatusChanged();
                }
            }, true);

            // Factory used by the interface service to build the API for a pipe under the given
            // id. Each invocation creates its own protocol client and API object.
            CreateSingleIntefaceDelegate create = (interfaceId, pipe) =>
            {
                // Instantiate client object for pipe protocol
                IBulkPipeProtocolClient<FileStorageParams> client = new BulkPipeProtocolClient<FileStorageParams>(converter) { WindowSize = 10 };

                // Instantiate API to talk to foundation for file storage
                IFileStorage fileAPI = new FileStorageAPI(client, pipe, converter, messenger);

                // The pipe protocol client is owned by this API object alone; it is never shared
                // between pipes.
                return fileAPI;
            };

            // The id must stay identical to the one checked in both message handlers.
            interfaceService.Register<IFileStorage>("IBulkFileStorage", create);
        }

        /// <summary>
        /// Determines whether or not the client is ready to talk to a network service.
        /// </summary>
        /// <returns><see langword="true"/> if client is ready, <see langword="false"/> otherwise</returns>
        public bool IsClientReady()
        {
            // Readiness means only that an API object is held; it says nothing about whether the
            // remote unit answers.
            return _api != null;
        }

        /// <summary>
        /// Specifies the client timeout that will be sent to the network service for the maximum number of ms to wait
        /// until the colluding response is received from the remote unit.
        /// </summary>
        /// <param name="timeout">Future client timeout, can be one of the following integers:
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an <see langword="int"/>.
        ///    Specifies the number of ms to wait for the determined `Task`.
        /// </param>
        public void SetClientTimeout(int timeout)
        {
            // No range check is made. Values are passed through unchanged to every later call that
            // omits its own timeout.
            _clientTimeout = timeout;
        }

        /// <summary>
        /// Method that sends a request to the network service to see if the specified file or directory exists in the remote unit.
        /// Only returns one boolean, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Directory or file in the remote unit to inspect for its existence</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="true"/> if the specified file/directory exists on the remote unit, <see langword="false"/> otherwise</returns>
        public Task<bool> Exists(string path, CancellationToken token, int? timeout = null)
        {
            // The argument and readiness checks run synchronously, so these exceptions escape from
            // the call itself rather than from the returned task.
            if (path == null)
            {
                throw new NullReferenceException("path must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    // Blocking on .Result inside Task.Run keeps the caller free. Failures from the
                    // API surface wrapped in an AggregateException on the returned task.
                    var response = _api.GetFileHandle(path, token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    // The handle response is read as holding at least one file entry; the first
                    // one describes the requested path.
                    return response.files[0].exists;
                }, token);
        }

        /// <summary>
        /// Method that sends a request to the network service to inspect a directory for the number of free bytes available within it..
        /// Only returns one number, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Directory or file in the remote unit to inspect for the number of free bytes within it</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="long"/> that corresponds to the estimated number of bytes available on the remote unit</returns>
        public Task<long> GetFreeSpace(string path, CancellationToken token, int? timeout = null)
        {
            if (path == null)
            {
                throw new NullReferenceException("path must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    // Free space shares the same handle request as Exists; only a different field
                    // of the first entry is returned.
                    var response = _api.GetFileHandle(path, token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    return response.files[0].freeSpace;
                }, token);
        }

        /// <summary>
        /// Method that sends a request to the network service to get the foundation-protected file directory.
        /// Only returns one string, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="string"/> that corresponds to the requested directory</returns>
        public Task<string> GetFoundationDirectory(CancellationToken token, int? timeout = null)
        {
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    // No path argument is needed; the remote unit decides which directory it
                    // reports.
                    var response = _api.GetFoundationDir(token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    return response.path;
                }, token);
        }

        /// <summary>
        /// Method that sends a request to the network service to get the module file directory.
        /// Only returns one string, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="string"/> that corresponds to the requested directory</returns>
        public Task<string> GetModuleDirectory(CancellationToken token, int? timeout = null)
        {
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    var response = _api.GetModuleDir(token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    return response.path;
                }, token);
        }

        /// <summary>
        /// Method that sends a request to the network service to get the current file storage directory.
        /// Only returns one string, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="key">Determines the directory returned, can be "programs", "logs", or "lua"</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="string"/> that corresponds to the requested directory</returns>
        public Task<string> GetFileStorageDirectory(string key, CancellationToken token, int? timeout = null)
        {
            // The key is passed through without checking that it is one of the listed names; other
            // values are left to the remote unit.
            if (key == null)
            {
                throw new NullReferenceException("key must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    var response = _api.GetFileStorageDir(key, token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    return response.path;
                }, token);
        }

        /// <summary>
        /// Method that sends a request to the network service to get the content of a specified directory,
        /// including files and other directories.
        /// Only returns one list, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Specified directory to receive a listing of files and directories from</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="List"/> of <see cref="FileStorageFile"/>s that represent each file returned from the directory request</returns>
        public Task<List<FileStorageFile>> GetFiles(string path, CancellationToken token, int? timeout = null)
        {
            if (path == null)
            {
                throw new NullReferenceException("path must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    var response = _api.GetFiles(path, token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    // A response without a file list becomes an empty list, so callers never
                    // receive null for an empty directory. ToList gives the caller its own list.
                    return response.files == null ? new List<FileStorageFile>() : response.files.ToList();
                }, token);
        }

        /// <summary>
        /// Method that sends a request to the network service to get a specific <see cref="FileStorageFile"/> handle,
        /// which includes info on available size, last modification, and existence in the remote unit.
        /// Only returns one <see cref="FileStorageFile"/>, thus the containing <see cref="Task"/> can be "Awaited"
        /// (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Specified <see cref="FileStorageFile"/> to inspect</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="FileStorageFile"/> object that represents the specified file</returns>
        public Task<FileStorageFile> GetFileHandle(string path, CancellationToken token, int? timeout = null)
        {
            if (path == null)
            {
                throw new NullReferenceException("path must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    var response = _api.GetFileHandle(path, token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    // The whole first entry is returned, including size and existence, so a path
                    // that does not exist still yields a handle rather than an error.
                    return response.files[0];
                }, token);
        }

        /// <summary>
        /// Method that sends the contents of the specified <see langword="byte[]"/> to the specified remote location as a file.
        /// Only returns a boolean, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="localSource"><see langword="byte[]"/> to send to the remote unit</param>
        /// <param name="remoteDestination"><see langword="string"/> that corresponds to the remote location to send the local source to</param>
        /// <param name="opts"><see cref="CreationCollisionOption"/> that specifies how to handle file creation collisions in the remote unit</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="handler">Optional <see cref="ProgressUpdatedEventHandler"/> that can be passed in to let the caller be
        /// updated as to the progress of the transfer. Provided integer ranges from 0 to 100, where 100 represents close to completion.
        /// If NULL is provided, progress updates will not occur.</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int.
        /// </param>
        /// <returns>boolean which is <see langword="true"/> if the local source was successfully transferred to the
        /// remote unit, and <see langword="false"/> otherwise</returns>
        public Task<bool> PushBytes(byte[] localSource, string remoteDestination, CreationCollisionOption opts, CancellationToken token, ProgressUpdatedEventHandler handler = null, int? timeout = null)
        {
            // The public overload always finishes the transfer, so the free-space check and the
            // final move to the destination always run.
            return PushBytes(localSource, remoteDestination, opts, token, true, handler, timeout);
        }

        /// <summary>
        /// Method that sends the contents of the specified <see langword="byte[]"/> to the specified remote location as a file
        /// with the flexibility of leaving the transfer unfinished (if finish = <see langword="false"/>).
        /// Only returns a boolean, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="localSource"><see langword="byte[]"/> to send to the remote unit</param>
        /// <param name="remoteDestination"><see langword="string"/> that corresponds to the remote location to send the local source to</param>
        /// <param name="opts"><see cref="CreationCollisionOption"/> that specifies how to handle file creation collisions in the remote unit</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="finish">If <see langword="true"/>, the free space is checked first and the transfer is finished
        /// by moving the sent contents to the remote destination</param>
        /// <param name="handler">Optional <see cref="ProgressUpdatedEventHandler"/> that can be passed in to let the caller be
        /// updated as to the progress of the transfer. Provided integer ranges from 0 to 100, where 100 represents close to completion.
        /// If NULL is provided, progress updates will not occur.</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns>boolean which is <see langword="true"/> if the local source was successfully transferred to the
        /// remote unit, and <see langword="false"/> otherwise</returns>
        private Task<bool> PushBytes(byte[] localSource, string remoteDestination, CreationCollisionOption opts, CancellationToken token, bool finish, ProgressUpdatedEventHandler handler = null, int? timeout = null)
        {
            // These checks run before the task starts, so a null argument never opens a transfer
            // on the remote unit.
            if (localSource == null)
            {
                throw new NullReferenceException("source must not be null");
            }
            if (remoteDestination == null)
            {
                throw new NullReferenceException("remoteDestination must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    FileStorageParams response;

                    // Free space is only checked when finishing. Partial pushes that do not finish
                    // skip the check and the extra round trip.
                    if (finish)
                    {
                        var freeSpace = GetFreeSpace(remoteDestination, token, timeout ?? _clientTimeout).Result;
                        // The whole array length is compared, e.g. 50000 bytes against 40000 free
                        // throws before any data is sent.
                        if (localSource.Length > freeSpace)
                        {
                            throw new OutOfSpaceException($"Free Space = {freeSpace} , Byte[] Size = {localSource.Length}");
                        }
                    }

                    // The destination may be replaced by a generated unique name, or the call may
                    // throw if the file exists and the option forbids it. This happens before any
                    // transfer is started.
                    remoteDestination = ParseOptions(remoteDestination, opts, token, timeout ?? _clientTimeout);

                    // The start response supplies the transfer id and starting byte that the
                    // continue request needs.
                    response = _api.StartFileTransfer(token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);

                    // The id and currentByte come from the previous response, so these three steps
                    // must stay in this order.
                    response = _api.ContinueFileTransfer(response.id, response.currentByte, localSource, token, timeout ?? _clientTimeout, handler).Result;
                    CheckResponseForError(response);

                    if (finish)
                    {
                        // The overwrite flag is true only for ReplaceExisting. Unique naming and
                        // the existence check were already handled by ParseOptions.
                        response = _api.FinishFileTransfer(response.id, remoteDestination, opts.Equals(CreationCollisionOption.ReplaceExisting), token, timeout ?? _clientTimeout, handler).Result;
                        CheckResponseForError(response);
                    }

                    // Every failure throws through CheckResponseForError, so the task never
                    // completes with false.
                    return true;
                }, token);
        }

        /// <summary>
        /// Method that sends a request to the network service to get the contents of a specified file in a chunk
        /// of size defined by the length of the specified local destination.
        /// Only returns the remote unit's current byte, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// If more bytes are needed to pulled from remote source, then the call to PullBytes must be manually incremented.
        /// </summary>
        /// <param name="remoteSource"><see langword="string"/> that corresponds to the remote location to transfer the bytes from</param>
        /// <param name="localDestination"><see langword="byte[]"/> that corresponds to the local destination to send the pulled bytes to</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="offset"><see langword="long"/> offset (number of bytes to start pulling at) for a given chunk in the remote unit</param>
        /// <param name="bufferSize"><see langword="int"/> buffer size (number of bytes to request in a singular call) for a given chunk in the remote unit.
        /// Defaults to 30000. Only used when a handler is provided.</param>
        /// <param name="handler">Optional <see cref="ProgressUpdatedEventHandler"/> that can be passed in to let the caller be
        /// updated as to the progress of the transfer. Provided integer ranges from 0 to 100, where 100 represents close to completion.
        /// If NULL is provided, progress updates will not occur and the whole local destination is requested in one call.
        /// Otherwise the bytes are pulled in chunks of the buffer size. In the case that the requested buffer
        /// size is larger than the number of bytes left in the local destination, the buffer size vill be reduced accordingly.</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="long"/> that corresponds to the remote unit's current byte after the pull</returns>
        public Task<long> PullBytes(string remoteSource, byte[] localDestination, CancellationToken token, long offset = 0, ProgressUpdatedEventHandler handler = null, int bufferSize = 30000, int? timeout = null)
        {
            if (remoteSource == null)
            {
                throw new NullReferenceException("remoteSource must not be null");
            }
            if (localDestination == null)
            {
                throw new NullReferenceException("destination must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
            {
                // With no handler, the whole destination length is requested in a single call and
                // bufferSize is ignored.
                if (handler == null)
                {
                    var response = _api.PullFileChunk(remoteSource, offset, localDestination.Length, token, timeout ?? _clientTimeout, handler).Result;
                    CheckResponseForError(response);
                    // Exactly as many bytes as the response carries are copied, starting at index
                    // 0 of the destination, whatever offset was requested.
                    Array.Copy(response.data, localDestination, response.data.Length);
                    return response.currentByte;
                }

                // lastUpdate starts at 0, so no 0 percent notification is ever sent.
                var lastUpdate = 0;
                var currentProgress = 0;
                // finalLength starts as the buffer size and may shrink once the remote file turns
                // out to be shorter.
                var finalLength = localDestination.Length;
                // The remote offset is where the destination's first byte is read from; offset
                // now counts the bytes placed. An empty destination sends no request and the
                // remote offset is returned unchanged.
                var start = offset;
                offset = 0;
                while (offset < finalLength)
                {
                    // The last chunk is clamped to what is left in the destination. For example, a
                    // 70000 byte buffer with 60000 placed and a 30000 buffer size requests only
                    // 10000.
                    if ((bufferSize + offset) > finalLength)
                    {
                        bufferSize = finalLength - (int) offset;
                    }
                    var response = _api.PullFileChunk(remoteSource, start + offset, bufferSize, token, timeout ?? _clientTimeout, handler).Result;
                    CheckResponseForError(response);
                    // The remote unit reports the position after the chunk, so the bytes received
                    // are the distance between the new and old offsets.
                    var newOffset = response.currentByte - start;
                    // Data is placed at the current offset, so successive chunks fill the
                    // destination in order.
                    Array.Copy(response.data, 0, localDestination, (int) offset, (int) (newOffset - offset));

                    // Fewer bytes than requested means the end of the remote file was reached
                    if (newOffset - offset < bufferSize)
                    {
                        // Shrinking finalLength ends the loop after this chunk and makes the
                        // progress reach 100.
                        finalLength = (int) newOffset;
                    }

                    offset = newOffset;
                    // Decimal keeps the ratio from truncating to 0 before the multiply. For
                    // example, 30000 of 70000 gives 42.857, which the int cast truncates to 42.
                    currentProgress = (int)((decimal)offset / finalLength * 100);

                    // If progress has changed at all, update handler
                    if (currentProgress != lastUpdate)
                    {
                        handler(currentProgress);
                        lastUpdate = currentProgress;
                    }
                }
                // This is the byte position reached, which can be passed back as the offset of a
                // later call.
                return start + offset;
            }, token);
        }

        /// <summary>
        /// Method that sends the contents of the specified <see langword="PCLStorage.IFile"/> to the specified remote location as a file.
        /// Only returns a boolean, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="localSource"><see langword="IFile"/> to send to the remote unit</param>
        /// <param name="remoteDestination"><see langword="string"/> that corresponds to the remote location to send the local source to</param>
        /// <param name="opts"><see cref="CreationCollisionOption"/> that specifies how to handle file creation collisions in the remote unit</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="handler">Optional <see cref="ProgressUpdatedEventHandler"/> that can be passed in to let the caller be
        /// updated as to the progress of the transfer. Provided integer ranges from 0 to 100, where 100 represents close to completion.
        /// If NULL is provided, progress updates will not occur.</param>
        /// <param name="bufferSize"><see langword="int"/> buffer size (number of bytes to send in a singular call). Defaults to 30000.</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns>boolean which is <see langword="true"/> if the local source was successfully transferred to the
        /// remote unit, and <see langword="false"/> otherwise</returns>
        public Task<bool> PushFile(IFile localSource, string remoteDestination, CreationCollisionOption opts, CancellationToken token, ProgressUpdatedEventHandler handler = null, int bufferSize = 30000, int? timeout = null)
        {
            if (localSource == null)
            {
                throw new NullReferenceException("source must not be null");
            }
            if (remoteDestination == null)
            {
                throw new NullReferenceException("remoteDestination must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(async () => {
                // The destination is resolved once, so every chunk of this file goes to the same
                // path.
                remoteDestination = ParseOptions(remoteDestination, opts, token, timeout ?? _clientTimeout);

                // bufferSize bytes are allocated up front even if the file is smaller; the buffer
                // is reallocated below for the last chunk.
                var buffer = new byte[bufferSize];
                var bytesRead = 0;
                var result = false;
                var finish = false;
                var currentProgress = 0;

                // Unless overwriting, the destination is already resolved and is only opened for the following chunks
                if (!opts.Equals(CreationCollisionOption.ReplaceExisting))
                {
                    opts = CreationCollisionOption.OpenIfExists;
                }

                using (var reader = await localSource.OpenAsync(PCLStorage.FileAccess.Read))
                {
                    // The file length is read once and drives both the chunk sizes and the
                    // progress ratio.
                    var length = reader.Length;
                    // Free space is checked once against the whole file before any chunk is sent.
                    var freeSpace = GetFreeSpace(remoteDestination, token, timeout ?? _clientTimeout).Result;
                    if (length > freeSpace)
                    {
                        throw new OutOfSpaceException($"Free Space = {freeSpace} , File Size = {length}");
                    }

                    // One transfer carries every chunk of this file.
                    var transfer = _api.StartFileTransfer(token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(transfer);

                    while (!finish)
                    {

                        // The last chunk gets an exactly sized buffer. For example, with a 70000
                        // byte file, 60000 bytes read and a 30000 buffer, a 10000 byte buffer is
                        // made. The pushed array length therefore equals the bytes left.
                        if (length - bytesRead < bufferSize)
                        {
                            bufferSize = (int)(length - bytesRead);
                            buffer = new byte[bufferSize];
                        }

                        var write = 0;
                        // A single Read may return fewer bytes than asked for, so reading repeats
                        // until the chunk is full.
                        while (write < bufferSize)
                        {
                            write += reader.Read(buffer, write, bufferSize - write);
                        }

                        bytesRead += write;
                        // Only the chunk that reaches the file length is pushed with finish set,
                        // which triggers the final move.
                        finish = (bytesRead >= length);
                        
                        // No handler is passed, so per-chunk transfer progress is not reported.
                        // Progress is derived here from bytes read instead.
                        transfer = _api.ContinueFileTransfer(transfer.id, transfer.currentByte, buffer, token, timeout ?? _clientTimeout, null).Result;
                        CheckResponseForError(transfer);
                        if (finish)
                        {
                            transfer = _api.FinishFileTransfer(transfer.id, remoteDestination, opts.Equals(CreationCollisionOption.ReplaceExisting), token, timeout ?? _clientTimeout, null).Result;
                            CheckResponseForError(transfer);
                        }
                        result = true;

                        // Update progress if necessary
                        var progress = length == 0 ? 100 : (int)((decimal)bytesRead / length * 100);

                        // If progress has changed at all, update handler
                        if (progress != currentProgress)
                        {
                            // Notification happens only when the whole percentage changes, so a
                            // large file calls the handler at most about 100 times.
                            handler?.Invoke(progress);
                            currentProgress = progress;
                        }
                    }
                }

                // This holds the result of the last pushed chunk. Failures throw instead of
                // producing false.
                return result;
            }, token);
        }

        /// <summary>
        /// Method that pulls the contents of the specified remote file into the specified local file.
        /// Only returns a boolean, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="remoteSource"><see langword="string"/> that corresponds to the remote location to transfer the bytes from</param>
        /// <param name="localDestination"><see langword="IFile"/> that corresponds to the local destination to send the pulled bytes to</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="handler">Optional <see cref="ProgressUpdatedEventHandler"/> that can be passed in to let the caller be
        /// updated as to the progress of the transfer. Provided integer ranges from 0 to 100, where 100 represents close to completion.
        /// If NULL is provided, progress updates will not occur.</param>
        /// <param name="bufferSize"><see langword="int"/> buffer size (number of bytes to request in a singular call). Defaults to 30000.</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="true"/> once the remote file has been pulled into the local destination</returns>
        public Task<bool> PullFile(string remoteSource, IFile localDestination, CancellationToken token, ProgressUpdatedEventHandler handler = null, int bufferSize = 30000, int? timeout = null)
        {
            if (remoteSource == null)
            {
                throw new NullReferenceException("remoteSource must not be null");
            }
            if (localDestination == null)
            {
                throw new NullReferenceException("destination must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(async () =>
            {
                // The remote size is fetched first and bounds the loop. An error on the handle
                // request fails the task before the local file is opened.
                var remoteFile = GetFileHandle(remoteSource, token, timeout ?? _clientTimeout).Result;
                var buffer = new byte[bufferSize];
                // The size is cast to long for the comparisons and progress below.
                var length = (long) remoteFile.size;
                var currentLength = 0L;
                var currentProgress = 0;
                
                using (var writer = await localDestination.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                {
                    // Starting from the local file's current length treats bytes already present
                    // as pulled, so the loop begins at that offset.
                    currentLength = writer.Length;
                    writer.Position = currentLength;
                    // When the local file is already at least as long as the remote size, nothing
                    // is requested and the task returns true.
                    while (currentLength < length)
                    {
                        // The final chunk is sized to the bytes left. For example, a 70000 byte
                        // file with 60000 already present and a 30000 buffer requests 10000.
                        if (length - currentLength < bufferSize)
                        {
                            bufferSize = (int)(length - currentLength);
                            buffer = new byte[bufferSize];
                        }

                        // The handler is null here, so each call makes one request for the whole
                        // buffer and the 30000 argument has no effect. The returned byte position
                        // becomes the next offset.
                        currentLength = PullBytes(remoteSource, buffer, token, currentLength, null, 30000, timeout ?? _clientTimeout).Result;
                        writer.Write(buffer, 0, bufferSize);

                        // Update progress if necessary
                        var progress = (int)((decimal)currentLength / length * 100);

                        // If progress has changed at all, update handler
                        if (progress != currentProgress)
                        {
                            handler?.Invoke(progress);
                            currentProgress = progress;
                        }
                    }
                }

                return true;
            }, token);
        }

        /// <summary>
        /// Method that starts a watch on the specified directory to inform this client if any directory changed events
        /// occur between the specified interval. Only returns one
        /// string, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Specified directory to watch for directory change events</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="updateIntervalSeconds">Optional time interval to wait between scans for directory changed events. Must be greater than 0 second</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="string"/> that corresponds to the watched directory</returns>
        public Task<string> AddDirectoryWatcher(string path, CancellationToken token, int updateIntervalSeconds = 3, int? timeout = null)
        {
            if (path == null)
            {
                throw new NullReferenceException("path must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    // The interval is passed through unchecked; the remote unit performs the
                    // scanning.
                    var response = _api.StartDirectoryWatch(path, updateIntervalSeconds, token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    // The path echoed by the remote unit is returned, which may differ in form
                    // from the one requested.
                    return response.path;
                }, token);
        }

        /// <summary>
        /// Method that stops the watch on the specified directory from informing this client when any directory changed events occur.
        /// Only returns one bool, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Specified directory to stop watching</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="true"/> once the watch has been stopped</returns>
        public Task<bool> RemoveDirectoryWatcher(string path, CancellationToken token, int? timeout = null)
        {
            if (path == null)
            {
                throw new NullReferenceException("path must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    var response = _api.StopDirectoryWatch(path, token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    // Success is reported only through the absence of an error code; the response
                    // contents are not inspected.
                    return true;
                }, token);
        }

        /// <summary>
        /// Helper method isolating the ErrorCode inspection from above, allows graceful error handling and
        /// gives the user a chance to catch and feed those exceptions accordingly
        /// </summary>
        /// <param name="response">Incoming <see cref="FileStorageParams"/> from the network call made in the clients, will have
        /// a <see cref="FileStorageErrorCode"/> specifed in the packet</param>
        private void CheckResponseForError(FileStorageParams response)
        {
            // Error codes not listed here raise nothing and are treated like NoError.
            switch (response.errorCode)
            {
                case (int)FileStorageErrorCode.NoModule:
                    // The remote reason is preferred; the generic text with the code appears only
                    // when no reason is sent.
                    throw new NoModuleException(response.reason ?? $"No module was found in the remote unit. Error code = {response.errorCode}");

                case (int)FileStorageErrorCode.FileStorageIOException:
                // Missing files and directories are reported as the general IO exception, so
                // callers cannot tell them apart by exception type.
                case (int)FileStorageErrorCode.DirectoryNotFoundException:
                case (int)FileStorageErrorCode.FileNotFoundException:
                    throw new FileStorageIOException(response.reason ?? $"An unknown IO exception has occurred. Error code = {response.errorCode}");
                    
                case (int)FileStorageErrorCode.FileStorageException:
                // These codes all surface as FileStorageException, with only the message
                // distinguishing them.
                case (int)FileStorageErrorCode.Busy:
                case (int)FileStorageErrorCode.PathNotSet:
                case (int)FileStorageErrorCode.PathNotFound:
                case (int)FileStorageErrorCode.WatchAlreadyExists:
                case (int)FileStorageErrorCode.BufferOverflow:
                case (int)FileStorageErrorCode.ProgressCallbackException:
                    throw new FileStorageException(response.reason ?? $"An unknown exception has occurred. Error code = {response.errorCode}");

                case (int)FileStorageErrorCode.NoError:
                    break;
            }
        }

        /// <summary>
        /// Method that sends a request to the network service to delete the specified file.
        /// Only returns a bool, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// Throws a <see cref="FileStorageException"/> if there was a file deletion exception.
        /// </summary>
        /// <param name="path">Specified file to delete</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int.
        /// </param>
        /// <returns><see langword="true"/> once the file has been deleted</returns>
        public Task<bool> Delete(string path, CancellationToken token, int? timeout = null)
        {
            if (path == null)
            {
                throw new NullReferenceException("path must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
            {
                var response = _api.Delete(path, token, timeout ?? _clientTimeout).Result;
                CheckResponseForError(response);
                return true;
            }, token);
        }

        /// <summary>
        /// Method that translates the available <see cref="CreationCollisionOption"/>s to language the underlying transport
        /// understands (only a change in format, no real mapping is done, <see cref="FileStorageClient.GetUniquePath"/> is
        /// used if an option allows for a rename).
        /// </summary>
        /// <param name="path">Specified file to parse and handle for collisions</param>
        /// <param name="opts">Option containing collision handling instructions for the remote unit</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an <see langword="int"/>.
        /// </param>
        /// <returns> <see langword="string"/> that corresponds to a new file location for the specified file and
        /// given collision option</returns>
        private string ParseOptions(string path, CreationCollisionOption opts, CancellationToken token, int? timeout = null)
        {
            // Options other than the two cases below leave the path unchanged. ReplaceExisting is
            // applied later through the overwrite flag of the finish step.
            switch (opts)
            {
                case CreationCollisionOption.GenerateUniqueName:
                    // This blocks on a remote request to obtain a free name. That name then
                    // replaces the destination for the rest of the transfer.
                    path = GetUniquePath(path, token, timeout ?? _clientTimeout).Result;
                    break;

                case CreationCollisionOption.FailIfExists:
                    // This check uses the client-wide timeout, since no timeout is passed to
                    // Exists.
                    if (Exists(path, token).Result) // Inside a valid directory with existing file
                    {
                        // Throwing here means no transfer is started for an existing destination.
                        throw new FileStorageIOException("File already exists");
                    }
                    break;
            }

            return path;
        }
        
        /// <summary>
        /// Method that sends a network request to have the remote unit resolve a unique path for the specified file, given
        /// that the file already exists in the remote unit. Same logic as <see langword="IFolder"/> creationOption.
        /// Only returns one string, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Specified file to create unique path for</param>
        /// <param name="token">Cancellation token to abort the network call if expired</param>
        /// <param name="timeout">Specifies the maximum number of ms to wait for the determined `Task`. Can be one of the following integers:
        /// Defaults to use <see cref="SetClientTimeout"/>.
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Wait indefinitely for a response.
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an `Int`.
        /// </param>
        /// <returns><see langword="string"/> consisting of the created unique path from the specified original</returns>
        private Task<string> GetUniquePath(string path, CancellationToken token, int? timeout = null)
        {
            if (path == null)
            {
                throw new NullReferenceException("path must not be null");
            }
            if (!IsClientReady())
            {
                throw new ClientNotReadyException();
            }

            return Task.Run(() =>
                {
                    // The remote unit chooses the unique name; no naming rule is applied on this
                    // side.
                    var response = _api.GetUniquePath(path, token, timeout ?? _clientTimeout).Result;
                    CheckResponseForError(response);
                    return response.path;
                }, token);
        }

        /// <summary>
        /// Method that sends a message telling all subscribers to the Messaging Service that the client status
        /// has changed.
        /// </summary>
        private void BroadcastStatusChanged()
        {
            // The readiness state is read at send time, so it reflects the _api value just
            // assigned.
            _messenger.Send(new ClientStatusChangedMessage(IsClientReady()));
        }
    }
}
