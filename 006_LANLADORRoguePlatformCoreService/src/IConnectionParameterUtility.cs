namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a cross platform object used to resolve connection parameters
    /// </summary>
    public interface IConnectionParameterUtility
    {
        /// <summary>
        /// Method used to determine and construct connection parameters from a connection service and name
        /// </summary>
        /// <param name="connectionService">Connection service to get the connection params based on</param>
        /// <param name="name">Name of the connection service parameters to use</param>
        /// <returns>IRogueConnectionParams object constructed from the connection service and name</returns>
        IRogueConnectionParams GetConnectionParameters(IRogueConnectionService connectionService, string name);
    }
}
