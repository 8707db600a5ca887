/*
 * Runs the remote-mode single-fiber test screen. It takes an OLTS device from the device support
 * service, listens to the device's fiber-switch, test-fiber, test-completed and engine-connection
 * callbacks, and re-raises them as view-facing events whose instruction text comes from the
 * Android Activity's resources, so Activity must be set before the device starts calling back.
 * Startup goes InitializeDeviceAsync, then Initialize, which waits for remote mode, calls
 * SetEventHandlers and raises InitializationComplete. The service's DeviceEngineChanged callback
 * swaps in a new device and resubscribes, while disconnect messages clear it. SetEventHandlers and
 * UnSetEventHandlers share the eventsSet flag, and the simulator commands raise the same events
 * with fixed values.
 */
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Devices;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Shared.Messages;
using Gemini.Olts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;


namespace Gemini.Playground
{
    /// <summary>
    /// Payload for a request to move the jumper to another fiber: the engine, its current link
    /// state, the fiber group, the target fiber, the per-engine fiber map and the instruction text
    /// to show.
    /// </summary>
    public class FiberSwitchRequestedEventArgs : EventArgs
    {
        public int EngineIndex { get; private set; }

        public string Instruction { get; private set; }

        public bool IsConnected { get; private set; }

        public string FiberGroup { get; private set; }

        public long Fiber { get; private set; }
        /// <summary>
        /// Holds the dictionary reference it was given; from RaiseOnFiberSwitchRequested this is
        /// the view model's own _fiberForEngine, so later requests change what it contains.
        /// </summary>
        public IDictionary<int, long> FiberForEngine { get; private set; }

        public FiberSwitchRequestedEventArgs(int engineIndex, bool isConnected, string fiberGroup, long fiber, IDictionary<int, long> fiberForEngine, string instruction)
        {
            EngineIndex = engineIndex;
            IsConnected = isConnected;
            FiberGroup = fiberGroup;
            Fiber = fiber;
            FiberForEngine = fiberForEngine;
            Instruction = instruction;
        }
    }

    /// <summary>
    /// Reports one engine's link state; when raised from a device callback, IsConnected is true for
    /// the Linked and Testing states.
    /// </summary>
    public class EngineConnectionChangedEventArgs : EventArgs
    {
        
        public int EngineIndex { get; private set; }

        public bool IsConnected { get; private set; }

        public string FiberGroup { get; private set; }


        public EngineConnectionChangedEventArgs(int engineIndex, bool isConnected, string fiberGroup)
        {
            EngineIndex = engineIndex;
            IsConnected = isConnected;
            FiberGroup = fiberGroup;
        }
    }

    /// <summary>
    /// Progress for the fiber being tested on one engine, with the instruction text to display.
    /// </summary>
    public class SingleFiberTestProgressEventArgs : EventArgs
    {
        public int EngineIndex { get; private set; }

        public string FiberGroup { get; private set; }

        public long FiberNumber { get; private set; }

        public string Instruction { get; private set; }

        public SingleFiberTestProgressEventArgs(int engineIndex, string fiberGroup, long fiberNumber, string instructionText)
        {
            EngineIndex = engineIndex;
            FiberGroup = fiberGroup;
            FiberNumber = fiberNumber;
            Instruction = instructionText;
        }
    }
    /// <summary>
    /// Exposes device state and commands to the view and converts device callbacks into the events
    /// below.
    /// </summary>
    public class RemoteSingleFiberModeViewModel : ViewModelBase
    {
        private readonly IRogueDeviceSupportService _rogueDeviceSupportService;
        private readonly IMessenger _messenger;
        private readonly IProgressDialogService _progressDialogService;
        private readonly IEmulationModeService _emulationModeService;
        private readonly IAudioService _audioService;

        /// <summary>
        /// Last fiber requested for each engine index, written by both fiber callbacks; replaced by
        /// an empty map on every InitializeDeviceAsync.
        /// </summary>
        private Dictionary<int, long> _fiberForEngine = new Dictionary<int, long>();
        private OLTSDevice oltsDevice;
        private string fiberGroup;

        private bool bothSmMmExist;

        private RelayCommand fiberSwitchCommand;
        private RelayCommand engine0SimulatorCommand;
        private RelayCommand engine1SimulatorCommand;

