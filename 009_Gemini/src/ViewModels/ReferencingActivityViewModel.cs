/*
 * Backs the referencing screen: it reports device connection and readiness from the rogue support
 * service, fetches the OLTS and MPO devices, and keeps FoundationDevice in step with connection
 * messages. SetReferencingMode and ClearReferencingMode switch the hardware selection for the two
 * single-engine ORL methods and are meant to be called as a pair. OnResume and OnPause bracket the
 * hardware service: resume registers for activation messages and starts it, pause unregisters and
 * stops it. The connection-change registration made in the constructor is separate and is not
 * removed by OnPause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Devices;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Shared;

namespace Gemini.ViewModels
{
	public class ReferencingActivityViewModel : ViewModelBase
	{
        private readonly IRogueDeviceSupportService _rogueDeviceSupportService;
        private readonly IGeminiHardwareService _hardwareService;
        private readonly IMessenger _messenger;

        public bool IsDeviceConnected => _rogueDeviceSupportService.IsDeviceConnected;
        public bool IsOltsDeviceReady => _rogueDeviceSupportService.IsOltsDeviceReady;
        public bool IsTurboModuleConnected => _rogueDeviceSupportService.IsTurboModuleConnected;

        /// <summary>
        /// Only engines on these ports are offered by OLTSEngines.
        /// </summary>
        List<PhysicalPorts> _validOLTSPorts = new List<PhysicalPorts>() { PhysicalPorts.Left, PhysicalPorts.Right };

        OLTSDevice _oltsDevice;
        public OLTSDevice OltsDevice
        {
            get => _oltsDevice;
            private set
            {
                if (Equals(_oltsDevice, value)) return;

                _oltsDevice = value;
                // OLTSEngines is computed from the device, so it is announced as changed whenever
                // the device changes.
                RaisePropertyChanged(nameof(OLTSEngines));
                RaisePropertyChanged(() => OltsDevice);
            }
        }

        /// <summary>
        /// Rebuilt on every read, so each get returns a new filtered list; with no device it is an
        /// empty list.
        /// </summary>
        public List<OLTSEngine> OLTSEngines
        {
            get
            {
                if(OltsDevice != null) 
                    return OltsDevice.Engines.Where(a => _validOLTSPorts.Contains(a.Port)).ToList();
                return new List<OLTSEngine>();
            }
        }

        public ReferencingActivityViewModel(IRogueDeviceSupportService rogueDeviceSupportService, IGeminiHardwareService hardwareService, IMessenger messenger)
        {
            _rogueDeviceSupportService = rogueDeviceSupportService;
            _hardwareService = hardwareService;

            _messenger = messenger;

            // Starts with a RogueDevice made from two empty strings, so
            // HandleHardwareConnectionChanged has an object to update even before
            // GetFoundationDeviceInfo runs.
            FoundationDevice = new RogueDevice("", "");

            // This registration stays active across OnPause, so connection changes are tracked
            // while the screen is paused.
            _messenger.Register<RogueConnectionChangedMessage>(this, HandleHardwareConnectionChanged);
        }

        /// <summary>
        /// callback to set up the for the referencing method that was selected
        /// </summary>
        /// <param name="method"><see cref="ReferencingMethod"/> that was selected to use for the test method</param>
        public void SetReferencingMode(ReferencingMethod method)
        {
            // Only the two single-engine ORL methods change the hardware; they request both engine
            // modes with manual ORL, and any other method makes no request.
            if (method == ReferencingMethod.SINGLE_ENGINE_ORL_UPC ||
                method == ReferencingMethod.SINGLE_ENGINE_ORL_APC)
            {
                _hardwareService.RequestHardware(new HardwareSelection() { Mode = Olts.EngineModeType.BOTH, HasManualOrl = true }, false);
            }
        }
        /// <summary>
        /// callback to clean up the for the referencing method that was selected
        /// </summary>
        /// <param name="method"><see cref="ReferencingMethod"/> method that was selected to use for the test method</param>
        public void ClearReferencingMode(ReferencingMethod method)
        {
            if (method == ReferencingMethod.SINGLE_ENGINE_ORL_UPC ||
                method == ReferencingMethod.SINGLE_ENGINE_ORL_APC)
            {
                // Undoes SetReferencingMode by requesting both engine modes with OLTS, for the
                // same two ORL methods only.
                _hardwareService.RequestHardware(new HardwareSelection() { Mode = Olts.EngineModeType.BOTH, HasOlts = true }, false);
            }
        }

        public void OnResume()
        {
            // When the OLTS device is not ready nothing is registered and the service is not
            // started, while OnPause still unregisters and stops unconditionally.
            if (!IsOltsDeviceReady) return;

            _messenger.Register<HardwareSelectionActivatedMessage>(this, OnHardwareSelectionActivatedMessage);
            _messenger.Register<HardwareSelectionDeactivatedMessage>(this, OnHardwareSelectionDeactivatedMessage);
            _messenger.Register<HardwareActivationErrorMessage>(this, OnHardwareActivationErrorMessage);
            _hardwareService.Start();
        }

        public void OnPause()
        {
            _messenger.Unregister<HardwareSelectionActivatedMessage>(this, OnHardwareSelectionActivatedMessage);
            _messenger.Unregister<HardwareSelectionDeactivatedMessage>(this, OnHardwareSelectionDeactivatedMessage);
            _messenger.Unregister<HardwareActivationErrorMessage>(this, OnHardwareActivationErrorMessage);
            _hardwareService.Stop();
        }

        public async System.Threading.Tasks.Task<OLTSDevice> GetOltsDevice()
        {
            try
            {
                OltsDevice = await _rogueDeviceSupportService.GetOltsDeviceAsync();
                return OltsDevice;
            }
            catch (Exception e)
            {
                // Same unwrapping as in ManualOltsTestViewModel: a DeviceNotFoundException inside
                // another exception surfaces as its own type.
                if (e.InnerException is DeviceNotFoundException)
                    throw new DeviceNotFoundException(e.InnerException.Message, e.InnerException);
                else
                    throw;
            }
        }

        /// <summary>
        /// Unlike GetOltsDevice, any failure here is logged and turned into a null result instead
        /// of being thrown.
        /// </summary>
        public async System.Threading.Tasks.Task<MPODevice> GetMpoDevice()
        {
            try
            {
                return await _rogueDeviceSupportService.GetMpoDeviceAsync();
            }
            catch (Exception e)
            {
                LogError($"GetMpoDevice() {e.Message}");

                return null;
            }
        }

        /// <summary>
        /// The hardware activation handlers only write a log line; they change no state.
        /// </summary>
        void OnHardwareSelectionActivatedMessage(HardwareSelectionActivatedMessage message)
        {
            LogError("Hardware was activated");
        }

        void OnHardwareSelectionDeactivatedMessage(HardwareSelectionDeactivatedMessage message)
        {
            LogError("Hardware was not activated");
        }

        void OnHardwareActivationErrorMessage(HardwareActivationErrorMessage message)
        {
            LogError("Error activating the hardware");
        }

        public void LogError(string msg) => Logger.GetLogger().Log(msg);

        /// <summary>
		/// Gets the rogue device info from the device
		/// </summary>
		/// <returns>Task returns the rogue device from the device if any is found</returns>
		public async System.Threading.Tasks.Task<RogueDevice> GetFoundationDeviceInfo()
        {
            // A null result leaves the current FoundationDevice as it was, but is still returned
            // to the caller.
            RogueDevice rogue = await _rogueDeviceSupportService.GetCurrentRogueAsync();
            if (rogue != null)
            {
                FoundationDevice = rogue;
            }

            return rogue;
        }

        RogueDevice _foundationDevice;
        public RogueDevice FoundationDevice
        {
            get => _foundationDevice;
            set
            {
                if (Equals(_foundationDevice, value)) return;

                _foundationDevice = value;
                RaisePropertyChanged(nameof(FoundationDevice));
            }
        }

        /// <summary>
        /// Updates the existing device in place, so the setter's equality check would skip it; the
        /// explicit notification below makes the view reread it. When connected both SerialNumber
        /// and Name take the serial number; when disconnected both become empty.
        /// </summary>
        void HandleHardwareConnectionChanged(RogueConnectionChangedMessage message)
        {
            if (FoundationDevice != null)
            {
                FoundationDevice.SerialNumber = message.Connected ? message.SerialNumber : string.Empty;
                FoundationDevice.Name = message.Connected ? message.SerialNumber : string.Empty;
            }
            RaisePropertyChanged(nameof(FoundationDevice));
        }
    }
}
