namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Address of the Foundation's TCP port, and the package name of the app that connects.
    /// </summary>
    public class TCPConnectionParameters : IRogueConnectionParams
    {
        public const string DEFAULT_IP_ADDRESS = "127.0.0.1";
        public const int DEFAULT_PORT = 1234;

        public TCPConnectionParameters()
        {
            IpAddress = DEFAULT_IP_ADDRESS;
            Port = DEFAULT_PORT;
        }

        public string IpAddress { get; set; }
        public int Port { get; set; }
        public string PackgeName { get; set; }
        public string Name { get; set; }
        public bool OverrideTotalConnectionTimeout { get; set; }
        public int TotalConnectionTimeoutMs { get; set; }
    }
}
