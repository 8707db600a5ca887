/*
 * Runs a remote MPO test for a view. InitOLTSEngineAsync loads the OLTS device whose left and
 * right engines make up OLTSEngines. InitializeMpoDeviceAsync then fetches the MPO device, hooks
 * its events, enables remote mode and puts the engine on the requested port into auto-test.
 * BeginTest and CancelMpoTest start or stop a test, and the device's test events are raised again
 * with this object as sender. RegiterMessages makes a hardware connect re-initialize, a hardware
 * disconnect clear the device, and a module disconnect cancel a running test.
 */
namespace Gemini.Playground {
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight;
    using System;
    using Gemini.Devices;
    using Gemini.Olts;
    using System.Collections.Generic;
    using System.Linq;
    using Gemini.Services;
    using LANLADOR.Foundation.Common;
    using Gemini.Models.Constants;
    using Gemini.Shared;
    using System.Threading.Tasks;
    using Gemini.ExtensionMethods;
    using Gemini.Utilities;

    public class RemoteMpoModeViewModel : ViewModelBase {
        /// <summary>
        /// Only engines on these two ports appear in OLTSEngines.
        /// </summary>
        private readonly List<PhysicalPorts> _validOLTSPorts = new List<PhysicalPorts>() {
            PhysicalPorts.Left,
            PhysicalPorts.Right
        };
        private readonly ILogger _logger;
        private readonly IMessenger _messenger;
        private readonly IDeviceManager _deviceManager;
        private readonly IProgressDialogService _progressDialogService;
        private readonly ITranslationService _translationService;
        private IRogueDeviceSupportService _rogueDeviceSupportService;
        private IMpoDevice _mpoDevice = null;
        private OLTSDevice _oltsDevice = null;

        /// <summary>
        /// Engine index passed to RunRemoteTest and compared with engine-state events; it starts at
        /// 0 and keeps its last value when no engine matches the requested port.
        /// </summary>
        private int engineIndex;
        public int EngineIndex {
            get => engineIndex;
            set {
                if (engineIndex == value) {
                    return;
                }
                engineIndex = value;
                RaisePropertyChanged(nameof(EngineIndex));
            }
        }

        /// <summary>
        /// True once initialization or BeginTest has stored a device, and false again after a
        /// hardware disconnect.
        /// </summary>
        public bool IsDeviceInitialized => _mpoDevice != null;
        public bool IsDeviceConnected => _rogueDeviceSupportService.IsDeviceConnected;

        public event EventHandler<TestBeganEventArgs> TestBeganEvent;
        public event EventHandler<TestInProgressEventArgs> TestInProgressEvent;
        public event EventHandler<TestFinishedEventArgs> TestFinishedEvent;
        public event EventHandler<TestCancelledEventArgs> TestCancelledEvent;

        /// <summary>
        /// Rebuilt on each read: an empty list until InitOLTSEngineAsync has loaded the OLTS
        /// device, then only the left and right engines, in device order.
        /// </summary>
        public List<OLTSEngine> OLTSEngines =>
            _oltsDevice == null ?
                new List<OLTSEngine>() :
                _oltsDevice.Engines.Where(a => _validOLTSPorts.Contains(a.Port))
                    .ToList();

        public RemoteMpoModeViewModel(IDeviceManager deviceManager, IMessenger messenger, ILogger logger, IProgressDialogService progressDialogService, IRogueDeviceSupportService rogueDeviceSupportService, ITranslationService translationService) {
            _rogueDeviceSupportService = rogueDeviceSupportService;
            _logger = logger;
            _messenger = messenger;
            _progressDialogService = progressDialogService;
            _deviceManager = deviceManager;
            _translationService = translationService;
        }
        private Exception exceptionOccurred;
        public Exception ExceptionOccurred {
            get => exceptionOccurred;
            private set {
                if (Equals(exceptionOccurred, value)) {
                    return;
                }
                exceptionOccurred = value;
                RaisePropertyChanged(nameof(ExceptionOccurred));
            }
        }

        private OLTSStates engineState;
        public OLTSStates EngineState {
            get => engineState;
            private set {
                if (engineState == value) {
                    return;
                }
                engineState = value;
                RaisePropertyChanged(nameof(EngineState));
            }
        }

        private OLTSEngine activeOLTSEngine;
        public OLTSEngine ActiveOLTSEngine
        {
            get => activeOLTSEngine;
            private set
            {
                if (Equals(activeOLTSEngine, value))
                {
                    return;
                }
                activeOLTSEngine = value;
                RaisePropertyChanged(nameof(ActiveOLTSEngine));
            }
        }

