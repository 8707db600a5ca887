using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.Services;
using LANLADOR.RoguePlatform.Services.Listeners;
using Gemini.Olts;
using Gemini.Olts.Messages;
using Gemini.Shared;
using Gemini.Shared.Licensing;
using Gemini.Services;
using LANLADOR.AppShell.AppCore;
using LANLADOR.RoguePlatform.CoreServices.Services;

namespace Gemini.ViewModels
{
	/// <summary>
	/// View model for the settings screen; device, carrier and licence details are refreshed both
	/// on demand and whenever the messenger reports a change.
	/// </summary>
	public class PreferenceViewModel : GeminiViewModelBase
	{
		public const string MitetoUrlPreferenceKey = "mitetoUrl";

		private readonly BluetoothFileTransferObexService _btObexService;
		private readonly IAccountService _accountService;
		private readonly IRogueDeviceSupportService _rogueDeviceSupportService;
		private readonly IShareService _shareService;
		private readonly IModuleService _moduleService;
		private readonly IConfigurationService _configService;
		private readonly GalaSoft.MvvmLight.Messaging.IMessenger _messenger;

		public event EventHandler PreferencesError;

		public event System.ComponentModel.PropertyChangedEventHandler MitetoUrlChangedByUser;

		string _log = default(string);
		public string Log
		{
			get { return _log; }
			set
			{
				if (value == _log)
					return;
				_log = value;
				OnPropertyChanged();
			}
		}

		string _mitetoUrl = default(string);
		public string MitetoUrl
		{
			get { return _mitetoUrl; }
			set
			{
				if (value == _mitetoUrl)
					return;
				_mitetoUrl = value;
				OnPropertyChanged();
			}
		}

		int? _licenseID = default(int?);
		public int? LicenseID
		{
			get { return _licenseID; }
			set {
				if (value == _licenseID) {
					return;
				}
				_licenseID = value;
				OnPropertyChanged ();
			}
		}

		DeviceInformation _deviceInformation = default(DeviceInformation);
		public DeviceInformation DeviceInformation
		{
			get { return _deviceInformation; }
			set {
				if (Equals (value, _deviceInformation)) {
					return;
				}
				_deviceInformation = value;
				OnPropertyChanged ();
			}
		}

		CarrierInformation _carrierInformation = default(CarrierInformation);
		public CarrierInformation CarrierInformation
		{
			get { return _carrierInformation; }
			set
			{
				if (Equals(value, _carrierInformation))
				{
					return;
				}
				_carrierInformation = value;
				OnPropertyChanged ();
			}
		}
		public IAccountService MitetoAccount
		{
			get { return _accountService; }
		}

		private LogCatReaderService logCatService;
		private IPreferencesService _preferences { get; set; }


		public PreferenceViewModel(BluetoothFileTransferObexService btObexService, IAccountService accountService,
			IRogueDeviceSupportService rogueDeviceSupportService, IShareService shareService, 
			IPreferencesService preferences, GalaSoft.MvvmLight.Messaging.IMessenger messenger,
			IModuleService moduleService, IConfigurationService configService)
		{
			_rogueDeviceSupportService = rogueDeviceSupportService;
			_accountService = accountService;
			_btObexService = btObexService;
			_shareService = shareService;
			_moduleService = moduleService;
			_configService = configService;

			_preferences = preferences;

			// These registrations keep the screen current after Init, since the module service can
			// raise changes while the screen is open.
			messenger.Register<ManfiestInformationChanged>(this, (message) =>
			{
				SetDeviceInformation(message.Manifests);
			});

			messenger.Register<CarrierInfoChangedMessage> (this, (message) => {
				SetRogueCarrierInfo (message.CarrierInformation);
			});

			messenger.Register<LicenseInformationChangedMessage> (this, (message) => {
				SetLicenseInfo (message.LicenseLevel);
			});

			_messenger = messenger;
		}

		/// <summary>
		/// The endpoint is always read, even offline; the device queries only run when a device is
		/// connected.
		/// </summary>
		public void Init()
		{
			RetrieveMitetoUrl();

			if(!_rogueDeviceSupportService.IsDeviceConnected)return;
			GetOltsModuleInfo();
			GetLicenseInfo ();
			GetRogueDeviceInformation();
			GetRogueCarrierInfo();
		}

