/*
 * View model for a screen that connects the app to a rogue device by scanning a QR code.
 * ScanToConnect takes the device name from the scanned text, stops the connection monitor if it is
 * running, makes up to three pairing connect attempts, saves the device to preferences, and then
 * restarts the monitor with non-pairing parameters. Each path through it ends in
 * StopConnectingSuccess or StopConnectingFailed, which set the dialog and error flags the view
 * binds to. RogueConnectionChangedMessage broadcasts keep UserMessage in step with the connection
 * state. Init loads CurrentRogue and Pause hides any shown error.
 */
using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Services;
using Gemini.Shared;

namespace Gemini.ViewModels
{
    public class RogueSelectViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared status view model; a successful connect writes the device serial number into its
        /// FoundationDevice.
        /// </summary>
        private readonly ConnectionStatusViewModel _connectionStatusViewModel;

        private IRogueDeviceSupportService _rogueDeviceSupport;
        private readonly IQRCodeScannerService _qrCodeScannerService;
        private readonly IPreferencesService _preferences;
        private readonly IBluetoothConnectionService _connectionService;
        private readonly IRogueConnectionMonitor _monitor;
        /// <summary>
        /// Pairing forces a re-pair. These two parameter objects are reused across scans, and
        /// ScanToConnect overwrites their Name before each use.
        /// </summary>
        private readonly BluetoothConnectionParameters _pairingParameters;
        /// <summary>
        /// The monitor reconnects to the same name without pairing or forcing a re-pair.
        /// </summary>
        private readonly BluetoothConnectionParameters _monitorParameters;

        private IMessenger _messenger;

        public event EventHandler NavigateToPairingScreenEvent;

        private bool _lookingForRogueConnection;
        public bool LookingForRogueConnection
        {
            get { return _lookingForRogueConnection; }
            set
            {
                // Like the other setters here, this returns early on an unchanged value, so
                // bindings get no PropertyChanged for a no-op assignment.
                if (_lookingForRogueConnection == value) return;

                _lookingForRogueConnection = value;
                RaisePropertyChanged("LookingForRogueConnection");
            }
        }

        private bool _autoRogueConnectionScreenVisible;
        public bool AutoRogueConnectionScreenVisible
        {
            get { return _autoRogueConnectionScreenVisible; }
            set
            {
                if (_autoRogueConnectionScreenVisible == value) return;

                _autoRogueConnectionScreenVisible = value;
                RaisePropertyChanged("AutoRogueConnectionScreenVisible");
            }
        }

        private const int DEFAULT_ERROR_DISPLAY_TIME_MS = 2000;

        #region Constructors
        public RogueSelectViewModel(IQRCodeScannerService qrService, IRogueDeviceSupportService rogueDeviceService,
            IPreferencesService preferencesService, ConnectionStatusViewModel connectionStatus,
            IBluetoothConnectionService connectionService, IRogueConnectionMonitor monitor, IMessenger messenger)
        {
            _connectionStatusViewModel = connectionStatus;
            _qrCodeScannerService = qrService;
            _rogueDeviceSupport = rogueDeviceService;
            _preferences = preferencesService;
            _connectionService = connectionService;
            _monitor = monitor;
            _messenger = messenger;
            // The handler is registered against this instance, so connection-state broadcasts
            // reach RogueConnectionChanged for as long as the registration lasts.
            _messenger.Register<RogueConnectionChangedMessage>(this, RogueConnectionChanged);

            ScanToConnectCommand = new RelayCommand(ScanToConnect);
            PairedRogues = new List<RogueDevice>();
            OkToDisplayHardwareSuccess = true;
            DisplayConnectingDialog = false;
            DisplayConnectError = false;
            _pairingParameters = new BluetoothConnectionParameters()
            {
                ForceRepair = true,
                Pair = true
            };
            _monitorParameters = new BluetoothConnectionParameters()
            {
                ForceRepair = false,
                Pair = false
            };
            // Turns off the monitor's logging of state transitions.
            _monitor.LogStateTransitions = false;

            // The message starts empty when a device is already connected and shows the localized
            // waiting text otherwise; RogueConnectionChanged keeps it current after that.
            UserMessage = _rogueDeviceSupport.IsDeviceConnected ? "" : Android.App.Application.Context.Resources.GetString(Resource.String.waiting_for_rogue_connection);
        }
        #endregion Constructors

        /// <summary>
        /// A connect message clears the text and the LookingForRogueConnection flag, and a
        /// disconnect message restores the waiting text. Nothing here sets the flag to true.
        /// </summary>
        private void RogueConnectionChanged(RogueConnectionChangedMessage message)
        {
            if (message.Connected)
            {
                UserMessage = "";
                if (LookingForRogueConnection)
                {
                    LookingForRogueConnection = false;
                }
            }
            else
            {
                UserMessage = Android.App.Application.Context.Resources.GetString(Resource.String.waiting_for_rogue_connection);
            }
        }