        /// <summary>
        /// Reset to false in OnPause and set to true by any connection message received while
        /// paused, so the view can tell on return that the connection changed.
        /// </summary>
        private bool connectionStateChangedOnInvisible;

        /// <summary>
        /// Also raises Engines and IsDeviceInitialized, because both are computed from the device.
        /// </summary>
        public OLTSDevice OltsDevice
        {
            get { return oltsDevice; }
            private set
            {
                if (Equals(oltsDevice, value)) return;
                oltsDevice = value;

                RaisePropertyChanged("Engines");
                RaisePropertyChanged("IsDeviceInitialized");
                RaisePropertyChanged("OltsDevice");
            }
        }

        public Engine CurrentActiveEngines => _rogueDeviceSupportService.CurrentActiveEngines;

        /// <summary>
        /// Dereferences OltsDevice, so it is only readable while IsDeviceInitialized is true.
        /// </summary>
        public IList<OLTSEngine> Engines => OltsDevice.Engines;

        public string FiberGroup
        {
            get { return fiberGroup; }
            private set
            {
                if (string.Equals(fiberGroup, value, StringComparison.Ordinal)) return;
                fiberGroup = value;

                RaisePropertyChanged("FiberGroup");
            }
        }

        public bool BothSmMmExist
        {
            get { return bothSmMmExist; }
            private set
            {
                if (bothSmMmExist == value) return;
                bothSmMmExist = value;

                RaisePropertyChanged("BothSmMmExist");
            }
        }

        public RelayCommand FiberSwitchCommand
        {
            get { return fiberSwitchCommand; }
            set
            {
                if (Equals(fiberSwitchCommand, value)) return;
                fiberSwitchCommand = value;

                RaisePropertyChanged("FiberSwitchCommand");
            }
        }

        public RelayCommand Engine0SimulatorCommand
        {
            get { return engine0SimulatorCommand; }
            set
            {
                if (Equals(engine0SimulatorCommand, value)) return;
                engine0SimulatorCommand = value;

                RaisePropertyChanged("Engine0SimulatorCommand");
            }
        }

        public RelayCommand Engine1SimulatorCommand
        {
            get { return engine1SimulatorCommand; }
            set
            {
                if (Equals(engine1SimulatorCommand, value)) return;
                engine1SimulatorCommand = value;

                RaisePropertyChanged("Engine1SimulatorCommand");
            }
        }

        public bool ConnectionStateChangedOnInvisible
        {
            get { return connectionStateChangedOnInvisible; }
            private set
            {
                if (connectionStateChangedOnInvisible == value) return;
                connectionStateChangedOnInvisible = value;

                RaisePropertyChanged("ConnectionStateChangedOnInvisible");
            }
        }

        private Android.Support.V4.App.FragmentActivity activity;

        public Android.Support.V4.App.FragmentActivity Activity
        {
            get { return activity; }
            set
            {
                if (Equals(activity, value)) return;
                activity = value;

                RaisePropertyChanged("Activity");
            }
        }

        /// <summary>
        /// One toggled link state per engine index 0 and 1. It is allocated in
        /// InitializeDeviceAsync, so the simulator commands and emulated RefreshDeviceState need
        /// that call first.
        /// </summary>
        private bool[] simulateIsConnected;

        public bool[] SimulateIsConnected
        {
            get { return simulateIsConnected; }
            private set
            {
                if (Equals(simulateIsConnected, value)) return;
                simulateIsConnected = value;

                RaisePropertyChanged("SimulateIsConnected");
            }
        }

        private bool isEmulationMode;
        
        public bool IsEmulationMode
        {
            get { return isEmulationMode; }
            private set
            {
                if (isEmulationMode == value) return;
                isEmulationMode = value; 
                RaisePropertyChanged("IsEmulationMode");
            }
        }

        public bool IsDeviceInitialized
        {
            get { return OltsDevice != null; }
        }

        public bool IsDeviceConnected
        {
            get { return _rogueDeviceSupportService.IsDeviceConnected; }
        }

        public bool IsTurboModuleConnected
        {
            get { return _rogueDeviceSupportService.IsTurboModuleConnected; }
        }

        private List<OLTSEngine> activeOLTSEngines;