		private void RetrieveMitetoUrl()
		{
			MitetoUrl = GalaxyEnvironment.GalaxyEndpoint;
		}

		/// <summary>
		/// The endpoint is written before the base URL is copied from it, so both hold the same
		/// value when listeners react.
		/// </summary>
		public void SwitchToDifferentMitetoCloud()
		{
			GalaxyEnvironment.GalaxyEndpoint = MitetoUrl;
            ApplicationConstants.MitetoBaseUrl = GalaxyEnvironment.GalaxyEndpoint;
			ConnectAndResync();
		}

		private void ConnectAndResync()
		{
			// The property name passed here is "MiteToUrl", which does not match MitetoUrl;
			// listeners must not compare it against nameof(MitetoUrl).
			MitetoUrlChangedByUser?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("MiteToUrl"));
		}

		/// <summary>
		/// The logic is inverted: enabling the confirmation popup unregisters the intent, and
		/// disabling it registers the intent again.
		/// </summary>
		public void EnablePopupConfirmation(bool bEnabled)
		{
			if (bEnabled)
			{
				_btObexService.UnregisterIntent();
			}
			else
			{
				_btObexService.RegisterIntent();
			}
		}

		public void GetOltsModuleInfo()
		{
			if(!_rogueDeviceSupportService.IsDeviceConnected)return;
			// Times out after 3000 ms; success and failure both arrive through the listeners
			// below, not as a return value.
			GeminiHardwareFactory.GetFactory().FindDeviceIdByInterfaceId( "IOLTS", OnDeviceIdFoundListener,
				OnErrorListener, 3000, GeminiEnvironment.EmulationMode);
		}
          
