/*
 * Drives a page that connects the app to a Bluetooth device by one of two routes. Scanning a QR
 * code takes the text before the first comma as the device name, pairs with up to three tries,
 * then starts the connection monitor. A ConnectToPairedDeviceMessage from the already-paired page
 * skips pairing, starts the monitor and waits briefly for a RogueConnectionChangedMessage
 * reporting a connection. Both routes share one spinner dialog and one monitor parameter object,
 * stop a running monitor first, and end in a success toast with a step back or in an error dialog.
 * Activation decides whether the already-paired link is offered.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.Views.XamarinForms.Messages;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.RoguePlatform.CoreServices;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;
using LANLADOR.AppShell.Kernel.AppCore.Resources;

namespace LANLADOR.AppShell.ViewModels
{
    public class RogueConnectViewModel : BaseViewModel, IRogueConnectViewModel
    {
        private const int DEFAULT_ERROR_DISPLAY_TIME_MS = 2000;
        /// <summary>
        /// ConnectNoPair waits this many milliseconds for a connected report after starting the
        /// monitor before it gives up.
        /// </summary>
        private const int DEFAULT_CONNECT_NO_PAIR_TIMEOUT = 3000;
        /// <summary>
        /// Timeout in milliseconds (120000, two minutes) passed to each Connect call that
        /// AttemptToPair makes.
        /// </summary>
        private const int DEFAULT_CONNECT_TIMEOUT = 120000;
        /// <summary>
        /// Number of Connect attempts AttemptToPair makes before it reports failure.
        /// </summary>
        private const int DEFAULT_CONNECT_RETRY = 3;

        private readonly IQRScannerService _scanner;
        private readonly IProgressDialogService _progress;
        private readonly IErrorDialogService _error;
        private readonly IRogueConnectionMonitor _monitor;
        private readonly IBluetoothConnectionService _bluetoothService;
        /// <summary>
        /// Settings for the QR route with Pair and ForceRepair on; Name is overwritten before each
        /// attempt.
        /// </summary>
        private readonly BluetoothConnectionParameters _pairingParameters;
        /// <summary>
        /// Monitor settings with pairing off, shared by both connect routes. Each route sets Name
        /// just before starting the monitor, so the most recent caller's name is the one in use.
        /// </summary>
        private readonly BluetoothConnectionParameters _monitorParameters;
        private readonly ILocalizeService<Translations> _localize;
        private readonly IToastNotificationService _notification;
        /// <summary>
        /// A single spinner dialog is created once in the constructor and reused by every
        /// connection attempt; both the success and the error paths cancel it.
        /// </summary>
        private IProgressDialogViewModel _progressVm;
        private readonly IMessenger _messenger;
        private readonly IBluetoothUtility _bluetoothUtility;

        ILogger IBaseViewModel.Logger
        {
            get { return Logger; }
        }

        INavigationService IBaseViewModel.NavigationService
        {
            get { return NavigationService; }
        }

        public RogueConnectViewModel(
            ILogger logger,
            IQRScannerService scanner,
            IProgressDialogService progress,
            IErrorDialogService error,
            IRogueConnectionMonitor monitor,
            IBluetoothConnectionService connection,
            ILocalizeService<Translations> localize,
            IToastNotificationService notification,
            INavigationService navigation,
            IMessenger messenger,
            IBluetoothUtility bluetoothUtility)
            : base(logger, navigation)
        {
            _messenger = messenger;
            _scanner = scanner;
            _progress = progress;
            _error = error;
            _monitor = monitor;
            _bluetoothService = connection;
            _localize = localize;
            _notification = notification;
            _bluetoothUtility = bluetoothUtility;
            UserMessage = _localize.GetString("Text_Connect_Directions");
            ScanButtonText = _localize.GetString("Text_Scan_To_Connect");
            ImageSource = "bluetooth_button_carrier.png";

            _progressVm = _progress.GetProgressDialog(ProgressMeterType.Spinner);

            // The command does not await the handler. The continuation only logs, and it runs
            // whether the handler finished normally or threw.
            ScanToConnectCommand = new Command(() =>
            {
                var task = ScanToConnectHandler();
                task.ContinueWith(t =>
                {
                    Logger.Debug("Completed can to connect");
                });
            });

            AlreadyPairedCommand = new Command(AlreadyPairedHandler);

            _pairingParameters = new BluetoothConnectionParameters() { ForceRepair = true, Pair = true };
            _monitorParameters = new BluetoothConnectionParameters() { ForceRepair = false, Pair = false };
            _monitor.LogStateTransitions = true;
            // The already-paired page sends its choice as it closes, before this page is active
            // again, so the request is taken whenever it comes; registered once, one request starts
            // one connection.
            _messenger.Register<ConnectToPairedDeviceMessage>(this, async (obj) =>
            {
                await ConnectNoPair(obj.DeviceName);
            });
        }

        /// <summary>
        /// Shows the already-paired link when a bonded device has a serial number for a name.
        /// </summary>
        public void OnActivated()
        {
            // The bonded devices are searched for one whose name passes the serial number check;
            // the first match is enough.
            var showAlreadyPaired = false;
            try
            {
                if (_bluetoothUtility?.PairedDevices != null)
                {
                    if (_bluetoothUtility?.PairedDevices.Count > 0)
                    {
                        foreach (var device in _bluetoothUtility.PairedDevices)
                        {
                            if (SerialNumberUtility.IsValidSerialNumber(device.Name))
                            {
                                showAlreadyPaired = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while reading the device list is logged, and the flag keeps what was
                // found before it, which is false unless a match had already been reached.
                Logger.Debug($"Error: {ex}");
            }
            // Only a change is announced: listeners get a RogueCarrierConnectedMessage with the
            // new value, so repeated activations with the same devices send nothing.
            if (this.ShowAlreadyPaired != showAlreadyPaired)
            {
                ShowAlreadyPaired = showAlreadyPaired;
                _messenger.Send(new RogueCarrierConnectedMessage(ShowAlreadyPaired));
                OnPropertyChanged(nameof(ShowAlreadyPaired));
            }
        }

        public void OnDeactivated()
        {
        }

        private bool _showAlreadyPaired;
        public bool ShowAlreadyPaired
        {
            get
            {
                return _showAlreadyPaired;
            }
            set
            {
                if (_showAlreadyPaired == value)
                {
                    return;
                }
                _showAlreadyPaired = value;
                OnPropertyChanged(nameof(ShowAlreadyPaired));
            }
        }


        private string _userMessage;
        public string UserMessage
        {
            get { return _userMessage; }
            set
            {
                // Comparison ignores case under the current culture, so a new text differing only
                // in case, such as "Scan" after "SCAN", is not stored and raises nothing.
                // ScanButtonText and ImageSource work the same way.
                if (string.Equals(_userMessage, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
                _userMessage = value;
                OnPropertyChanged(nameof(UserMessage));
            }
        }

        private string _scanButtonText;
        public string ScanButtonText
        {
            get { return _scanButtonText; }
            set
            {
                if (string.Equals(_scanButtonText, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
                _scanButtonText = value;
                OnPropertyChanged(nameof(ScanButtonText));
            }
        }

        private string _imageSource;
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (string.Equals(_imageSource, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
                _imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        private ICommand _scanToConnectCommand;
        public ICommand ScanToConnectCommand
        {
            get
            {
                return this._scanToConnectCommand;
            }
            set
            {
                if (Equals(_scanToConnectCommand, value))
                {
                    return;
                }
                _scanToConnectCommand = value;
                OnPropertyChanged(nameof(ScanToConnectCommand));
            }
        }
        
        private ICommand _alreadyPairedCommand;
        public ICommand AlreadyPairedCommand
        {
            get
            {
                return this._alreadyPairedCommand;
            }
            set
            {
                if (Equals(_alreadyPairedCommand, value))
                {
                    return;
                }
                _alreadyPairedCommand = value;
                OnPropertyChanged(nameof(AlreadyPairedCommand));
            }
        }

        /// <summary>
        /// Opens the already-paired page; the device chosen there comes back through the
        /// ConnectToPairedDeviceMessage handler registered in the constructor.
        /// </summary>
        private void AlreadyPairedHandler()
        {
            Logger.Debug("Already paired pressed");
            this.NavigationService.NavigateTo(PageKey.AlreadyPairedPage, true);
        }

        private async Task ScanToConnectHandler()
        {
            // The three strings are the scanner's directions, its progress text and its cancel
            // label; the returned text is parsed for a device name below.
            var result = await _scanner.ScanQRCode(_localize.GetString("Text_Scan_Directions"), _localize.GetString("Text_Scaning_QR"), _localize.GetString("Text_Cancel"));
            
            Logger.Debug($"{this.GetType()}.ScanToConnectHandler scanned={result}");
            var name = GetName(result);
            Logger.Debug($"{this.GetType()}.ScanToConnectHandler name={name}");
            // A null or empty name, as from an empty or unparsable code, ends the handler before
            // any dialog is shown.
            if (string.IsNullOrEmpty(name))
            {
                Logger.Debug($"{this.GetType()}.ScanToConnectHandler exiting no name.");
                return;
            }

            Logger.Debug($"{this.GetType()}.ScanToConnectHandler About to show the dialog.");
            await _progressVm.ShowDialog(this._localize.GetString("Text_Connecting"), string.Format(_localize.GetString("Text_Connecting_Please_Wait"), name));
            // A running monitor is stopped before pairing; ConnectNoPair opens with the same step.
            if (_monitor.IsRunning())
            {
                var res = await _monitor.Stop();
                if (!res)
                {
                    ShowConnectionError();
                }
            }
            
            Logger.Debug($"{this.GetType()}.ScanToConnectHandler About to AttemptToPair");
            // AttemptToPair returns true on failure, not on success.
            var failed = await AttemptToPair(name);
            if (failed)
            {
                Logger.Error($"Failed to connect.");
                ShowConnectionError();
                return;
            }

            // Pairing succeeded, so the monitor is started for the same name with pairing off;
            // Start reports its result synchronously as a bool.
            _monitorParameters.Name = name;
            var success = _monitor.Start(_bluetoothService, _monitorParameters);
            if (!success)
            {
                Logger.Debug($"{this.GetType()}.ScanToConnectHandler BT connection failed");
                ShowConnectionError();
                return;
            }

            Logger.Debug($"{this.GetType()}.ScanToConnectHandler About to ShowConnectionSuccess");
            ShowConnectionSuccess(name);
        }

        /// <summary>
        /// Connects to an already bonded device without pairing. After starting the monitor, it
        /// waits up to DEFAULT_CONNECT_NO_PAIR_TIMEOUT for a connection report.
        /// </summary>
        private async Task ConnectNoPair(string name)
        {
            await _progressVm.ShowDialog(this._localize.GetString("Text_Connecting"), string.Format(_localize.GetString("Text_Connecting_Please_Wait"), name));
            if (_monitor.IsRunning())
            {
                var res = await _monitor.Stop();
                if (!res)
                {
                    ShowConnectionError();
                }
            }

            _monitorParameters.Name = name;
            var success = _monitor.Start(_bluetoothService, _monitorParameters);
            if (!success)
            {
                ShowConnectionError();
                return;
            }

            // The event is set by the first RogueConnectionChangedMessage whose Connected is true;
            // reports of a disconnection are ignored.
            var connectedEvent = new ManualResetEventSlim();
            _messenger.Register<RogueConnectionChangedMessage>(this, (obj) =>
            {
                Logger.Debug($"RogueConnectViewModel: Connection changed message");
                if (obj.Connected)
                {
                    connectedEvent.Set();
                }
            });

            // Connection can take a few seconds: make it async
            bool connected = await Task.Run<bool>(() => {
                // Wait returns false if 3000 ms pass without a connected report, and the code
                // below treats that as failure.
                return connectedEvent.Wait(DEFAULT_CONNECT_NO_PAIR_TIMEOUT);
            });
            
            if (!connected)
            {
                // On timeout, the monitor that was just started is stopped again before the error
                // is shown.
                await _monitor.Stop();
                ShowConnectionError();
                _messenger.Unregister<RogueConnectionChangedMessage>(this);
                return;
            }            

            // Both exits remove the connection-changed handler, so a later call registers a fresh
            // one. Unregistering by this message type leaves the constructor's
            // ConnectToPairedDeviceMessage registration in place.
            _messenger.Unregister<RogueConnectionChangedMessage>(this);
            ShowConnectionSuccess(name);
        }

        /// <summary>
        /// Returns true when pairing failed. Each try builds a fresh CancellationTokenSource. A
        /// normal return from Connect counts as success and breaks the loop, while a thrown
        /// exception is logged and the next try starts. For example, if try 0 throws and try 1
        /// returns, the result is false; if all three throw, it is true.
        /// </summary>
        private async Task<bool> AttemptToPair(string name)
        {
            var failed = false;
            for (int i = 0; i < DEFAULT_CONNECT_RETRY; i++)
            {
                try
                {
                    this._pairingParameters.Name = name;
                    var cancellationToken = new CancellationTokenSource();
                    await this._bluetoothService.Connect(DEFAULT_CONNECT_TIMEOUT, cancellationToken, this._pairingParameters);
                    failed = false;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Connect attempt {i} failed. {ex}");
                    failed = true;
                    continue;
                }
                break;
            }

            return failed;
        }

        /// <summary>
        /// Closes the spinner, shows a toast naming the device and navigates back from this page.
        /// </summary>
        private void ShowConnectionSuccess(string name)
        {
            this._progressVm.Cancel();
            this._notification.Notify(string.Format(this._localize.GetString("Text_Successfully_Connected"), name));
            this.NavigationService.GoBack(true);
        }

        /// <summary>
        /// Closes the spinner and shows an error dialog with the manual pairing text; the page
        /// stays open.
        /// </summary>
        private void ShowConnectionError()
        {
            this._progressVm.Cancel();
            this._error.ShowDialog(this._localize.GetString("Text_Error"), this._localize.GetString("Text_Manual_Pair"), this._localize.GetString("Text_Ok"));
        }

        /// <summary>
        /// Takes the field before the first comma: "ABC123,xyz" gives "ABC123", and text with no
        /// comma comes back whole. A null input throws inside the try, is logged and gives null.
        /// </summary>
        private string GetName(string qrValue)
        {
            try
            {
                var fields = qrValue.Split(',');
                return fields[0];
            }
            catch (Exception ex)
            {
                Logger.Debug($"Invalid QR Code String: {qrValue} : {ex}");
            }

            return null;
        }

        /// <summary>
        /// The paired-device check runs each time the page initializes.
        /// </summary>
        public Task Initialize()
        {
            OnActivated();
            return Extensions.CompletedTask;
        }

        public Task Uninitialize()
        {
            OnDeactivated();
            return Extensions.CompletedTask;
        }
    }
}