        /// <summary>
        /// The setter also raises ActiveEngineCount, which is computed from this list.
        /// </summary>
        public List<OLTSEngine> ActiveOLTSEngines
        {
            get { return activeOLTSEngines; }
            private set
            {
                if (Equals(activeOLTSEngines, value)) return;
                activeOLTSEngines = value;

                RaisePropertyChanged("ActiveEngineCount");
                RaisePropertyChanged("ActiveOLTSEngines");
            }
        }

        public int ActiveEngineCount
        {
            get
            {
                if (ActiveOLTSEngines == null)
                    return 0;

                return ActiveOLTSEngines.Count;
            }
        }

        /// <summary>
        /// True while this instance's four handlers are attached to OltsDevice; UnSetEventHandlers
        /// detaches only when it is set.
        /// </summary>
        private bool eventsSet;

        public event EventHandler<FiberSwitchRequestedEventArgs> FiberSwitchRequested;
        public event EventHandler<EngineConnectionChangedEventArgs> EngineConnectionChanged;
        public event EventHandler<SingleFiberTestProgressEventArgs> TestProgress;

        public event EventHandler<System.EventArgs> TestStarted;

        public event EventHandler<TestCompletedEventArgs> TestEnded;
        public event EventHandler<EventArgs> InitializationComplete;

        /// <summary>
        /// Subscribes to the service's engine-change callback for the object's lifetime and calls
        /// Init, so the view model starts with no device and an empty engine list.
        /// </summary>
        public RemoteSingleFiberModeViewModel(
            IEmulationModeService emulationModeService,
            IProgressDialogService progressDialogService, IMessenger messenger,
            IRogueDeviceSupportService rogueDeviceSupportService,
            IAudioService audioService
        )
        {
            _rogueDeviceSupportService = rogueDeviceSupportService;
            _messenger = messenger;
            _progressDialogService = progressDialogService;
            _emulationModeService = emulationModeService;
            _audioService = audioService;

            _rogueDeviceSupportService.DeviceEngineChanged += OnDeviceEngineChanged;

            BothSmMmExist = false;
            
            FiberSwitchCommand = new RelayCommand(SimulateOnFiberSwitchRequested);

            Engine0SimulatorCommand = new RelayCommand(SimulateOnEngine0ConnectionConnect);

            Engine1SimulatorCommand = new RelayCommand(SimulateOnEngine1ConnectionChanged);

            Init();
        }

        /// <summary>
        /// Detaches from the previous device before Initialize can replace it, then resets the
        /// fiber map and both simulator states. Emulation mode is read after initialization
        /// finishes.
        /// </summary>
        public async Task InitializeDeviceAsync()
        {
            UnSetEventHandlers();

            _fiberForEngine = new Dictionary<int, long>();   
            SimulateIsConnected = new bool[2];
            await Initialize();
            IsEmulationMode = _emulationModeService.IsEmulationModeEnabled();

        }

        /// <summary>
        /// Returns early without raising InitializationComplete when the service reports no ready
        /// device or produces no device after InitializeRemoteMode.
        /// </summary>
        private async Task Initialize()
        {
            Logger.GetLogger().Log("[Remote.SingleFiberModeViewModel.Initialize()] Started");

            if (!_rogueDeviceSupportService.IsOltsDeviceReady)
            {
                return;
            }
        
            await _rogueDeviceSupportService.InitializeRemoteMode();
            OltsDevice = _rogueDeviceSupportService.OltsDevice;

            if (OltsDevice == null)
            {
                return;
            }

            ActiveOLTSEngines = _rogueDeviceSupportService.ActiveOLTSEngines;
            // True only when the device has at least one multimode and one single-mode engine;
            // SwitchEngines uses this to refuse running both engines together.
            BothSmMmExist =
                OltsDevice.Engines.ToList().Exists(x => x.ModeType == EngineModeType.MULTIMODE) &&
                OltsDevice.Engines.ToList().Exists(x => x.ModeType == EngineModeType.SINGLEMODE);

            // Wait (Delay) for remote mode to be fully established.
            await Task.Delay(2000);

            // Subscribing after the delay keeps device callbacks from being handled before remote
            // mode is established.
            SetEventHandlers();

            if (InitializationComplete != null)
            {
                InitializationComplete(this, new EventArgs());
            }

            Logger.GetLogger().Log("[Remote.SingleFiberModeViewModel.Initialize()] Successfully completed");
        }