        public void GetRogueLogFile()
		{
			if (_rogueDeviceSupportService.IsDeviceConnected)
			{
				// The 5000 ms value is handed to the reader; the result or the exception message
				// lands in Log, which the view binds to.
				logCatService = new LogCatReaderService(new OnGetLogCatCompletedListener((logCat, exception) =>
                {
                    Log = exception == null ?
                    logCat :
                    $"Time: {DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt")} \nException: {exception.Message}";
                }), 5000d);
				logCatService.Start();
			}
			else
			{
                Log = $"Time: {DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt")} \nMessage: {"Not connected to Rogue Device"}";
            }
		}

		public void GetRogueDeviceInformation()
		{
			SetDeviceInformation (_moduleService.Manifests);
		}

		public void GetRogueCarrierInfo()
		{
			SetRogueCarrierInfo (_moduleService.CarrierInformation);
		}

		private void GetLicenseInfo()
		{
			SetLicenseInfo (_moduleService.LicenseLevel);
		}

		/// <summary>
		/// Any level other than Full or Basic leaves the previous LicenseID in place rather than
		/// clearing it.
		/// </summary>
		private void SetLicenseInfo(Licenses license)
		{
			switch (license) {
			case Licenses.Full:
				LicenseID = Resource.String.SettingsRogueLicenseFull;
				break;
			case Licenses.Basic:
				LicenseID = Resource.String.SettingsRogueLicenseLite;
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// A null info is published as is, so the view can clear the carrier section.
		/// </summary>
		private void SetRogueCarrierInfo(CarrierInformation info) {
			if (info == null) {
				CarrierInformation = info;
				return;
			}
			// The serial number of the last paired device wins; the configured serial is used only
			// when no device was stored and this is a Foundation build.
			if (_preferences != null) {
				var lastDevice = _preferences.GetLastRogueDevice ();
				if (lastDevice != null) {
					info.SerialNumber = lastDevice.SerialNumber;
				} else if (_configService.IsFoundation) {
					info.SerialNumber = _configService.SerialNumber;
				}
			}
			CarrierInformation = info;
		} 

		/// <summary>
		/// Only the first manifest is read. Description and protocol version are carried over from
		/// the current DeviceInformation, because manifests do not supply them.
		/// </summary>
		private void SetDeviceInformation(List<FoundationManifest> manifests)
        {
			if (manifests != null && manifests.Count > 0)
			{
                //if the GetInformation was called break up the 
                //string to get the system and ml module versions
                //which are in the HardwareVersion
                FoundationManifest manifest = manifests[0];
                string description = null;
                string protocol = null;
                if (DeviceInformation != null)
                {
                    description = DeviceInformation.Description;
                    protocol = DeviceInformation.ProtocolVersion;
                }


                string hw_sys = null, hw_ml = null;
                if (manifest.HardwareVersion != null)
                {
                    // A HardwareVersion shaped like "SYS: 1.2|ML: 3.4" gives hw_sys "1.2" and
                    // hw_ml "3.4"; any other number of '|' parts leaves both empty.
                    string[] vers = manifest.HardwareVersion.Split('|');
                    if (vers.Length == 2)
                    {
                        // Each part needs a ':'; without one, index [1] throws
                        // IndexOutOfRangeException.
                        hw_sys = vers[0].Split(':')[1].Trim();
                        hw_ml = vers[1].Split(':')[1].Trim();
                    }
                }

                DeviceInformation = new DeviceInformation(hw_ml ?? "",
                                                          hw_sys ?? "",
														  manifest.SerialNumber ?? "",
														  manifest.CalibrationDate.HasValue ? manifest.CalibrationDate.Value : DateTime.Now, 
                                                          description ?? "",
                                                          protocol ?? "",
														  manifest.Model ?? "",
														  manifest.FirmwareVersion ?? "");

            }
			else
			{
				// With no manifests, every field is reset to empty so stale details from an
				// earlier device are not shown.
				DeviceInformation = new DeviceInformation("", "", "", DateTime.Now, "", "", "", "");
			}

        }

        /// <summary>
        /// The listener is detached as well, so a late callback cannot overwrite Log after the
        /// fetch is cancelled.
        /// </summary>
        public void CancelRogueLogFetch()
        {
            if (logCatService != null)
			{
                logCatService.Stop();
                logCatService.SetListener(null);
            }
        }

		public bool SendEmail(string message)
		{
			return _shareService.SendEmail(message);
		}
		#region Callback handling
		/// <summary>
		/// Only the first device ID is used; an empty list throws.
		/// </summary>
		private void OnDeviceIdFoundListener(IList<string> deviceIds)
		{
			IOLTS olts = GeminiHardwareFactory.GetFactory().FindHardwareByDeviceId(deviceIds[0], GeminiEnvironment.EmulationMode) as IOLTS;
			if (olts != null)
			{
				olts.GetDeviceInformation(OnInfoReceivedListener, OnErrorListener, false);
			}
			else
			{
				LogError("Could not get access to IOLTS in the preference screen");
			}
		}

		/// <summary>
		/// After the device's reply is stored, the manifest data is merged in; the reply's
		/// description and protocol version survive because SetDeviceInformation reuses them.
		/// </summary>
		private void OnInfoReceivedListener(DeviceInformation info)
		{
			DeviceInformation = info;
			GetRogueDeviceInformation();
		}

		private void OnErrorListener(Exception ex)
		{
			LogError("Error talking to the device {0}", ex);
		}

		public void LogError(string msg, params object[] args)
		{
			Logger.GetLogger().Log(msg, args);
		}

		#endregion
		#region Binding properties

		/// <summary>
		/// The value is stored straight in preferences, so it persists across sessions and the
		/// getter always reflects the stored value.
		/// </summary>
		public bool UseEhnancedSyncLoging
		{
			get { return _preferences.LogAllSyncCalls; }
			set
			{
				if (UseEhnancedSyncLoging == value)
				{
					return;
				}
				_preferences.LogAllSyncCalls = value;
				OnPropertyChanged("UseEhnancedSyncLoging");
			}
		}

		/// <summary>
		/// Other components learn about the change only through this message; setting the property
		/// alone does not notify them.
		/// </summary>
		public void SyncLoggingLevelChanged(bool useEhancedLogging)
		{
			UseEhnancedSyncLoging = useEhancedLogging;
			_messenger.Send(new SyncLoggingLevelChangedMessage(useEhancedLogging));
		}
		#endregion
	}
}