        /// <summary>
        /// With no connected device, this only sends MpoDeviceNotFoundMessage. The fetch and a 2000
        /// ms delay run together, so the wait is the longer of the two rather than their sum. If
        /// either one throws, the exception is logged, _mpoDevice keeps its earlier value, and
        /// execution falls through to the null check.
        /// </summary>
        public async Task InitializeMpoDeviceAsync (PhysicalPorts port) {
            try {
                if (!IsDeviceConnected) {
                    SendNoDeviceConnectedMessage ();
                    return;
                }
                var fetchMpoDeviceTask = _deviceManager.MpoDevice ();
                var waitTask = Task.Delay (2000);

                _mpoDevice = await fetchMpoDeviceTask;

                await waitTask;
            } catch (Exception ex) {
                _logger.Error ("InitializeMpoDevice(): {0}", ex.Message);
            }
            // Reached both after success and after a caught exception; a null device is reported
            // as not connected.
            if (_mpoDevice == null)
            {
                _logger.Error("RemoteMpoModeViewModel.InitializeMpoDevice() MPO Device was null...");
                SendNoDeviceConnectedMessage();
                return;
            }
            // Events are hooked before remote mode and the OLTS mode are set, so events raised by
            // those calls reach this view model.
            SubscribeToEvents();

            await _mpoDevice.EnableRemoteMode();

            // Maps engine index to mode. Only one entry is added, so one delay value is built for
            // SetOltsMode.
            var newEngines = new Dictionary<int, GeminiModes>();

            // Takes the first engine on the port. If none matches, ActiveOLTSEngine becomes null
            // and EngineIndex keeps its earlier value, so auto-test goes to that older index.
            ActiveOLTSEngine = OLTSEngines.FirstOrDefault(a => a.Port == port);
            if(ActiveOLTSEngine != null){
                EngineIndex = GeminiEngineUtility.GetEngineIndex(ActiveOLTSEngine.Port);
            }
            newEngines.Add(EngineIndex, GeminiModes.AutoTest);

            // One default delay per entry; a single entry gives the list [100].
            var times = Enumerable.Repeat(Constants.OLTS_DEFAULT_MPO_LINK_DELAY, newEngines.Count).ToList();

            await _mpoDevice.SetOltsMode (newEngines, times);

            Console.WriteLine("InitializeMpoDevice() - Started MPO Device in Remote AT Mode at Engine: {0}", EngineIndex);
        }

        /// <summary>
        /// Removing each handler before adding it means that re-initializing the same device object
        /// leaves each handler attached once.
        /// </summary>
        private void SubscribeToEvents () {
            _mpoDevice.TestInProgressEvent -= RaiseTestInProgressEvent;
            _mpoDevice.TestBeganEvent -= RaiseBeganTestEvent;
            _mpoDevice.TestFinishedEvent -= RaiseFinishedEvent;
            _mpoDevice.TestCancelledEvent -= RaiseCancelledEvent;

            _mpoDevice.EngineStateChangedEvent -= OnEngineStateChanged;

            _mpoDevice.TestInProgressEvent += RaiseTestInProgressEvent;
            _mpoDevice.TestBeganEvent += RaiseBeganTestEvent;
            _mpoDevice.TestFinishedEvent += RaiseFinishedEvent;
            _mpoDevice.TestCancelledEvent += RaiseCancelledEvent;
            _mpoDevice.EngineStateChangedEvent += OnEngineStateChanged;
        }

        /// <summary>
        /// Call this before InitializeMpoDeviceAsync; otherwise OLTSEngines is empty and no active
        /// engine is chosen.
        /// </summary>
        public async Task InitOLTSEngineAsync() {
            _oltsDevice = await _rogueDeviceSupportService.GetOltsDeviceAsync ();
        }