        /// <summary>
        /// Only Linked and Testing count as connected; every other state is reported as
        /// disconnected. The fiber group sent is the last one stored by a fiber callback.
        /// </summary>
        private void OnEngineConnectionChanged(int engineIndex, OLTSStates connected)
        {
            var isConnected = connected == OLTSStates.Linked || connected == OLTSStates.Testing;

            RaiseOnEngineConnectionChanged(engineIndex, isConnected, FiberGroup);
        }

        /// <summary>
        /// Records the fiber for the engine, sends a "testing fiber N" progress instruction, then
        /// raises TestStarted. Activity must be set because the text comes from its resources.
        /// </summary>
        private void OnTestFiberRequested(int engineIndex, string fiberGroup, long fiber)
        {
            _fiberForEngine[engineIndex] = fiber;
            FiberGroup = fiberGroup;
            
            var instruction =
                $"{Activity.Resources.GetString(Resource.String.TestingFiber)} {fiber}";

            RaiseOnTestProgress(engineIndex, fiberGroup, fiber, instruction);

            if (TestStarted != null)
            {
                TestStarted(this, new EventArgs());
            }
        }

        /// <summary>
        /// Runs as async void from the device callback. It records the fiber and notifies the main
        /// device, then waits for the engine to unlink. Next it raises the switch request with a
        /// "connect jumper N" instruction, waits for the link to return and reports that the new
        /// fiber is being tested.
        /// </summary>
        private async void OnFiberSwitchRequested(int engineIndex, string fiberGroup, long fiber)
        {
            _fiberForEngine[engineIndex] = fiber;

            //PET-188 Sending TestEnvironment message to main device to prevent it from re-taking its control.
            SendTestEnvironmentMessage();

            FiberGroup = fiberGroup;
            
            await OltsDevice.WaitForUnlink(engineIndex);

            // The device can be cleared by a disconnect message or by OnOltsConnectionChanged
            // while the unlink wait is pending, so it is checked again before use.
            if (OltsDevice == null)
            {
                return;
            }

            var isConnected = OltsDevice.IsConnected(engineIndex);

            var instruction =
                $"{Activity.Resources.GetString(Resource.String.ConnectJumper)} {fiber}";

            RaiseOnFiberSwitchRequested(engineIndex, isConnected, fiberGroup, fiber, _fiberForEngine, instruction);

            // Testing progress is reported only after the user has reconnected and the engine
            // links again.
            await OltsDevice.WaitForLink(engineIndex);

            instruction =
                $"{Activity.Resources.GetString(Resource.String.TestingFiber)} {fiber}";

            RaiseOnTestProgress(engineIndex, fiberGroup, fiber, instruction);
        }

        /// <summary>
        /// Each Raise helper builds its args only when there is a subscriber.
        /// </summary>
        private void RaiseOnEngineConnectionChanged(int engineIndex, bool isConnected, string fiberGroup)
        {
            if (EngineConnectionChanged != null)
            {
                var ea = new EngineConnectionChangedEventArgs(engineIndex, isConnected, fiberGroup);
                EngineConnectionChanged(this, ea);
            }
        }

        private void RaiseOnFiberSwitchRequested(int engineIndex,
            bool isConnected, string fiberGroup, long fiber, IDictionary<int, long> fiberForEngine, string instruction)
        {
            if (FiberSwitchRequested != null)
            {
                var ea = new FiberSwitchRequestedEventArgs(engineIndex,
                    isConnected, fiberGroup, fiber, fiberForEngine, instruction);
                FiberSwitchRequested(this, ea);
            }
        }

        private void RaiseOnTestProgress(int engineIndex, string fiberGroup, long fiber, string instruction)
        {
            if (TestProgress != null)
            {
                var ea = new SingleFiberTestProgressEventArgs(engineIndex,
                    fiberGroup, fiber, instruction);
                TestProgress(this, ea);
            }
        }

        /// <summary>
        /// Simulator command: engine 0, connected, fiber 2, with fixed group and instruction text.
        /// </summary>
        private void SimulateOnFiberSwitchRequested()
        {
            RaiseOnFiberSwitchRequested(0, true,
                "My FiberGroup", 2, _fiberForEngine, "Connect fiber X");
        }

