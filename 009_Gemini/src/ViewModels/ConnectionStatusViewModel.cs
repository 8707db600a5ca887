/*
 * Exposes device, turbo-module, cloud and network connection status to a bound view and keeps it
 * current through messenger subscriptions. The constructor resolves its services from the service
 * locator, subscribes to hardware-failure, device-connection and cloud, sync and network messages,
 * and starts an asynchronous lookup of the current device. It also records whether a previously
 * paired device is stored. The cloud-related properties keep no state here: their handlers only
 * raise change notifications, and the getters read the cloud state service. Turbo-module messages
 * are handled only between OnResume and OnPause, so the view must call these as it becomes visible
 * and hidden.
 */
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;
using CommonServiceLocator;
using Gemini.Olts;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Shared.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Timers;

namespace Gemini.ViewModels
{
    public class ConnectionStatusViewModel : ViewModelBase
    {
        /// <summary>
        /// Null only until the initial lookup finishes. After that it holds either the found device
        /// or a placeholder whose fields are empty strings.
        /// </summary>
        private RogueDevice _foundationDevice;

        private readonly IRogueDeviceSupportService _rogueDeviceSupportService;
        private readonly IEmulationModeService _emulationModeService;
        private readonly IMessenger _messenger;
        
        private readonly IPreferencesService _preferencesService;

        private readonly CloudConnectionStateService _cloudConnectionStateService;

        private readonly IAccountService _accountService;

        /// <summary>
        /// Set once during construction by CheckLastPairedDevice and not refreshed afterwards.
        /// </summary>
        private bool _isDeviceAvailable;
        private bool _isTurboModuleConnected;

        public ConnectionStatusViewModel(IConfigurationService configurationService)
        {
            // Use SL here so OlTS initializes
            _rogueDeviceSupportService = ServiceLocator.Current.GetInstance<IRogueDeviceSupportService>();
            _emulationModeService = ServiceLocator.Current.GetInstance<IEmulationModeService>();
            _preferencesService = ServiceLocator.Current.GetInstance<IPreferencesService>();
            _messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            _messenger.Register<HardwareConnectionFailedMessage>(this, HandleHardwareConnectionFailed);

            //Rogue message
            GetFoundationDeviceInfo();
            // The device lookup above is async void and is not awaited, so this handler can run
            // before FoundationDevice is assigned. In that case it skips the device update but
            // still sets the module flag.
            _messenger.Register<RogueConnectionChangedMessage>(this, HandleHardwareConnectionChanged);

            //Cloud message
            _cloudConnectionStateService = ServiceLocator.Current.GetInstance<CloudConnectionStateService>();
            // These messages carry nothing used here. Each one only triggers a change
            // notification, and the bound view then re-reads the value from the cloud state
            // service.
            _messenger.Register<CloudConnectStateChangedMessage>(this, (CloudConnectStateChangedMessage msg) => { HandleCloudConnectionStateChanged(); });
            _messenger.Register<CloudSyncStateChangedMessage>(this, (CloudSyncStateChangedMessage msg) => { HandleCloudSyncStateChanged(); });
            _messenger.Register<NetworkConnectionStateChangedMessage>(this, (NetworkConnectionStateChangedMessage msg) => { HandleNetworkConnectionStateChanged(); });

            _accountService = ServiceLocator.Current.GetInstance<IAccountService>();
            CheckLastPairedDevice();
        }

        private void HandleCloudConnectionStateChanged()
        {
            RaisePropertyChanged("CloudConnectionState");
        }

        private void HandleCloudSyncStateChanged()
        {
            RaisePropertyChanged("CloudSyncState");
        }

        private void HandleNetworkConnectionStateChanged()
        {
            RaisePropertyChanged("NetworkConnectionState");
        }

        /// <summary>
        /// Read from the cloud state service on every get. Change notifications for it come only
        /// from the CloudConnectStateChangedMessage handler.
        /// </summary>
        public CloudConnectionStateEnum CloudConnectionState
        {
            get
            {
                return _cloudConnectionStateService.ConnectionState;
            }

        }

        public CloudSyncStateEnum CloudSyncState
        {
            get
            {
                return _cloudConnectionStateService.SyncState;
            }
        }

        public NetworkStateEnum NetworkConnectionState
        {
            get
            {
                return _cloudConnectionStateService.NetworkState;
            }
        }

        /// <summary>
        /// Delegates straight to the account service. CloudSyncState is not updated here and only
        /// changes when a CloudSyncStateChangedMessage arrives.
        /// </summary>
        public void ResumeSyncing()
        {
            _accountService.Resume();
        }

        public void PauseSyncing()
        {
            _accountService.Pause();
        }

        /// <summary>
        /// Also notifies WaitingForDevice because that value is derived from this one. Reassigning
        /// the same instance after changing its fields in place raises nothing, which is why the
        /// handlers below raise FoundationDevice themselves after mutating it.
        /// </summary>
        public RogueDevice FoundationDevice
        {
            get { return _foundationDevice; }
            set
            {
                if (Equals(_foundationDevice, value))
                    return;
                _foundationDevice = value;
                RaisePropertyChanged("WaitingForDevice");
                RaisePropertyChanged("FoundationDevice");
            }
        }