        private bool _okToDisplayHardwareSuccess;
        public bool OkToDisplayHardwareSuccess
        {
            get { return _okToDisplayHardwareSuccess; }
            set
            {
                if (_okToDisplayHardwareSuccess == value) return;

                _okToDisplayHardwareSuccess = value;
                RaisePropertyChanged("OkToDisplayHardwareSuccess");
            }
        }

        private RogueDevice _currentRogue;
        public RogueDevice CurrentRogue
        {
            get { return _currentRogue; }
            set
            {
                // The static Equals handles null on either side; it calls RogueDevice's own Equals
                // only when both values are non-null.
                if (Equals(_currentRogue, value)) return;

                _currentRogue = value;
                RaisePropertyChanged("CurrentRogue");
            }
        }

        private bool _displayConnectingDialog;
        public bool DisplayConnectingDialog
        {
            get { return _displayConnectingDialog; }
            set
            {
                if (_displayConnectingDialog == value) return;

                _displayConnectingDialog = value;
                RaisePropertyChanged("DisplayConnectingDialog");
            }
        }

        private bool _displayConnectError;
        public bool DisplayConnectError
        {
            get { return _displayConnectError; }
            set
            {
                if (_displayConnectError == value) return;

                _displayConnectError = value;
                RaisePropertyChanged("DisplayConnectError");
            }
        }


        private List<RogueDevice> _items;
        public List<RogueDevice> Items
        {
            get { return _items; }
            private set
            {
                if (Equals(_items, value)) return;

                _items = value;
                RaisePropertyChanged("Items");
            }
        }

        private RogueDevice _itemSelected;
        public RogueDevice ItemSelected
        {
            get { return _itemSelected; }
            set
            {
                if (Equals(_itemSelected, value)) return;

                _itemSelected = value;

                // Name and Address have no setters and are computed from ItemSelected, so their
                // change notifications are raised here.
                RaisePropertyChanged("Name");
                RaisePropertyChanged("Address");
                RaisePropertyChanged("ItemSelected");
            }
        }

        public string Name
        {
            get
            {
                if (ItemSelected == null) return null;

                return ItemSelected.Name;
            }
        }

        public string Address
        {
            get
            {
                if (ItemSelected == null) return null;

                return ItemSelected.Address;
            }
        }

        /// <summary>
        /// 2 * 60 * 1000 = 120000 ms, which gives each connect attempt two minutes.
        /// </summary>
        private const int DEFAULT_CONNECT_TIMEOUT = 2 * 60 * 1000;
        /// <summary>
        /// Upper bound on connect attempts per scan, which allows at most three attempts of two
        /// minutes each.
        /// </summary>
        private const int DEFAULT_CONNECT_RETRY = 3;

        private RelayCommand _scanToConnectCommand;
        public RelayCommand ScanToConnectCommand
        {
            get { return _scanToConnectCommand; }
            set
            {
                if (Equals(_scanToConnectCommand, value)) return;

                _scanToConnectCommand = value;
                RaisePropertyChanged("ScanToConnectCommand");
            }
        }

        private List<RogueDevice> _pairedRogues;
        public List<RogueDevice> PairedRogues
        {
            get { return _pairedRogues; }
            private set
            {
                if (Equals(_pairedRogues, value)) return;

                _pairedRogues = value;
                RaisePropertyChanged("PairedRogues");
            }
        }

        #region Commands

        #region ConnectAsync
        /// <summary>
        /// async void lets the caller neither await nor catch, so CurrentRogue can still hold its
        /// old value right after Init returns.
        /// </summary>
        public async void Init()
        {
            CurrentRogue = await _rogueDeviceSupport.GetCurrentRogueAsync();
            Logger.GetLogger().Log("CurrentRogue={0}", CurrentRogue);
        }

        public void Pause()
        {
            // hide errors if navigating away
            DisplayConnectError = false;
        }