        /// <summary>
        /// Each press flips engine 0's simulated state, e.g. false to true on the first press, and
        /// raises the new value. SimulateIsConnected must already be allocated.
        /// </summary>
        private void SimulateOnEngine0ConnectionConnect()
        {
            SimulateIsConnected[0] = !SimulateIsConnected[0];
            RaiseOnEngineConnectionChanged(0, SimulateIsConnected[0], "Simulate OnEngineConnectionChanged");
        }

        private void SimulateOnEngine1ConnectionChanged()
        {
            SimulateIsConnected[1] = !SimulateIsConnected[1];
            RaiseOnEngineConnectionChanged(1, SimulateIsConnected[1], "Simulate OnEngineConnectionChanged");
        }

        /// <summary>
        /// Maps the active engine to a port: Left for LeftEngine, Right for RightEngine, and Left
        /// for any other combination such as both engines. Returns null rather than a task when the
        /// device is not connected or not initialized, so callers must check before awaiting.
        /// </summary>
        public Task SetReferencingMode()
        {
            if (IsDeviceConnected && IsDeviceInitialized)
            {
                var port = PhysicalPorts.Left;

                if (CurrentActiveEngines == Engine.LeftEngine)
                {
                    port = PhysicalPorts.Left;
                }
                else if (CurrentActiveEngines == Engine.RightEngine)
                {
                    port = PhysicalPorts.Right;
                }

                return SetReferencing(port);
            }

            return null;
        }

        /// <summary>
        /// Remote mode is enabled first, then AutoTest is set for the single engine index that
        /// belongs to the port.
        /// </summary>
        private async Task SetReferencing(PhysicalPorts port)
        {
            await OltsDevice.EnableRemoteMode();

            var setting = new Dictionary<int, GeminiModes>
            {
                {GeminiEngineUtility.GetEngineIndex(port), GeminiModes.AutoTest},
            };

            await OltsDevice.SetOltsMode(setting);
        }

        public void ShowProgress(string msg)
        {
            _progressDialogService.ShowLoading(msg, null);
        }

        public void DismissProgress()
        {
            _progressDialogService.Dismiss();
        }

        public void SendLoadEngineCompletedMessage()
        {
            // Reports success according to whether a device is present when the call is made.
            _messenger.Send(new LoadEngineCompletedMessage {CompletedSucessfully = IsDeviceInitialized});
        }

        public void RegisterMessages()
        {
            // The async lambda awaits reinitialization inside the handler, while the messenger
            // itself does not wait for it.
            _messenger.Register<HardwareConnectedMessage>(this,
                async message => await HandleHardwareConnectedMessage(message));
            _messenger.Register<HardwareDisconnectedMessage>(this, HandleHardwareDisConnectedMessage);
            _messenger.Register<TurboModuleDisconnectedMessage>(this, HandleModuleDisconnectedMessage);
        }

        public void UnRegisterMessages()
        {
            _messenger.Unregister<HardwareConnectedMessage>(this);
            _messenger.Unregister<HardwareDisconnectedMessage>(this);
            _messenger.Unregister<TurboModuleDisconnectedMessage>(this);
        }

        private async Task HandleHardwareConnectedMessage(HardwareConnectedMessage message)
        {
            await InitializeDeviceAsync();
            
            Console.WriteLine("HandleHardwareConnectedMessage() Device successfully connected");
        }

        private void HandleHardwareDisConnectedMessage(HardwareDisconnectedMessage message)
        {
            OltsDevice = null;
            ActiveOLTSEngines.Clear(); // refresh what we need in order to display the connected state.
        }

        private void HandleModuleDisconnectedMessage(TurboModuleDisconnectedMessage obj)
        {
            OltsDevice = null;
            ActiveOLTSEngines.Clear(); // refresh what we need in order to display the connected state.
        }

        /// <summary>
        /// Does nothing without a device. It detaches first so that a repeat call on the same
        /// device does not attach the handlers twice.
        /// </summary>
        public void SetEventHandlers()
        {
            if (OltsDevice == null)
            {
                return;
            }

            UnSetEventHandlers();

            OltsDevice.OnFiberSwitchRequested += OnFiberSwitchRequested;
            OltsDevice.OnTestFiberRequested += OnTestFiberRequested;
            OltsDevice.OnEngineConnectionChanged += OnEngineConnectionChanged;
            OltsDevice.OnTestCompletedRequested += OnTestCompletedRequested;
            eventsSet = true;

            Logger.GetLogger().Log("SetEventHandlers() Event Handlers successfully set");
        }

