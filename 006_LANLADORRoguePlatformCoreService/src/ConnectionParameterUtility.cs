using System;
using System.Globalization;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Builds the parameters each kind of connection service takes; the TCP address and the local
    /// socket name come from the configuration.
    /// </summary>
    public class ConnectionParameterUtility : IConnectionParameterUtility
    {
        private readonly IConfigurationService _config;

        public ConnectionParameterUtility(IConfigurationService config)
        {
            _config = config;
        }

        public IRogueConnectionParams GetConnectionParameters(IRogueConnectionService connectionService, string name)
        {
            if (connectionService is ILocalConnectionService)
            {
                var local = new LocalConnectionParameters() { Name = name };
                if (!string.IsNullOrEmpty(_config.SocketName))
                {
                    local.SocketName = _config.SocketName;
                }
                return local;
            }

            if (connectionService is ITCPConnectionService)
            {
                return new TCPConnectionParameters()
                {
                    Name = name,
                    IpAddress = _config.IpAddress,
                    Port = int.Parse(_config.Port, CultureInfo.InvariantCulture)
                };
            }

            if (connectionService is IBluetoothConnectionService)
            {
                return new BluetoothConnectionParameters() { Name = name };
            }

            throw new ArgumentException("Unknown connection service " + (connectionService == null ? "null" : connectionService.GetType().Name));
        }
    }
}
