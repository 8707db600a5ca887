/*
 * Android side of IBluetoothUtility. It lists bonded devices, resolves a device by name, opens
 * RFCOMM sockets, and pairs or unpairs through the discovery, pairing and unpair utilities it is
 * given. Devices and sockets cross the interface wrapped in AndroidBluetoothDevice and
 * AndroidBluetoothSocket, and ToAndroid turns a device back into the Android object. The two
 * timeouts are read on each call, so changing the properties affects later discoveries, pairings
 * and unpairings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Java.Util;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices.Android
{
    /// <summary>
    /// IBluetoothUtility on Android: paired devices from the adapter, discovery, pairing and
    /// unpairing through the three helper utilities, RFCOMM sockets to a device.
    /// </summary>
    public class AndroidBluetoothUtility : IBluetoothUtility
    {
        /// <summary>
        /// Both values are in milliseconds: 30 seconds for pairing and unpairing, 12 seconds for
        /// discovery.
        /// </summary>
        private const int DEFAULT_PAIRING_TIMEOUT_MS = 30000;
        private const int DEFAULT_DISCOVERY_TIMEOUT_MS = 12000;

        private readonly BluetoothAdapter _adapter;
        private readonly Context _context;
        private readonly AndroidBluetoothDiscoveryUtility _discovery;
        private readonly AndroidBluetoothPairingUtility _pairing;
        private readonly AndroidBluetoothUnpairUtility _unpair;

        public AndroidBluetoothUtility(BluetoothAdapter adapter, Context context,
            AndroidBluetoothDiscoveryUtility discovery, AndroidBluetoothPairingUtility pairing, AndroidBluetoothUnpairUtility unpair)
        {
            _adapter = adapter;
            _context = context;
            _discovery = discovery;
            _pairing = pairing;
            _unpair = unpair;
            PairingTimeoutMs = DEFAULT_PAIRING_TIMEOUT_MS;
            DiscoveryTimeoutMs = DEFAULT_DISCOVERY_TIMEOUT_MS;
        }

        public FoundationPlatforms SupportedPlatform
        {
            get { return FoundationPlatforms.Android; }
        }

        public List<IBluetoothDevice> PairedDevices
        {
            get
            {
                // With no adapter the result is an empty list rather than null.
                if (_adapter == null)
                    return new List<IBluetoothDevice>();
                // Builds a new list of new wrappers on each read.
                return _adapter.BondedDevices.Select(d => (IBluetoothDevice)new AndroidBluetoothDevice(d)).ToList();
            }
        }

        public int PairingTimeoutMs { get; set; }

        public int DiscoveryTimeoutMs { get; set; }

        public Task<bool> IsPaired(IBluetoothDevice device, CancellationTokenSource token)
        {
            // Answers at once from the bond state; the token is not used.
            return Task.FromResult(ToAndroid(device).BondState == Bond.Bonded);
        }

        public async Task<IBluetoothDevice> ResolveDeviceFromName(string name, CancellationTokenSource token)
        {
            // Bonded devices are tried first. Discovery runs only when no bonded device has the
            // name, and gives null when none shows within DiscoveryTimeoutMs.
            BluetoothDevice device = _adapter.BondedDevices.FirstOrDefault(d => d.Name == name);
            if (device == null)
            {
                device = await _discovery.Discover(_adapter, _context, name, DiscoveryTimeoutMs, token);
            }
            return device == null ? null : new AndroidBluetoothDevice(device);
        }

        public Task<IBluetoothSocket> OpenSocket(string uuid, IBluetoothDevice device, CancellationTokenSource token)
        {
            BluetoothDevice androidDevice = ToAndroid(device);
            // Connect blocks, so the work runs on a thread-pool thread.
            return Task.Run(() =>
            {
                // Discovery slows a connection down, so it is stopped first.
                _adapter.CancelDiscovery();
                BluetoothSocket socket = androidDevice.CreateRfcommSocketToServiceRecord(UUID.FromString(uuid));
                try
                {
                    socket.Connect();
                }
                catch (Java.IO.IOException ex)
                {
                    // A failed connect is logged and yields null rather than an exception.
                    Logger.GetLogger().Log("[AndroidBluetoothUtility] could not connect to {0}: {1}", androidDevice.Name, ex.Message);
                    socket.Close();
                    return null;
                }
                // The token is checked only after Connect returns. A cancelled request then closes
                // the new socket and yields null.
                if (token != null && token.IsCancellationRequested)
                {
                    socket.Close();
                    return null;
                }
                return (IBluetoothSocket)new AndroidBluetoothSocket(socket);
            });
        }

        public Task Pair(IBluetoothDevice device, CancellationTokenSource token)
        {
            return _pairing.Pair(_context, ToAndroid(device), PairingTimeoutMs, token);
        }

        public Task RemovePair(IBluetoothDevice device, CancellationTokenSource token)
        {
            // Unpairing uses the same timeout as pairing.
            return _unpair.Unpair(_context, ToAndroid(device), PairingTimeoutMs, token);
        }

        private BluetoothDevice ToAndroid(IBluetoothDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            var androidDevice = device as AndroidBluetoothDevice;
            if (androidDevice != null)
                return androidDevice.Device;
            // A device from another IBluetoothDevice implementation is matched to a bonded device
            // by name; an unbonded name throws ArgumentException.
            BluetoothDevice bonded = _adapter.BondedDevices.FirstOrDefault(d => d.Name == device.Name);
            if (bonded == null)
                throw new ArgumentException("Unknown Bluetooth device " + device.Name);
            return bonded;
        }
    }

    public class AndroidBluetoothDevice : IBluetoothDevice
    {
        public AndroidBluetoothDevice(BluetoothDevice device)
        {
            Device = device;
        }

        public BluetoothDevice Device { get; private set; }

        public string Name
        {
            // Read from the Android device on each access.
            get { return Device.Name; }
        }
    }

    public class AndroidBluetoothSocket : IBluetoothSocket
    {
        public AndroidBluetoothSocket(BluetoothSocket socket)
        {
            Socket = socket;
        }

        public BluetoothSocket Socket { get; private set; }

        public bool IsConnected
        {
            // Reports the live state of the Android socket.
            get { return Socket.IsConnected; }
        }

        public bool Close()
        {
            try
            {
                Socket.Close();
                return true;
            }
            catch (Java.IO.IOException)
            {
                // An IOException on close is reported as false instead of being thrown.
                return false;
            }
        }
    }
}
