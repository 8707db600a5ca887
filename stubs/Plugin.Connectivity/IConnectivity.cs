// Stands in for Xam.Plugin.Connectivity's Plugin.Connectivity.Abstractions.IConnectivity (the members the project calls).
using System;
using System.Collections.Generic;

namespace Plugin.Connectivity.Abstractions
{
    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Wimax,
        Other,
        Bluetooth
    }

    public interface IConnectivity : IDisposable
    {
        bool IsConnected { get; }

        IEnumerable<ConnectionType> ConnectionTypes { get; }

        /// <summary>Speeds of the connections that are up, in bits per second.</summary>
        IEnumerable<UInt64> Bandwidths { get; }

        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}
