using System.Threading.Tasks;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a service that is attempting to connect a unit to a network
    /// </summary>
    public interface IAutoConnectService
    {
        /// <summary>
        /// Call to initiate the network connection to an application
        /// </summary>
        /// <param name="appId">AppId of the application to auto connect to</param>
        /// <returns>true if the network connection to the application is successful</returns>
        Task<bool> Connect(string appId);
    }
}