        /// <summary>
        /// Forwards the completion to the view, then plays the success or failure sound chosen by
        /// DidPass.
        /// </summary>
        private void OnTestCompletedRequested(object sender, TestCompletedEventArgs eventArgs)
        {
            TestEnded?.Invoke(this, eventArgs);
            _audioService.PlaySuccessOrFail(eventArgs.DidPass);
        }

        /// <summary>
        /// Does nothing without a device or when no handlers are recorded as attached.
        /// </summary>
        public void UnSetEventHandlers()
        {
            if (OltsDevice == null)
            {
                return;
            }

            if (!eventsSet)
            {
                return;
            }

            OltsDevice.OnFiberSwitchRequested -= OnFiberSwitchRequested;
            OltsDevice.OnTestFiberRequested -= OnTestFiberRequested;
            OltsDevice.OnTestCompletedRequested -= OnTestCompletedRequested;
            OltsDevice.OnEngineConnectionChanged -= OnEngineConnectionChanged;

            eventsSet = false;

            Logger.GetLogger().Log("SetEventHandlers() Event Handlers successfully unset");
        }

        /// <summary>
        /// Replaces the device only when the service is connected in remote mode; otherwise the
        /// current device is kept. It then raises a connection event for engine index 0 and for
        /// index 1, each only if that index appears in the device's Modes. In emulation the state
        /// comes from the simulator flags instead of the device.
        /// </summary>
        public void RefreshDeviceState()
        {
            if (!IsOltsDeviceReady)
            {
                return;
            }

            if (_rogueDeviceSupportService.IsConnectedAsRemoteMode)
            {
                OltsDevice = _rogueDeviceSupportService.OltsDevice;
            }

            if (OltsDevice == null)
            {
                return;
            }

            if (OltsDevice.Modes.ContainsKey(0))
            {
                bool isConnected;

                if (IsEmulationMode)
                {
                    isConnected = SimulateIsConnected[0];
                }
                else
                {
                    isConnected = OltsDevice.IsConnected(0);
                }

                RaiseOnEngineConnectionChanged(0, isConnected, FiberGroup);
            }

            if (OltsDevice.Modes.ContainsKey(1))
            {
                bool isConnected;

                if (IsEmulationMode)
                {
                    isConnected = SimulateIsConnected[1];
                }
                else
                {
                    isConnected = OltsDevice.IsConnected(1);
                }

                RaiseOnEngineConnectionChanged(1, isConnected, FiberGroup);
            }
        }

        /// <summary>
        /// Detaches handlers, then asks the main device to cancel its auto test and waits for
        /// acknowledgement through the completion source. Finally it toggles the requested engine's
        /// bit in the current engine flags and applies the result.
        /// </summary>
        public async Task SwitchEngines(Engine engine)
        {
            UnSetEventHandlers();
            
            var resultEngine = engine;

            var cancelAutoCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                _rogueDeviceSupportService.SendCancelAutoMessage("RemoteOnPause", cancelAutoCompletionSource);
            }
            catch (NullReferenceException)
            {
                Logger.GetLogger().Log("[RemoteSingleFiberModeViewModel] Unable to send cancel auto test message to main. NullReferenceException");
                // Cancelling the source makes the await below throw, which sends control to the
                // catch that reattaches handlers and rethrows.
                cancelAutoCompletionSource.SetCanceled();
            }
            catch (TimeoutException)
            {
                Logger.GetLogger().Log("[RemoteSingleFiberModeViewModel] Unable to send cancel auto test message to main. TimeoutException");
                cancelAutoCompletionSource.SetCanceled();
            }

            try
            {
                await cancelAutoCompletionSource.Task;
            }
            catch
            {
                // Handlers are restored before the exception propagates, so a failed switch leaves
                // the screen listening as before.
                SetEventHandlers();
                throw;
            }

            //PET-218 If cancel auto completion success, remote will review engine load event but it takes more time than main.
            //so add delay.
            Thread.Sleep(500);

            var currentEngines = _rogueDeviceSupportService.CurrentActiveEngines;

