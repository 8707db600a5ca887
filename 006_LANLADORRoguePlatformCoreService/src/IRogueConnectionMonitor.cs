using System.Threading.Tasks;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a utility for monitoring the state of a rogue connection service
    /// </summary>
    public interface IRogueConnectionMonitor
    {
        /// <summary>
        /// Contains the time in milliseconds between connection checks
        /// </summary>
        int TimeBetweenChecksMs { get; set; }

        /// <summary>
        /// Contains the state of the logging connection change functionality
        /// </summary>
        bool LogStateTransitions { get; set; }

        /// <summary>
        /// Method to start the connection monitor functionality
        /// </summary>
        /// <param name="service">Rogue connection service to monitor</param>
        /// <param name="connectionParams">Rogue connection parameters to monitor with</param>
        /// <returns>True if the connection monitor was started successfully</returns>
        bool Start(IRogueConnectionService service, IRogueConnectionParams connectionParams);

        /// <summary>
        /// Method to stop the connection monitor functionality
        /// </summary>
        /// <returns>True if the connection monitor was stopped successfully</returns>
        Task<bool> Stop();

        /// <summary>
        /// Method used to determine if a rogue connection service is connected
        /// </summary>
        /// <returns>True if the rogue connection service is connected</returns>
        Task<bool> IsConnected();

        /// <summary>
        /// Method used to determine if a rogue connection monitor is running
        /// </summary>
        /// <returns>True if the rogue connection monitor is running</returns>
        bool IsRunning();
    }
}
