/*
 * Exposes the state of an optical loss test device to a fragment: the device, its engines, which
 * engines are active, and the chosen fiber group with its loss test setup. Engine changes arrive
 * from the device support service through DeviceEngineChanged and InitAsync. Both go through the
 * OltsDevice and ActiveOLTSEngines setters, which raise change notifications and mark
 * ModesChanged. InitEngines picks the engine matching the setup's fiber mode, and SetOLTSMode
 * sends auto test modes to the device only while ModesChanged is set. OnResume and OnPause must be
 * called in pairs: while resumed, device events are handled; while paused, only a
 * connection-change flag is recorded through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Util;
using LANLADOR.Foundation.Common;
using Gemini.Devices;
using Gemini.Models;
using Gemini.Olts;
using Gemini.Repository;
using Gemini.Shared;
using Gemini.Shared.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Models.Constants;
using Gemini.ExtensionMethods;

namespace Gemini.ViewModels
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.mvvmlight.net/documentation.php#viewmodel  
    /// </para>
    /// </summary>
    public class OltsTestFragmentViewModel : ViewModelBase
    {
        /// <summary>
        /// Only engines on the Left and Right ports are considered, because OLTSEngines filters the
        /// device's engines by this list.
        /// </summary>
        private readonly List<PhysicalPorts> _validOLTSPorts;
        /// <summary>
        /// Set only by OltsDevice_OnTestEnvironmentReceived and cleared by InitAsync, so
        /// GetRemoteTestEnvironment returns null until the device sends a new valid environment.
        /// </summary>
        private TestEnvironment _remoteTestEnvironment;

        private readonly IRogueDeviceSupportService _rogueDeviceSupportService;
        private readonly IMessenger _messenger;
        private readonly ILimitRepository _limitRepository;
        private readonly IResultRepository _resultRepository;

        private FiberGroup _fiberGroup;
        public FiberGroup FiberGroup {
            get { return _fiberGroup; }
            private set
            {
                // This setter and the others below raise no notification when an equal value is
                // assigned again.
                if (Equals(_fiberGroup, value))
                {
                    return;
                }
                _fiberGroup = value;
                RaisePropertyChanged(nameof(FiberGroup));
            }
        }

        private TestSetup _lossTestSetup;
        public TestSetup LossTestSetup
        {
            get { return _lossTestSetup; }
            private set
            {
                if (Equals(_lossTestSetup, value))
                {
                    return;
                }
                _lossTestSetup = value;
                RaisePropertyChanged(nameof(LossTestSetup));
            }
        }

        private bool _connectionStateChangedOnInvisible;
        /// <summary>
        /// Set true by OnOltsConnectionChanged, whose message is registered only while paused, and
        /// reset to false by OnPause. A true value therefore means the connection changed while the
        /// fragment was not visible.
        /// </summary>
        public bool ConnectionStateChangedOnInvisible
        {
            get { return _connectionStateChangedOnInvisible; }
            private set
            {
                if (_connectionStateChangedOnInvisible == value)
                {
                    return;
                }
                _connectionStateChangedOnInvisible = value;
                RaisePropertyChanged(nameof(ConnectionStateChangedOnInvisible));
            }
        }

        /// <summary>
        /// Holds the Engine value cast to int by ResetState and OnDeviceEngineChanged.
        /// </summary>
        private int _engineCount;
        /// <summary>
        /// Gets/sets the number of engines.
        /// </summary>
        /// <value>The number of engines.</value>
        public int EngineCount
        {
            get
            {
                return _engineCount;
            }
            private set
            {
                if (_engineCount == value)
                {
                    return;
                }
                _engineCount = value;
                RaisePropertyChanged(nameof(EngineCount));
            }
        }

        /// <summary>
        /// True between OnResume and OnPause; the OltsDevice setter moves event handlers only while
        /// this is true.
        /// </summary>
        private bool _isResumed;
        private OLTSDevice _oltsDevice;
        /// <summary>
        /// Gets/sets the current <see cref="OLTSDevice"/>.
        /// </summary>
        public OLTSDevice OltsDevice
        {
            get { return _oltsDevice; }
            private set
            {
                if (Equals(_oltsDevice, value))
                {
                    return;
                }
                // While paused, no handlers are attached to any device, so none are moved here;
                // OnResume attaches them to whichever device is current at that point.
                if (_isResumed)
                {
                    if (_oltsDevice != null)
                    {
                        _oltsDevice.OnCancelAutoTestRequested -= OltsDevice_OnCancelAutoTestRequested;
                        _oltsDevice.OnTestEnvironmentReceived -= OltsDevice_OnTestEnvironmentReceived;
                    }
                    if (value != null)
                    {
                        value.OnCancelAutoTestRequested += OltsDevice_OnCancelAutoTestRequested;
                        value.OnTestEnvironmentReceived += OltsDevice_OnTestEnvironmentReceived;
                    }
                }
                _oltsDevice = value;

                // IsDeviceReady and OLTSEngines are computed from OltsDevice, so their bindings
                // are refreshed along with it.
                RaisePropertyChanged(nameof(IsDeviceReady));
                RaisePropertyChanged(nameof(OLTSEngines));
                RaisePropertyChanged(nameof(OltsDevice));
            }
        }
        public bool IsDeviceConnected {
            get { return _rogueDeviceSupportService.IsDeviceConnected; }
        }

        public bool IsDeviceReady {
            // Needs both a device held here and the service's ready flag, whereas
            // IsOltsDeviceReady reports only the service flag.
            get { return OltsDevice != null && _rogueDeviceSupportService.IsOltsDeviceReady; }
        }

        public bool IsOltsDeviceReady {
            get { return _rogueDeviceSupportService.IsOltsDeviceReady; }
        }

        public Engine CurrentEngineConfiguration {
            get { return _rogueDeviceSupportService.CurrentActiveEngines; }
        }

        private bool _modesChanged;
        /// <summary>
        /// True means SetOLTSMode must send modes to the device. It is set in the constructor and
        /// whenever ActiveOLTSEngines is replaced, and InitEngines overwrites it. Only a successful
        /// SetOLTSMode clears it.
        /// </summary>
        public bool ModesChanged
        {
            get { return _modesChanged; }
            set
            {
                if (_modesChanged == value)
                {
                    return;
                }
                _modesChanged = value;
                RaisePropertyChanged(nameof(ModesChanged));
            }
        }

        private List<OLTSEngine> _activeOLTSEngines;
        public List<OLTSEngine> ActiveOLTSEngines
        {
            get { return _activeOLTSEngines; }
            private set
            {
                if(Equals(_activeOLTSEngines, value))
                {
                    return;
                }
                _activeOLTSEngines = value;
                RaisePropertyChanged(nameof(ActiveEngineCount));
                RaisePropertyChanged(nameof(ActiveOLTSEngines));
                // Only replacing the list reaches this line; the in-place Clear and Add in
                // InitEngines bypass this setter, so InitEngines sets ModesChanged itself.
                ModesChanged = true;
            }
        }

        public int ActiveEngineCount
        {
            get
            {
                return ActiveOLTSEngines == null ? 0 : ActiveOLTSEngines.Count;
            }
        }

        /// <summary>
        /// Gets the <see cref="OLTSEngine"/>s associated with this <see cref="OltsDevice"/>.
        /// </summary>
        public List<OLTSEngine> OLTSEngines {

            get {
                // Without a device an empty list is returned, so callers need no null check; each
                // access builds a new list.
                if (OltsDevice == null)
                {
                    return new List<OLTSEngine>();
                }
                // For example, a device with engines on Left, Right and some other port yields a
                // two-element list. Changing this list does not affect the device.
                return OltsDevice.Engines.Where(a => _validOLTSPorts.Contains(a.Port)).ToList();
            }
        }

        public bool IsTurboModuleConnected { get { return _rogueDeviceSupportService.IsTurboModuleConnected; } }

        /// <summary>
        /// The constructor subscribes to engine changes and then calls ResetState. Because
        /// _isResumed is still false, clearing OltsDevice wires no events. ModesChanged is forced
        /// true so that the first SetOLTSMode call sends modes.
        /// </summary>
        public OltsTestFragmentViewModel(IRogueDeviceSupportService rogueDeviceSupportService,  ILimitRepository limitRepository, IResultRepository resultRepository, IMessenger messenger)
        {
            _rogueDeviceSupportService = rogueDeviceSupportService;
            _limitRepository = limitRepository;
            _resultRepository = resultRepository;

            // Subscribe to the OLTS Device Engine changed
            _rogueDeviceSupportService.DeviceEngineChanged += OnDeviceEngineChanged;
            _validOLTSPorts = new List<PhysicalPorts>() { PhysicalPorts.Left, PhysicalPorts.Right };
            ActiveOLTSEngines = new List<OLTSEngine>();

            ResetState();
            ModesChanged = true;

            _messenger = messenger;
        }

        public async System.Threading.Tasks.Task<OLTSDevice> GetOltsDevice()
        {
            int poolId = System.Threading.Tasks.TaskScheduler.Current.Id;
            // Timestamps under the TURBO_TIMING log tag bracket the device lookup.
            Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragmentViewModel.GetOltsDevice/{poolId} entered |{(System.DateTime.Now - System.DateTime.MinValue).TotalMilliseconds}|{System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
            // With the turbo module connected, the cached device is returned without asking the
            // service; it is null if neither InitAsync nor an engine change has set it yet.
            if (IsTurboModuleConnected)
                return OltsDevice;

            // Assigning through the setter moves event handlers if the fragment is resumed and
            // refreshes the dependent bindings.
            OltsDevice = await _rogueDeviceSupportService.GetOltsDeviceAsync();
            Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragmentiewModel.GetOltsDevice/{poolId} after _rogueDeviceSupportService.GetOltsDeviceAsync |{(System.DateTime.Now - System.DateTime.MinValue).TotalMilliseconds}|{System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
            return OltsDevice;
        }

        public async System.Threading.Tasks.Task<MPODevice> GetMpoDevice()
        {
            return await _rogueDeviceSupportService.GetMpoDeviceAsync();
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="msg">Message.</param>
        public void LogError(string msg)
        {
            Logger.GetLogger().Log(msg);
        }

        public void LogError(string msg, params object[] args)
        {
            Logger.GetLogger().Log(msg, args);
        }

        public void LogDebug(string format, params object[] args)
        {
        }

        /// <summary>
        /// Switchs the engines.
        /// </summary>
        /// <param name="engine">Engine.</param>
        public async System.Threading.Tasks.Task SwitchEngines(Engine engine)
        {
            // If engine is neither LeftEngine nor RightEngine, this default stays and SetEngine is
            // asked for the left engine alone.
            var newEngine = Engine.LeftEngine;

            var currentEngines = _rogueDeviceSupportService.CurrentActiveEngines;
            switch (engine)
            {
                case Engine.LeftEngine:
                    // XOR toggles one flag in the current set. For example, current
                    // LeftEngine|RightEngine with LeftEngine passed gives RightEngine, and current
                    // RightEngine with LeftEngine passed gives LeftEngine|RightEngine.
                    newEngine = currentEngines ^ Engine.LeftEngine;
                    break;
                case Engine.RightEngine:
                    newEngine = currentEngines ^ Engine.RightEngine;
                    break;
            }

            await _rogueDeviceSupportService.SetEngine(newEngine);
        }

        /// <summary>
        /// Handles the service's DeviceEngineChanged event. A null engine list becomes an empty
        /// one, so ActiveOLTSEngines stays non-null, and the new list marks ModesChanged.
        /// </summary>
        private void OnDeviceEngineChanged(OLTSDevice oltsDevice, Engine userEngine, List<OLTSEngine> activeOLTSEngines)
        {
            OltsDevice = oltsDevice;
            EngineCount = (int)userEngine;
            ActiveOLTSEngines = activeOLTSEngines == null ? new List<OLTSEngine>() : activeOLTSEngines;
        }

        public void InitAsync()
        {
            // Both checks must pass; otherwise the failure is logged and the device and engine
            // state are left as they were.
            if (!_rogueDeviceSupportService.IsOltsDeviceReady)
            {
                LogError("InitAsync() OLTSDevice is not ready");
                return;
            }
            if (!_rogueDeviceSupportService.IsTurboModuleConnected) {
                LogError ("InitAsync() Turbo Mobule is not connected");
                return;
            }

            OltsDevice = _rogueDeviceSupportService.OltsDevice;
            // Dropped so that an environment from an earlier session is not reported until the
            // device sends a new valid one.
            _remoteTestEnvironment = null;
            var activeOLTSEngines = _rogueDeviceSupportService.ActiveOLTSEngines;
            ActiveOLTSEngines = activeOLTSEngines == null ? new List<OLTSEngine>() : activeOLTSEngines;
        }

        /// <summary>
        /// Oltses the device on cancel auto test requested.
        /// </summary>
        /// <param name="obj">string message object.</param>
        private void OltsDevice_OnCancelAutoTestRequested(string obj)
        {
            // Only attached while resumed; it turns the device's cancel request into a messenger
            // message for other listeners.
            LANLADOR.Foundation.Common.Logger.GetLogger().Log("OltsTestFragmentViewModel received a request to cancel auto test from {0}", obj);
            _messenger.Send<CancelAutoTestRequestedMessage>(new CancelAutoTestRequestedMessage());
        }

        /// <summary>
        /// Enables the engine by engine mode.
        /// </summary>
        /// <param name="engineModeType">Engine mode type.</param>
        public void EnableEngineByEngineMode(EngineModeType engineModeType)
        {
            // Takes the first engine on a valid port with the requested mode; if there is none,
            // the active list is left untouched.
            var engine = OLTSEngines.FirstOrDefault(a => a.ModeType == engineModeType);
            if(engine == null)
            {
                return;
            }

            // Replacing the list marks ModesChanged but sends nothing; SetOLTSMode must be called
            // for the device to change mode.
            ActiveOLTSEngines = new List<OLTSEngine>() { engine };
        }

        /// <summary>
        /// Inits the engines.
        /// </summary>
        /// <param name="testSetup">Test setup.</param>
        public void InitEngines(TestSetup testSetup)
        {
            // Only devices with both SM and MM engines select an engine by fiber mode; for other
            // devices the active engines and ModesChanged are left unchanged.
            if (!OLTSDeviceHasBothSMAndMMEngines())
            {
                return;
            }
            // Clearing happens before the null check, so a null setup leaves no active engine. The
            // in-place change raises no notification.
            ActiveOLTSEngines.Clear();

            if (testSetup == null)
            {
                LogError("InitEngines() FiberGroup has not TestSetup");
                return;
            }

            // If no engine matches the setup's fiber mode, the list stays empty and SetOLTSMode is
            // not called.
            var n = OLTSEngines.FirstOrDefault(a => a.ModeType == testSetup.FiberMode.ToEngineModeType());
            if(n == null) {
                return;
            }
            ActiveOLTSEngines.Add(n);
            // This overwrites any earlier true value with the result of comparing the device's
            // current modes to the new active engine, so an unchanged device is not reconfigured.
            ModesChanged = DidGeminiModeChanged();

            SetOLTSMode();
        }

        public void SetOLTSMode()
        {
            if (OltsDevice == null)
            {
                return;
            }
            // Nothing has changed since the last successful send, so the device is left as it is.
            if (!ModesChanged)
            {
                return;
            }
            // Keyed by engine index derived from each engine's port. With Left and Right active,
            // the map holds two entries, both AutoTest. Two engines mapping to the same index make
            // Add throw, and this happens before the try block.
            var gemModes = new Dictionary<int, GeminiModes>();
            ActiveOLTSEngines.ForEach((eng) => {
                gemModes.Add(GeminiEngineUtility.GetEngineIndex(eng.Port), GeminiModes.AutoTest);
            });
            try
            {
                // Main mode is enabled before the per-engine modes are set. ModesChanged is
                // cleared only when both calls succeed, so a failure leaves it set.
                OltsDevice.EnableMainMode();
                OltsDevice.SetOltsMode(gemModes);
                ModesChanged = false;
            }
            catch (Exception e)
            {
                // Any failure drops the device and the active engines. The new empty list sets
                // ModesChanged true again before the error is logged.
                OltsDevice = null;
                ActiveOLTSEngines = new List<OLTSEngine>();
                LogError("Device not found {0}", e.Message);
            }
        }

        /// <summary>
        /// Enables the engine by port.
        /// </summary>
        /// <param name="port">Port.</param>
        public void EnableEngineByPort(PhysicalPorts port)
        {
            // Same selection as EnableEngineByEngineMode, but matched by port; if no engine is on
            // that port, nothing changes.
            var engine = OLTSEngines.FirstOrDefault(a => a.Port == port);
            if (engine == null)
            {
                return;
            }
            ActiveOLTSEngines = new List<OLTSEngine>() { engine };
        }

        /// <summary>
        /// Determines whether the device has both SM and MM engines.
        /// </summary>
        /// <returns><c>true</c>, if the device has both SM and MM engines, <c>false</c> otherwise.</returns>
        public bool OLTSDeviceHasBothSMAndMMEngines()
        {
            return OLTSEngines.HasBothSMAndMM();
        }

        public bool OLTSDeviceIsSingleEngine()
        {
            // Counts engines on the Left or Right port; the result is true only for exactly one
            // engine, and false for zero or two.
            int count = OLTSEngines.Count(a => _validOLTSPorts.Contains(a.Port));
            return count == 1;
        }

        private void ResetState()
        {
            // Clears the device and seeds EngineCount from the service's current engine selection.
            OltsDevice = null;
            EngineCount = (int)_rogueDeviceSupportService.CurrentActiveEngines;
        }

        /// <summary>
        /// Gets the limit.
        /// </summary>
        /// <returns>The limit.</returns>
        /// <param name="testSetup">Test setup.</param>
        public Limit GetLimit(TestSetup testSetup)
        {
            if (testSetup == null)
            {
                throw new ArgumentNullException(nameof(testSetup), "Test Setup cannot be Null");
            }

            // The limit is looked up by the setup's LimitId; the overload below takes the id
            // directly.
            return _limitRepository.Get(testSetup.LimitId);
        }

        public Limit GetLimit(string id)
        {
            return _limitRepository.Get(id);
        }

        public OLTSEngine GetActiveOLTSEngineByPort(PhysicalPorts port)
        {
            // Searches only the active engines and returns null if none is on the port.
            var eng = ActiveOLTSEngines.FirstOrDefault ((OLTSEngine p) => { 
                return p.Port == port;
            });
            return eng;
        }

        public OLTSEngine GetActiveOLTSEngineByEngineMode(EngineModeType engineMode)
        {
            return ActiveOLTSEngines.FirstOrDefault((OLTSEngine arg) => arg.ModeType == engineMode);
        }

        public void SetCurrentFiberGroup(FiberGroup fiberGroup)
        {
            // The group is always replaced, but when it or its TestSetups is null, LossTestSetup
            // keeps its previous value.
            FiberGroup = fiberGroup;

            if (FiberGroup == null || FiberGroup.TestSetups == null) {
                return;
            }

            // Null if no setup reports IsLoss.
            LossTestSetup = FiberGroup.TestSetups.FirstOrDefault (a => a.IsLoss ());
        }

        public bool CanRunORL()
        {
            // Returns true when there is no loss setup or ORL is not requested. Otherwise it
            // returns false only for multimode fiber; for example, RunORLTest with MULTIMODE gives
            // false.
            var ts = LossTestSetup;
            if(ts == null || !ts.RunORLTest)
            {
                return true;
            }

            return ts.FiberMode != FiberMode.MULTIMODE;
        }

        public IList<TestMethod> GetTestMethods()
        {
            IList<TestMethod> methods = new List<TestMethod>();
            // Without a loss setup, an empty list is returned rather than null.
            if (LossTestSetup != null)
            {
                methods = LossTestSetup.GetTestMethods();
            }
            return (methods);
        }

		public int GetFiberIndex()
		{
			int index = 0;

			// With zero or several active engines the index is 0; only a single active engine
			// yields the index derived from its port.
			if (ActiveEngineCount == 1)
			{
				index = GeminiEngineUtility.GetEngineIndex(ActiveOLTSEngines[0].Port);
			}
			return index;
		}

        /// <summary>
        /// Compares the engine indexes in the device's mode map with those of the active engines.
        /// No device gives false, and a null or empty map gives true. Unequal counts give true;
        /// otherwise the result is true only if no index is shared. For example, keys {a,b} against
        /// active {a,c} gives false, while {a} against {c} gives true.
        /// </summary>
        private bool DidGeminiModeChanged()
        {
            if (OltsDevice == null)
            {
                return false;
            }
            if(OltsDevice.Modes == null || !OltsDevice.Modes.Any())
            {
                return true;
            }
            List<int> oltsModes = OltsDevice.Modes.Keys.ToList();
            List<int> activeOltsEngines = ActiveOLTSEngines.Select(a => GeminiEngineUtility.GetEngineIndex(a.Port)).ToList();
            if (oltsModes.Count != activeOltsEngines.Count)
            {
                return true;
            }
            bool contains = oltsModes.Any(activeOltsEngines.Contains);
            return !contains;
        }

        /// <summary>
        /// Gets the type of the hardware family.
        /// <para><b>Note:</b> The implemetation for getting this is a result of an iterative process. 
        /// </para>
        /// </summary>
        /// <returns>The hardware family.</returns>
        public HardwareFamily GetHardwareFamily()
        {
            var hasBothEngines = OLTSDeviceHasBothSMAndMMEngines();
            var isSingleEngine = OLTSDeviceIsSingleEngine();
            // Passes the loss setup's fiber mode (null without a setup) and the first active
            // engine's port, or Unknown when no engine is active.
            return HardwareFamily.Create(hasBothEngines, LossTestSetup?.FiberMode, ActiveEngineCount > 0 ? ActiveOLTSEngines[0].Port : PhysicalPorts.Unknown, isSingleEngine);
        }


        /// <summary>
        /// Handles lifecycle <see cref="Android.App.Fragment.OnResume()"/>.
        /// </summary>
        public void OnResume()
        {
            // Unsubscribe from message.
            _messenger.Unregister<OLTSDeviceConnectionChangedMessage>(this, OnOltsConnectionChanged);

            // Observe events.
            _isResumed = true;
            // Handlers go on the current device. Because the OPLTS connection message registered
            // in OnPause was dropped above, ConnectionStateChangedOnInvisible keeps whatever it
            // reached while paused.
            if (OltsDevice != null)
            {
                OltsDevice.OnCancelAutoTestRequested += OltsDevice_OnCancelAutoTestRequested;
                OltsDevice.OnTestEnvironmentReceived += OltsDevice_OnTestEnvironmentReceived;
            }
            // OnPause must remove these same handlers; if the device changes in between, the
            // OltsDevice setter moves the handlers to the new device.
            _rogueDeviceSupportService.MPODeviceConnectionChanged += OnMpoDeviceConnectionChanged;
        }

        /// <summary>
        /// Handles lifecycle <see cref="Android.App.Fragment.OnPause()"/>.
        /// </summary>
        public void OnPause()
        {
            // Reset before registering, so only changes that happen while paused set the flag.
            ConnectionStateChangedOnInvisible = false;

            // Subscribe to message.
            _messenger.Register<OLTSDeviceConnectionChangedMessage>(this, OnOltsConnectionChanged);

            // Unobserve events.
            _isResumed = false;
            // Detaches from the current device; with _isResumed now false, later device changes
            // attach nothing until OnResume.
            if (OltsDevice != null)
            {
                OltsDevice.OnCancelAutoTestRequested -= OltsDevice_OnCancelAutoTestRequested;
                OltsDevice.OnTestEnvironmentReceived -= OltsDevice_OnTestEnvironmentReceived;
            }
            _rogueDeviceSupportService.MPODeviceConnectionChanged -= OnMpoDeviceConnectionChanged;
        }

        /// <summary>
        /// Gets the test environment from this device.
        /// </summary>
        /// <returns>A <see cref="TestEnvironment"/>.</returns>
        public TestEnvironment GetMainUnitTestEnvironment()
        {
            // The main unit environment comes from the service, while the remote one comes from
            // the device's event.
            return _rogueDeviceSupportService.GetTestEnvironmentInfo();
        }

        /// <summary>
        /// Gets the reference unit test environmentinfo.
        /// </summary>
        /// <returns></returns>
        public TestEnvironment GetRemoteTestEnvironment()
        {
            // Null until a valid environment arrives after construction or the last InitAsync.
            return _remoteTestEnvironment;
        }

        // Callback for OLTSDevice Events.

        void OnOltsConnectionChanged(OLTSDeviceConnectionChangedMessage obj)
        {
            // Registered only between OnPause and OnResume.
            ConnectionStateChangedOnInvisible = true;
        }

        void OltsDevice_OnTestEnvironmentReceived(TestEnvironment testEnvironment)
        {
            // Defensive.
            if (testEnvironment != null && testEnvironment.IsValid())
            {
                // Null or invalid environments are ignored, so the previous valid one is kept.
                _remoteTestEnvironment = testEnvironment;
            }
        }

        private void OnMpoDeviceConnectionChanged(object sender, bool connected)
        {
            // Subscribed only while resumed; it forwards the MPO connection state as a messenger
            // message.
            _messenger.Send<MpoDeviceConnectionChangedMessage>(new MpoDeviceConnectionChangedMessage(connected));
        }

        /// <summary>
        /// Fills in missing remote environments for a fiber group's results. It returns early if no
        /// result lacks one, or if no result has an environment with a non-empty AppVersion to copy
        /// from. For example, with results A (AppVersion set), B (null) and C (null), B and C
        /// receive A's RemoteEnviroment and each is saved.
        /// </summary>
        public void CheckAndFixResultEmptyInformation(FiberGroup fiberGroup)
        {
            var results = _resultRepository.FindByFiberGroup(fiberGroup);
            var emptyData = results.Where((arg) => arg.RemoteEnviroment == null).ToList();
            if(emptyData.NotAny())
            {
                return;
            }

            var targetData = results.FirstOrDefault((arg) => !string.IsNullOrEmpty(arg?.RemoteEnviroment?.AppVersion));
            if (targetData == null)
                return;

            for (var i = 0; i < emptyData.Count; i ++)
            {
                var item = emptyData[i];
                item.RemoteEnviroment = targetData.RemoteEnviroment;
                _resultRepository.Save(item, false);
            }
        }
    }
}