            // Example: current LeftEngine with RightEngine requested gives Left ^ Right, both
            // engines. Current Left|Right with LeftEngine requested gives RightEngine alone. Other
            // requested values pass through unchanged.
            switch (engine)
            {
                case Engine.LeftEngine:
                    resultEngine = currentEngines ^ Engine.LeftEngine;
                    break;
                case Engine.RightEngine:
                    resultEngine = currentEngines ^ Engine.RightEngine;
                    break;
            }

            // When single-mode and multimode engines both exist, a result of both engines is
            // replaced by the requested engine alone, e.g. Left current plus Right requested
            // becomes Right only.
            if (BothSmMmExist && resultEngine == (Engine.LeftEngine | Engine.RightEngine))
            {
                resultEngine = engine;
            }

            await _rogueDeviceSupportService.SetEngine(resultEngine);
        }

        /// <summary>
        /// Re-applies the service's current engine selection when a device is ready.
        /// </summary>
        public async Task RestoreState()
        {
            if (!IsOltsDeviceReady) { return; }

            await _rogueDeviceSupportService.SetEngine(_rogueDeviceSupportService.CurrentActiveEngines);
        }

        /// <summary>
        /// Detaches from the old device before replacing it, then attaches to the new one and
        /// pushes fresh connection states to the view.
        /// </summary>
        private void OnDeviceEngineChanged(OLTSDevice oltsDevice, Engine userEngine, List<OLTSEngine> activeOLTSEngines)
        {
            UnSetEventHandlers();

            OltsDevice = oltsDevice;

            ActiveOLTSEngines = activeOLTSEngines;

            SetEventHandlers();

            RefreshDeviceState();
        }

        /// <summary>
        /// Leaves the view model with no device and an empty, non-null engine list, so
        /// ActiveEngineCount reads 0.
        /// </summary>
        public void Init()
        {
            OltsDevice = null;
            ActiveOLTSEngines = new List<OLTSEngine>();
        }

        /// <summary>
        /// Falls back to SINGLEMODE when there are no active engines; otherwise takes the mode of
        /// the first active engine.
        /// </summary>
        public EngineModeType GetEngineModeType()
        {
            if (ActiveEngineCount == 0)
                return EngineModeType.SINGLEMODE;

            return ActiveOLTSEngines[0].ModeType;
        }

        /// <summary>
        /// Resets the mixed-mode flag along with the device and engine list.
        /// </summary>
        public void ClearState()
        {
            BothSmMmExist = false;

            OltsDevice = null;
            ActiveOLTSEngines = new List<OLTSEngine>();
        }

        public bool IsOltsDeviceReady
        {
            get { return _rogueDeviceSupportService.IsOltsDeviceReady; }
        }

        /// <summary>
        /// Asks the main device to cancel auto testing without waiting for a reply, then watches
        /// for connection changes while the screen is hidden.
        /// </summary>
        internal void OnPause()
        {
            _rogueDeviceSupportService.SendCancelAutoMessage("RemoteOnPause", null);

            ConnectionStateChangedOnInvisible = false;

            _messenger.Register<OLTSDeviceConnectionChangedMessage>(this, OnOltsConnectionChanged);
        }

        /// <summary>
        /// Stops watching; ConnectionStateChangedOnInvisible keeps its value for the view to
        /// inspect.
        /// </summary>
        internal void OnResume()
        {
            _messenger.Unregister<OLTSDeviceConnectionChangedMessage>(this, OnOltsConnectionChanged);
        }

        /// <summary>
        /// A disconnect clears the device. Any message, connected or not, marks that the state
        /// changed while hidden.
        /// </summary>
        private void OnOltsConnectionChanged(OLTSDeviceConnectionChangedMessage obj)
        {
            if (!obj.Connected)
            {
                OltsDevice = null;
            }

            ConnectionStateChangedOnInvisible = true;

            Logger.GetLogger().Log("[RemoteSingleFiberModeViewModel] OnOltsConnectionChanged() " + 
                "OLTSDeviceConnectionChangedMessage Received Connected: {0}", obj.Connected);
        }

        /// <summary>
        /// Failures are logged and swallowed so the fiber-switch sequence continues.
        /// </summary>
        private void SendTestEnvironmentMessage()
        {
            try
            {
                _rogueDeviceSupportService.SendTestEnvironmentMessage(null);
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log($"[SendTestEnvironmentMessage] Unable to send TestEnvironment message to main. {e}");
            }
        }
    }
}