        private void RaiseBeganTestEvent (object sender, TestBeganEventArgs args) {
            TestBeganEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Sends the active engine to the support service before forwarding each in-progress event.
        /// </summary>
        private void RaiseTestInProgressEvent (object sender, TestInProgressEventArgs args) {
            SendTestEnvironmentMessage();
            TestInProgressEvent?.Invoke(this, args);
        }

        private void RaiseFinishedEvent(object sender, TestFinishedEventArgs args)
        {
            TestFinishedEvent?.Invoke(this, args);
        }

        private void RaiseCancelledEvent(object sender, TestCancelledEventArgs args)
        {
            TestCancelledEvent?.Invoke(this, args);
        }

        /// <summary>
        /// State changes for other engines are ignored; EngineState raises PropertyChanged only
        /// when the value actually changes.
        /// </summary>
        private void OnEngineStateChanged (object sender, EngineStateEventArgs args) {
            if (args.EngineIndex == EngineIndex) {
                EngineState = args.EngineState;
            }
        }

        /// <summary>
        /// Cancels on the device, then raises TestCancelledEvent with a translated message. If the
        /// device is null or CancelTest throws, the exception is logged and no cancelled event is
        /// raised.
        /// </summary>
        public void CancelMpoTest () {
            try {
                _mpoDevice.CancelTest ();
                var cancelMessage = _translationService.GetText (TranslationKeys.Key.REMOTE_TEST_CANCELED);
                RaiseCancelledEvent(this, new TestCancelledEventArgs(cancelMessage));
            } catch (Exception ex) {
                Logger.GetLogger ().Log ("RemoteModeActivity: Failed to cancel MPO test. {0}", ex);
            }
        }

        /// <summary>
        /// Fetches the device again before each test, replacing the stored one, and cancels a test
        /// that is already running. A successful run raises TestFinishedEvent with no result and a
        /// translated message. Any exception is stored in ExceptionOccurred instead of being
        /// thrown.
        /// </summary>
        public async Task BeginTest (MpoPolarity polarity) {
            try {
                _mpoDevice = await _deviceManager.MpoDevice ();

                if (_mpoDevice.IsRunning) { CancelMpoTest (); }

                await _mpoDevice.RunRemoteTest (EngineIndex, polarity);

                var testCompleteMessage = _translationService.GetText (TranslationKeys.Key.REMOTE_TEST_COMPLETE_RESULT);
                RaiseFinishedEvent(this, new TestFinishedEventArgs(null, testCompleteMessage));
            } catch (Exception ex) {
                // Storing the same exception object again raises no notification, because the
                // setter compares with Equals.
                ExceptionOccurred = ex;
            }
        }

        public void ShowProgress (string msg) {
            _progressDialogService.ShowLoading (msg);
        }

        public void DismissProgress () {
            _progressDialogService.Dismiss ();
        }

        public void SendLoadEngineCompletedMessage () {
            _messenger.Send (new LoadEngineCompletedMessage {
                CompletedSucessfully = IsDeviceInitialized
            });
        }

        private void SendNoDeviceConnectedMessage () {
            _messenger.Send (new MpoDeviceNotFoundMessage ());
        }

        private void LogError (string msg, params object[] args) {
            Logger.GetLogger ().Log(msg, args); 
        }
        private void LogError (string msg) {
            LogError(msg, null);
        }

        /// <summary>
        /// Registers three handlers; UnRegisterMessages removes the same three message types.
        /// </summary>
        public void RegiterMessages() {
            _messenger.Register<HardwareConnectedMessage>(this, async message => await HandleHardwareConnectedMessage(),false);
            _messenger.Register<HardwareDisconnectedMessage>(this, HandleHardwareDisconnectedMessage, false);
            _messenger.Register<Shared.Messages.TurboModuleDisconnectedMessage>(this, HandleModuleDisconnectedMessage, false);
        }

        public void UnRegisterMessages() {
            _messenger.Unregister<HardwareConnectedMessage>(this);
            _messenger.Unregister<HardwareDisconnectedMessage>(this);
            _messenger.Unregister<Shared.Messages.TurboModuleDisconnectedMessage>(this);
        }

        public bool OLTSDeviceHasBothSMAndMMEngines () {
            return OLTSEngines.HasBothSMAndMM();
        }

        /// <summary>
        /// The chosen port goes through the same initialization path as a direct call.
        /// </summary>
        private async Task HandleHardwareConnectedMessage () {
            // As in the fragment: the right port when the device has both kinds of engine, else
            // the left port.
            var port = OLTSDeviceHasBothSMAndMMEngines() ? PhysicalPorts.Right : PhysicalPorts.Left;
            await InitializeMpoDeviceAsync(port);
        }

        /// <summary>
        /// Clears the device and the active engine, but leaves EngineIndex, EngineState and the
        /// event subscriptions as they are.
        /// </summary>
        private void HandleHardwareDisconnectedMessage (HardwareDisconnectedMessage msg) {
            _mpoDevice = null;
            ActiveOLTSEngine = null;
        }
        private void HandleModuleDisconnectedMessage (Shared.Messages.TurboModuleDisconnectedMessage obj) {
            // Cancels only when a device is stored and reports a running test; a null device makes
            // the comparison false.
            if (_mpoDevice?.IsRunning == true) { CancelMpoTest (); }
        }

        /// <summary>
        /// Requires a stored MPO device, so call it only after initialization or BeginTest.
        /// </summary>
        public void SetChannel(int channelNumber, OnErrorListener errorCallback)
        {
            _mpoDevice.SetChannel(channelNumber, errorCallback);
        } 

        /// <summary>
        /// Send the currently being tested engine to the main activity when 
        /// the test begins. This is primarily for bluetooth file sharing
        /// </summary>
        private void SendTestEnvironmentMessage()
        {
            // Errors are logged and swallowed, so a failed send does not stop the in-progress
            // event from being forwarded.
            try
            {
                _rogueDeviceSupportService.SendTestEnvironmentMessage(ActiveOLTSEngine);

                Logger.GetLogger().Log($"{nameof(RemoteMpoModeViewModel)}.{nameof(SendTestEnvironmentMessage)}() Sending test environment information");
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log($"[SendTestEnvironmentMessage] Unable to send TestEnvironment message to main. {ex}");
            }
        }
    }
}
