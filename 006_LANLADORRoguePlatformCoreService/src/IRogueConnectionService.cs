using LANLADOR.Foundation.Common;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a rogue connection service
    /// </summary>
    public interface IRogueConnectionService
    {
        /// <summary>
        /// Contains the platform that the connection service is supported on
        /// </summary>
        FoundationPlatforms SupportedPlatform { get; }

        /// <summary>
        /// Contains the connection service hint
        /// </summary>
        string Hint { get; }

        /// <summary>
        /// Method used to connect with a rogue connection service
        /// </summary>
        /// <param name="msTimeout">Total amount of time in milliseconds to wait when performing the connection attempt</param>
        /// <param name="token">Cancellation token to cancel pending connection attempt if time runs out</param>
        /// <param name="parameters">Connection parameters used to resolve the connection</param>
        Task Connect(int msTimeout, CancellationTokenSource token, IRogueConnectionParams parameters);

        /// <summary>
        /// Method used to disconnect with a rogue connection service
        /// </summary>   
        Task Disconnect();

        /// <summary>
        /// Method to check the state of the rogue connection service
        /// </summary>
        /// <returns>True if the rogue connection service is connected</returns>
        Task<bool> IsConnected();
    }
}
