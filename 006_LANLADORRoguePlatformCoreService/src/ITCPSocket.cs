namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a cross platform TCP socket
    /// </summary>
    public interface ITCPSocket
    {
        /// <summary>
        /// Method used to close the TCP socket connection
        /// </summary>
        /// <returns>True if the socket connection is closed</returns>
        bool Close();

        /// <summary>
        /// Contains the state of the TCP socket connection
        /// </summary>
        bool IsConnected { get; }
    }
}
