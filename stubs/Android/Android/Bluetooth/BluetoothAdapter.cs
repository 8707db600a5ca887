// Stands in for Mono.Android's Android.Bluetooth.BluetoothAdapter. The devices in range, all bonded unless
// unpaired, come from the setting ANDROID_BLUETOOTH_DEVICES: "name=port" entries (or "name=host:port")
// separated by ';'. A device's RFCOMM socket is a TCP connection to that port on 127.0.0.1 (or the host given).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string DevicesSetting = "ANDROID_BLUETOOTH_DEVICES";
        public const string DefaultHost = "127.0.0.1";

        private static readonly BluetoothAdapter s_default = new BluetoothAdapter();
        private static readonly HashSet<string> s_unbonded = new HashSet<string>();
        private volatile bool _discovering;

        private BluetoothAdapter()
        {
        }

        /// <summary>This device's Bluetooth name: the host's machine name.</summary>
        public string Name
        {
            get { return System.Environment.MachineName; }
        }

        public static BluetoothAdapter DefaultAdapter
        {
            get { return s_default; }
        }

        public ICollection<BluetoothDevice> BondedDevices
        {
            get { return DevicesInRange().Where(d => d.BondState == Bond.Bonded).ToList(); }
        }

        /// <summary>Broadcasts DISCOVERY_STARTED, one FOUND per device in range, then DISCOVERY_FINISHED.</summary>
        public bool StartDiscovery()
        {
            if (_discovering)
                return true;
            _discovering = true;
            Task.Run(() =>
            {
                Context.Broadcast(new Intent(ActionDiscoveryStarted));
                foreach (BluetoothDevice device in DevicesInRange())
                {
                    if (!_discovering)
                        break;
                    Context.Broadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, device));
                }
                _discovering = false;
                Context.Broadcast(new Intent(ActionDiscoveryFinished));
            });
            return true;
        }

        public bool CancelDiscovery()
        {
            _discovering = false;
            return true;
        }

        internal static bool IsBonded(string address)
        {
            lock (s_unbonded)
            {
                return !s_unbonded.Contains(address);
            }
        }

        internal static void SetBonded(string address, bool bonded)
        {
            lock (s_unbonded)
            {
                if (bonded)
                    s_unbonded.Remove(address);
                else
                    s_unbonded.Add(address);
            }
        }

        /// <summary>Reads the setting anew on each call, so a change is seen at once.</summary>
        internal static List<BluetoothDevice> DevicesInRange()
        {
            var devices = new List<BluetoothDevice>();
            string setting = Environment.GetEnvironmentVariable(DevicesSetting);
            if (string.IsNullOrWhiteSpace(setting))
                return devices;

            foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = entry.LastIndexOf('=');
                if (equals <= 0)
                    throw new FormatException(DevicesSetting + ": expected name=port, got '" + entry + "'");
                string name = entry.Substring(0, equals).Trim();
                string endpoint = entry.Substring(equals + 1).Trim();
                string host = DefaultHost;
                int colon = endpoint.LastIndexOf(':');
                if (colon >= 0)
                {
                    host = endpoint.Substring(0, colon);
                    endpoint = endpoint.Substring(colon + 1);
                }
                int port = int.Parse(endpoint, CultureInfo.InvariantCulture);
                devices.Add(new BluetoothDevice(name, AddressOf(port), host, port));
            }
            return devices;
        }

        private static string AddressOf(int port)
        {
            return string.Format(CultureInfo.InvariantCulture, "02:00:00:00:{0:X2}:{1:X2}", (port >> 8) & 0xFF, port & 0xFF);
        }
    }

    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }
}
