using System.Threading.Tasks;
using System.Threading;
using LANLADOR.Foundation.Protocols;

namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Transport-level file storage operations. Every method returns the raw FileStorageParams with
    /// its error code unchecked, so callers must inspect the code themselves. FileStorageClient
    /// does this through CheckResponseForError after every call. Every method takes an int timeout
    /// defaulting to -1, and FileStorageClient always passes its resolved timeout explicitly.
    /// ContinueFileTransfer and FinishFileTransfer need the id returned by StartFileTransfer and
    /// must follow it in order. PullFileChunk reports the position after the chunk in currentByte;
    /// a value smaller than offset plus request size is treated by the client as the end of the
    /// file. GetFileHandle is expected to return at least one file entry, since the client reads
    /// the first entry without checking the count.
    /// </summary>
    public interface IFileStorage
    {
        /// <summary>
        /// Method sends a request to the underlying transport service to get the foundation-protected file directory.
        /// This method will return one FileStorageParams as the result. Only returns one string, thus the containing 
        /// <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that contains the specified path</returns>
        Task<FileStorageParams> GetFoundationDir(CancellationToken token, int timeout = -1);

        /// <summary>
        /// Method sends a request to the underlying transport service to get the module file directory.
        /// This method will return one FileStorageParams as the result. Only returns one string, thus the containing 
        /// <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that contains the specified path</returns>
        Task<FileStorageParams> GetModuleDir(CancellationToken token, int timeout = -1);

        /// <summary>
        /// Method sends a request to the underlying transport service to get the current file storage directory.
        /// This method will return one FileStorageParams as the result. Only returns one string, thus the containing 
        /// <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="packageName"><see langword="string"/> used to determine directory returned. Can be one of three:
        /// "programs", "logs", or "lua"</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that contains the specified path</returns>
        Task<FileStorageParams> GetFileStorageDir(string packageName, CancellationToken token, int timeout = -1);

        /// <summary>
        /// Method sends a request to the underlying transport service to get the content of a specified directory,
        /// including files and other directories.
        /// This method will return one FileStorageParams as the result. Only returns one list, thus the containing 
        /// <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Specified directory to receive a listing of files and directories from</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that contains the specified path</returns>
        Task<FileStorageParams> GetFiles(string path, CancellationToken token, int timeout = -1);

        /// <summary>
        /// Method sends a request to the underlying transport service to get a specific <see cref="FileStorageFile"/> handle, 
        /// which includes info on available size, last modification, and existence in the remote unit.
        /// This method will return one FileStorageParams as the result. Only returns one <see cref="FileStorageFile"/>, thus 
        /// the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Specified <see cref="FileStorageFile"/> to inspect</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that contains the specified file handle</returns>
        Task<FileStorageParams> GetFileHandle(string path, CancellationToken token, int timeout = -1);

        /// <summary>
        /// Method sends a request to the underlying transport service to get the specified remote location's unique ID.
        /// This method will return one FileStorageParams as the result. Only returns one <see langword="short"/>, thus
        /// the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous). For more info,
        /// please explore the ProtocolParams package.
        /// </summary>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object containing the specified remote location's unique ID</returns>
        Task<FileStorageParams> StartFileTransfer(CancellationToken token, int timeout = -1);

        /// <summary>
        /// Method sends a request to the underlying transport service to continue the specified file transfer, using the
        /// specified file handle ID and the associated bytes to be continued.
        /// This method will return one FileStorageParams as the result. Only returns one string, thus the containing 
        /// <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="id"><see langword="short"/> defined in the <see langword="FileStorageParams"/> that represents the specified remote location</param>
        /// <param name="currentByte"><see langword="long"/> representing the offset in bytes to start writing from</param>
        /// <param name="data"><see langword="byte[]"/> containing the data to be written to the file handle specified</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <param name="handler">Optional <see cref="ProgressUpdatedEventHandler"/> that can be passed in to let the caller be
        /// updated as to the progress of the transfer. Provided integer ranges from 0 to 100, where 100 represents close to completion.
        /// If NULL is provided, progress updates will not occur.
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that represents the transfer specified</returns>
        Task<FileStorageParams> ContinueFileTransfer(short id, long currentByte, byte[] data, CancellationToken token, int timeout = -1, ProgressUpdatedEventHandler handler = null);

        /// <summary>
        /// Method sends a request to the underlying transport service to finish the specified file transfer, using the
        /// specified file handle ID, the specified remote path to send the contents to, and a collision option.
        /// This method will return one FileStorageParams as the result. Only returns one string, thus the containing 
        /// <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="id"><see langword="short"/> defined in the <see langword="FileStorageParams"/> that represents the specified remote location</param>
        /// <param name="path"><see langword="string"/> specifying the location to move the accumulated contents of the specified file handle to</param>
        /// <param name="overwrite"><see langword="bool"/> specifying if should overwrite existing file if a collision is detected</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <param name="handler">Optional <see cref="ProgressUpdatedEventHandler"/> that can be passed in to let the caller be
        /// updated as to the progress of the transfer. Provided integer ranges from 0 to 100, where 100 represents close to completion.
        /// If NULL is provided, progress updates will not occur.
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that represents the transfer specified</returns>
        Task<FileStorageParams> FinishFileTransfer(short id, string path, bool overwrite, CancellationToken token, int timeout = -1, ProgressUpdatedEventHandler handler = null);

        /// <summary>
        /// Method sends a request to the underlying transport service to pull in a chunk of data specified by the offset
        /// and bytes requested to be started and finished at.
        /// This method will return one FileStorageParams as the result. Only returns one <see langword="string"/>, thus the containing 
        /// <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path"><see langword="string"/> to read in the chunk of data from</param>
        /// <param name="currentByte"><see langword="long"/> offset (number of bytes to start pulling at) for a given chunk in the remote unit</param>
        /// <param name="requestSize"><see langword="int"/> request size (number of bytes to request in a singular call) for a given chunk in the remote unit.
        /// Defaults to 30000.</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <param name="handler">Optional <see cref="ProgressUpdatedEventHandler"/> that can be passed in to let the caller be
        /// updated as to the progress of the transfer. Provided integer ranges from 0 to 100, where 100 represents close to completion.
        /// If NULL is provided, progress updates will not occur. In the case that the requested buffer size is larger than the number 
        /// of bytes available in the remote file, the buffer size vill be changed to be the size of the file.
        /// </param> 
        /// <returns><see langword="FileStorageParams"/> object containing info about the remote chunk pulled in</returns>
        Task<FileStorageParams> PullFileChunk(string path, long currentByte, int requestSize, CancellationToken token, int timeout = -1, ProgressUpdatedEventHandler handler = null);

        /// <summary>
        /// Method sends a request to the underlying transport service to have the remote unit start a directory watch
        /// on the specified path, updating every interval number of seconds. Only returns one string, thus the 
        /// <see cref="FileStorageParams"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path"><see langword="string"/> specifying the directory to start watching</param>
        /// <param name="interval"><see langword="int"/> specifying the update interval in seconds at which to look 
        /// for changes in specified directory</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that contains the specified path</returns>
        Task<FileStorageParams> StartDirectoryWatch(string path, int interval, CancellationToken token, int timeout = -1);

        /// <summary>
        /// Method sends a request to the underlying transport service to have the remote unit stop a directory watch
        /// </summary>
        /// <param name="path"><see langword="string"/> specifying the directory to stop watching</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that contains the specified path</returns>
        Task<FileStorageParams> StopDirectoryWatch(string path, CancellationToken token, int timeout = -1);

        /// <summary>
        /// Method sends a request to the underlying transport service to have the remote unit delete the
        /// specified file.
        /// This method will return one FileStorageParams as the result. Only returns one string, thus the containing 
        /// <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped into a lambda (if synchronous).
        /// </summary>
        /// <param name="path"><see langword="string"/> specifying the file to be deleted</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that contains the specified path</returns>
        Task<FileStorageParams> Delete(string path, CancellationToken token, int timeout = -1);

        /// <summary>
        /// Method sends a request to the underlying transport service to have the remote unit resolve a unique path for 
        /// the specified file, given that the file already exists in the remote unit. Same logic as <see langword="IFolder"/> creationOption.
        /// Only returns one string, thus the containing <see cref="Task"/> can be "Awaited" (if asynchronous) or scoped 
        /// into a lambda (if synchronous).
        /// </summary>
        /// <param name="path">Specified file to create unique path for</param>
        /// <param name="token">Cancellation token to abort the transport service if the requested timeout is not a 0 (<see cref="CancellationToken"/>)</param>
        /// <param name="timeout">Future client timeout, can be one of the following integers: (Specifies the maximum number 
        /// of ms to wait for the underlying task)  
        ///
        ///    0: Return immediately, do not wait for a response from the colluding service.
        /// -1: Do not specify timeout
        ///    Any other positive integer is valid up to the maximum value defined by the restrictions of an Int (Also called "specified timeout")
        /// </param>
        /// <returns><see langword="FileStorageParams"/> object that contains the specified path</returns>
        Task<FileStorageParams> GetUniquePath(string path, CancellationToken token, int timeout = -1);
    }

    /// <summary>
    /// Enumeration for directory change events
    /// </summary>
    public enum DirectoryChangedEvent
    {
        /// <summary>
        /// A file has been created within the DirectoryWatch's path.
        /// </summary>
        FileCreated,

        /// <summary>
        /// An existing file has been modified within the DirectoryWatch's path.
        /// </summary>
        FileModified,

        /// <summary>
        /// An existing file has been deleted within the DirectoryWatch's path,
        /// and the directory persists.
        /// </summary>
        FileDeleted,

        /// <summary>
        /// The DirectoryWatch's path has been deleted.
        /// </summary>
        DirectoryDeleted
    }
}
