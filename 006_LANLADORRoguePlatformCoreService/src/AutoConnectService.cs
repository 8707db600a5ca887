using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Essentials;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Starts the connection monitor for the last-used device and records each newly connected
    /// device as the next default.
    /// </summary>
    public class AutoConnectService : IAutoConnectService
    {
        private const string TAG = "[AutoConnectService] ";

        public const string PREV_DEVICE_SERIAL_NUMBER_KEY = "last_rogue_device_serial_number";
        private const string DEFAULT_DEVICE_SERIAL_NUMBER = "default";

        private readonly IMessenger _messenger;
        private readonly IConfigurationService _config;
        private readonly IRogueConnectionMonitor _monitor;
        private readonly IConnectionParameterUtility _utility;
        private readonly IBluetoothConnectionService _bluetoothService;
        private readonly ITCPConnectionService _tcpService;
        private readonly ILocalConnectionService _localService;

        private bool _listening;
        private object _lock;

        public AutoConnectService(
          IMessenger messenger, IConfigurationService config,
          IRogueConnectionMonitor monitor, IConnectionParameterUtility utility,
          IBluetoothConnectionService bluetoothService, ITCPConnectionService tcpService,
          ILocalConnectionService localService
        )
        {
            _messenger = messenger;
            _config = config;
            _monitor = monitor;
            _utility = utility;
            _bluetoothService = bluetoothService;
            _tcpService = tcpService;
            _localService = localService;
            _listening = false;
            _lock = new object();
        }

        public Task<bool> Connect(string appId)
        {
            // The whole check-and-start runs under one lock, so two Connect calls cannot both
            // start the monitor.
            return Task.Run<bool>(() =>
            {
                lock (_lock)
                {
                    // Registered before any early return, so even a failed attempt begins tracking
                    // later connections.
                    ListenForConnectionChanges();

                    // Blocking on Result is acceptable here because this already runs on a pool
                    // thread.
                    if (_monitor.IsConnected().Result)
                    {
                        Log("Auto-Connect failed. This application is already connected to a rogue device.");
                        return false;
                    }
                    if (_monitor.IsRunning())
                    {
                        Log("Auto-Connect failed. The RogueConnectionMonitor is already running.");
                        return false;
                    }

                    IRogueConnectionService service = null;
                    string serial = "";
                    // On the device itself the serial comes from configuration and the transport
                    // is local or TCP; elsewhere Bluetooth is used with the remembered serial.
                    if (_config.IsFoundation)
                    {
                        serial = _config.SerialNumber;
                        if (_config.IsLocalEnabled)
                        {
                            service = _localService;
                        }
                        else
                        {
                            service = _tcpService;
                        }
                    }
                    else
                    {
                        serial = Preferences.Get(PREV_DEVICE_SERIAL_NUMBER_KEY, DEFAULT_DEVICE_SERIAL_NUMBER);
                        // The sentinel means no device has ever connected, so there is nothing to
                        // reconnect to.
                        if (serial == DEFAULT_DEVICE_SERIAL_NUMBER)
                        {
                            Log("Auto-Connect failed. This application has not been previously connected to a rogue device.");
                            return false;
                        }
                        service = _bluetoothService;
                    }

                    IRogueConnectionParams parameters = _utility.GetConnectionParameters(service, serial);
                    // Only TCP parameters carry the app id; other parameter types ignore it.
                    if (parameters is TCPConnectionParameters)
                    {
                        (parameters as TCPConnectionParameters).PackgeName = appId;
                    }
                    if (!_monitor.Start(service, parameters))
                    {
                        Log("Auto-Connect failed. Could not start the RogueConnectionMonitor.");
                        return false;
                    }

                    Log("Successfully started connection monitor. Serial = {0}, Service = {1}", serial, service.GetType().Name);
                    return true;
                }
            });
        }

        /// <summary>
        /// Runs at most once per instance, guarded by _listening, which is only touched under
        /// _lock, so the handler is never registered twice.
        /// </summary>
        private void ListenForConnectionChanges()
        {
            if (!_listening)
            {
                _messenger.Register<RogueConnectionChangedMessage>(this, (rogue) =>
                  {
                      // Only connect events update the stored serial; disconnects keep the last
                      // device as the default.
                      if (rogue.Connected)
                      {
                          Log("Changed default device to {0}", rogue.SerialNumber);
                          Preferences.Set(PREV_DEVICE_SERIAL_NUMBER_KEY, rogue.SerialNumber);
                      }
                  });
                _listening = true;
            }
        }

        private void Log(string format, params object[] args)
        {
            Logger.GetLogger().Log(TAG + format, args);
        }
    }
}
