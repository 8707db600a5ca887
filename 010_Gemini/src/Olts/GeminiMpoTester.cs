/*
 * Runs an MPO loss and length test one channel at a time through an optical switch, with a main
 * unit and a remote unit coordinated over an OLTS text-message link. On the main unit,
 * PerformTests records the channel list and parameters, and RunTest parks the switch before
 * StartTest moves it to the channel under test. From then on, each link-up event runs a
 * measurement, and OnResultsReceived reports it, advances the channel index and tells the remote
 * which channel to select. The remote unit, started through PerformRemoteTest, follows by parsing
 * prefixed messages for channel, project, fiber group, fiber count and completion. Shared state
 * ties these callbacks together: _isRunning under _lock, _blind, _testParameters and the channel
 * index, and only one test may run at a time. Reference measurement reuses the same loop without
 * applying references and collects each channel's readings into keyed dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    public class GeminiMpoTester : GeminiOlts, IMPO
    {
        /// <summary>
        /// Message prefixes for the text link between units. The remote matches each one with a
        /// case-insensitive StartsWith and reads the rest of the text as the value, so "channel:7"
        /// selects channel 7 and "fiber count:12" sets a count of 12. No prefix starts another, so
        /// the order of the checks in OnOltsMessageReceived does not change which branch runs.
        /// </summary>
        private const string CHANNEL_MESSAGE = "channel:";
        private const string POLARITY_MESSAGE = "polarity:";
        private const string TEST_COMPLETE_MESSAGE = "test complete:";
        private const string PROJECT_MESSAGE = "project:";
        private const string FIBERGROUP_MESSAGE = "fibergroup:";
        private const string FIBER_COUNT_MESSAGE = "fiber count:";
        protected const double MinMpoLossReference = -9.2;
        protected const double MaxMpoLossReference = -9;
        protected const int START_CHANNEL = 1;
        protected const int MAX_CHANNEL = 12;
  
		private IMPOSwitch _mpoSwitch;
        /// <summary>
        /// Guards every read and write of _isRunning and the length copy in OnPerformTestCallBack;
        /// the other shared fields are read and written outside it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// True from a successful PerformTests or PerformRemoteTest until StopTest. StartTest, the
        /// link handlers and the result handler stop quietly once it is false, which is how a
        /// cancel halts the channel loop.
        /// </summary>
        private volatile bool _isRunning;
        /// <summary>
        /// Length measured on the first channel of the list; the length results of later channels
        /// are overwritten with it.
        /// </summary>
        private double _mpoLength;
        private OltsTestParameters _testParameters;
        /// <summary>
        /// Index into _channelsToTest of the channel under test on the main unit. It is reset to 0
        /// on a main start and set to -1 on a remote start, where channel numbers arrive by message
        /// instead.
        /// </summary>
        private int _currentChannelIndex;
        private IList<int> _channelsToTest;
        private OnMPOTestDataListener _mainTestSuccessCallback;
        private OnDoneListener _remoteTestCompleteCallback;
        private OnMpoProgressListener _progressListener;
        private OnErrorListener _testErrorCallback;
        private Dictionary<string, PowerTestData> _lossReferences;
        private Dictionary<string, LengthTestData> _lengthReferences;
        /// <summary>
        /// While true, link changes on the main unit are ignored. PerformTests sets it and the
        /// switch confirmation in StartTest clears it, so link changes caused by RunTest parking
        /// the switch do not trigger a measurement.
        /// </summary>
        private bool _blind;

        public GeminiMpoTester(FoundationPipe pipe, IMPOSwitch mpoSwitch) : base(pipe)
        {
            _mpoSwitch = mpoSwitch;
            _blind = false;
        }

        /// <summary>
        /// Last link status seen by OnStateChanged, compared with the new one to detect a
        /// transition.
        /// </summary>
        private bool IsLinked { get; set; }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }
        /// <summary>
        /// Raises FiberLinkChanged only when the status moves between Linked and any other state,
        /// so repeated Linked notifications cannot start a second measurement on the same channel.
        /// </summary>
        protected override void OnStateChanged(OLTSStates state, OLTSEngine mainEngine, OLTSEngine remoteEngine)
        {
            base.OnStateChanged(state, mainEngine, remoteEngine);

            var prevIsLinked = IsLinked;
            IsLinked = state == OLTSStates.Linked;

            if (prevIsLinked != IsLinked)
            {
                FiberLinkChanged();
            }
        }
        /// <summary>
        /// On the main unit a link change can start a measurement, except while _blind is set
        /// during the switch moves at test start. On the remote unit it is only logged.
        /// </summary>
        private void FiberLinkChanged()
        {
            Logger.GetLogger().Log("[GeminiMpoTester::FiberLinkChanged] Enter");
            if (IsMain)
            {
                if (_blind)
                {
                    Logger.GetLogger().Log("[GeminiMpoTester::FiberLinkChanged] Ignoring link changed. We should be blind");
                    return;
                }
                FiberLinkChangedMain();
            }
            else
            {
                FiberLinkChangedRemote();
            }
        }

        /// <summary>
        /// Declared async void, so nothing awaits it and exceptions must be handled inside; the
        /// catch turns any failure into CancelTestDueToError. For the first channel only, it sends
        /// the project, fiber group and fiber count messages to the remote, pausing one second
        /// after each. It then waits half a second before measuring the channel held in
        /// _testParameters.
        /// </summary>
        private async void FiberLinkChangedMain()
        {
            lock (_lock)
            {
                // A link drop, or a link that comes up after StopTest, returns without measuring.
                if (!IsLinked || !_isRunning)
                {
                    return;
                }
            }

            Logger.GetLogger().Log("[GeminiMpoTester::FiberLinkChanged] Testing");
            try
            {
                if (_testParameters.Channel == _channelsToTest[0])
                {
                    // The project and fiber group messages are skipped when the names are null.
                    // The fiber count message is sent for the first channel in every case, using
                    // the length of the channel list; for example, 12 channels sends "fiber
                    // count:12".
                    if (_testParameters.ProjectName != null)
                    {
                        var projectMessage = new OLTSMessage(PROJECT_MESSAGE + _testParameters.ProjectName);
                        SendOLTSMessage(_testParameters.Engine, projectMessage, () => { }, _testErrorCallback);
                        await Task.Delay(1000);
                    }
                    if (_testParameters.FiberGroupName != null)
                    {
                        var fiberGroupMessage = new OLTSMessage(FIBERGROUP_MESSAGE + _testParameters.FiberGroupName);
                        SendOLTSMessage(_testParameters.Engine, fiberGroupMessage, () => { }, _testErrorCallback);
                        await Task.Delay(1000);
                    }
                    var fiberMessage = new OLTSMessage(string.Format("{0}{1}", FIBER_COUNT_MESSAGE, _channelsToTest.Count));
                    SendOLTSMessage(_testParameters.Engine, fiberMessage, () => { }, _testErrorCallback);
                    await Task.Delay(1000);
                }

                await Task.Delay(500);
                PerformTests(_testParameters);
            }
            catch (Exception e)
            {
                CancelTestDueToError(e);
            }
        }

        /// <summary>
        /// Wraps one channel's raw results into an MPOTestData tagged with the current channel and
        /// polarity, then hands it to OnResultsReceived, which drives the move to the next channel.
        /// Length results are made uniform across the run: the first channel's length is stored,
        /// and each later channel's length result is replaced with it.
        /// </summary>
        private void OnPerformTestCallBack(IList<object> results)
        {
            var isFirstJumper = _testParameters.Channel == _channelsToTest[0];
            var data = new MPOTestData
            {
                ChannelNumber = _testParameters.Channel,
                MpoPolarity = _testParameters.Polarity
            };

            foreach (var result in results)
            {
                var lengthResult = result as LengthTestData;
                if (lengthResult != null)
                {
                    lock (_lock)
                    {
                        // Example: with channel list [1,2,3], channel 1 measures 25.3, so
                        // _mpoLength becomes 25.3; channel 2 measures 24.9 and is rewritten to
                        // 25.3. The first value is stored before the clamp below, so a first
                        // reading of -0.4 is reported as 0, and later channels are also copied
                        // -0.4 and then clamped to 0.
                        if (isFirstJumper)
                        {
                            _mpoLength = lengthResult.Length;
                        }
                        else
                        {
                            // A failure to overwrite the length is only logged; the result is
                            // still added with whatever length it holds.
                            try
                            {
                                lengthResult.Length = _mpoLength;
                            }
                            catch (Exception e)
                            {
                                Logger.GetLogger().Log(
                                    string.Format(
                                        "{0} Error re-setting fiber length from {1} to {2}. Full exception={3}",
                                        DateTime.Now, lengthResult.Length, _mpoLength, e));
                            }
                        }

                        if (lengthResult.Length < 0)
                        {
                            lengthResult.Length = 0;
                        }
                    }
                }

                // Every result, length or not, is kept in the order received.
                data.TestResults.Add(result);
            }

            OnResultsReceived(this, data);
        }

        /// <summary>
        /// Any measurement error ends the whole run through CancelTestDueToError rather than
        /// skipping to the next channel.
        /// </summary>
        private void OnPerformTestCallBackError(Exception exception)
        {
            Logger.GetLogger().Log(
                        string.Format(
                            "[GeminiMpoTester::FiberLinkChanged] Exception during test: {0}", exception));
            CancelTestDueToError(exception);
        }

        /// <summary>
        /// The remote unit takes no action on link changes, because its channel moves come from the
        /// main unit's messages; here it only logs the new state while a test runs.
        /// </summary>
        private void FiberLinkChangedRemote()
        {
            lock (_lock)
            {
                if (!_isRunning)
                {
                    return;
                }
            }

            if (IsLinked)
            {
                Logger.GetLogger().Log("[GeminiMpoTester::FiberLinkChanged] Linked");
            }
            else
            {
                Logger.GetLogger().Log("[GeminiMpoTester::FiberLinkChanged] Unlinked");
            }
        }

        /// <summary>
        /// On the remote unit during a running test, applies the main unit's prefixed messages.
        /// Polarity and channel update _testParameters, and a channel message also moves the switch
        /// through StartTest. Project, fiber group and fiber count fill in the progress fields, and
        /// test complete notifies the caller and stops. On the main unit, or when no test runs,
        /// messages are only logged.
        /// </summary>
        protected override void OnOltsMessageReceived(OLTSMessage message)
        {
            base.OnOltsMessageReceived(message);

            Logger.GetLogger().Log("[GeminiMpoTester::OnOltsMessageReceived] {0}", message.TextMessage);

            bool isRunning;

            // _isRunning is read once under the lock, so the branch below works from a single
            // value.
            lock (_lock)
            {
                isRunning = _isRunning;
            }

            if (!IsMain && isRunning)
            {
                if (message.TextMessage.StartsWith(POLARITY_MESSAGE, StringComparison.OrdinalIgnoreCase))
                {
                    MPOPolarity polarity;
                    // This Enum.TryParse overload is case-sensitive; an unknown or differently
                    // cased name falls back to MethodA.
                    if (!Enum.TryParse(message.TextMessage.Substring(POLARITY_MESSAGE.Length), out polarity))
                    {
                        polarity = MPOPolarity.MethodA;
                    }

                    _testParameters.Polarity = polarity;
                    // A new polarity also resets the channel to the starting channel, which is 1
                    // on every path of GetStartingChannel.
                    _testParameters.Channel = GetStartingChannel(false, _testParameters.Polarity);
                }
                else if (message.TextMessage.StartsWith(CHANNEL_MESSAGE, StringComparison.OrdinalIgnoreCase))
                {
                    var channelString = message.TextMessage.Substring(CHANNEL_MESSAGE.Length);
                    int channel;
                    // An unparsable value such as "channel:x" falls back to channel 1 through
                    // GetStartingChannel.
                    _testParameters.Channel = int.TryParse(channelString, out channel)
                        ? channel
                        : GetStartingChannel(false, _testParameters.Polarity);

                    Logger.GetLogger().Log(
                        "Got channel message. Channel={0}, Fiber={1}, Project={2}, FiberGroup={3}, FiberCount={4}",
                        _testParameters.Channel,
                        GetMainChannel(_testParameters.Polarity, _testParameters.Channel),
                        _testParameters.ProjectName,
                        _testParameters.FiberGroupName,
                        _testParameters.FiberCount);

                    // Moves the remote switch to the requested channel; StartTest returns at once
                    // if the test was stopped in the meantime.
                    StartTest();
                }
                else if (message.TextMessage.StartsWith(TEST_COMPLETE_MESSAGE, StringComparison.OrdinalIgnoreCase))
                {
                    if (!IsMain && _remoteTestCompleteCallback != null)
                    {
                        // The caller's done listener runs before StopTest, so IsRunning is still
                        // true while it executes.
                        _remoteTestCompleteCallback();
                    }
                    StopTest();
                }
                else if (message.TextMessage.StartsWith(PROJECT_MESSAGE, StringComparison.OrdinalIgnoreCase))
                {
                    _testParameters.ProjectName = message.TextMessage.Substring(PROJECT_MESSAGE.Length);

                    Logger.GetLogger().Log(
                        "Got Project Name message. Channel={0}, Fiber={1}, Project={2}, FiberGroup={3}, FiberCount={4}",
                        _testParameters.Channel,
                        GetMainChannel(_testParameters.Polarity, _testParameters.Channel),
                        _testParameters.ProjectName,
                        _testParameters.FiberGroupName,
                        _testParameters.FiberCount);
                }
                else if (message.TextMessage.StartsWith(FIBERGROUP_MESSAGE, StringComparison.OrdinalIgnoreCase))
                {
                    _testParameters.FiberGroupName = message.TextMessage.Substring(FIBERGROUP_MESSAGE.Length);

                    Logger.GetLogger().Log(
                        "Got Fiber Group Name message. Channel={0}, Fiber={1}, Project={2}, FiberGroup={3}, FiberCount={4}",
                        _testParameters.Channel,
                        GetMainChannel(_testParameters.Polarity, _testParameters.Channel),
                        _testParameters.ProjectName,
                        _testParameters.FiberGroupName,
                        _testParameters.FiberCount);
                }
                else if (message.TextMessage.StartsWith(FIBER_COUNT_MESSAGE, StringComparison.OrdinalIgnoreCase))
                {
                    var fiberString = message.TextMessage.Substring(FIBER_COUNT_MESSAGE.Length);
                    int fibers;
                    // A count that does not parse becomes 0 rather than keeping the earlier value.
                    _testParameters.FiberCount = int.TryParse(fiberString, out fibers)
                        ? fibers
                        : 0;

                    Logger.GetLogger().Log(
                        "Got Fiber Count message. Channel={0}, Fiber={1}, Project={2}, FiberGroup={3}, FiberCount={4}",
                        _testParameters.Channel,
                        GetMainChannel(_testParameters.Polarity, _testParameters.Channel),
                        _testParameters.ProjectName,
                        _testParameters.FiberGroupName,
                        _testParameters.FiberCount);

                    // PerformRemoteTest stores whatever listener it is given, so it may be null.
                    if (_progressListener != null)
                    {
                        _progressListener(new MpoProgressParameters
                        {
                            Channel = _testParameters.Channel,
                            Fiber = GetMainChannel(_testParameters.Polarity, _testParameters.Channel),
                            ProjectName = _testParameters.ProjectName,
                            FiberGroupName = _testParameters.FiberGroupName,
                            FiberCount = _testParameters.FiberCount
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Main-unit step after each channel. It reports the result, then, if the test is still
        /// running, waits 2.5 s, advances the index and either finishes the run or moves to the
        /// next channel. Moving means sending a channel message to the remote and, once sent,
        /// waiting 3.5 s before StartTest sets the local switch. The link change that follows
        /// triggers the next measurement.
        /// </summary>
        protected async void OnResultsReceived(object sender, MPOTestData results)
        {
            if(!IsMain)
            {
                Logger.GetLogger().Log("OnResultsReceived fired on remote side");
                return;
            }

            Logger.GetLogger().Log("[GeminiMpoTester::OnResultsReceived] MPO result: {0}", results.ChannelNumber);
            if (_mainTestSuccessCallback != null)
            {
                // The completion flag is computed before the index is advanced: with 3 channels,
                // the third result (index 2) is reported with true.
                _mainTestSuccessCallback(results, _currentChannelIndex == _channelsToTest.Count - 1);
            }

            bool isRunning;
            lock (_lock)
            {
                isRunning = _isRunning;
            }

            if (isRunning)
            {
                await Task.Delay(2500);
                _currentChannelIndex++;
                // Continuing that example, the index becomes 3, equal to the count, so the run
                // ends here.
                if (_currentChannelIndex == _channelsToTest.Count)
                {
                    // StopTest runs before the completion message is sent, so link changes during
                    // the send are ignored. A failed send goes to CancelTestDueToError, which also
                    // notifies the caller's error listener.
                    StopTest();
                    SendOLTSMessage(_testParameters.Engine, new OLTSMessage(TEST_COMPLETE_MESSAGE), () => { },
                        CancelTestDueToError);
                }
                else
                {
                    _testParameters.Channel = _channelsToTest[_currentChannelIndex];
                    // The remote is told its own channel number through GetRemoteChannel, which
                    // returns the main channel unchanged for every polarity.
                    SetRemoteChannel(GetRemoteChannel(_testParameters.Polarity, _testParameters.Channel),
                        async i =>
                        {
                            // StartTest runs only after the message is sent and 3.5 s have passed;
                            // if the test was stopped in that window, it returns without moving
                            // the switch.
                            await Task.Delay(3500);
                            StartTest();
                        }, CancelTestDueToError);
                }
            }
        }

        /// <summary>
        /// Starts the switch sequence for either unit. It first parks the switch on a channel other
        /// than the one to test, waits, then calls StartTest, so the switch setting in StartTest
        /// always differs from the parked one. On the main unit, link changes during parking are
        /// ignored because _blind is still set. The main unit parks on 2 when testing channel 1 and
        /// on 1 otherwise; the remote parks on 3 when its channel is 4 and on 4 otherwise.
        /// </summary>
        private async void RunTest()
        {
            // Examples: a main unit testing channel 1 parks on 2, and one testing 5 parks on 1; a
            // remote start (channel 1) parks on 4.
            int mpoChannel = IsMain ? _testParameters.Channel == 1 ? 2
                : 1 : _testParameters.Channel == 4 ? 3
                : 4;

            Logger.GetLogger().Log("[GeminiMpoTester::RunTest] Setting channel {0}.", mpoChannel);
            // The parking move reports success to a no-op; only a failure matters, and it cancels
            // the test.
            _mpoSwitch.SetChannel(mpoChannel, i => { }, CancelTestDueToError);


            // Give three seconds to make sure parameters are filled in before running the tests
            await Task.Delay(3000);

            StartTest();

            SetOnOLTSMessageReceived(null);
        }
        /// <summary>
        /// Moves the switch to _testParameters.Channel if the test is still running; on the remote
        /// unit it first reports progress with the channel, fiber number, names and count. When the
        /// switch confirms the move, _blind is cleared, so from then on link changes on the main
        /// unit start measurements. A switch failure cancels the test.
        /// </summary>
        private void StartTest()
        {
            lock (_lock)
            {
                if (!_isRunning)
                {
                    Logger.GetLogger().Log("[GeminiMpoTester::StartTest] Not running. Exiting.");
                    return;
                }
            }
            
			Logger.GetLogger().Log(string.Format("[GeminiMpoTester::StartTest] Setting channel {0}.", _testParameters.Channel));
            if (!IsMain && _progressListener != null )
            {
                _progressListener(new MpoProgressParameters
                {
                    Channel = _testParameters.Channel,
                    Fiber = MpoHelperUtility.GetFiberCountBasedOnChannel(_testParameters.Polarity, _testParameters.Channel),
                    ProjectName = _testParameters.ProjectName,
                    FiberGroupName = _testParameters.FiberGroupName,
                    FiberCount = _testParameters.FiberCount
                });
            }

            _mpoSwitch.SetChannel(_testParameters.Channel,
                channelNumber =>
                {
                    Logger.GetLogger().Log("[GeminiMpoTester::StartTest] Waiting for link...");
                    _blind = false;
                }, CancelTestDueToError);
        }
        /// <summary>
        /// Only clears the flags; it does not move the switch or notify anyone. Each handler that
        /// later sees _isRunning false stops the channel loop.
        /// </summary>
        public void StopTest()
        {
            lock (_lock)
            {
                _isRunning = false;
            }
            _blind = false;
        }

        /// <summary>
        /// Stops the test before calling the error listener, so a listener that starts a new test
        /// does not hit the in-progress check. _blind is cleared again after the listener returns.
        /// </summary>
        private void CancelTestDueToError(Exception e)
        {
            StopTest();

            if (_testErrorCallback != null)
            {
                _testErrorCallback(e);
            }
            Logger.GetLogger().Log("GeminiMpoTester:CancelTestDueToError: {0}", e);
            _blind = false;
        }

        /// <summary>
        /// Reads device information from the MPO switch; GetModuleDeviceInformation below reads it
        /// from the OLTS module through the base class.
        /// </summary>
        public void GetSwitchDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback,
            bool useCache = false)
        {
            _mpoSwitch.GetDeviceInformation(callback, exceptionCallback, useCache);
        }

        public void GetModuleDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback,
            bool useCache = false)
        {
            GetDeviceInformation(callback, exceptionCallback, useCache);
        }

        /// <summary>
        /// The two-jumper and three-jumper reference methods run the same procedure; the jumper
        /// count changes nothing in the measurement.
        /// </summary>
        public void MeasureOltsTwoJumperReference(OLTSEngine engine, MPOPolarity polarity, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths, OPMType opmType,
            OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            MeasureOltsReference2or3Jumper(engine, polarity, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback);
        }

        public void MeasureOltsThreeJumperReference(OLTSEngine engine, MPOPolarity polarity, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths, OPMType opmType,
            OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            MeasureOltsReference2or3Jumper(engine, polarity, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback);
        }

        /// <summary>
        /// Measures per-channel loss and length references for every channel of the polarity. It
        /// validates the inputs and throws before any test starts, and checks that each wavelength
        /// is one the engine supports. It then runs the normal test loop with ApplyReferences
        /// false, so raw readings are stored. Each channel's results go into fresh keyed
        /// dictionaries, and both are handed to onRefsReceived when the last channel reports.
        /// </summary>
        private void MeasureOltsReference2or3Jumper(OLTSEngine engine, MPOPolarity polarity,
    TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
    OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
                        
			hookUpGeminiEvents();

            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            }

            if (wavelengths == null)
            {
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            }

            if (onRefsReceived == null)
            {
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");
            }

            // Example: requesting 1550 on an engine whose wavelength list lacks it throws
            // ArgumentOutOfRangeException, and nothing is measured.
            foreach (var wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths",
                        string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            // Exceptions thrown while starting the loop, such as a test already in progress, go to
            // exceptionCallback instead of the caller.
            try
            {
                // New tables for each run, so references from an earlier run are dropped.
                _lossReferences = new Dictionary<string, PowerTestData>();
                _lengthReferences = new Dictionary<string, LengthTestData>();

                var channels = MpoHelperUtility.GetMpoChannelsForPolarity(polarity);
                // Runs loss and length together, with no stored references and no project or fiber
                // group names; the final false turns off reference application.
                PerformTests(engine, polarity, channels, TestTypes.Olts | TestTypes.Length, testDirections, iors,
                    wavelengths, opmType, null, null, null, null, null, null,
                    (mpoTestData, complete) =>
                    {
                        // A channel whose results cannot be stored stops the test and reports
                        // InvalidOperationException to the caller.
                        if (!AddToReferenceTable(engine, mpoTestData))
                        {
                            StopTest();
                            Logger.GetLogger().Log("HybridMpoTest:MeasureOltsReference2or3Jumper: Could not add results to reference table.");

                            exceptionCallback(new InvalidOperationException());
                        }

                        // complete is true for the last channel of the list, which is when both
                        // tables are passed to the caller.
                        if (complete)
                        {
                            onRefsReceived(_lossReferences, _lengthReferences);
                        }
                    }, exceptionCallback, false);
            }
            catch (Exception e)
            {
                exceptionCallback(e);
            }
        }

        /// <summary>
        /// Stores one power reading under a key built from engine, OPM type, test direction,
        /// wavelength (truncated to int), polarity and channel. A second reading for the same key
        /// replaces the first; for example, two 1310 results for channel 3 in the same direction
        /// leave only the later one.
        /// </summary>
        private void AddPowerResultToReferenceTable(OLTSEngine engine, PowerTestData powerData, MPOTestData allData)
        {
            if (engine == null || powerData == null || allData == null)
            {
                throw new ArgumentNullException();
            }

            var refKey = GeminiReferenceUtility.MakeMpoOltsRefKey(engine, powerData.OpmType, powerData.TestDirection,
                (int) powerData.Wavelength, allData.MpoPolarity, allData.ChannelNumber);

            if (_lossReferences.ContainsKey(refKey))
            {
                _lossReferences[refKey] = powerData;
            }
            else
            {
                _lossReferences.Add(refKey, powerData);
            }
        }

        /// <summary>
        /// Length references are keyed only by engine, polarity and channel, so every wavelength
        /// and direction of a channel shares one entry and the last length result wins.
        /// </summary>
        private void AddLengthResultToReferenceTable(OLTSEngine engine, LengthTestData lengthData, MPOTestData allData)
        {
            if (engine == null || lengthData == null || allData == null)
            {
                throw new ArgumentNullException();
            }

            var refKey = GeminiReferenceUtility.MakeMpoLengthRefKey(engine, allData.MpoPolarity,
                allData.ChannelNumber);

            if (_lengthReferences.ContainsKey(refKey))
            {
                _lengthReferences[refKey] = lengthData;
            }
            else
            {
                _lengthReferences.Add(refKey, lengthData);
            }
        }

        /// <summary>
        /// Sorts each result of a channel into the power or the length table. Returns false when
        /// the result list is null or any insertion throws; results of other types are logged and
        /// skipped without making it fail. Entries added before a failure stay in the tables.
        /// </summary>
        private bool AddToReferenceTable(OLTSEngine engine, MPOTestData data)
        {
            try
            {
                var results = data.TestResults;
                if (results == null)
                {
                    return false;
                }

                foreach (var result in results)
                {
                    var powerTestData = result as PowerTestData;
                    if (powerTestData != null)
                    {
                        AddPowerResultToReferenceTable(engine, powerTestData, data);
                        continue;
                    }

                    var lengthTestData = result as LengthTestData;
                    if (lengthTestData != null)
                    {
                        AddLengthResultToReferenceTable(engine, lengthTestData, data);
                        continue;
                    }

                    Logger.GetLogger().Log("MPOTester: Unknown data type received. {0}", result);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Public entry for a main-unit test; forwards to the private overload with applyReference
        /// true, so the given reference tables are applied to the readings.
        /// </summary>
        public void PerformTests(OLTSEngine engine, MPOPolarity polarity,
            IList<int> channelsToTest, TestTypes tests, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths, OPMType opmType,
            Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences,
            Dictionary<string, ORLTestData> minOrlReferences, Dictionary<string, ORLTestData> maxOrlReferences,
            string projectName, string fiberGroupName,
            OnMPOTestDataListener callback, OnErrorListener errorCallback, CancellationTokenSource tokenSource,
            bool debugDontStopRemote)
        {
            PerformTests(engine, polarity, channelsToTest, tests, testDirections, iors, wavelengths, opmType,
                lossReferences, lengthReferences, minOrlReferences, maxOrlReferences, projectName, fiberGroupName,
                callback, errorCallback, true);
        }

		/// <summary>
		/// Claims the test under the lock, throwing InvalidHardwareStateException if one is already
		/// running, then resets the run state. It sets _blind, resets the index to 0, stores the
		/// caller's callbacks and clears the remote done callback. It also builds _testParameters
		/// with the first channel of the list and FiberCount equal to the list length.
		/// </summary>
		private void PerformTests(OLTSEngine engine, MPOPolarity polarity,
            IList<int> channelsToTest, TestTypes tests, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths, OPMType opmType,
            Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences,
            Dictionary<string, ORLTestData> minOrlReferences, Dictionary<string, ORLTestData> maxOrlReferences,
            string projectName, string fiberGroupName,
            OnMPOTestDataListener callback, OnErrorListener errorCallback, bool applyReference)
        {
            // The check and the set happen in one locked block, so two callers cannot both start a
            // test.
            lock (_lock)
            {
                if (_isRunning)
                {
                    throw new InvalidHardwareStateException("Test is currently in progress.");
                }

                _isRunning = true;
            }

            // Stays blind until StartTest's switch confirmation, so link changes while RunTest
            // parks the switch are ignored.
            _blind = true;
            _channelsToTest = channelsToTest;
            _currentChannelIndex = 0;

            _mainTestSuccessCallback = callback;
            _remoteTestCompleteCallback = null;
            _testErrorCallback = errorCallback;

            _testParameters = new OltsTestParameters
            {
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
                Channel = _channelsToTest[_currentChannelIndex],
                Polarity = polarity,
                ProjectName = projectName,
                FiberGroupName = fiberGroupName,
                FiberCount = channelsToTest.Count
            };

            // The callbacks are checked here; per-channel results later reach
            // _mainTestSuccessCallback from OnResultsReceived.
            PerformTests(_testParameters, _mainTestSuccessCallback, _testErrorCallback);
        }

        /// <summary>
        /// Registers HandleGeminiEvent as the event listener of the shared protocol object; every
        /// test and reference entry point calls this first.
        /// </summary>
        private void hookUpGeminiEvents()
        {
            GeminiDevice._protocol.SetOnGeminiEventListener(HandleGeminiEvent);
        }

        /// <summary>
        /// Checks run before RunTest: both callbacks must be non-null, and the polarity must be
        /// specified and supported. The caller has already set _isRunning, so each failing check
        /// calls StopTest before throwing, leaving the tester free for the next start.
        /// </summary>
        private void PerformTests(OltsTestParameters parameters, OnMPOTestDataListener callback, OnErrorListener errorCallback)
        {
            hookUpGeminiEvents();

            if (callback == null)
            {
                StopTest();
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (errorCallback == null)
            {
                StopTest();
                throw new ArgumentNullException("errorCallback", "errorCallback can not be null.");
            }

            if (parameters.Polarity == MPOPolarity.CorningUniversal || parameters.Polarity == MPOPolarity.Unknown)
            {
                StopTest();
                throw new NotImplementedException(string.Format("Polarity type '{0}' is not supported.", parameters.Polarity));
            }
            else if (parameters.Polarity == 0)
            {
                // A polarity equal to 0 is treated as not specified; it is checked after the
                // unsupported values.
                StopTest();
                throw new ArgumentException("No Polarity Specified.");
            }

            // A failed parameter check throws; the test is stopped first, so RunTest does not run.
            try
            {
                CheckPerformTestParams(parameters, exception =>
                {
                    errorCallback(exception);
                });
            }
            catch (Exception)
            {
                StopTest();
                throw;
            }

 
            // Because RunTest is async void, this returns after RunTest's first await; later
            // failures reach the caller only through the error listener.
            RunTest();
        }

        /// <summary>
        /// Starts the remote side of a test, where the unit does not choose channels itself. After
        /// RunTest moves its switch to channel 1, it waits for the main unit's messages, handled in
        /// OnOltsMessageReceived, to set polarity, names, count and each next channel. A test
        /// complete message then calls callback and stops. Here the polarity checks throw before
        /// _isRunning is set, so they need no StopTest.
        /// </summary>
        public void PerformRemoteTest(OLTSEngine engine, MPOPolarity polarity, OnDoneListener callback, OnMpoProgressListener progressListener, OnErrorListener errorCallback)
        {
            hookUpGeminiEvents();

            if (IsMain)
            {
                throw new InvalidHardwareStateException("Cannot perform remote test when device is Main.");
            }

            if (polarity == MPOPolarity.CorningUniversal || polarity == MPOPolarity.Unknown)
            {
                throw new NotImplementedException(string.Format("Polarity type '{0}' is not supported.", polarity));
            }
            else if (polarity == 0)
            {
                throw new ArgumentException("No Polarity Specified.", "polarity");
            }

            lock (_lock)
            {
                if (_isRunning)
                {
                    throw new InvalidHardwareStateException("Test is currently in progress.");
                }

                _isRunning = true;
            }

            _mainTestSuccessCallback = null;
            _remoteTestCompleteCallback = callback;
            _progressListener = progressListener;
            _testErrorCallback = errorCallback;
            // -1 marks the remote unit, which tracks its channel in _testParameters rather than by
            // index.
            _currentChannelIndex = -1;

            _testParameters = new OltsTestParameters
            {
                Engine = engine,
                Channel = 1,
                Polarity = polarity,
            };

            RunTest();
        }
        /// <summary>
        /// Switch-confirmation handler for a per-index loop. A stopped test reports
        /// OperationCanceledException. Otherwise the confirmed channel must equal the one at
        /// _currentChannelIndex to be measured, and any other channel fails the run through
        /// OnChannelTestError.
        /// </summary>
        private void OnSwitchChannelChanged(int channel)
        {
            lock (_lock)
            {
                if (!_isRunning)
                {
                    _testErrorCallback(new OperationCanceledException());
                    return;
                }
            }

            if (channel == _channelsToTest[_currentChannelIndex])
            {
                _testParameters.Channel = channel;
                PerformTests(_testParameters);
            }
            else
            {
                OnChannelTestError(new Exception("Channel did not change to " + _channelsToTest[_currentChannelIndex]));
            }
        }
        /// <summary>
        /// Result handler for the same per-index loop on the main unit. It reports the channel's
        /// data with a completion flag, then either advances and asks the switch for the next
        /// channel, continuing in OnSwitchChannelChanged, or stops. A stopped test reports
        /// OperationCanceledException instead.
        /// </summary>
        private void OnChannelTestComplete(IList<object> data)
        {
            if (!IsMain)
            {
                Logger.GetLogger().Log("OnChannelTestComplete fired on the remote side");
                return;
            }

            lock (_lock)
            {
                if (!_isRunning)
                {
                    _testErrorCallback(new OperationCanceledException());
                    return;
                }
            }

            var results = new MPOTestData
            {
                ChannelNumber = _channelsToTest[_currentChannelIndex],
                MpoPolarity = _testParameters.Polarity,
                TestResults = data
            };

            // complete uses >=, so an index at or past the last position ends the run; with 4
            // channels, index 3 is complete.
            var complete = _currentChannelIndex >= _channelsToTest.Count - 1;
            _mainTestSuccessCallback(results, complete);

            if (!complete)
            {
                _currentChannelIndex++;
                _mpoSwitch.SetChannel(_channelsToTest[_currentChannelIndex], OnSwitchChannelChanged, OnSwitchChangeError);
            }
            else
            {
                StopTest();
            }
        }
        /// <summary>
        /// A switch failure here goes to the error listener without calling StopTest, unlike
        /// OnChannelTestError below.
        /// </summary>
        private void OnSwitchChangeError(Exception exception)
        {
            _testErrorCallback(exception);
        }
        private void OnChannelTestError(Exception exception)
        {
            StopTest();
            _testErrorCallback(exception);
        }

		/// <summary>
		/// Cancelling follows the error path: the caller's error listener receives an
		/// OperationCanceledException.
		/// </summary>
		public void CancelOngoingTest()
        {
            CancelTestDueToError( new OperationCanceledException());
        }

		/// <summary>
		/// Every polarity other than Base8 is folded into MethodA before the switch, and both
		/// MethodA and Base8 lead to 1 (START_CHANNEL is also 1). The result is therefore 1 for
		/// either unit and any polarity.
		/// </summary>
		public int GetStartingChannel(bool isMain, MPOPolarity polarity)
        {
            var resolvedPolarity = polarity == MPOPolarity.Base8 ? MPOPolarity.Base8 : MPOPolarity.MethodA;
            if (isMain)
            {
                switch (resolvedPolarity)
                {
                    case MPOPolarity.MethodA:
                        return 1;
                    case MPOPolarity.MethodB:
                        return START_CHANNEL;
                    case MPOPolarity.MethodC:
                        return START_CHANNEL;
                    case MPOPolarity.Base8:
                        return 1;
                    default:
                        return START_CHANNEL;
                }
            }
            else
            {
                switch (resolvedPolarity)
                {
                    case MPOPolarity.MethodA:
                        return START_CHANNEL;
                    case MPOPolarity.MethodB:
                        return MAX_CHANNEL;
                    case MPOPolarity.MethodC:
                        return 2;
                    case MPOPolarity.Base8:
                        return START_CHANNEL;
                    default:
                        return START_CHANNEL;
                }
            } 
        }

		/// <summary>
		/// Returns the channel after currentChannel. Polarity is folded to Base8 or MethodA as
		/// above, and both unit branches give the same answers. MethodA steps by one (5 gives 6).
		/// Base8 jumps from any of 4 to 8 straight to 9 and otherwise steps by one (3 gives 4, 6
		/// gives 9, 9 gives 10).
		/// </summary>
		public int GetNextChannel(MPOPolarity polarity, int currentChannel)
        {
            var resolvedPolarity = polarity == MPOPolarity.Base8 ? MPOPolarity.Base8 : MPOPolarity.MethodA;
            if (IsMain)
            {
                switch (resolvedPolarity)
                {
                    case MPOPolarity.MethodA:
                        return currentChannel + 1;
                    case MPOPolarity.MethodB:
                        return MAX_CHANNEL - currentChannel + START_CHANNEL;
                    case MPOPolarity.MethodC:
                        return currentChannel + 1 ;
                    case MPOPolarity.Base8:
                        if (currentChannel >= 4 && currentChannel <= 8)
                        {
                            return 9;
                        }
                        return currentChannel + 1;
                    default:
                        return currentChannel + 1;
                }
            }
            else
            {
                switch (resolvedPolarity)
                {
                    case MPOPolarity.MethodA:
                        return currentChannel + 1;
                    case MPOPolarity.MethodB:
                        return MAX_CHANNEL - currentChannel + START_CHANNEL;
                    case MPOPolarity.MethodC:
                        return currentChannel + 1;
                    case MPOPolarity.Base8:
                        if (currentChannel >= 4 && currentChannel <= 8)
                        {
                            return 9;
                        }
                        return currentChannel + 1;
                    default:
                        return currentChannel + 1;
                }
            }
        }

		/// <summary>
		/// Maps a main-unit channel to the remote channel. With polarity folded to Base8 or
		/// MethodA, both cases return the channel unchanged; for example, 7 maps to 7 for any
		/// polarity.
		/// </summary>
		public int GetRemoteChannel(MPOPolarity polarity, int mainChannel)
        {
            var resolvedPolarity = polarity == MPOPolarity.Base8 ? MPOPolarity.Base8 : MPOPolarity.MethodA;
            switch (resolvedPolarity)
            {
                case MPOPolarity.MethodA:
                    return mainChannel;
                case MPOPolarity.MethodB:
                    return MAX_CHANNEL - mainChannel + START_CHANNEL;
                case MPOPolarity.MethodC:
                    if (mainChannel % 2 != 0)
                    {
                        return mainChannel + 1;
                    }
                    else
                    {
                        return mainChannel - 1;
                    }

                case MPOPolarity.Base8:
                    return mainChannel;
                default:
                    return mainChannel;
            }
        }

		/// <summary>
		/// Inverse mapping, used for the Fiber field in remote log and progress messages; like
		/// GetRemoteChannel, it returns the input channel unchanged for every polarity.
		/// </summary>
		public int GetMainChannel(MPOPolarity polarity, int remoteChannel)
        {
            var resolvedPolarity = polarity == MPOPolarity.Base8 ? MPOPolarity.Base8 : MPOPolarity.MethodA;
            switch (resolvedPolarity)
            {
                case MPOPolarity.MethodA:
                    return remoteChannel;
                case MPOPolarity.MethodB:
                    return MAX_CHANNEL - remoteChannel + START_CHANNEL;
                case MPOPolarity.MethodC:
                    if ((remoteChannel + 1) % 2 != 0)
                    {
                        return remoteChannel + 1;
                    }
                    else
                    {
                        return remoteChannel - 1;
                    }

                case MPOPolarity.Base8:
                    return remoteChannel;
                default:
                    return remoteChannel;
            }
        }

		/// <summary>
		/// Asks the remote to select a channel by sending "channel:" plus the number, e.g.
		/// "channel:7". successCallback receives that number once the send succeeds, not when the
		/// remote switch has moved.
		/// </summary>
		private void SetRemoteChannel(int channelNumber, OnChannelChangedListener successCallback, OnErrorListener errorCallback)
		{
			SendOLTSMessage(_testParameters.Engine, new OLTSMessage(string.Format("{0}{1}", CHANNEL_MESSAGE, channelNumber)), () => successCallback(channelNumber), errorCallback);
		}

        /// <summary>
        /// Moves the local MPO switch directly, outside any test sequence; it neither checks nor
        /// changes _isRunning.
        /// </summary>
        public void SetChannel(int channelNumber, OnChannelChangedListener successCallback, OnErrorListener errorCallback)
        {
            _mpoSwitch.SetChannel(channelNumber, successCallback, errorCallback);
        }

        /// <summary>
        /// One measurement of the current channel with this class's handlers: results go to
        /// OnPerformTestCallBack and then OnResultsReceived, and errors go to
        /// OnPerformTestCallBackError.
        /// </summary>
        private void PerformTests(OltsTestParameters testParameters)
        {
            PerformTests(testParameters, OnPerformTestCallBack, OnPerformTestCallBackError);
        }
    }
}
