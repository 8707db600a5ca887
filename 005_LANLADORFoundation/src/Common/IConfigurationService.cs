/*
 * Exposes read-only settings: boolean mode and transport switches, plus address, port, serial
 * number and socket name as strings.
 */
using System;

namespace LANLADOR.Foundation.Common
{
    public interface IConfigurationService
    {
        Boolean IsFoundation { get; }

        Boolean IsTcpEnabled { get; }

        Boolean IsLocalEnabled { get; }

        String IpAddress { get; }

        /// <summary>
        /// Port is text rather than a number, so callers must parse it.
        /// </summary>
        String Port { get; }

        String SerialNumber { get; }

        String SocketName { get; }
    }
}
