/*
 * Lets the user pick Bluetooth or TCP for the Rogue connection monitor, then restarts the monitor
 * with that choice. The TCP flag, IP address and port start from IConfigurationService. Edits made
 * on the page stay in the view model and are read only by RestartMonitor. Initialize subscribes to
 * RogueConnectionChangedMessage and reads the monitor's current state into DeviceConnected;
 * Uninitialize must be called to drop that subscription. The picker's index reaches the view model
 * through SelectedIndexChanged, which sets the TCP flag and raises change notices for both
 * visibility properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// Chooses how the connection monitor reaches the Rogue (Bluetooth or TCP to the address and
    /// port on the page, which start from the configuration) and restarts the monitor with that
    /// choice.
    /// </summary>
    public class WirelessConfigViewModel : BaseViewModel, IWirelessConfigViewModel
    {
        /// <summary>
        /// These values are indices into Options, so their order must match it: index 0 is
        /// "Bluetooth" and index 1 is "TCP".
        /// </summary>
        public const int BluetoothOption = 0;
        public const int TcpOption = 1;
        public const string RemoteDebugAppPackage = "com.lanlador.remotedebug";

        private readonly IMessenger _messenger;
        private readonly IConfigurationService _config;
        private readonly IRogueConnectionMonitor _monitor;
        private readonly IConnectionParameterUtility _parameterUtility;
        private readonly IAppLauncherService _appLauncher;
        private bool _configureTcp;
        private bool _deviceConnected;

        public WirelessConfigViewModel(ILogger logger, INavigationService navigationService, IMessenger messenger, IConfigurationService config,
            IRogueConnectionMonitor monitor, IConnectionParameterUtility parameterUtility, IAppLauncherService appLauncher)
            : base(logger, navigationService)
        {
            _messenger = messenger;
            _config = config;
            _monitor = monitor;
            _parameterUtility = parameterUtility;
            _appLauncher = appLauncher;

            Options = new ObservableCollection<string> { "Bluetooth", "TCP" };
            _configureTcp = config.IsTcpEnabled;
            IpAddress = config.IpAddress;
            Port = config.Port;
            RestartMonitorCommand = new Command(async () => await RestartMonitor());
            LaunchRemoteDebugAppCommand = new Command(LaunchRemoteDebugApp);
            // Any index other than TcpOption counts as Bluetooth, including -1 for no selection.
            SelectedIndexChanged = index => ConfigureTcpChosen(index == TcpOption);
        }

        public ObservableCollection<string> Options { get; }

        /// <summary>
        /// Computed from the same flag as ConfigureTcp, so exactly one of the two is true at any
        /// time.
        /// </summary>
        public bool ConfigureBluetooth => !_configureTcp;

        public bool ConfigureTcp => _configureTcp;

        public bool DeviceConnected
        {
            get { return _deviceConnected; }
            private set
            {
                // Notifies only on a real change, so repeated messages with the same state don't
                // refresh the view.
                if (_deviceConnected == value) return;
                _deviceConnected = value;
                OnPropertyChanged();
            }
        }

        public string IpAddress { get; set; }

        /// <summary>
        /// Kept as the entry's text and parsed with the invariant culture in RestartMonitor. A
        /// value that is not a whole number makes the restart fail and return false.
        /// </summary>
        public string Port { get; set; }

        public ICommand RestartMonitorCommand { get; }

        public ICommand LaunchRemoteDebugAppCommand { get; }

        public Action<int> SelectedIndexChanged { get; }

        public async Task Initialize()
        {
            // Registering before the query means connection changes after this point still update
            // DeviceConnected.
            _messenger.Register<RogueConnectionChangedMessage>(this, m => DeviceConnected = m.Connected);
            // A monitor that is not running counts as disconnected, and IsConnected is then not
            // awaited.
            DeviceConnected = _monitor.IsRunning() && await _monitor.IsConnected();
        }

        public Task Uninitialize()
        {
            // Pairs with Initialize; without it the messenger keeps delivering connection changes
            // to this instance.
            _messenger.Unregister<RogueConnectionChangedMessage>(this);
            return Task.CompletedTask;
        }

        private void ConfigureTcpChosen(bool tcp)
        {
            if (_configureTcp == tcp) return;
            _configureTcp = tcp;
            // Both notices are needed because ConfigureBluetooth has no field of its own and is
            // computed from the same flag.
            OnPropertyChanged(nameof(ConfigureTcp));
            OnPropertyChanged(nameof(ConfigureBluetooth));
        }

        /// <summary>
        /// Stops the monitor and starts it again over the chosen connection service; false when
        /// that service is not registered or the monitor does not start.
        /// </summary>
        public async Task<bool> RestartMonitor()
        {
            try
            {
                if (_monitor.IsRunning())
                    await _monitor.Stop();

                IRogueConnectionService service = _configureTcp
                    ? (IRogueConnectionService)ServiceLocator.Current.GetInstance<ITCPConnectionService>()
                    : ServiceLocator.Current.GetInstance<IBluetoothConnectionService>();
                // The Rogue is named as auto-connect names it: by the configuration on a Foundation
                // device, else as the one this app last connected to.
                var serialNumber = _config.IsFoundation ? _config.SerialNumber : Preferences.Get(AutoConnectService.PREV_DEVICE_SERIAL_NUMBER_KEY, _config.SerialNumber);
                // TCP takes its parameters straight from the page, so a Port of "5000" gives port
                // 5000. Bluetooth asks IConnectionParameterUtility for the chosen service's
                // parameters for that serial number.
                var parameters = _configureTcp
                    ? new TCPConnectionParameters { Name = serialNumber, IpAddress = IpAddress, Port = int.Parse(Port, CultureInfo.InvariantCulture) }
                    : _parameterUtility.GetConnectionParameters(service, serialNumber);
                // Start's result becomes the method's result. An exception from any step above,
                // including a failed Port parse, is logged and turned into false.
                return _monitor.Start(service, parameters);
            }
            catch (Exception e)
            {
                Logger.Exception("WirelessConfigViewModel: restart of the connection monitor failed", e);
                return false;
            }
        }

        private void LaunchRemoteDebugApp()
        {
            // When the package can't be launched, the tap only logs a warning and nothing is shown
            // to the user.
            if (_appLauncher.CanLaunch(RemoteDebugAppPackage))
                _appLauncher.LaunchApplication(RemoteDebugAppPackage);
            else
                Logger.Warning($"WirelessConfigViewModel: {RemoteDebugAppPackage} is not installed");
        }
    }
}
