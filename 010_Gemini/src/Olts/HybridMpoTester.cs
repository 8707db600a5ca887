/*
 * Drives an MPO switch through a list of fiber channels for a hybrid loss test set whose main and
 * remote units test separately and coordinate through text messages. On the main unit a run starts
 * in PerformTests. RunTest parks the switch off the target channel, StartTest moves it back, and
 * the measurement begins only when OnStateChanged sees the link come up. OnResultsReceived then
 * reports the channel, sends the remote its next channel and repeats until the list is done. The
 * remote unit starts with PerformRemoteTest and then follows "channel:" and "test complete:"
 * messages. All steps share _testParameters, the channel index and the callbacks, and each step
 * checks _isRunning under _lock, so StopTest ends the loop at the next check.
 */
using LANLADOR.Foundation.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Gemini.Olts
{
    /// <summary>
    /// Designed for the more complicated, less direct implementation of Hybrid OLTS.
    /// Hybrid OLTS is the type of OLTS where main remote must be physically separated, and which cannot simply perform tests simultaneously. 
    /// Instead, Main and remote devices must agree on test settings first and run tests independently.
    /// See HybridMpoTester for more information.
    /// </summary>
    public class HybridMpoTester : HybridOlts, IMPO
	{
		#region Event Listeners

		/// <summary>
		/// Asks the attached MPO switch, not the test module, for its device information; the new
		/// modifier hides the inherited member of the same name, so a call made through a
		/// base-class reference reaches the inherited version instead.
		/// </summary>
		public new void GetSwitchDeviceInformation (OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
		{
			_mpoSwitch.GetDeviceInformation(callback, exceptionCallback, useCache);
		}

		/// <summary>
		/// Returns the test module's own device information through the inherited
		/// GetDeviceInformation, as the counterpart of GetSwitchDeviceInformation.
		/// </summary>
		public void GetModuleDeviceInformation (OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
		{
			GetDeviceInformation(callback, exceptionCallback, useCache);
		}

		#endregion

		/// <summary>
		/// Text prefixes of the messages the main unit sends to the remote; a channel message
		/// carries the number right after the prefix, e.g. "channel:12", and the remote matches
		/// prefixes ignoring case.
		/// </summary>
		private const string CHANNEL_MESSAGE = "channel:";

		private const string POLARITY_MESSAGE = "polarity:";

		private const string TEST_COMPLETE_MESSAGE = "test complete:";

		protected const double MinMpoLossReference = -9.2;
		protected const double MaxMpoLossReference = -9d;

		/// <summary>
		/// Channels are numbered from 1; MAX_CHANNEL is the last channel of a reference run and the
		/// pivot of the MethodB mirror, where channel n maps to 13 - n.
		/// </summary>
		protected const int START_CHANNEL = 1;

		protected const int MAX_CHANNEL = 12;

		/// <summary>
		/// Guards _isRunning so that starting a run is a single check-and-set, and a concurrent
		/// second start throws instead of overlapping the first.
		/// </summary>
		private readonly object _lock = new object();

		private IMPOSwitch _mpoSwitch;

		/// <summary>
		/// Last link state seen in OnStateChanged, kept so that only changes are acted on.
		/// </summary>
		private bool IsLinked { get; set; }

		/// <summary>
		/// True from a successful start until StopTest. Every asynchronous step re-checks it, and
		/// that is the only way a run ends; StopTest does not cancel switch or message calls
		/// already in flight.
		/// </summary>
		private volatile bool _isRunning;

		public bool IsRunning
		{
			get { return _isRunning; }
		}

		/// <summary>
		/// Parameters of the current run, shared by all steps; the main unit updates Channel as it
		/// advances, and the remote overwrites Polarity and Channel from incoming messages.
		/// </summary>
		private OltsTestParameters _testParameters;

		/// <summary>
		/// Position in _channelsToTest on the main unit; set to -1 on the remote, which is driven
		/// by messages instead of the list.
		/// </summary>
		private int _currentChannelIndex;

		private IList<int> _channelsToTest;

		private OnMPOTestDataListener _mainTestSuccessCallback;

		private OnDoneListener _remoteTestCompleteCallback;

		private OnErrorListener _testErrorCallback;

		/// <summary>
		/// Filled only during a reference measurement, keyed by GeminiReferenceUtility keys, and
		/// handed to the caller when the last channel completes.
		/// </summary>
		private Dictionary<string, PowerTestData> _lossReferences;

		private Dictionary<string, LengthTestData> _lengthReferences;

		/// <summary>
		/// The pipe goes to the base tester; the switch is kept for every channel change.
		/// </summary>
		public HybridMpoTester(FoundationPipe pipe, IMPOSwitch mpoSwitch)
			: base(pipe)
		{
			_mpoSwitch = mpoSwitch;
		}

        /// <summary>
        /// Acts only on transitions into or out of the Linked state, so repeated Linked
        /// notifications do not start the same channel's measurement twice.
        /// </summary>
        protected override void OnStateChanged(OLTSStates state, OLTSEngine mainEngine, OLTSEngine remoteEngine)
		{
			base.OnStateChanged(state, mainEngine, remoteEngine);

			bool previouslyLinked = IsLinked;

			IsLinked = state == OLTSStates.Linked;

			if (previouslyLinked != IsLinked)
			{
				FiberLinkChanged();
			}
		}

		/// <summary>
		/// The main unit measures on link changes, while the remote only logs them.
		/// </summary>
		private void FiberLinkChanged()
		{
			Logger.GetLogger().Log ("[HybridMpoTester::FiberLinkChanged] Enter");

			if (IsMain)
			{
				FiberLinkChangedMain ();
			}
			else
			{
				FiberLinkChangedRemote ();
			}
		}

		/// <summary>
		/// On the main unit, the link coming up after StartTest moved the switch is what triggers
		/// the measurement for the current channel; a link loss or an idle tester does nothing. The
		/// flag is read under the lock, but the test is started outside it.
		/// </summary>
		private void FiberLinkChangedMain()
		{
			lock (_lock) {
				if (!IsLinked || !_isRunning) {
					return;
				}
			}

			Logger.GetLogger().Log ("[HybridMpoTester::FiberLinkChanged] Testing");

			try {
				// One channel's results are wrapped with the channel and polarity from
				// _testParameters and passed to OnResultsReceived, which advances the run; an
				// error from the measurement, or from starting it, cancels the whole run.
				PerformTests (
					_testParameters,
					(IList<object> results) => {
						var mpoData = new MPOTestData (){ ChannelNumber = _testParameters.Channel, MpoPolarity = _testParameters.Polarity };

						foreach (var item in results) {
							mpoData.TestResults.Add (item);
						}

						OnResultsReceived (this, mpoData);
					},
					(Exception exception) => {
						Logger.GetLogger().Log ("[HybridMpoTester::FiberLinkChanged] Exception during test: {0}", exception);
						CancelTestDueToError (exception);
					});
			}
			catch (Exception e) {
				CancelTestDueToError(e);
			}

		}

		/// <summary>
		/// The remote only logs link changes, because its steps are driven by messages from the
		/// main unit.
		/// </summary>
		private void FiberLinkChangedRemote ()
		{
			lock (_lock) {
				if (!_isRunning) {
					return;
				}
			}
			
			if (IsLinked) {
				Logger.GetLogger().Log ("[HybridMpoTester::FiberLinkChanged] Linked");
			} else {
				Logger.GetLogger().Log ("[HybridMpoTester::FiberLinkChanged] Unlinked");
			}
		}

		/// <summary>
		/// On the remote unit during a run, interprets main-unit messages by prefix. The three
		/// checks are independent ifs, so each message is tested against every prefix.
		/// </summary>
		protected override void OnOltsMessageReceived (OLTSMessage message)
		{
			base.OnOltsMessageReceived(message);

			Logger.GetLogger().Log ("[HybridMpoTester::OnOltsMessageReceived] {0}", message.TextMessage);

			bool isRunning;

			lock (_lock) {
				isRunning = _isRunning;
			}

			if (!IsMain && isRunning) {
				if (message.TextMessage.StartsWith(POLARITY_MESSAGE, StringComparison.OrdinalIgnoreCase))
				{
                    MPOPolarity polarity;
					// The polarity text must parse as an MPOPolarity name such as "MethodB", and
					// this TryParse overload is case-sensitive; any other text falls back to
					// MethodA, and the channel is reset to that polarity's remote starting
					// channel.
					if (!Enum.TryParse (message.TextMessage.Substring (POLARITY_MESSAGE.Length), out polarity)) {
						polarity = MPOPolarity.MethodA;
					}

					_testParameters.Polarity = polarity;
					_testParameters.Channel = GetStartingChannel (isMain: false, polarity: _testParameters.Polarity);
				}

				if (message.TextMessage.StartsWith(CHANNEL_MESSAGE, StringComparison.OrdinalIgnoreCase))
				{
					var channelString = message.TextMessage.Substring(CHANNEL_MESSAGE.Length);

					int channelNumber;

					// An unparsable number, e.g. "channel:x", falls back to the remote starting
					// channel for the current polarity instead of failing the run.
					if (!int.TryParse(channelString, out channelNumber)) {
						channelNumber = GetStartingChannel (isMain: false, polarity: _testParameters.Polarity);
					}

					_testParameters.Channel = channelNumber;

					// Moving the switch is the remote's whole part of a channel; it sends nothing
					// back.
					StartTest ();
				}

				if (message.TextMessage.StartsWith(TEST_COMPLETE_MESSAGE, StringComparison.OrdinalIgnoreCase))
				{
					// The remote caller is told the run is done before the flag is cleared.
					if (!IsMain && _remoteTestCompleteCallback != null) {
						_remoteTestCompleteCallback();
					}

					StopTest ();
				}
			}
		}

		/// <summary>
		/// Main-unit step after each channel: reports the result, then either ends the run or moves
		/// both units to the next channel. Being async void, it returns to its caller at the first
		/// await.
		/// </summary>
		protected async void OnResultsReceived(object sender, MPOTestData results)
		{
			if (!IsMain) {
				Logger.GetLogger().Log ("OnResultsReceived fired on remote side");
				return;
			}			

			Logger.GetLogger().Log ("[HybridMpoTester::OnResultsReceived] MPO result: {0}", results.ChannelNumber);

			if (_mainTestSuccessCallback != null) {
				// complete is computed before the index advances; with 12 channels, the call at
				// index 11 passes true, and the caller may react by stopping the run.
				_mainTestSuccessCallback (results, _currentChannelIndex == _channelsToTest.Count - 1);
			}

			bool isRunning;

			lock (_lock) {
				isRunning = _isRunning;
			}

			// If the success callback stopped the run, for example after a failed reference table
			// entry, no next channel is set up and no completion message is sent.
			if (isRunning)
			{
				await Task.Delay(2500);

				_currentChannelIndex++;

				// An index equal to Count (12 of 12) means all channels are done: the run stops
				// locally, and "test complete:" tells the remote to call its done callback and
				// stop.
				if (_currentChannelIndex == _channelsToTest.Count)
				{
					StopTest();

					SendOLTSMessage(
						engine: _testParameters.Engine,
						message: new OLTSMessage(TEST_COMPLETE_MESSAGE),
						callback: () => { },
						exceptionCallback: CancelTestDueToError);
				}
				else
				{
					// The remote receives the mapped channel from GetRemoteChannel; e.g. main
					// channel 3 under MethodB becomes 10. Only after the message is sent and a
					// further 3.5 s does the main switch move, and the next measurement then waits
					// for the link.
					_testParameters.Channel = _channelsToTest[_currentChannelIndex];

					SetRemoteChannel(
						channelNumber: GetRemoteChannel(_testParameters.Polarity, _testParameters.Channel),
						successCallback: async (channel) =>
						{
							await Task.Delay(3500);
							StartTest();
						},
						errorCallback: CancelTestDueToError);
				}
			}
		}

		/// <summary>
		/// Begins a run on either unit by first parking the switch on a channel other than the
		/// target, so that StartTest's later SetChannel is a real change. Main: 2 if the target is
		/// 1, else 1 (target 5 parks on 1); remote: 3 if the target is 4, else 4. After 3 s, the
		/// channel is read back, and its callback calls StartTest.
		/// </summary>
		private async void RunTest()
		{
			int channel = IsMain ? (_testParameters.Channel == 1 ? 2 : 1) : (_testParameters.Channel == 4 ? 3 : 4);

			Logger.GetLogger().Log ("[HybridMpoTester::RunTest] Setting channel {0}.", channel);

			_mpoSwitch.SetChannel (channel, (int channelNumber) => {}, CancelTestDueToError); // don't want to use StartTest. we know this will be successful

			await Task.Delay(3000);

			_mpoSwitch.GetChannel (
				callback: (channelNumber) => StartTest (),
				error: CancelTestDueToError);

			SetOnOLTSMessageReceived (null);
		}

		/// <summary>
		/// Moves the switch to _testParameters.Channel if the run is still active; nothing else
		/// happens here, because on the main unit the measurement starts when the link change
		/// reaches FiberLinkChangedMain.
		/// </summary>
		private void StartTest()
		{
			lock (_lock) {
				if (!_isRunning) {
					Logger.GetLogger().Log ("[HybridMpoTester::StartTest] Not running. Exiting.");
					return;
				}
			}

			Logger.GetLogger().Log ("[HybridMpoTester::StartTest] Setting channel {0}.", _testParameters.Channel);

			_mpoSwitch.SetChannel (_testParameters.Channel, callback: (channelNumber) => {
				Logger.GetLogger().Log ("[HybridMpoTester::StartTest] Waiting for link...");
			}, error: CancelTestDueToError);
		}


		/// <summary>
		/// Only clears the flag; pending callbacks see it and stop at their next check.
		/// </summary>
		public void StopTest()
		{
			lock (_lock) {
				_isRunning = false;
			}
		}

		/// <summary>
		/// Stops first, so IsRunning already reads false when the error callback runs;
		/// CancelOngoingTest uses this path with an OperationCanceledException.
		/// </summary>
		private void CancelTestDueToError(Exception e)
		{
			StopTest();

			if (_testErrorCallback != null)
			{
				_testErrorCallback(e);
			}

			Logger.GetLogger().Log("HybridMpoTester:CancelTestDueToError: {0}", e);
		}

		/// <summary>
		/// Both two- and three-jumper entries forward their arguments unchanged to
		/// MeasureOltsReference2or3Jumper.
		/// </summary>
		public void MeasureOltsTwoJumperReference(OLTSEngine engine,
												  MPOPolarity polarity,
												  TestDirections testDirections,
												  IList<double> iors,
												  IList<int> wavelengths,
												  OPMType opmType,
												  OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
												  OnErrorListener exceptionCallback)
		{
			MeasureOltsReference2or3Jumper(engine, polarity, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback);
		}

		public void MeasureOltsThreeJumperReference (OLTSEngine engine,
													 MPOPolarity polarity,
													 TestDirections testDirections,
													 IList<double> iors,
													 IList<int> wavelengths,
													 OPMType opmType,
													 OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
													 OnErrorListener exceptionCallback)
		{
			MeasureOltsReference2or3Jumper(engine, polarity, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback);
		}



		/// <summary>
		/// Measures a reference on channels 1 to 12 with power and loss tests, applying no
		/// references and storing nothing in a project, and collects each channel's results into
		/// _lossReferences and _lengthReferences. Argument errors are thrown to the caller. Errors
		/// after the tables are reset, such as a run already in progress or an unsupported
		/// polarity, go to exceptionCallback.
		/// </summary>
		private void MeasureOltsReference2or3Jumper(OLTSEngine engine,
													MPOPolarity polarity,
													TestDirections testDirections,
													IList<double> iors,
													IList<int> wavelengths,
													OPMType opmType,
													OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
													OnErrorListener exceptionCallback)
		{
			// Event routing is installed before the arguments are checked, so it happens even when
			// validation throws.
			hookUpGeminiEvents ();

			if (engine == null)
				throw new ArgumentNullException("engine", "engine must be specified to perform a test.");

			if (wavelengths == null)
				throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");

			if (onRefsReceived == null)
				throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");

			if (exceptionCallback == null)
				throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");

			foreach (int wavelength in wavelengths)
			{
				// Every requested wavelength must be supported by the engine; the first
				// unsupported one throws before any run state changes.
				if (!Wavelengths[engine].Contains(wavelength))
				{
					throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wavelength));
				}
			}

			try {
				// The tables are recreated for each reference run, so entries from an earlier run
				// do not carry over.
				_lossReferences = new Dictionary<string, PowerTestData>();
				_lengthReferences = new Dictionary<string, LengthTestData>();

				var channelsToTest = new List<int> ();

				for (int i = 1; i <= MAX_CHANNEL; i++) {
					channelsToTest.Add (i);
				}

				// The final false is applyReference, which becomes ApplyReferences in the run
				// parameters.
				PerformTests(
					engine, 
					polarity, 
					channelsToTest, 
					TestTypes.OpmPower | TestTypes.OpmLoss,
					testDirections, 
					iors, 
					wavelengths,
					opmType,
                    (Dictionary<string, PowerTestData>)null, // don't apply references
                    (Dictionary<string, LengthTestData>)null, // don't apply references
                    (Dictionary<string, ORLTestData>) null, // don't apply references
                    (Dictionary<string, ORLTestData>) null, // don't apply references
                    (string)null, // don't add test results to database,
                    (string)null, // don't add test results to database
                    (MPOTestData mpoTestData, bool complete) => {
						// The tables are passed to the callback after the last channel's results
						// have been added.
						if (!AddToReferenceTable(engine, mpoTestData)) {
							// A failed insert stops the run, so OnResultsReceived sets up no
							// further channel and onRefsReceived is never called.
							StopTest();
							Logger.GetLogger().Log("HybridMpoTest:MeasureOltsReference2or3Jumper: Could not add results to reference table.");
							exceptionCallback(new InvalidOperationException());
						} else if (complete) {
							onRefsReceived(_lossReferences, _lengthReferences);
						}
					},
					exceptionCallback,
					false);
			} catch (Exception exception) {
				exceptionCallback (exception);
			}
		}

		/// <summary>
		/// Adds the power result from an MPO Test into the existing table of references by Wavelenth and Direction.
		/// </summary>
		/// <returns>The power result to reference table</returns>
		/// <param name="engine">Engine used to perform test</param>
		/// <param name="powerData">A PowerTestData from an array returned from a Tester.PerformTest call</param>
		/// <param name="allData">The complete array response from a call to Tester.PerformTest</param>
		private void AddPowerResultToReferenceTable(OLTSEngine engine, PowerTestData powerData, MPOTestData allData)
		{
			if (engine == null || powerData == null || allData == null)
			{
				throw new ArgumentNullException();
			}

			// Power keys combine engine, OPM type, direction, wavelength, polarity and channel, so
			// one channel yields one entry per wavelength and direction, and a repeated key keeps
			// the newest result.
			var key = GeminiReferenceUtility.MakeMpoOltsRefKey(engine, powerData.OpmType, powerData.TestDirection, (int)powerData.Wavelength, allData.MpoPolarity, allData.ChannelNumber);

			if (_lossReferences.ContainsKey(key))
			{
				_lossReferences[key] = powerData;
			}
			else
			{
				_lossReferences.Add(key, powerData);
			}
		}

		/// <summary>
		/// Adds the length result from an MPO Test into the existing table of length references.
		/// </summary>
		/// <param name="engine">Engine used to perform test</param>
		/// <param name="lengthData">A LengthTestData from an array returned from a Tester.PerformTest call</param>
		/// <param name="allData">The complete array response from a call to Tester.PerformTest</param>
		private void AddLenghtResultToReferenceTable(OLTSEngine engine, LengthTestData lengthData, MPOTestData allData)
		{
			if (engine == null || lengthData == null || allData == null)
			{
				throw new ArgumentNullException();
			}

			// Length keys use only engine, polarity and channel, so each channel keeps one length
			// value: the last one added.
			var key = GeminiReferenceUtility.MakeMpoLengthRefKey(engine, allData.MpoPolarity, allData.ChannelNumber);

			if (_lengthReferences.ContainsKey(key))
			{
				_lengthReferences[key] = lengthData;
			}
			else
			{
				_lengthReferences.Add(key, lengthData);
			}
		}

		/// <summary>
		/// Sorts each result of a channel into the power or length table by its runtime type;
		/// unknown types are logged and skipped without failing. Returns false when the result list
		/// is null or any insert throws, e.g. for a null engine.
		/// </summary>
		private bool AddToReferenceTable(OLTSEngine engine, MPOTestData data)
		{
			try
			{
				var tests = data.TestResults;

				if (tests == null)
				{
					return false;
				}

				foreach (var result in tests)
				{
					var powerTestData = result as PowerTestData;
					if (powerTestData != null)
					{
						AddPowerResultToReferenceTable(engine, powerTestData, data);
					}
					else
					{
						var lengthTestData = result as LengthTestData;
						if (lengthTestData != null)
						{
							AddLenghtResultToReferenceTable(engine, lengthTestData, data);
						}
						else
						{
							Logger.GetLogger().Log("MPOTester: Unknown data type received. {0}", result);
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

        /// <summary>
        /// Public entry that forwards its test arguments with applyReference set to true.
        /// </summary>
        public void PerformTests(
            OLTSEngine engine,
            MPOPolarity polarity,
            IList<int> channelsToTest,
            TestTypes tests,
            TestDirections testDirections,
            IList<double> iors,
            IList<int> wavelengths,
            OPMType opmType,
            Dictionary<string, PowerTestData> lossReferences,
            Dictionary<string, LengthTestData> lengthReferences,
            Dictionary<string, ORLTestData> minOrlReferences,
            Dictionary<string, ORLTestData> maxOrlReferences,
            string projectName,
            string fiberGroupName,
            OnMPOTestDataListener callback,
            OnErrorListener errorCallback,
            CancellationTokenSource tokenSource,
            bool debugDontStopRemote)
        {
            PerformTests(
                engine,
                polarity,
                channelsToTest,
                tests,
                testDirections,
                iors,
                wavelengths,
                opmType,
                lossReferences,
                lengthReferences,
                minOrlReferences,
                maxOrlReferences,
                projectName,
                fiberGroupName,
                callback,
                errorCallback,
                true);
        }

		/// <summary>
		/// Claims the tester for a main-unit run, stores the channel list, callbacks and parameters
		/// for the later asynchronous steps, and starts at the first listed channel.
		/// </summary>
		private void PerformTests(
			OLTSEngine engine,
			MPOPolarity polarity,
			IList<int> channelsToTest,
			TestTypes tests,
			TestDirections testDirections,
			IList<double> iors,
			IList<int> wavelengths,
			OPMType opmType,
			Dictionary<string, PowerTestData> lossReferences,
			Dictionary<string, LengthTestData> lengthReferences,
			Dictionary<string, ORLTestData> minOrlReferences, 
			Dictionary<string, ORLTestData> maxOrlReferences, 
			string projectName,
			string fiberGroupName,
			OnMPOTestDataListener callback,
			OnErrorListener errorCallback,
			bool applyReference)
		{
			// Check-and-set under one lock: a second start while running throws
			// InvalidHardwareStateException without touching the current run's state.
			lock (_lock) {
				if (_isRunning) {
					throw new InvalidHardwareStateException ("Test is currently in progress.");
				} else {
					_isRunning = true;
				}
			}

			_channelsToTest = channelsToTest;

			_currentChannelIndex = 0;

			_mainTestSuccessCallback = callback;

			// Cleared so that a done callback from an earlier remote run cannot fire during a main
			// run.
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
				FiberGroupName = fiberGroupName
			};

			try {
				// If validation throws synchronously, the flag is released before rethrowing, so a
				// later run can start.
				PerformTests (_testParameters, _mainTestSuccessCallback, _testErrorCallback);
			} catch (Exception) {
				StopTest ();
				throw;
			}
		}

		/// <summary>
		/// Sends the Gemini protocol's events to HandleGeminiEvent; every test entry point calls
		/// this, setting the same listener again each time.
		/// </summary>
		private void hookUpGeminiEvents () {
			GeminiDevice._protocol.SetOnGeminiEventListener (HandleGeminiEvent);
		}

		/// <summary>
		/// Validates a run's parameters and starts it through RunTest. CorningUniversal or Unknown
		/// polarity throws NotImplementedException, and None throws ArgumentException; these are
		/// thrown rather than reported to errorCallback.
		/// </summary>
		private void PerformTests(OltsTestParameters parameters, OnMPOTestDataListener callback, OnErrorListener errorCallback)
		{
			hookUpGeminiEvents ();

			if (callback == null)
				throw new ArgumentNullException("callback", "callback must not be null.");

			if (errorCallback == null)
				throw new ArgumentNullException ("errorCallback", "errorCallback can not be null.");

			if (parameters.Polarity == MPOPolarity.CorningUniversal || parameters.Polarity == MPOPolarity.Unknown)
			{
				throw new NotImplementedException(string.Format("Polarity type '{0}' is not supported.", parameters.Polarity));
			}
			
			if (parameters.Polarity == MPOPolarity.None)
			{
				throw new ArgumentException("No Polarity Specified.");
			}

			// Parameter errors go to errorCallback and end the run without calling RunTest.
			bool paramsValid = true;
			CheckPerformTestParams(parameters, (Exception exception) => {
				paramsValid = false;
				errorCallback (exception);
				return;
			});

			// StopTest releases the flag that the caller took.
			if (!paramsValid) {
				StopTest ();
				return;
			}

			RunTest();
		}

		/// <summary>
		/// Remote-unit entry: starts at the polarity's remote starting channel (MethodB 12, MethodC
		/// 2, otherwise 1) and then follows the main unit's messages until "test complete:".
		/// Polarity is checked before the flag is taken, so a rejected call leaves any current run
		/// alone.
		/// </summary>
		public void PerformRemoteTest(OLTSEngine engine, MPOPolarity polarity, OnDoneListener callback, OnMpoProgressListener progressListener, OnErrorListener errorCallback)
		{
			hookUpGeminiEvents ();

			if (IsMain)
			{
				throw new InvalidHardwareStateException("Cannot perform remote test when device is Main.");
			}

			if (polarity == MPOPolarity.CorningUniversal || polarity == MPOPolarity.Unknown)
			{
				throw new NotImplementedException(string.Format("Polarity type '{0}' is not supported.", polarity));
			}
			
			if (polarity == MPOPolarity.None)
			{
				throw new ArgumentException("No Polarity Specified.", "polarity");
			}

			lock (_lock) {
				if (_isRunning) {
					throw new InvalidHardwareStateException ("Test is currently in progress.");
				} else {
					_isRunning = true;
				}
			}

			// The remote has no success callback; results are reported only on the main unit.
			_mainTestSuccessCallback = null;

			_remoteTestCompleteCallback = callback;

			_testErrorCallback = errorCallback;

			_currentChannelIndex = -1;

			_testParameters = new OltsTestParameters
			{
				Engine = engine,
				Channel = GetStartingChannel (isMain: false, polarity: polarity),
				Polarity = polarity
			};

			RunTest();
		}

		private void OnSwitchChannelChanged(int channel)
		{
			lock (_lock) {
				if (!_isRunning) {
					_testErrorCallback (new OperationCanceledException ());
					return;
				}
			}

			if (channel == _channelsToTest[_currentChannelIndex])
			{
				_testParameters.Channel = channel;
				PerformTests(_testParameters, OnChannelTestComplete, OnChannelTestError);
			}
			else
			{
				OnChannelTestError(new Exception("Channel did not change to " + _channelsToTest[_currentChannelIndex].ToString()));
			}
		}

		private void OnChannelTestComplete(IList<object> data)
		{
			if (!IsMain) {
				Logger.GetLogger().Log ("OnChannelTestComplete fired on the remote side");
				return;
			}

			lock (_lock) {
				if (!_isRunning) {
					_testErrorCallback (new OperationCanceledException ());
					return;
				}
			}

			var fiberData = new MPOTestData()
			{
				ChannelNumber = _channelsToTest[_currentChannelIndex],
				MpoPolarity = _testParameters.Polarity,
				TestResults = data
			};

			var complete = _currentChannelIndex >= _channelsToTest.Count - 1;
			_mainTestSuccessCallback(fiberData, complete);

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

		private void OnSwitchChangeError(Exception exception)
		{
			_testErrorCallback(exception);
		}

		private void OnChannelTestError(Exception exception)
		{
			StopTest();
			_testErrorCallback(exception);
		}

		public void CancelOngoingTest()
		{
			CancelTestDueToError (new OperationCanceledException ());
		}

		/// <summary>
		/// The main unit always starts at channel 1. The remote start depends on polarity: MethodB
		/// starts at the mirrored end (12), MethodC at 2 because its channels swap in pairs, and
		/// the others at 1.
		/// </summary>
		public int GetStartingChannel (bool isMain, MPOPolarity polarity) {
			if (isMain) {
				switch (polarity) {
					case MPOPolarity.MethodA:
						return START_CHANNEL;
					case MPOPolarity.MethodB:
						return START_CHANNEL;
					case MPOPolarity.MethodC:
						return START_CHANNEL;
					case MPOPolarity.Base8:
						return START_CHANNEL;
					default:
						return START_CHANNEL;
				}
			} else {
				switch (polarity) {
					case MPOPolarity.MethodA:
						return START_CHANNEL;
					case MPOPolarity.MethodB:
						return MAX_CHANNEL;
					case MPOPolarity.MethodC:
						return START_CHANNEL + 1;
					case MPOPolarity.Base8:
						return START_CHANNEL;
					default:
						return START_CHANNEL;
				}
			}
		}

		/// <summary>
		/// Channel after currentChannel, identical on both units. MethodB mirrors instead of
		/// stepping: 1 gives 12, and 12 gives 1. Base8 jumps from any of 4 to 8 straight to 9, so 4
		/// gives 9 while 3 gives 4.
		/// </summary>
		public int GetNextChannel (MPOPolarity polarity, int currentChannel) {
			if (IsMain) {
				switch (polarity) {
					case MPOPolarity.MethodA:
						return currentChannel + 1;
					case MPOPolarity.MethodB:
						return MAX_CHANNEL - currentChannel + 1;
					case MPOPolarity.MethodC:
						return currentChannel + 1;
					case MPOPolarity.Base8:
						if (currentChannel >= 4 && currentChannel <= 8) {
							return 9;
						} else {
							return currentChannel + 1;
						}
					default:
						return currentChannel + 1;
				}
			} else {
				switch (polarity) {
					case MPOPolarity.MethodA:
						return currentChannel + 1;
					case MPOPolarity.MethodB:
						return MAX_CHANNEL - currentChannel + 1;
					case MPOPolarity.MethodC:
						return currentChannel + 1;
					case MPOPolarity.Base8:
						if (currentChannel >= 4 && currentChannel <= 8) {
							return 9;
						} else {
							return currentChannel + 1;
						}
					default:
						return currentChannel + 1;
				}
			}
		}

		/// <summary>
		/// Remote channel paired with a main channel: MethodA and Base8 keep it, MethodB mirrors it
		/// (3 becomes 10), and MethodC swaps neighbours (1 becomes 2, 2 becomes 1, 11 becomes 12).
		/// </summary>
		public int GetRemoteChannel (MPOPolarity polarity, int mainChannel) {
			switch (polarity) {
				case MPOPolarity.MethodA:
					return mainChannel;
				case MPOPolarity.MethodB:
					return MAX_CHANNEL - mainChannel + 1;
				case MPOPolarity.MethodC:
					if (mainChannel % 2 != 0) {
						return mainChannel + 1;
					} else {
						return mainChannel - 1;
					}
				case MPOPolarity.Base8:
					return mainChannel;
				default:
					return mainChannel;
			}
		}

		/// <summary>
		/// Sends "channel:N" to the remote. successCallback fires once the send reports success,
		/// not when the remote switch has moved; OnResultsReceived adds its own 3.5 s delay after
		/// it.
		/// </summary>
		private void SetRemoteChannel (int channelNumber, OnChannelChangedListener successCallback, OnErrorListener errorCallback) {
						SendOLTSMessage(
							engine: _testParameters.Engine,
							message: new OLTSMessage(string.Format("{0}{1}", CHANNEL_MESSAGE, channelNumber)),
							callback: () => {
								successCallback(channelNumber);
							},
							exceptionCallback: errorCallback);
		}

		/// <summary>
		/// Explicit IMPO member that drives the switch directly, without checking whether a run is
		/// active.
		/// </summary>
		void IMPO.SetChannel (int channelNumber, OnChannelChangedListener successCallback, OnErrorListener errorCallback) {
			_mpoSwitch.SetChannel(channelNumber, successCallback, errorCallback);
		}
	}
}
