/*
 * Runs an MPO fiber test across the channels of a switch, either as the main unit that steps
 * through a list of channels and measures each one, or as the remote unit that follows prefixed
 * text commands sent over the OLTS link. The main side sets its local switch channel, waits until
 * the engine reports Linked, runs the measurements, then sends the remote a "channel:" message and
 * waits for the engine to report Searching before the next channel; project, fiber group and fiber
 * count are sent first and "test complete:" last. The remote side parses those messages in
 * OnOltsMessageReceived and moves its own switch to match. Waits are event driven: a waiter
 * records the state it needs per engine ID, and OnStateChanged releases a shared one-slot
 * semaphore when that state arrives. A running flag guarded by _lock admits one run at a time, and
 * the same flow fills the tables for two- and three-jumper reference measurement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts {
    public class GeminiMpoTesterEventDriven : GeminiOlts, IMPO, IOLTS, IEngineActivator {
        /// <summary>
        /// Prefixes of the text messages passed between main and remote; the receiver matches them
        /// case-insensitively at the start of the text and takes everything after the prefix as the
        /// value, so "channel:5" carries 5.
        /// </summary>
        private const string CHANNEL_MESSAGE = "channel:";
        private const string POLARITY_MESSAGE = "polarity:";
        private const string TEST_COMPLETE_MESSAGE = "test complete:";
        private const string PROJECT_MESSAGE = "project:";
        private const string FIBERGROUP_MESSAGE = "fibergroup:";
        private const string FIBER_COUNT_MESSAGE = "fiber count:";

        protected const double MinMpoLossReference = -9.2;
        protected const double MaxMpoLossReference = -9.0;
        protected const int START_CHANNEL = 1;
        protected const int MAX_CHANNEL = 12;

        /// <summary>
        /// Switch that selects the local MPO channel; SetLocalChannel and
        /// GetSwitchDeviceInformation go through it.
        /// </summary>
        private IMPOSwitch _mpoSwitch;

        /// <summary>
        /// Guards the check-and-set of _isRunning that admits one run at a time, and the write of
        /// the first-fiber length.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Held by WaitForLinkStatusAsync while it registers a wanted state and compares it with
        /// the recorded one.
        /// </summary>
        private readonly object _waitForLinkLock = new object();

        /// <summary>
        /// Set when a run is admitted and cleared by StopTest or by the end of a main run; while
        /// false, the remote ignores incoming commands.
        /// </summary>
        private volatile bool _isRunning;


        /// <summary>
        /// Length result of the first fiber of a main run, added as a copy to later fibers whose
        /// results carry no length.
        /// </summary>
        private LengthTestData _mpoLengthData;
        private OltsTestParameters _testParameters;
        /// <summary>
        /// Channels the main unit tests, in order; the first entry marks the fiber that measures
        /// length and the last ends the loop.
        /// </summary>
        private IList<int> _channelsToTest;

        private OnMPOTestDataListener _mainTestSuccessCallback;
        private OnDoneListener _remoteTestCompleteCallback;
        private OnMpoProgressListener _progressListener;
        private OnErrorListener _testErrorCallback;

        /// <summary>
        /// Reference tables filled during reference measurement, keyed by strings from
        /// GeminiReferenceUtility; a new dictionary is created for each measurement.
        /// </summary>
        private Dictionary<string, PowerTestData> _lossReferences;
        private Dictionary<string, LengthTestData> _lengthReferences;

        /// <summary>
        /// Engine ID to the state a pending wait needs; the entry is removed once that state is
        /// seen, either at registration or in OnStateChanged.
        /// </summary>
        private ConcurrentDictionary<int, OLTSStates> _waitingForEngineState;
        /// <summary>
        /// Engine ID to the last state OnStateChanged recorded; StartTest clears it, and GetStatus
        /// reads it.
        /// </summary>
        private ConcurrentDictionary<int, OLTSStates> _currentEngineState;
        /// <summary>
        /// One-slot semaphore that OnStateChanged releases when a wanted state arrives and that the
        /// waiting task takes.
        /// </summary>
        static private SemaphoreSlim _waitingForEngineStateSemaphore;

        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Replacing either dictionary through these setters changes what OnStateChanged writes and
        /// what WaitForLinkStatusAsync reads.
        /// </summary>
        public ConcurrentDictionary<int, OLTSStates> WaitingForEngineState {
            get { return _waitingForEngineState; }
            set { _waitingForEngineState = value; }
        }

        public ConcurrentDictionary<int, OLTSStates> CurrentEngineState {
            get { return _currentEngineState; }
            set { _currentEngineState = value; }
        }

        public GeminiMpoTesterEventDriven(LANLADOR.Foundation.Common.FoundationPipe pipe, IMPOSwitch mpoSwitch)
            : base(pipe) {
            this._mpoSwitch = mpoSwitch;
            this._waitingForEngineState = new ConcurrentDictionary<int, OLTSStates>();
            this._currentEngineState = new ConcurrentDictionary<int, OLTSStates>();
            // The semaphore field is static, so this assignment replaces it for every instance of
            // the class; it starts at zero and allows a count of at most one.
            _waitingForEngineStateSemaphore = new SemaphoreSlim(0, 1);
        }

        #region Private Members
        /// <summary>
        /// Whether the most recent state was Linked; only a change in this value reaches
        /// FiberLinkChangedRemote.
        /// </summary>
        private bool IsLinked { get; set; }
        #endregion

        #region GeminiMpoTestEngine Members
        public bool IsRunning {
            get { return _isRunning; }
        }

        /// <summary>
        /// Taken from debugDontStopRemote on each PerformTests call; when true, the main run ends
        /// without sending the test-complete message, so the remote stays running.
        /// </summary>
        private bool DebugDontStopRemote { get; set; }

        /// <summary>
        /// Records each new state for this unit's engine, wakes a pending wait whose wanted state
        /// just arrived, and tracks link changes. The engine is the main one on a main unit and the
        /// remote one otherwise.
        /// </summary>
        protected override void OnStateChanged(OLTSStates state, OLTSEngine mainEngine, OLTSEngine remoteEngine) {
            base.OnStateChanged(state, mainEngine, remoteEngine);

            OLTSEngine currentEngine = this.IsMain ? mainEngine : remoteEngine;
            if (currentEngine != null) {
                // Recording the state here lets a wait that starts later find it already reached
                // and return without waiting.
                CurrentEngineState[currentEngine.ID] = state;

                Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven::FiberLinkChanged] Semaphore current count {_waitingForEngineStateSemaphore.CurrentCount}");
                Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven::FiberLinkChanged] Setting Engine {currentEngine.ID} for state {state}");
                Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::FiberLinkChanged] WaitingState: " + string.Join<KeyValuePair<int, OLTSStates>>(";", WaitingForEngineState));
                Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::FiberLinkChanged] CurrentState: " + string.Join<KeyValuePair<int, OLTSStates>>(";", CurrentEngineState));
                // Releases only when this engine's entry wants exactly this state and the
                // semaphore is empty; with a maximum of one, a second Release at count one would
                // throw SemaphoreFullException.
                if (WaitingForEngineState.ContainsKey(currentEngine.ID) && WaitingForEngineState[currentEngine.ID] == state && _waitingForEngineStateSemaphore.CurrentCount == 0) {
                    Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven::FiberLinkChanged] Releasing Engine {currentEngine.ID} for state {state}");
                    OLTSStates _;
                    if (WaitingForEngineState.TryRemove(currentEngine.ID, out _)) {
                        Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven::FiberLinkChanged] {currentEngine.ID} successfully released for state {state}");
                    }
                    // The count stays at one until a wait takes it, so a release that comes before
                    // WaitAsync starts is still seen.
                    _waitingForEngineStateSemaphore.Release();
                }
            }

            // Any state other than Linked counts as unlinked, so Searching and Testing both set
            // this to false.
            bool prevLinked = IsLinked;
            IsLinked = state == OLTSStates.Linked;

            // Only a change, for example Linked to Searching, reaches the remote handler; repeated
            // Linked states do nothing.
            if (prevLinked != IsLinked) {
                if (!IsMain) {
                    FiberLinkChangedRemote();
                }
            }
        }

        /// <summary>
        /// Logs the new link state on a remote unit, and only while a test is running.
        /// </summary>
        private void FiberLinkChangedRemote() {
            lock (_lock) {
                if (!_isRunning) {
                    return;
                }
            }

            if (IsLinked) {
                Logger.GetLogger().Log("[GeminiMpoTester::FiberLinkChanged] Linked");
            }
            else {
                Logger.GetLogger().Log("[GeminiMpoTester::FiberLinkChanged] Unlinked");
            }
        }

        /// <summary>
        /// On a remote unit that is running, applies the commands sent by the main unit; a main
        /// unit only passes the message to the base handler and logs it. Parameters are filled in
        /// as messages arrive, and a "channel:" message is what moves the switch.
        /// </summary>
        protected override async void OnOltsMessageReceived(OLTSMessage message) {
            base.OnOltsMessageReceived(message);

            Logger.GetLogger().Log("[GeminiMpoTester::OnOltsMessageReceived] {0}", message.TextMessage);

            // Reads the flag once under the lock, so a StopTest during handling does not change
            // which branch runs for this message.
            bool wasRunning;
            lock (_lock) {
                wasRunning = _isRunning;
            }

            if (!IsMain && wasRunning) {

                // Checked apart from the chain below; its prefix matches none of the others, so at
                // most one branch applies to a message.
                if (message.TextMessage.StartsWith(POLARITY_MESSAGE, StringComparison.OrdinalIgnoreCase)) {
                    MPOPolarity polarity;
                    // Enum.TryParse without ignoreCase is case-sensitive; "polarity:Base8" gives
                    // Base8, and any text that does not parse falls back to MethodA.
                    if (!Enum.TryParse(message.TextMessage.Substring(POLARITY_MESSAGE.Length), out polarity)) {
                        polarity = MPOPolarity.MethodA;
                    }
                    _testParameters.Polarity = polarity;
                    // A new polarity resets the channel to the remote starting channel, which
                    // GetStartingChannel gives as 1.
                    _testParameters.Channel = GetStartingChannel(IsMain, _testParameters.Polarity);
                }

                if (message.TextMessage.StartsWith(CHANNEL_MESSAGE, StringComparison.OrdinalIgnoreCase)) {
                    string channelString = message.TextMessage.Substring(CHANNEL_MESSAGE.Length);
                    // "channel:7" gives 7; text that is not an integer falls back to the starting
                    // channel for the current polarity.
                    _testParameters.Channel = int.TryParse(channelString, out int channel) ? channel : this.GetStartingChannel(IsMain, _testParameters.Polarity);

                    Logger.GetLogger().Log("Got channel message. Channel={0}, Fiber={1}, Project={2}, FiberGroup={3}, FiberCount={4}", _testParameters.Channel, GetMainChannel(_testParameters.Polarity, _testParameters.Channel), _testParameters.ProjectName, _testParameters.FiberGroupName, _testParameters.FiberCount);

                    // StartTest moves the local switch and handles its own failures, so this async
                    // void handler does not throw from the switch step.
                    await StartTest();
                }
                else if (message.TextMessage.StartsWith(TEST_COMPLETE_MESSAGE, StringComparison.OrdinalIgnoreCase)) {
                    // The completion callback runs before the flag is cleared; once StopTest has
                    // run, later messages are ignored until a new remote test starts.
                    if (this._remoteTestCompleteCallback != null) {
                        this._remoteTestCompleteCallback();
                    }

                    StopTest();
                }
                else if (message.TextMessage.StartsWith(PROJECT_MESSAGE, StringComparison.OrdinalIgnoreCase)) {
                    // Everything after the prefix becomes the name, including any leading space.
                    _testParameters.ProjectName = message.TextMessage.Substring(PROJECT_MESSAGE.Length);
                    Logger.GetLogger().Log("Got Project Name message. Channel={0}, Fiber={1}, Project={2}, FiberGroup={3}, FiberCount={4}", _testParameters.Channel, GetMainChannel(_testParameters.Polarity, _testParameters.Channel), _testParameters.ProjectName, _testParameters.FiberGroupName, _testParameters.FiberCount);
                }
                else if (message.TextMessage.StartsWith(FIBERGROUP_MESSAGE, StringComparison.OrdinalIgnoreCase)) {
                    _testParameters.FiberGroupName = message.TextMessage.Substring(FIBERGROUP_MESSAGE.Length);
                    Logger.GetLogger().Log("Got Fiber Group Name message. Channel={0}, Fiber={1}, Project={2}, FiberGroup={3}, FiberCount={4}", _testParameters.Channel, GetMainChannel(_testParameters.Polarity, _testParameters.Channel), _testParameters.ProjectName, _testParameters.FiberGroupName, _testParameters.FiberCount);
                }
                else if (message.TextMessage.StartsWith(FIBER_COUNT_MESSAGE, StringComparison.OrdinalIgnoreCase)) {
                    // A count that does not parse is stored as 0.
                    _testParameters.FiberCount = int.TryParse(message.TextMessage.Substring(FIBER_COUNT_MESSAGE.Length), out int fiberCount) ? fiberCount : 0;
                    Logger.GetLogger().Log("Got Fiber Count message. Channel={0}, Fiber={1}, Project={2}, FiberGroup={3}, FiberCount={4}", _testParameters.Channel, GetMainChannel(_testParameters.Polarity, _testParameters.Channel), _testParameters.ProjectName, _testParameters.FiberGroupName, _testParameters.FiberCount);
                    // Sends a progress update as soon as the count arrives, before any channel
                    // command, so a listener can show the total early.
                    _progressListener?.Invoke(new MpoProgressParameters {
                        Channel = this._testParameters.Channel,
                        Fiber = GetMainChannel(_testParameters.Polarity, _testParameters.Channel),
                        ProjectName = _testParameters.ProjectName,
                        FiberGroupName = _testParameters.FiberGroupName,
                        FiberCount = _testParameters.FiberCount
                    });
                }
            }
        }

        /// <summary>
        /// Starts a run without being awaited by its callers; the main path loops over all
        /// channels, the remote path only moves the switch to the first channel.
        /// </summary>
        private async void RunTest(CancellationTokenSource tokenSource) {
            if (IsMain) {
                await StartRunningMainAsync(tokenSource);
            }
            else {
                await StartTest();
            }
        }

        /// <summary>
        /// Moves the local switch to the channel in _testParameters; a failure after the retries
        /// ends the test through CancelTestDueToError.
        /// </summary>
        private async Task StartTest() {
            // Cleared before the running check, so every engine reads as Testing in GetStatus
            // until OnStateChanged records a new state.
            CurrentEngineState.Clear();
            lock (_lock) {
                if (!_isRunning) {
                    Logger.GetLogger().Log("[GeminiMpoTester::StartTest] Not running. Exiting.");
                    return;
                }
            }

            Logger.GetLogger().Log($"[GeminiMpoTester::StartTest] Setting channel {_testParameters.Channel}.");

            // Progress goes only from the remote, before the switch moves.
            if (!IsMain && _progressListener != null) {
                _progressListener.Invoke(new MpoProgressParameters {
                    Channel = this._testParameters.Channel,
                    Fiber = MpoHelperUtility.GetFiberCountBasedOnChannel(_testParameters.Polarity, _testParameters.Channel),
                    ProjectName = _testParameters.ProjectName,
                    FiberGroupName = _testParameters.FiberGroupName,
                    FiberCount = _testParameters.FiberCount
                });
            }
            // TrySetLocalChannel throws after its last failed attempt; the catch turns that into a
            // stopped test and an error callback.
            try {
                await TrySetLocalChannel(_testParameters.Channel);
            }
            catch (Exception e) {
                CancelTestDueToError(e);
            }
        }

        /// <summary>
        /// Only clears the flag. The main loop checks its cancellation token, not this flag, so
        /// ending a main run also needs the token cancelled, as CancelOngoingTest and the error
        /// paths do.
        /// </summary>
        public void StopTest() {
            lock (_lock) {
                _isRunning = false;
            }
        }

        /// <summary>
        /// Main-unit sequence: park the switch on the start channel, send project, group and count
        /// with a wait for Linked after each, then for each channel set the switch, wait for
        /// Linked, measure, and send the remote its next channel. Every wait and step observes the
        /// same token.
        /// </summary>
        private async Task StartRunningMainAsync(CancellationTokenSource tokenSource) {
            try {
                Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven::StartRunningMainAsync]");
                // The engine ID is the key used in both state dictionaries, so waits and
                // OnStateChanged agree on which engine is meant.
                int port = _testParameters.Engine.ID;
                // Stored so CancelOngoingTest and the error path in PerformMainTests can cancel
                // this run.
                _cancellationTokenSource = tokenSource;
                var token = _cancellationTokenSource.Token;
                // The switch starts on START_CHANNEL and the link must be up before any message is
                // sent to the remote.
                await TrySetLocalChannel(START_CHANNEL);
                await WaitForLink(port, token);
                token.ThrowIfCancellationRequested();

                //broadcast the project name
                if (_testParameters.ProjectName != null) {
                    // Send results go nowhere on success; errors go to the caller's error
                    // callback, and the run goes on to wait for the link again.
                    SendOLTSMessage(_testParameters.Engine,
                                    new OLTSMessage(PROJECT_MESSAGE + _testParameters.ProjectName),
                                    () => { },
                                    _testErrorCallback);
                    // Each broadcast is followed by a wait until the engine reports Linked again
                    // before the next message goes out.
                    await WaitForLink(port, token);
                    token.ThrowIfCancellationRequested();
                }

                //broadcast the FiberGroup name
                if (_testParameters.FiberGroupName != null) {
                    SendOLTSMessage(_testParameters.Engine,
                                    new OLTSMessage(FIBERGROUP_MESSAGE + _testParameters.FiberGroupName),
                                    () => { },
                                    _testErrorCallback);
                    await WaitForLink(port, token);
                    token.ThrowIfCancellationRequested();
                }

                //broadcast the total fiber count
                SendOLTSMessage(_testParameters.Engine,
                                new OLTSMessage($"{FIBER_COUNT_MESSAGE}{_channelsToTest.Count}"),
                                () => { },
                                _testErrorCallback);
                // The count sent is the length of the channel list, for example 12 for channels 1
                // to 12.
                await WaitForLink(port, token);
                token.ThrowIfCancellationRequested();

                // Fixed 500 ms pause between the broadcasts and the first channel.
                await Task.Delay(500);

                // One message object is reused for every channel command; TrySetRemoteChannelAsync
                // rewrites its text each time.
                OLTSMessage oltsMessgeToSwitchRemote = new OLTSMessage();
                //loop test
                foreach (int channel in _channelsToTest) {
                    // Checked at the top of each pass, so a cancel during the previous remote
                    // switch stops the loop here.
                    token.ThrowIfCancellationRequested();

                    Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven::StartRunningMainAsync] Setting main channel to {channel}");
                    await TrySetLocalChannel(channel);

                    Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::StartRunningMainAsync] Waiting for Link");
                    // Linked here means both sides are on matching channels, so measuring can
                    // start.
                    await WaitForLink(port, token);

                    Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::StartRunningMainAsync] Starting the test");
                    // Set before measuring because PerformMainTests reads Channel to spot the
                    // first fiber and to label the result.
                    _testParameters.Channel = channel;

                    //run the test
                    token.ThrowIfCancellationRequested();
                    MPOTestData md = await PerformMainTests(_testParameters, this._cancellationTokenSource);

                    // The second argument is true only for the last list entry: for [1, 2, 3] the
                    // callback gets false, false, true.
                    if (md != null) {
                        this._mainTestSuccessCallback?.Invoke(md, channel == _channelsToTest[_channelsToTest.Count - 1]);
                    }
                    else {
                        // A null result comes from the error path of PerformMainTests; for any
                        // channel but the last, cancelling makes the token check below throw.
                        _cancellationTokenSource.Cancel();
                    }

                    Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::StartRunningMainAsync] Test completed");

                    //no more fibers left
                    if (channel == _channelsToTest[_channelsToTest.Count - 1]) {
                        // The last channel needs no remote switch, so the loop ends before a
                        // channel command is sent.
                        break;
                    }

                    token.ThrowIfCancellationRequested();

                    // The remote's next channel comes from the current channel, not from the next
                    // list entry. MethodA channel 3 gives next 4 and remote 4; Base8 channel 5
                    // gives next 9 and remote 9.
                    int remoteNextChannel = this.GetRemoteChannel(this._testParameters.Polarity, this.GetNextChannel(this._testParameters.Polarity, channel));

                    // Sends "channel:N" and waits for the engine to reach Searching, which shows
                    // the remote has moved; false after all attempts ends the run through the
                    // general handler.
                    if (!await this.TrySetRemoteChannelAsync(remoteNextChannel, token, oltsMessgeToSwitchRemote, port)) {
                        throw new Exception("Unable to set remote channel");
                    }
                    token.ThrowIfCancellationRequested();
                }

                // The final wait makes sure the link is back before the test-complete message is
                // sent.
                if (!DebugDontStopRemote) {
                    await WaitForLink(port, token);

                    // A successful send clears the running flag through StopTest; a failed send
                    // ends the test through CancelTestDueToError.
                    SendOLTSMessage(_testParameters.Engine, new OLTSMessage(TEST_COMPLETE_MESSAGE), StopTest, CancelTestDueToError);
                }
            }
            catch (OperationCanceledException e) {
                // Covers explicit token checks and the TaskCanceledException from a cancelled
                // wait; the token is already cancelled on this path.
                CancelTestDueToError(e);
            }
            catch (Exception e) {
                // Any other failure also cancels the token, so waits sharing it end.
                CancelTestDueToError(e);
                _cancellationTokenSource.Cancel();
            }
            finally {
                // Clears the flag whatever the outcome, without _lock; the field is volatile, so
                // other threads see the write.
                _isRunning = false;
            }
        }

        /// <summary>
        /// Order matters: the flag is cleared before the caller's error callback runs, so a
        /// callback that starts a new test is not rejected as already in progress.
        /// </summary>
        private void CancelTestDueToError(Exception e) {
            StopTest();
            this._testErrorCallback?.Invoke(e);
            Logger.GetLogger().Log("GeminiMpoTester:CancelTestDueToError: {0}", e);
        }

        /// <summary>
        /// Switch information comes from the MPO switch; module information comes from the base
        /// device call below.
        /// </summary>
        public void GetSwitchDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false) {
            _mpoSwitch.GetDeviceInformation(callback, exceptionCallback, useCache);
        }

        public void GetModuleDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false) {
            GetDeviceInformation(callback, exceptionCallback, useCache);
        }
        #endregion

        #region IHybridMpoTest Members

        /// <summary>
        /// The two-jumper and three-jumper entry points share the same procedure with identical
        /// arguments.
        /// </summary>
        public void MeasureOltsTwoJumperReference(OLTSEngine engine, MPOPolarity polarity, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback) {
            MeasureOltsReference2or3Jumper(engine, polarity, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback);
        }

        public void MeasureOltsThreeJumperReference(OLTSEngine engine, MPOPolarity polarity, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback) {
            MeasureOltsReference2or3Jumper(engine, polarity, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback);
        }

        /// <summary>
        /// Measures every channel of the polarity with loss and length tests and stores each result
        /// as a reference. Argument errors are thrown to the caller; errors from starting the run
        /// go to exceptionCallback.
        /// </summary>
        private void MeasureOltsReference2or3Jumper(OLTSEngine engine, MPOPolarity polarity, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback) {

            // Event routing is set up before validation, so it is in place even if a check below
            // throws.
            this.HookUpGeminiEvents();

            if (engine == null) {
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            }

            if (wavelengths == null) {
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            }

            if (onRefsReceived == null) {
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");
            }
            if (exceptionCallback == null) {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");
            }

            // Each wavelength must be in the engine's supported list; the first one that is not
            // throws before any test starts.
            foreach (int wavelength in wavelengths) {
                if (!Wavelengths[engine].Contains(wavelength)) {
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            try {
                // New tables for each measurement; onRefsReceived receives these same instances.
                _lossReferences = new Dictionary<string, PowerTestData>();
                _lengthReferences = new Dictionary<string, LengthTestData>();

                var channels = MpoHelperUtility.GetMpoChannelsForPolarity(polarity);
                // Calls the private overload with applyReference false, so no reference tables are
                // applied while measuring references. Null project and group names skip those
                // broadcasts.
                PerformTests(engine, polarity, channels, TestTypes.Olts | TestTypes.Length, testDirections, iors, wavelengths, opmType, null, null, null, null, null, null, new OnMPOTestDataListener((MPOTestData mpoTestData, bool complete) => {
                    // A result that cannot be stored clears the flag and reports
                    // InvalidOperationException; the completion check below still runs.
                    if (!this.AddToReferenceTable(engine, mpoTestData)) {
                        StopTest();
                        Logger.GetLogger().Log("HybridMpoTest:MeasureOltsReference2or3Jumper: Could not add results to reference table.");
                        exceptionCallback(new InvalidOperationException());
                    }
                    // True only for the last channel, so both tables are handed over once, after
                    // all channels are stored.
                    if (complete) {
                        onRefsReceived(_lossReferences, _lengthReferences);
                    }
                }), exceptionCallback, false, new CancellationTokenSource());
            }
            catch (Exception e) {
                exceptionCallback(e);
            }
        }

        private void AddPowerResultToReferenceTable(OLTSEngine engine, PowerTestData powerData, MPOTestData allData) {
            if (engine == null || powerData == null || allData == null)
                throw new ArgumentNullException();
            // Key from engine, OPM type, direction, wavelength truncated to int, polarity and
            // channel; a later result with the same key replaces the earlier one.
            string key = GeminiReferenceUtility.MakeMpoOltsRefKey(engine, powerData.OpmType, powerData.TestDirection, (int)powerData.Wavelength, allData.MpoPolarity, allData.ChannelNumber);

            if (_lossReferences.ContainsKey(key)) {
                _lossReferences[key] = powerData;
            }
            else {
                _lossReferences.Add(key, powerData);
            }
        }
        private void AddLengthResultToReferenceTable(OLTSEngine engine, LengthTestData lengthData, MPOTestData allData) {
            if (engine == null || lengthData == null || allData == null)
                throw new ArgumentNullException();
            // Length keys carry no wavelength or direction, so each engine, polarity and channel
            // holds one length reference, the latest stored.
            string key = GeminiReferenceUtility.MakeMpoLengthRefKey(engine, allData.MpoPolarity, allData.ChannelNumber);

            if (_lengthReferences.ContainsKey(key)) {
                _lengthReferences[key] = lengthData;
            }
            else {
                _lengthReferences.Add(key, lengthData);
            }
        }

        /// <summary>
        /// Sorts each result into the loss or length table by its type and logs unknown types.
        /// Returns false on null results or any exception; entries stored before the failing one
        /// stay in the tables.
        /// </summary>
        private bool AddToReferenceTable(OLTSEngine engine, MPOTestData data) {
            try {
                IList<object> testResults = data.TestResults;
                if (testResults == null) {
                    return false;
                }

                foreach (var res in testResults) {
                    PowerTestData ptd = res as PowerTestData;
                    if (ptd != null) {
                        AddPowerResultToReferenceTable(engine, ptd, data);
                    }
                    else {
                        LengthTestData ltd = res as LengthTestData;
                        if (ltd != null) {
                            AddLengthResultToReferenceTable(engine, ltd, data);
                        }
                        else {
                            Logger.GetLogger().Log("MPOTester: Unknown data type received. {0}", res);
                        }
                    }
                }

            }
            catch (Exception) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Public entry point for a test run; references are always applied.
        /// </summary>
        public void PerformTests(OLTSEngine engine, MPOPolarity polarity, IList<int> channelsToTest, TestTypes tests, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences, Dictionary<string, ORLTestData> minOrlReferences, Dictionary<string, ORLTestData> maxOrlReferences, string projectName, string fiberGroupName, OnMPOTestDataListener callback, OnErrorListener errorCallback, CancellationTokenSource tokenSource, bool debugDontStopRemote = false) {

            bool applyReference = true;

            PerformTests(engine, polarity, channelsToTest, tests, testDirections, iors, wavelengths, opmType, lossReferences, lengthReferences, minOrlReferences, maxOrlReferences, projectName, fiberGroupName,
                callback, errorCallback, applyReference, tokenSource, debugDontStopRemote);
        }

        /// <summary>
        /// Claims the running flag, stores callbacks and parameters for the run, then starts it.
        /// The first list entry seeds Channel, so the list needs at least one element.
        /// </summary>
        private void PerformTests(OLTSEngine engine, MPOPolarity polarity, IList<int> channelsToTest, TestTypes tests, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences, Dictionary<string, ORLTestData> minOrlReferences, Dictionary<string, ORLTestData> maxOrlReferences, string projectName, string fiberGroupName, OnMPOTestDataListener callback, OnErrorListener errorCallback, bool applyReference, CancellationTokenSource tokenSource, bool debugDontStopRemote = false) {
            // The check and the set happen under one lock, so two calls at the same moment cannot
            // both start a run.
            lock (_lock) {
                if (_isRunning) {
                    throw new InvalidHardwareStateException("Test is currently in progress.");
                }
                _isRunning = true;
            }

            _channelsToTest = channelsToTest;
            _mainTestSuccessCallback = callback;
            // A main run has no remote-complete callback.
            _remoteTestCompleteCallback = null;
            _testErrorCallback = errorCallback;

            _testParameters = new OltsTestParameters {
                Engine = engine,
                TestType = tests,
                Direction = testDirections,
                Iors = iors,
                Wavelengths = wavelengths,
                OpmType = opmType,
                LossReferences = lossReferences,
                LengthReferences = lengthReferences,
                MinOrlReferences = minOrlReferences,
                MaxOrlReferences = maxOrlReferences,
                ApplyReferences = applyReference,
                Channel = _channelsToTest[0],
                Polarity = polarity,
                ProjectName = projectName,
                FiberGroupName = fiberGroupName,
                FiberCount = channelsToTest.Count,
            };

            // Read at the end of the main run to decide whether the test-complete message is sent.
            DebugDontStopRemote = debugDontStopRemote;

            try {
                // Checks that throw here clear the flag before the exception goes back to the
                // caller.
                PerformTests(_testParameters, _mainTestSuccessCallback, _testErrorCallback, tokenSource);
            }
            catch (Exception) {
                StopTest();
                throw;
            }
        }

        /// <summary>
        /// Passes HandleGeminiEvent to the protocol's event listener; each test entry point calls
        /// this before it starts.
        /// </summary>
        private void HookUpGeminiEvents() {
            GeminiDevice._protocol.SetOnGeminiEventListener(HandleGeminiEvent);
        }

        /// <summary>
        /// Checks callbacks and polarity, then starts the run for the parameters already stored.
        /// </summary>
        private void PerformTests(OltsTestParameters parameters, OnMPOTestDataListener callback, OnErrorListener errorCallback, CancellationTokenSource tokenSource) {

            this.HookUpGeminiEvents();

            if (callback == null) {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (errorCallback == null) {
                throw new ArgumentNullException("errorCallback", "errorCallback can not be null.");
            }
            // CorningUniversal and Unknown are rejected before the default-value check.
            if (parameters.Polarity == MPOPolarity.CorningUniversal || parameters.Polarity == MPOPolarity.Unknown) {
                throw new NotImplementedException(string.Format("Polarity type '{0}' is not supported.", parameters.Polarity));
            }

            if (parameters.Polarity == default(MPOPolarity)) {
                throw new ArgumentException("No Polarity Specified.");
            }

            // A failed parameter check throws, and the caller then clears the running flag. Else
            // RunTest starts the run without awaiting it, so this method returns before testing finishes.
            CheckPerformTestParams(parameters, exception => errorCallback(exception));

            RunTest(tokenSource);
        }

        /// <summary>
        /// Puts a remote unit into following mode: it parks its switch on channel 1 and then waits
        /// for the main unit's commands through OnOltsMessageReceived.
        /// </summary>
        public void PerformRemoteTest(OLTSEngine engine, MPOPolarity polarity, OnDoneListener callback, OnMpoProgressListener progressListener, OnErrorListener errorCallback) {

            this.HookUpGeminiEvents();

            // Only a remote unit may run this; all checks come before the flag is claimed, so a
            // rejected call leaves it unchanged.
            if (IsMain) {
                throw new InvalidHardwareStateException("Cannot perform remote test when device is Main.");
            }

            if (polarity == MPOPolarity.CorningUniversal || polarity == MPOPolarity.Unknown) {
                throw new NotImplementedException(string.Format("Polarity type '{0}' is not supported.", polarity));
            }

            if (polarity == default(MPOPolarity)) {
                throw new ArgumentException("No Polarity Specified.", "polarity");
            }

            lock (_lock) {
                if (_isRunning) {
                    throw new InvalidHardwareStateException("Test is currently in progress.");
                }
                _isRunning = true;
            }

            _mainTestSuccessCallback = null;
            _remoteTestCompleteCallback = callback;
            _progressListener = progressListener;
            _testErrorCallback = errorCallback;

            // Only engine, start channel and polarity are known here; project, group, count and
            // channel arrive later as messages.
            _testParameters = new OltsTestParameters {
                Engine = engine,
                Channel = START_CHANNEL,
                Polarity = polarity,
            };

            // This token source is not stored; the remote path does not observe it.
            RunTest(new CancellationTokenSource());
        }

        /// <summary>
        /// _cancellationTokenSource is assigned only by a main run, so before one it is null and
        /// only the flag and error callback take effect.
        /// </summary>
        public void CancelOngoingTest() {
            this._cancellationTokenSource?.Cancel();
            CancelTestDueToError(new OperationCanceledException());
        }

        /// <summary>
        /// Only Base8 keeps its own case; every other polarity is folded into MethodA before the
        /// switch. Traced through, both branches return 1 for every polarity: MethodB on a remote
        /// becomes MethodA and gives 1.
        /// </summary>
        public int GetStartingChannel(bool isMain, MPOPolarity polarity) {
            MPOPolarity adjustedPolarity = polarity == MPOPolarity.Base8 ? MPOPolarity.Base8 : MPOPolarity.MethodA;
            if (isMain) {
                //for main port
                switch (adjustedPolarity) {
                    case MPOPolarity.MethodA: return 1;
                    case MPOPolarity.MethodB: return 1;
                    case MPOPolarity.MethodC: return 1;
                    case MPOPolarity.Base8: return 1;
                    default: return 1;
                }
            }
            else {
                //for remote port
                switch (adjustedPolarity) {
                    case MPOPolarity.MethodA: return 1;
                    case MPOPolarity.MethodB: return MAX_CHANNEL;
                    case MPOPolarity.MethodC: return 2;
                    case MPOPolarity.Base8: return 1;
                    default: return 1;
                }
            }
        }

        /// <summary>
        /// The main and remote branches compute the same value. For Base8, channels 4 to 8 all jump
        /// to 9 and others step by one: 3 gives 4, 6 gives 9, 9 gives 10. Every other polarity is
        /// folded into MethodA and steps by one, so MethodB 5 gives 6.
        /// </summary>
        public int GetNextChannel(MPOPolarity polarity, int currentChannel) {
            MPOPolarity adjustedPolarity = polarity == MPOPolarity.Base8 ? MPOPolarity.Base8 : MPOPolarity.MethodA;
            if (IsMain) {
                //main used first
                switch (adjustedPolarity) {
                    case MPOPolarity.MethodA: return currentChannel + 1;
                    case MPOPolarity.MethodB: return (MAX_CHANNEL - currentChannel) + 1;
                    case MPOPolarity.MethodC: return currentChannel + 1;
                    case MPOPolarity.Base8:
                        if (currentChannel >= 4 && currentChannel <= 8) {
                            return 9;
                        }
                        return currentChannel + 1;
                    default: return currentChannel + 1;
                }
            }
            else {
                switch (adjustedPolarity) {
                    case MPOPolarity.MethodA: return currentChannel + 1;
                    case MPOPolarity.MethodB: return (MAX_CHANNEL - currentChannel) + 1;
                    case MPOPolarity.MethodC: return currentChannel + 1;
                    case MPOPolarity.Base8:
                        if (currentChannel >= 4 && currentChannel <= 8) {
                            return 9;
                        }
                        return currentChannel + 1;
                    default: return currentChannel + 1;
                }
            }
        }

        /// <summary>
        /// Every polarity but Base8 is folded into MethodA, and both of those return the input, so
        /// main channel 4 gives remote 4 for any polarity.
        /// </summary>
        public int GetRemoteChannel(MPOPolarity polarity, int mainChannel) {
            MPOPolarity adjustedPolarity = polarity == MPOPolarity.Base8 ? MPOPolarity.Base8 : MPOPolarity.MethodA;
            switch (adjustedPolarity) {
                case MPOPolarity.MethodA: return mainChannel;
                case MPOPolarity.MethodB: return MAX_CHANNEL - mainChannel + 1;
                case MPOPolarity.MethodC:
                    if (mainChannel % 2 != 0) {
                        return mainChannel + 1;
                    }
                    else {
                        return mainChannel - 1;
                    }
                case MPOPolarity.Base8: return mainChannel;
                default: return mainChannel;
            }
        }

        /// <summary>
        /// Same folding as GetRemoteChannel, so remote channel 7 gives main 7 for any polarity; the
        /// logging and progress calls use this as the fiber number.
        /// </summary>
        public int GetMainChannel(MPOPolarity polarity, int remoteChannel) {
            MPOPolarity adjustedPolarity = polarity == MPOPolarity.Base8 ? MPOPolarity.Base8 : MPOPolarity.MethodA;
            switch (adjustedPolarity) {
                case MPOPolarity.MethodA: return remoteChannel;
                case MPOPolarity.MethodB: return MAX_CHANNEL - remoteChannel + 1;
                case MPOPolarity.MethodC:
                    if ((remoteChannel + 1) % 2 != 0) {
                        return remoteChannel + 1;
                    }
                    else {
                        return remoteChannel - 1;
                    }
                case MPOPolarity.Base8: return remoteChannel;
                default: return remoteChannel;
            }
        }

        /// <summary>
        /// Sends "channel:N" to the remote and reports N to successCallback once the send succeeds.
        /// </summary>
        private void SetRemoteChannel(int channelNumber, OnChannelChangedListener successCallback, OnErrorListener errorCallback) {
            SendOLTSMessage(_testParameters.Engine, new OLTSMessage($"{CHANNEL_MESSAGE}{channelNumber}"), () => successCallback(channelNumber), errorCallback);

        }

        /// <summary>
        /// Waits until the engine reports Linked; the default timeout of -1 waits without limit.
        /// </summary>
        public Task<bool> WaitForLink(int engine, CancellationToken token, int timeout = -1) {
            return this.WaitForLinkStatusAsync(engine, OLTSStates.Linked, token, timeout);
        }

        /// <summary>
        /// Searching is the state taken to mean the link has dropped.
        /// </summary>
        public Task<bool> WaitForUnlink(int engine, CancellationToken token, int timeout = -1) {
            return this.WaitForLinkStatusAsync(engine, OLTSStates.Searching, token, timeout);
        }

        /// <summary>
        /// Waits until engine reaches the desired state and resolves true, or false if the
        /// semaphore wait times out; it is cancelled with the token. A timeout of -1 waits without limit. The wanted state is
        /// registered before the current state is checked, both under _waitForLinkLock, so a state
        /// change that arrives after the check still finds the entry and releases the semaphore.
        /// </summary>
        public Task<bool> WaitForLinkStatusAsync(int engine, OLTSStates desired, CancellationToken token, int timeout) {
            // Completed either here when the state is already reached, or by the background task.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            lock (_waitForLinkLock) {
                WaitingForEngineState[engine] = desired;
                Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::WaitForLinkStatus] WaitingState: " + string.Join<KeyValuePair<int, OLTSStates>>(";", WaitingForEngineState));
                Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::WaitForLinkStatus] CurrentState: " + string.Join<KeyValuePair<int, OLTSStates>>(";", CurrentEngineState));
                // GetStatus reports Testing for an engine with no recorded state, so a first wait
                // for Linked or Searching always waits for an event.
                if (GetStatus(engine) == desired) {
                    OLTSStates _;
                    // No release will be needed, so the entry is withdrawn before OnStateChanged
                    // can match it.
                    WaitingForEngineState.TryRemove(engine, out _);
                    Logger.GetLogger().Log("GeminiMpoTesterEventDriven.WaitForLinkStatus() - eng {0} already at {1}", engine, desired);
                    tcs.TrySetResult(true);
                    return tcs.Task;
                }

                // Queued but not awaited; the lock is released right after queuing, not after the
                // wait ends.
                Task.Run(async () => {
                    Logger.GetLogger().Log("GeminiMpoTesterEventDriven.WaitForLinkStatus() - eng {0} waiting for {1}", engine, desired);
                    // The semaphore starts at zero with a maximum of one, so this only returns
                    // true after OnStateChanged releases it for a matching state. A cancelled
                    // token cancels the returned task.
                    bool acquired;
                    try {
                        acquired = await _waitingForEngineStateSemaphore.WaitAsync(timeout, token);
                    }
                    catch (OperationCanceledException) {
                        // Awaiting a cancelled task throws TaskCanceledException, which
                        // StartRunningMainAsync handles as cancellation.
                        tcs.TrySetCanceled();
                        return;
                    }

                    Logger.GetLogger().Log("GeminiMpoTesterEventDriven.WaitForLinkStatus() - eng {0} now at {1}", engine, desired);
                    Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::WaitForLinkStatus] WaitingState: " + string.Join<KeyValuePair<int, OLTSStates>>(";", WaitingForEngineState));
                    Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::WaitForLinkStatus] CurrentState: " + string.Join<KeyValuePair<int, OLTSStates>>(";", CurrentEngineState));

                    // False only when a finite timeout passed without a release.
                    tcs.TrySetResult(acquired);
                });
            }

            return tcs.Task;
        }

        /// <summary>
        /// Returns the recorded state for the engine, or Testing when none is recorded.
        /// </summary>
        private OLTSStates GetStatus(int engine) {
            OLTSStates link;
            if (CurrentEngineState.TryGetValue(engine, out link)) {
                return link;
            }
            return OLTSStates.Testing;
        }

        /// <summary>
        /// Measures the current channel and resolves with its results wrapped as MPOTestData, or
        /// with null if the measurement reported an error.
        /// </summary>
        private Task<MPOTestData> PerformMainTests(OltsTestParameters testParameters, CancellationTokenSource tokenSource) {
            TaskCompletionSource<MPOTestData> tcs = new TaskCompletionSource<MPOTestData>();

            // The first fiber is the one equal to the first list entry; with channels 1 to 12,
            // only channel 1 measures length.
            bool isFirstFiber = testParameters.Channel == this._channelsToTest[0];
            if (isFirstFiber) {
                this._mpoLengthData = null;
                // testParameters is the run's shared object, so this flag change carries over
                // until a later channel clears it.
                testParameters.TestType |= TestTypes.Length;
            }
            else if (testParameters.TestType.HasFlag(TestTypes.Length)) {
                testParameters.TestType &= ~TestTypes.Length;
            }

            Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven].PerformMainTests() Channel: {testParameters.Channel} TestTypes: {testParameters.TestType}");

            this.PerformTests(testParameters, results => {
                MPOTestData mpo = new MPOTestData() { ChannelNumber = testParameters.Channel, MpoPolarity = testParameters.Polarity };
                // Checked before the loop because a later fiber with no length of its own gets the
                // first fiber's length added.
                bool hasLengthData = results.Any(a => a is LengthTestData);

                foreach (var result in results) {
                    var lengthData = result as LengthTestData;
                    if (lengthData != null) {
                        Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven].PerformMainTests() IsFirstFiber: {isFirstFiber} Length: {lengthData.Length}");
                        // Negative lengths are stored as 0.
                        if (lengthData.Length < 0) {
                            lengthData.Length = 0;
                        }
                        if (isFirstFiber) {
                            lock (this._lock) {
                                this._mpoLengthData = lengthData;
                            }
                        }
                    }
                    mpo.TestResults.Add(result);
                }

                // For later fibers, the first fiber's length is added as a copy, so no two results
                // share one object.
                if (!hasLengthData && !isFirstFiber && this._mpoLengthData != null) {
                    Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven].PerformMainTests() IsFirstFiber: {isFirstFiber} Length: {this._mpoLengthData.Length}");
                    mpo.TestResults.Add(this._mpoLengthData.GetCopy(true));
                }

                // Completes the task awaited by StartRunningMainAsync, which then hands this data
                // to the caller's callback.
                tcs.SetResult(mpo);
            }, exception => {
                Logger.GetLogger().Log("[GeminiMpoTester::FiberLinkChanged] Exception during test: {0}", exception);
                // Null tells the main loop the channel failed; the test is stopped and the token
                // cancelled so the loop ends.
                tcs.SetResult(null);
                CancelTestDueToError(exception);
                tokenSource.Cancel();
            });

            return tcs.Task;
        }

        /// <summary>
        /// Returns before the switch finishes; the outcome is reported through the callbacks from a
        /// continuation. A fault passes its inner exception; the catch only sees errors thrown
        /// before the task exists.
        /// </summary>
        public void SetChannel(int channelNumber, OnChannelChangedListener successCallback, OnErrorListener errorCallback) {
            try {
                TrySetLocalChannel(channelNumber).ContinueWith(task => {
                    if (task.IsFaulted) {
                        errorCallback?.Invoke(task.Exception.InnerException);
                    }
                    else {
                        successCallback?.Invoke(channelNumber);
                    }
                });
            }
            catch (Exception e) {
                if (errorCallback != null) {
                    errorCallback(e);
                }
            }
        }

        /// <summary>
        /// Makes one attempt plus up to retries more, so the default of 3 allows 4 attempts; after
        /// the last failure it throws Exception.
        /// </summary>
        public async Task TrySetLocalChannel(int localChannel, int retries = 3) {

            bool set = false;
            do {
                set = await this.SetLocalChannel(localChannel);
                if (set) {
                    break;
                }
            } while (retries-- > 0);

            // SetLocalChannel resolves false instead of faulting, so failures only show up here as
            // an unset flag.
            if (set) {
                Logger.GetLogger().Log($"[GeminiMpoEventDriven::TrySetLocalChannel] Sucessfully set local channel to {localChannel}");
            }
            else {
                string msg = $"Failed set local channel to {localChannel}";
                Logger.GetLogger().Log("[GeminiMpoEventDriven::TrySetLocalChannel] " + msg);
                throw new Exception(msg);
            }

        }

        /// <summary>
        /// Returns the task's result if it finishes first, else false after timeout ms while the
        /// task keeps running. A timeout of -1 makes the delay endless, so only the task can
        /// finish.
        /// </summary>
        private async Task<bool> TimeoutAfter(Task<bool> task, int timeout) {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource()) {
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task) {
                    // Stops the delay timer once the real task has won.
                    timeoutCancellationTokenSource.Cancel();
                    return await task;  // Very important in order to propagate exceptions
                }
                return false;
            }
        }

        /// <summary>
        /// Wraps the switch's callbacks in a task. Success resolves true only if the reported
        /// channel equals the one asked for, so asking for 5 and getting 5 gives true; an error
        /// resolves false.
        /// </summary>
        private Task<bool> SetLocalChannel(int localChannel) {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            this._mpoSwitch.SetChannel(localChannel, channel => {
                Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven::SetLocalChannel] Sucessfully set local channel to {localChannel}");
                tcs.SetResult(localChannel == channel);
            }, exception => {
                Logger.GetLogger().Log($"[GeminiMpoTesterEventDriven::SetLocalChannel] Failed to set local channel to {localChannel} {exception.Message}");
                tcs.SetResult(false);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Sends the channel command and waits for Searching, repeating the send up to retries more
        /// times. With the default timeout of -1 the wait has no limit, so only cancellation ends
        /// it early and no retry happens.
        /// </summary>
        private async Task<bool> TrySetRemoteChannelAsync(int channel, CancellationToken token, OLTSMessage oltsMessageToSwitchRemote, int port, int retries = 3, int timeout = -1) {
            bool set = false;

            do {
                oltsMessageToSwitchRemote.TextMessage = $"{CHANNEL_MESSAGE}{channel}";
                // Send failures end the test through CancelTestDueToError rather than counting as
                // a failed attempt.
                this.SendOLTSMessage(this._testParameters.Engine, oltsMessageToSwitchRemote, () => { }, this.CancelTestDueToError);
                Logger.GetLogger().Log("[GeminiMpoTesterEventDriven::TrySetRemoteChannelAsync] Waiting for unlink");
                token.ThrowIfCancellationRequested();

                // A cancelled wait throws out of this method instead of retrying.
                set = await this.TimeoutAfter(this.WaitForUnlink(port, token), timeout);

                if (set) {
                    break;
                }
            } while (retries-- > 0);

            return set;
        }
        #endregion

    }
}
