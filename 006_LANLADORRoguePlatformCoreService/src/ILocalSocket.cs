namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a cross platform local socket
    /// </summary>
    public interface ILocalSocket
    {
        /// <summary>
        /// Method used to close the socket
        /// </summary>
        /// <returns>True if the socket is closed</returns>
        bool Close();

        /// <summary>
        /// Contains the state of the socket connection
        /// </summary>
        bool IsConnected { get; }
    }
}