        public async void ScanToConnect()
        {
            string QRValue = await _qrCodeScannerService.Scan();
            string name = GetName(QRValue);
            // The name is null when GetName caught an exception, for example on a null scan
            // result. It is empty when the text begins with a comma, as in ",X". Either case shows
            // the error without ever opening the connecting dialog.
            if (string.IsNullOrEmpty(name))
            {
                StopConnectingFailed();
                return;
            }

            DisplayConnectingDialog = true;
            // The monitor is stopped before pairing begins; if Stop reports false the scan is
            // abandoned and the error is shown.
            if (_monitor.IsRunning() == true)
            {
                if (await _monitor.Stop() == false)
                {
                    StopConnectingFailed();
                    return;
                }
            }

            bool retry = false;
            Exception connectException = null;
            int retryCount;
            // On a successful Connect, retry is cleared and the loop breaks. A failure records the
            // exception and moves on to the next attempt. Fail, fail, succeed ends the loop with
            // retryCount 2 and retry false. Three failures end it with retry true and only the
            // last exception kept.
            for (retryCount = 0; retryCount < DEFAULT_CONNECT_RETRY; retryCount++)
            {
                try
                {
                    _pairingParameters.Name = name;
                    // A fresh token source is made for each attempt and is never cancelled here,
                    // so only the timeout bounds an attempt.
                    var connectCancel = new System.Threading.CancellationTokenSource();
                    await _connectionService.Connect(DEFAULT_CONNECT_TIMEOUT, connectCancel, _pairingParameters);
                    retry = false;
                }
                catch (Exception exc)
                {
                    Logger.GetLogger().Log("Connect attempt {0} failed.", retryCount);
                    retry = true;
                    connectException = exc;
                    continue;
                }
                break;
            }

            // Retry is true only when the final attempt threw.
            if (retry == true)
            {
                Logger.GetLogger().Log("Failed to connect: {0}", connectException);
                StopConnectingFailed();
                return;
            }

            // The scanned name serves as both the name and the serial number. The device is saved
            // as the last rogue before the monitor starts, so the preference stays written even if
            // Start fails.
            RogueDevice rogueDevice = SaveRogueDeviceInfo(new RogueDevice()
            {
                Name = name,
                SerialNumber = name,
            });

            _monitorParameters.Name = name;
            // start the monitor...
            if (_monitor.Start(_connectionService, _monitorParameters) == false)
            {
                StopConnectingFailed();
                return;
            }

            StopConnectingSuccess(rogueDevice);
        }

        /// <summary>
        /// A null device is returned without being written to preferences.
        /// </summary>
        private RogueDevice SaveRogueDeviceInfo(RogueDevice device)
        {
            if (device != null)
            {
                _preferences.PutLastRogueDevice(device);
            }

            return device;
        }

        /// <summary>
        /// Copies the serial number into the shared status view model, then closes the dialog and
        /// clears the error.
        /// </summary>
        private void StopConnectingSuccess(RogueDevice device)
        {
            _connectionStatusViewModel.FoundationDevice.SerialNumber = device.SerialNumber;
            OkToDisplayHardwareSuccess = true;
            DisplayConnectingDialog = false;
            DisplayConnectError = false;
        }

        /// <summary>
        /// Both end paths set OkToDisplayHardwareSuccess to true; only DisplayConnectError differs
        /// between them.
        /// </summary>
        private void StopConnectingFailed()
        {
            OkToDisplayHardwareSuccess = true;
            DisplayConnectingDialog = false;
            DisplayConnectError = true;
        }
        #endregion ConnectAsync
        #endregion Commands

        #region Static Methods

        /// <summary>
        /// Split always returns at least one element for a non-null string, so index 0 cannot be
        /// out of range. The catch is reached only for a null qrValue, where it logs and returns
        /// null. "ABC,xyz" gives "ABC" and "ABC" gives "ABC".
        /// </summary>
        private static string GetName(string qrValue)
        {
            try
            {
                return qrValue.Split(',')[0];
            }
            catch (Exception)
            {
                Logger.GetLogger().Log("Invalid QR Code String: {0}", qrValue);
            }
            return null;
        }

        /// <summary>
        /// Index 1 exists only when the text contains a comma. "ABC,xyz" gives "xyz", while "ABC"
        /// throws IndexOutOfRangeException, which is logged, and null is returned.
        /// </summary>
        private static string GetAddress(string qrValue)
        {
            try
            {
                return qrValue.Split(',')[1];
            }
            catch (Exception)
            {
                Logger.GetLogger().Log("Invalid QR Code String: {0}", qrValue);
            }
            return null;
        }
        #endregion Static Methods

        private string _userMessage;
        public string UserMessage
        {
            get { return _userMessage; }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so setting null
                // twice raises nothing.
                if (string.Equals(_userMessage, value)) return;

                _userMessage = value;
                RaisePropertyChanged("UserMessage");
            }
        }

        /// <summary>
        /// There is no backing field. Each get reads the preference, and the setter writes through
        /// to preferences before raising the change notification.
        /// </summary>
        public bool ShowAutomaticallyAtAppStartup
        {
            get { return _preferences.GetShowRogueSelectAtAppStartup(); }
            set
            {
                if(ShowAutomaticallyAtAppStartup == value) return;

                _preferences.PutShowRogueSelectAtAppStartup(value);
                RaisePropertyChanged("ShowAutomaticallyAtAppStartup");
            }
        }
    }
}
