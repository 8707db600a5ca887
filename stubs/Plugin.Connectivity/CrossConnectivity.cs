// Stands in for Xam.Plugin.Connectivity's Plugin.Connectivity.CrossConnectivity: reports whether this
// machine has a network interface up, and raises ConnectivityChanged when that changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly Lazy<IConnectivity> implementation = new Lazy<IConnectivity>(() => new MachineConnectivity());

        public static IConnectivity Current => implementation.Value;
    }

    public class MachineConnectivity : IConnectivity
    {
        public MachineConnectivity()
        {
            NetworkChange.NetworkAvailabilityChanged += OnAvailabilityChanged;
        }

        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        public IEnumerable<ConnectionType> ConnectionTypes => Up().Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionType.WiFi
            : n.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? ConnectionType.Desktop : ConnectionType.Other).ToList();

        public IEnumerable<UInt64> Bandwidths => Up().Select(n => (UInt64)Math.Max(0, n.Speed)).ToList();

        static IEnumerable<NetworkInterface> Up() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        public event ConnectivityChangedEventHandler ConnectivityChanged;

        void OnAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.IsAvailable });
        }

        public void Dispose()
        {
            NetworkChange.NetworkAvailabilityChanged -= OnAvailabilityChanged;
        }
    }
}
