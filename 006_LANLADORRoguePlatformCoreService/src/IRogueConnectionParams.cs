namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining rogue connection service parameters
    /// </summary>
    public interface IRogueConnectionParams
    {
        /// <summary>
        /// Contains the IRogueConnectionServices connection name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Contains if the connection parameter should override the connection time
        /// </summary>
        bool OverrideTotalConnectionTimeout { get; set; }

        /// <summary>
        /// Contains the override total connection time value in milliseconds
        /// </summary>
        int TotalConnectionTimeoutMs { get; set; }
    }
}
