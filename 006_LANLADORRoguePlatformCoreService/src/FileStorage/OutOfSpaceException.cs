namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Custom file storage client exception that is thrown when the <see cref="FileStorageClient"/> determines that the file
    /// can't be sent to the remote unit because it doesn't have enough space.
    /// </summary>
    public class OutOfSpaceException: FileStorageIOException
    {
        /// <summary>
        /// An empty message is used when none is given. The type derives from
        /// FileStorageIOException, so handlers catching that type also catch this one.
        /// </summary>
        public OutOfSpaceException(): base("")
        {
        }

        /// <summary>
        /// The push methods pass a message holding both the free space and the source size.
        /// </summary>
        public OutOfSpaceException(string message): base(message)
        {
        }
    }
}