        public bool IsInEmulationMode
        {
            get { return _emulationModeService.IsEmulationModeEnabled(); }
        }

        /// <summary>
        /// True while the lookup is still pending (null). Also true for the placeholder device, or
        /// a device whose serial was cleared by a disconnect or failure message.
        /// </summary>
        public bool WaitingForDevice
        {
            get { return FoundationDevice == null || string.IsNullOrEmpty(FoundationDevice.SerialNumber); }
        }

        public bool IsLastDeviceAvailable
        {
            get { return _isDeviceAvailable; }
            set
            {
                if (_isDeviceAvailable == value)
                {
                    return;
                }
                _isDeviceAvailable = value;
                RaisePropertyChanged("IsLastDeviceAvailable");
            }
        }

        public bool IsTurboModuleConnected
        {
            get { return _isTurboModuleConnected; }
            set
            {
                if (_isTurboModuleConnected == value)
                {
                    return;
                }
                _isTurboModuleConnected = value;
                RaisePropertyChanged("IsTurboModuleConnected");
            }
        }
        
        /// <summary>
        /// Callers cannot await this method, and the constructor returns before FoundationDevice is
        /// set. A missing device becomes a placeholder instead of null, so the handlers can still
        /// write to its fields.
        /// </summary>
        public async void GetFoundationDeviceInfo()
        {
            RogueDevice device = await _rogueDeviceSupportService.GetCurrentRogueAsync();
            
            if (device != null)
            {
                FoundationDevice = device;
            }
            else
            {
                FoundationDevice = new RogueDevice("", "");
            }

        }
        /// <summary>
        /// Counterpart of OnResume: removes both turbo-module subscriptions so a hidden view stops
        /// reacting to them.
        /// </summary>
        public void OnPause()
        {
            _messenger.Unregister<TurboModuleConnectedMessage>(this);
            _messenger.Unregister<TurboModuleDisconnectedMessage>(this);
        }

        /// <summary>
        /// Called when the UI is resumed.
        /// </summary>
        public void OnResume()
        {
            // Reads the current state first, because connect and disconnect messages sent while
            // paused were not received.
            IsTurboModuleConnected = _rogueDeviceSupportService.IsTurboModuleConnected;
            
            _messenger.Register<TurboModuleConnectedMessage>(this, OnModuleConnectedMessage);
            _messenger.Register<TurboModuleDisconnectedMessage>(this, OnModuleDisconnectedMessage);
        }

        private void HandleHardwareConnectionChanged(RogueConnectionChangedMessage message)
        {
            if (FoundationDevice != null) //This is a temporary workaround until HW API's get fixed. (changing address of device causes problems)
            {
                // Both serial and name take the message's serial number. On disconnect both are
                // cleared, which makes WaitingForDevice true.
                FoundationDevice.SerialNumber = message.Connected ? message.SerialNumber : string.Empty;
                FoundationDevice.Name = message.Connected ? message.SerialNumber : string.Empty;
            }
            
            
            IsTurboModuleConnected = message.Connected;
            // The instance itself is unchanged, so the setter would not notify. The event is
            // raised explicitly for views bound to the device's fields.
            RaisePropertyChanged("FoundationDevice");
        }

        private void HandleHardwareConnectionFailed(HardwareConnectionFailedMessage message)
        {
            // Clears the identifying fields in place rather than replacing the device, so the same
            // bound instance remains.
            FoundationDevice.SerialNumber = String.Empty;
            FoundationDevice.Address = String.Empty;
            FoundationDevice.Name = String.Empty;
            RaisePropertyChanged("FoundationDevice");
        }

        private void OnHardwareSelectionDeactivatedMessage(HardwareSelectionDeactivatedMessage obj)
        {
            IsTurboModuleConnected = false;
            RaisePropertyChanged("FoundationDevice");
        }

        private void OnHardwareSelectionActivatedMessage(HardwareSelectionActivatedMessage obj)
        {
            IsTurboModuleConnected = true;
            RaisePropertyChanged("FoundationDevice");
        }

        private void OnModuleConnectedMessage(TurboModuleConnectedMessage obj)
        {
            IsTurboModuleConnected = true;
            RaisePropertyChanged("FoundationDevice");
        }

        private void OnModuleDisconnectedMessage(TurboModuleDisconnectedMessage obj)
        {
            IsTurboModuleConnected = false;
            RaisePropertyChanged("FoundationDevice");
        }

        /// <summary>
        /// Only whether a stored device exists is recorded; the device itself is not kept.
        /// </summary>
        private void CheckLastPairedDevice()
        {
            RogueDevice rogueDevice = _preferencesService.GetLastRogueDevice();
            IsLastDeviceAvailable = rogueDevice != null;
        }

        /// <summary>
        /// Builds an alert with a title and message from string resources. It adds no buttons, so
        /// SetCancelable(true) is what lets the user dismiss it.
        /// </summary>
        public void TellUserToConnectToNetwork(Android.App.Activity context)
        {
            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(context);
            dialog.SetTitle(context.Resources.GetText(Resource.String.dialog_connection_title));
            dialog.SetMessage(context.Resources.GetText(Resource.String.dialog_connection_message));
            dialog.SetCancelable(true);
            dialog.Create().Show();
        }
    }
}
