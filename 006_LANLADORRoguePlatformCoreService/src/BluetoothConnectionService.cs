using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Finds the device by its Bluetooth name, pairs with it when the parameters ask to, opens a
    /// socket to it and builds a data link over the socket. One connect or disconnect operation
    /// runs at a time.
    /// </summary>
    public class BluetoothConnectionService : IBluetoothConnectionService
    {
        public const string HINT = "bluetooth";

        private readonly IBluetoothUtility _utility;
        private readonly IDataLinkCreator _datalinkCreator;
        private readonly object _lock;

        private volatile bool _working;
        private IBluetoothSocket _socket;

        public BluetoothConnectionService(IBluetoothUtility utility, IDataLinkCreator creator)
        {
            _working = false;
            _lock = new object();

            _utility = utility;
            _datalinkCreator = creator;
        }

        public string Hint
        {
            get { return HINT; }
        }

        public FoundationPlatforms SupportedPlatform
        {
            get { return _utility.SupportedPlatform; }
        }

        public Task Connect(int msTimeout, CancellationTokenSource token, IRogueConnectionParams parameters)
        {
            BluetoothConnectionParameters btParameters = parameters as BluetoothConnectionParameters;
            if (btParameters == null)
                throw new ArgumentException("parameters must be of type BluetoothConnectionParameters");
            if (string.IsNullOrEmpty(btParameters.Name))
                throw new ArgumentException("parameters must name the device");

            lock (_lock)
            {
                if (_socket != null && _socket.IsConnected)
                    throw new InvalidOperationException("The service is already connected to a device.");
                if (_working)
                    throw new InvalidOperationException("Operation in progress");
                _working = true;
            }

            return Task.Run(async () =>
                {
                    try
                    {
                        // The whole attempt is bounded by msTimeout; the caller's token is left as it is.
                        using (var attempt = CancellationTokenSource.CreateLinkedTokenSource(token == null ? CancellationToken.None : token.Token))
                        {
                            if (msTimeout > 0)
                                attempt.CancelAfter(msTimeout);

                            var device = await _utility.ResolveDeviceFromName(btParameters.Name, attempt);
                            if (device == null)
                                throw new IOException("No Bluetooth device named " + btParameters.Name);

                            var paired = await _utility.IsPaired(device, attempt);
                            if (paired && btParameters.ForceRepair)
                            {
                                await _utility.RemovePair(device, attempt);
                                paired = false;
                            }
                            if (!paired && btParameters.Pair)
                            {
                                await _utility.Pair(device, attempt);
                                paired = await _utility.IsPaired(device, attempt);
                            }
                            if (!paired)
                                throw new IOException("The device " + btParameters.Name + " is not paired");

                            attempt.Token.ThrowIfCancellationRequested();

                            // A socket left from a lost link is closed before it is replaced.
                            if (_socket != null)
                                _socket.Close();

                            _socket = await _utility.OpenSocket(btParameters.Uuid, device, attempt);
                            if (_socket == null || !_socket.IsConnected)
                                throw new IOException("Could not open a socket to " + btParameters.Name);

                            _datalinkCreator.CreateDataLink(new object[] { _socket, device.Name });
                        }
                    }
                    finally
                    {
                        _working = false;
                    }
                });
        }

        public Task Disconnect()
        {
            lock (_lock)
            {
                if (_socket == null)
                    throw new InvalidOperationException("Not connected");

                if (_working)
                    throw new InvalidOperationException("Operation in progress");
                _working = true;
            }

            return Task.Run(() =>
                {
                    try
                    {
                        _socket.Close();
                    }
                    finally
                    {
                        _working = false;
                    }
                });
        }

        public Task<bool> IsConnected()
        {
            return Task.FromResult(_socket != null && _socket.IsConnected);
        }
    }
}
