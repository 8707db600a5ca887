/*
 * Drives a manual OLTS test on one engine. GetOltsDevice fetches the device only while one is
 * connected and caches it in OltsDevice, and RunOltsTest needs that cached device: it enables main
 * mode, puts the chosen engine into AutoTest, waits for link and then runs a bidirectional test,
 * checking the cancellation token between steps. GetAvailableEngines fills OLTSEngines with the
 * hardware service's engines on the left and right ports, and test start and stop are announced
 * through the messenger.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Devices;
using Gemini.Olts;
using LANLADOR.Foundation.Common;
using Gemini.Models.Constants;
using Gemini.Shared;
using System.Linq;
using System.Collections.Generic;

namespace Gemini.ViewModels
{
    public class ManualOltsTestViewModel : ViewModelBase
	{
        private readonly IMessenger _messenger;
        private readonly IDeviceManager _deviceManager;
        private readonly IRogueDeviceSupportService _rogueDeviceSupportService;
        private readonly IGeminiHardwareService _hardwareService;
        /// <summary>
        /// Starts as an empty list from the constructor and is replaced by GetAvailableEngines.
        /// </summary>
        private List<OLTSEngine> _oltsEngines;
        private OLTSDevice _oltsDevice;

        public List<OLTSEngine> OLTSEngines
        {
            get => _oltsEngines;
            set
            {
                if (Equals(_oltsEngines, value)) return;

                _oltsEngines = value;
                RaisePropertyChanged(() => OLTSEngines);
            }
        }

        public ManualOltsTestViewModel(IMessenger messenger, 
            IDeviceManager deviceManager, 
            IRogueDeviceSupportService rogueDeviceSupportService,
            IGeminiHardwareService hardwareService)
        {
            _rogueDeviceSupportService = rogueDeviceSupportService;
            _deviceManager = deviceManager;
            _messenger = messenger;

            _hardwareService = hardwareService;

            OLTSEngines = new List<OLTSEngine>();
        }

        public OLTSDevice OltsDevice
        {
            get => _oltsDevice;
            private set
            {
                if (Equals(_oltsDevice, value)) return;
                _oltsDevice = value;
                RaisePropertyChanged(() => OltsDevice);
            }
        }

        public bool IsDeviceConnected => _rogueDeviceSupportService.IsDeviceConnected;

        /// <summary>
        /// The service's count is cast to int for the view.
        /// </summary>
        public int EngineCount => (int)_rogueDeviceSupportService.CurrentActiveEngines;

        /// <summary>
        /// When no device is connected this returns null without clearing OltsDevice, so an earlier
        /// cached device stays in place.
        /// </summary>
        public async Task<OLTSDevice> GetOltsDevice()
        {
            if (!IsDeviceConnected) return null;

            try
            {
                // We need AutoEngageLaser == true for the activate/deactivate buttons
                // in ManualOltsTest to work properly
                OltsDevice = await _deviceManager.OltsDevice(true);

                return OltsDevice;
            }
            catch (Exception e)
            {
                // A DeviceNotFoundException wrapped as an inner exception is rethrown as a new
                // DeviceNotFoundException so callers can catch that type directly; any other
                // exception is rethrown unchanged with throw.
                if (e.InnerException is DeviceNotFoundException)
                    throw new DeviceNotFoundException(e.InnerException.Message, e.InnerException);
                else
                    throw;
            }
        }

        /// <summary>
        /// Returns null when GetOltsDevice has not cached a device, or when cancellation is noticed
        /// before the test produces a result.
        /// </summary>
        public async Task<OLTSResult> RunOltsTest(int engineIndex, FiberType fiberType, CancellationToken token)
        {
            OLTSResult result = null;
            if (OltsDevice is null) return result;

            try
            {
                var testDirection = TestDirections.Bidirectional;
                // Cancelling the token calls the device's CancelEventCallbacks; the
                // ThrowIfCancellationRequested checks then stop the sequence before the next step
                // starts.
                token.Register(OltsDevice.CancelEventCallbacks);
                token.ThrowIfCancellationRequested();
                await OltsDevice.EnableMainMode();
                // Only the engine under test is put into AutoTest mode.
                Dictionary<int, GeminiModes> modes = new Dictionary<int, GeminiModes>();
                modes.Add(engineIndex, GeminiModes.AutoTest);
                token.ThrowIfCancellationRequested();
                await OltsDevice.SetOltsMode(modes);

                // In emulation mode the device is asked to emulate a state change for this engine
                // before the wait for link.
                if (GeminiEnvironment.EmulationMode)
                {
                    OltsDevice.EmulateStateChange(true, engineIndex);
                }

                token.ThrowIfCancellationRequested();
                await OltsDevice.WaitForLink(engineIndex);
                token.ThrowIfCancellationRequested();
                result = await OltsDevice.RunOltsTest(engineIndex, fiberType, testDirection, null);
                // Because result is assigned before this check, a cancellation seen only after the
                // test finishes still returns the finished result, while one seen earlier leaves
                // it null.
                token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                LogError("Operation was cancelled");
            }
            catch (Exception e)
            {
                throw e;
            }

            return result;
        }

        public void LogError(string msg) => Logger.GetLogger().Log(msg);

        public void SendTestStartedMessage() => _messenger.Send(new TestStartedMessage());
        
        public void SendTestStoppedMessage() => _messenger.Send(new TestStoppedMessage());
        
        /// <summary>
        /// A null answer leaves the current list untouched; a timeout empties the existing list in
        /// place, which raises no OLTSEngines notification.
        /// </summary>
        public async Task GetAvailableEngines()
        {
            try
            {
                var availableEngines = await _hardwareService.GetAvailableEngines();
                if (availableEngines == null) return;

                // Keeps only engines on the left or right physical port, e.g. engines on Left,
                // Right and a third port give a list of two.
                OLTSEngines = availableEngines.Where(a => a.Port == PhysicalPorts.Left || a.Port == PhysicalPorts.Right).ToList();
            }
            catch (TimeoutException)
            {
                LogError("GetAvailableEngines() The operation timed out");
                OLTSEngines.Clear();
            }
        }

        public void Init()
        {
            
        }
    }
}
