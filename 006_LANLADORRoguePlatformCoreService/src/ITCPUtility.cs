using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a cross platform facade for accessing the TCP sockets and resources service
    /// </summary>
    public interface ITCPUtility
    {
        /// <summary>
        /// Contains the platforms supported by the utility
        /// </summary>
        FoundationPlatforms SupportedPlatform { get; }

        /// <summary>
        /// Method used to create a new TCP socket
        /// </summary>
        /// <returns>ITCPSocket if the socket was created successfully, else null</returns>
        ITCPSocket CreateSocket();
    }
}
