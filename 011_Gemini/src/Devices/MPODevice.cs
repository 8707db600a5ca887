/*
 * Wraps an IMPO tester as a device object, turning its callback API into Tasks and .NET events.
 * The constructor starts an initialisation that fetches the engines and then each engine's
 * wavelengths. Once every engine has wavelengths, it hooks the state and message listeners and
 * calls the ready callback. Callers pass engine indexes that are positions in Engines, so anything
 * that indexes Engines, Wavelengths or the state map needs initialisation to have finished.
 * Reference data is held by a ReferencedDevice store, and an OLTS test looks up the reference for
 * its test method before anything is sent to the tester.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Services;
using Gemini.Shared;

namespace Gemini.Devices
{
    public class MPODevice: IMpoDevice, IReferencedDevice
    {
        /// <summary>
        /// A tester message whose text starts with this prefix counts as a fiber switch request.
        /// The rest of the text after these five characters is passed to OnFiberSwitchRequested.
        /// </summary>
        private const String FIBER_SWITCH_MSG_PREFIX = "FIBER";
        #region Local Vars
         /// <summary>
         /// Every operation below delegates to this tester and completes through the success and
         /// error callbacks it is given.
         /// </summary>
         private readonly IMPO _mpoTester;
        readonly ILogger _logger;
        /// <summary>
        /// Last known state per engine. Initialisation seeds each engine with the default value,
        /// the state-change listener overwrites it, and GetStatus reads it.
        /// </summary>
        Dictionary<OLTSEngine, OLTSStates> _engineState; 
        #endregion

        #region IOLTSDevice members
        /// <summary>
        /// Per-engine-index reference lists, given to ReferenceStore when it is built in the
        /// constructor.
        /// </summary>
        Dictionary<int, IList<OltsReferenceData>> _referenceData;
        #endregion

        #region Events
        public event EventHandler<TestBeganEventArgs> TestBeganEvent;

        public event EventHandler<TestInProgressEventArgs> TestInProgressEvent;

        public event EventHandler<TestFinishedEventArgs> TestFinishedEvent;

        public event EventHandler<TestCancelledEventArgs> TestCancelledEvent;

        public event EventHandler<EngineStateEventArgs> EngineStateChangedEvent;

        /// <summary>
        /// Receives the text that follows the prefix, for example "FIBERA" gives "A".
        /// </summary>
        public event Action<string> OnFiberSwitchRequested = null;

        #endregion

        public delegate void EngineConnectionListener(int engineIndex, OLTSStates connected);

        /// <summary>
        /// The ready callback is invoked from inside the tester's wavelength callback once every
        /// loaded engine has its wavelengths. It is not called before the constructor returns.
        /// </summary>
        public MPODevice(IMPO impo, ILogger logger, Action<MPODevice> ready)
        {
            _mpoTester = impo;
           
            _logger = logger;
            _referenceData = new Dictionary<int, IList<OltsReferenceData>>();
            ReferenceStore = new ReferencedDevice(_referenceData, true, null);
            Engines = new List<OLTSEngine>();
            Wavelengths = new Dictionary<OLTSEngine, IList<int>>();

            _engineState = new Dictionary<OLTSEngine, OLTSStates>();
            // Not awaited, so the constructor returns with Engines and Wavelengths still empty.
            // Code that uses engine indexes must wait for the ready callback.
            InitialiseAsync(ready);
        }


        #region Properties

        public bool IsRunning
        {
            // Read live from the tester on each access rather than from local state.
            get { return _mpoTester.IsRunning; }
        }

        public IList<OLTSEngine> Engines { get; set; }
  
        public Dictionary<OLTSEngine, IList<int>> Wavelengths { get; set; }

        #endregion
        protected internal ReferencedDevice ReferenceStore { get; set; }
        protected internal IReferenceSerializer ReferenceSerializer { get; set; }

        /// <summary>
        /// This and the reference methods that follow forward unchanged to ReferenceStore, keyed by
        /// engine index.
        /// </summary>
        public void ClearReferenceData(int engineIndex)
        {

            ReferenceStore.ClearReferenceData(engineIndex);
        }

        public IList<OltsReferenceData> GetReferenceData(int engineIndex)
        {
            return ReferenceStore.GetReferenceData(engineIndex);
        }

        public void SetReferenceData(OltsReferenceData reference, int engineIndex)
        {
            ReferenceStore.SetReferenceData(reference, engineIndex);
        }

        public void MergeOrSetReferenceData(OltsReferenceData reference, int engineIndex)
        {
            
            ReferenceStore.MergeOrSetReferenceData(reference, engineIndex);
        }

        public bool HasReferenceData(int engineIndex)
        {
            return ReferenceStore.HasReferenceData(engineIndex);
        }

        public bool HasReferenceData(int engineIndex, TestMethod testMethod)
        {
            return ReferenceStore.HasReferenceData(engineIndex, testMethod);
        }

        public void ClearReferences(bool clearArchive)
        {
            ReferenceStore.ClearReferences(clearArchive);
        }

        #region IMPO implementation

        /// <summary>
        /// Registers one state-change callback with the tester. It runs only after initialisation,
        /// so Engines is already filled when changes arrive.
        /// </summary>
        private void ListenForStateChanges()
        {
            _mpoTester.SetOnStateChanged((engineState, mainEngine, remoteEngine) =>
            {
                // A change without a main engine cannot be mapped to an index, so it is logged and
                // dropped.
                if (mainEngine == null)
                {
                    _logger.Info("[MPODevice::ListenForStateChanges] Invalid state change received. Doing nothing.");
                    return;
                }

                // An engine that is not in Engines gives index -1, and that value is passed on as
                // is in the event.
                var mainEngineIndex = Engines.IndexOf(mainEngine);
                // The indexer adds the engine if it is missing or overwrites its previous state.
                _engineState[mainEngine] = engineState;
                _logger.Info(
                    "MPODevice - Engine {0} state changed to {1}", mainEngineIndex, engineState);
                RaiseEngineStateChangedEvent(new EngineStateEventArgs(mainEngineIndex, engineState));
            });
        }

        private void ListenForMessages()
        {
            _mpoTester.SetOnOLTSMessageReceived((message) =>
            {
                var strMessage = message.TextMessage;
                // Messages without the prefix are ignored.
                if (strMessage.StartsWith(FIBER_SWITCH_MSG_PREFIX))
                {
                    var orientation = strMessage.Substring(5);
                    OnFiberSwitchRequested?.Invoke(orientation); 
                }
            });
        }

        public Task EnableMainMode()
        {
            return EnableMainOrRemote(true);
        }

        public Task EnableRemoteMode()
        {
            return EnableMainOrRemote(false);
        }

        /// <summary>
        /// Adapts the tester's callback pair into a Task. TrySet calls mean a second callback is
        /// ignored rather than throwing.
        /// </summary>
        private Task EnableMainOrRemote(bool main)
        {
            var tcs = new TaskCompletionSource<bool>();
            _logger.Info("MPODevice - Enabling {0} Mode", main ? "Main" : "Remote");

            _mpoTester.SetIsMainOrRemote(main,
                () =>
                {
                    tcs.TrySetResult(main);
                },
                exception =>
                {
                    _logger.Error("MPODevice - Failed to set {0} mode - {1} ", main ? "Main" : "Remote",
                        exception.Message);
                    tcs.TrySetException(exception);
                });

            return tcs.Task;
        }

        public Task SetOltsMode(Dictionary<int, GeminiModes> modes)
        {
            return SetOltsMode(modes, new List<int>());
        }

        /// <summary>
        /// Engine-index keys are mapped to engine objects first, so an index outside Engines throws
        /// before the tester is contacted.
        /// </summary>
        public Task SetOltsMode(Dictionary<int, GeminiModes> modes, List<int> linkDelays)
        {
            _logger.Info("MPODevice - Setting OLTS Mode");
            var tcs = new TaskCompletionSource<List<EngineModes>>();

            var engineModes = new List<EngineModes>();
            foreach (var index in modes.Keys)
            {
                engineModes.Add(new EngineModes(Engines[index], modes[index]));
            }

            // An empty mode map completes at once without calling the tester.
            if (modes.Count == 0)
            {
                _logger.Info("MPODevice - Setting OLTS Mode - No engines specified");
                tcs.SetResult(engineModes);
                return tcs.Task;
            }

            // A null delay list is replaced by an empty list before it is passed to the tester.
            if (linkDelays == null)
            {
                linkDelays = new List<int>();
            }

            _mpoTester.SetMode(engineModes, linkDelays, () =>
            {
                tcs.TrySetResult(engineModes);
            }, exception =>
            {
                _logger.Error("MPODevice - Failed to set OLTS mode: {0}", exception.Message);
                tcs.TrySetException(exception);
            });

            return tcs.Task;
        }

        public void CancelTest()
        {
            _mpoTester.CancelOngoingTest();
        }

        /// <summary>
        /// The measurement depends on the referencing method. TWO_JUMPER stores the loss and length
        /// exactly as measured. The three one-jumper MPO methods run the three-jumper measurement
        /// and add calCordLength to each length. Any other method runs the same measurement and
        /// subtracts it. For example, a measured length of 10.0 with calCordLength 2.0 is stored as
        /// 12.0 for one-jumper and 8.0 for three-jumper.
        /// </summary>
        public Task<OltsReferenceData> RunSingleStepReferencing(ReferencingMethod referencingMethod, int engineIndex, MPOPolarity polarity, FiberType fiberType, TestDirections direction, double calCordLength)
        {
            var tcs = new TaskCompletionSource<OltsReferenceData>();
            var engine = Engines[engineIndex];
            // Throws if the engine has no wavelengths loaded yet.
            var wavelengths = Wavelengths[engine];
            var referenceData = new OltsReferenceData
            {
                ReferencingMethod = referencingMethod,
                EngineIndex = engineIndex
            };

            // Refractive indexes are chosen per wavelength of this engine for the given fiber
            // type.
            var iorValues = RefractiveIndexes.GetIorValues(fiberType, wavelengths);


            if (referencingMethod == ReferencingMethod.TWO_JUMPER)
            {
                _mpoTester.MeasureOltsTwoJumperReference(engine, polarity, direction, iorValues, wavelengths, OPMType.Coupled, (lossReferenceData, lengthReferenceData) =>
                {
                    referenceData.Loss = lossReferenceData;
                    referenceData.Length = lengthReferenceData;

                    tcs.TrySetResult(referenceData);
                }, exception =>
                {
                    _logger.Error("OLTSDevice - Failed to run two jumper OLTS referencing: {0}", exception);
                    tcs.TrySetException(exception);
                });
            }
            else if (referencingMethod == ReferencingMethod.ONE_JUMPER_MPO_DCQ || referencingMethod == ReferencingMethod.ONE_JUMPER_MPO_DMM || referencingMethod == ReferencingMethod.ONE_JUMPER_MPO_DSM)
            {
                _mpoTester.MeasureOltsThreeJumperReference(engine, polarity, direction, iorValues, wavelengths, OPMType.Coupled, (lossReferenceData, lengthReferenceData) =>
                {
                    referenceData.Loss = lossReferenceData;

                    //Add on calibration cord length
                    foreach(var pair in lengthReferenceData)
                    {
                        // Adjusts the length objects inside the dictionary the tester handed back,
                        // then stores that same dictionary.
                        pair.Value.MeasuredLength = pair.Value.MeasuredLength + calCordLength;
                    }
                    referenceData.Length = lengthReferenceData;

                    tcs.TrySetResult(referenceData);
                }, exception =>
                {
                    _logger.Error("OLTSDevice - Failed to run one jumper OLTS referencing: {0}", exception);
                    tcs.TrySetException(exception);
                });
            }
            else //THREE_JUMPER
            {
                _mpoTester.MeasureOltsThreeJumperReference(engine, polarity, direction, iorValues, wavelengths, OPMType.Coupled, (lossReferenceData, lengthReferenceData) =>
                {
                    referenceData.Loss = lossReferenceData;

                    //Subtract off calibration cord length
                    foreach (var pair in lengthReferenceData)
                    {
                        pair.Value.MeasuredLength = pair.Value.MeasuredLength - calCordLength;
                    }
                    referenceData.Length = lengthReferenceData;

                    tcs.TrySetResult(referenceData);
                }, exception =>
                {
                    _logger.Error("OLTSDevice - Failed to run three jumper OLTS referencing: {0}", exception);
                    tcs.TrySetException(exception);
                });
            }

            return tcs.Task;
        }

        /// <summary>
        /// Uses THREE_JUMPER_MPO as the test method.
        /// </summary>
        public Task<Dictionary<int, OLTSResult>> RunOltsTest(int engineIndex, FiberType fiberType, MpoPolarity polarity, List<int> channelsToTest, TestDirections direction, string projectName, string fiberGroupName, Action<float> onProgress, Action<KeyValuePair<int, OLTSResult>> onProgressDetails, System.Threading.CancellationTokenSource tokenSource)
        {
            return RunOltsTest(engineIndex, fiberType, polarity, channelsToTest, direction, projectName, fiberGroupName, TestMethod.THREE_JUMPER_MPO, onProgress, onProgressDetails, tokenSource);
        }

        /// <summary>
        /// Picks the stored reference for this engine that matches testMethod. If the engine has no
        /// references or none match, the task faults with InvalidReferenceException and nothing is
        /// sent to the tester.
        /// </summary>
        public Task<Dictionary<int, OLTSResult>> RunOltsTest(int engineIndex, FiberType fiberType, MpoPolarity polarity,
            List<int> channelsToTest, TestDirections direction, string projectName, string fiberGroupName, TestMethod testMethod, Action<float> onProgress, Action<KeyValuePair<int, OLTSResult>> onProgressDetails, System.Threading.CancellationTokenSource tokenSource, bool debugDontStopRemote = false)
        {
            var tcs = new TaskCompletionSource<Dictionary<int, OLTSResult>>();
            var referencesData = GetReferenceData(engineIndex);
            OltsReferenceData referenceData = null;

            if (referencesData != null)
            {
                referenceData = referencesData.GetReferenceForTest(testMethod);
            }

            if (referenceData == null)
            {
                tcs.SetException(new InvalidReferenceException("No MPO References"));
                return tcs.Task;
            }

            
            var engine = Engines[engineIndex];
            var wavelengths = Wavelengths[engine];
            var iorValues = RefractiveIndexes.GetIorValues(fiberType, wavelengths);
            var fiberResults = new Dictionary<int, OLTSResult>();
            
            // channelsToTest[0] throws ArgumentOutOfRangeException on an empty list, synchronously
            // rather than through the task.
            RaiseTestBeganEvent(new TestBeganEventArgs("", projectName, fiberGroupName, "", 0, channelsToTest[0], channelsToTest.Count, engineIndex, polarity));

            
            // Each result callback is stored under a fiber number derived from its polarity and
            // channel. Two results mapping to the same fiber overwrite each other and do not raise
            // the count. The task completes when the tester flags a result as complete, or faults
            // on an error from the tester or from the progress handlers.
            _mpoTester.PerformTests(engine, polarity.FoundationPolarity, channelsToTest, TestTypes.Olts | TestTypes.Length, direction,
                iorValues, wavelengths, OPMType.Coupled, referenceData.Loss, referenceData.Length, null, null, projectName, fiberGroupName,
                (mpoTestData, complete) =>
                {
                    try
                    {
                        var fiberNum = MpoHelperUtility.GetFiberCountBasedOnChannel(mpoTestData.MpoPolarity, mpoTestData.ChannelNumber);

                        fiberResults[fiberNum] = new OLTSResult(mpoTestData.TestResults);
                        // Percentage of requested channels with results, for example 3 results of
                        // 12 channels gives 25.
                        var progress = (fiberResults.Count / (float)channelsToTest.Count) * 100;
                        // Both progress handlers are called without null checks on the tester's
                        // callback thread, and any exception they throw faults the task.
                        onProgress(progress);
                        onProgressDetails(new KeyValuePair<int, OLTSResult>(fiberNum, fiberResults[fiberNum]));

                        if (complete)
                        {
                            tcs.TrySetResult(fiberResults);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Failed while gathering mpo results - {0}:\n{1}", ex.Message, ex.StackTrace);
                        tcs.TrySetException(ex);
                    }
                }, 
                exception =>
                {
                    _logger.Error("Failed to run MPO OLTS - {0}:\n{1}", exception.Message, exception.StackTrace);
                    tcs.TrySetException(exception);
                },
                tokenSource, debugDontStopRemote);

            return tcs.Task;
        }

        public Task RunRemoteTest(int engineIndex, MpoPolarity polarityFromCaller)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Any polarity other than Base8 is replaced with A.
            var polarity = polarityFromCaller == MpoPolarity.Base8 ? polarityFromCaller : MpoPolarity.A;

            try
            {
                RaiseTestBeganEvent(new TestBeganEventArgs(null, null, null, "Starting MPO Test", 0, 0, 0, engineIndex, polarity));

                bool firstProgress = true;
                var engine = Engines[engineIndex];
                // Completion, progress and error each arrive through separate callbacks. Only the
                // success callback uses SetResult, which throws if the task is already finished.
                _mpoTester.PerformRemoteTest(engine, polarity.FoundationPolarity, () =>
                {
                    tcs.SetResult(true);
                },
                (mpoProgressParameters) =>
                {

                    _logger.Info("[MPODevice::RunRemoteTest] Got MPO Progress: {0}, {1}, {2} of {3}",
                               mpoProgressParameters.ProjectName,
                               mpoProgressParameters.FiberGroupName,
                               mpoProgressParameters.Fiber,
                               mpoProgressParameters.FiberCount);


                    // Too early on to actually begin the thing, so hold off until we get a positive fiber count
                    if (firstProgress)
                    {
                        // TestBeganEvent is raised on every progress callback up to and including
                        // the first one with a positive FiberCount. After that only progress
                        // events follow.
                        if (mpoProgressParameters.FiberCount > 0)
                        {
                            firstProgress = false;
                        }
                        RaiseTestBeganEvent(new TestBeganEventArgs("",
                              mpoProgressParameters.ProjectName,
                              mpoProgressParameters.FiberGroupName,
                              "Testing",
                               0,
                               mpoProgressParameters.Channel,
                               mpoProgressParameters.FiberCount,
                               engineIndex,
                               polarity));
                    }

                    // Raised for every progress callback, including those that also raised
                    // TestBeganEvent.
                    RaiseTestInProgressEvent(new TestInProgressEventArgs(
                        mpoProgressParameters.Fiber,
                        mpoProgressParameters.FiberCount,
                        "Testing",
                        null));

                },
                exception =>
                {
                    _logger.Error("Failed to run remote MPO OLTS - {0}:\n{1}", exception.Message, exception.StackTrace);
                    tcs.TrySetException(exception);
                });
            }
            catch (Exception e)
            {
                // An exception thrown while starting, such as an index outside Engines, faults the
                // returned task instead of propagating.
                tcs.SetException(e);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Makes up to four attempts. The post-decrement check runs with 3, 2, 1 and 0, and stops
        /// when it reaches 0. An attempt is repeated only when GetEngines reports an error. Its
        /// success sets the result as soon as the wavelength requests are issued, without waiting
        /// for them, so a wavelength failure is only logged and is not retried.
        /// </summary>
        private async Task InitialiseAsync(Action<MPODevice> ready)
        {
            var retries = 3;
            do
            {
                var tcs = new TaskCompletionSource<bool>();
                _mpoTester.GetEngines(engines =>
                {
                    Engines = engines;
                    foreach (var engine in engines)
                    {
                        // Gives each engine an entry so GetStatus finds one before any state
                        // change is reported.
                        _engineState[engine] = default(OLTSStates);
                        _mpoTester.GetWavelengths(engine, (wavelengths, engine1) =>
                        {
                            Wavelengths[engine1] = wavelengths;
                            // True only when the last engine's wavelengths arrive. If any
                            // wavelength request fails, or the tester returns no engines, the
                            // listeners are never registered and ready is never called.
                            if (Engines.Count == Wavelengths.Count)
                            {
                                _logger.Debug("MPODevice::InitialiseAsync - Successful in loading engines");
                                ListenForStateChanges();
                                ListenForMessages();
                                ready(this);
                            }
                        }, exception =>
                        {
                            _logger.Error("Failed to retrieve wavelengths: {0}", exception);
                        });
                    }
                    tcs.SetResult(true);
                }, exception =>
                {
                    _logger.Error("Failed to retrieve engines: {0}", exception);
                    tcs.SetResult(false);
                });
                _logger.Debug(string.Format("MPODevice::InitialiseAsync - loading engines retries left - {0}", retries));
                if (await tcs.Task)
                {
                    break;
                }
            } while (retries-- > 0);
            _logger.Debug("MPODevice::InitialiseAsync - Finished loading engines");
        }

        /// <summary>
        /// Fire-and-forget: the success callback ignores the channel, and failures reach only
        /// errorCallback.
        /// </summary>
        public void SetChannel(int channelNumber, OnErrorListener errorCallback)
        {
            _mpoTester.SetChannel(channelNumber, (channel) =>
            {

            }, errorCallback);
        }

        #endregion

        /// <summary>
        /// The index selects from Engines, so a value outside that list throws. Before
        /// initialisation Engines is empty.
        /// </summary>
        public OLTSStates GetStatus(int engine)
        {
            var mainEngine = Engines[engine];
            return _engineState[mainEngine];
        }
        public bool IsConnected(int engine)
        {
            var status = GetStatus(engine);
            // An engine that is testing also counts as connected.
            return status == OLTSStates.Linked || status == OLTSStates.Testing;
        }


        public bool IsTesting(int engine)
        {
            var status = GetStatus(engine);
            return status == OLTSStates.Testing;
        }
        
        #region Event Raisers
        
        /// <summary>
        /// These raisers skip when there are no subscribers. They invoke handlers synchronously on
        /// whatever thread called them, which for the test paths is the tester's callback thread.
        /// </summary>
        private void RaiseTestBeganEvent(TestBeganEventArgs args)
        {
            if (TestBeganEvent == null) return;
            TestBeganEvent(this, args);
        }

        private void RaiseTestInProgressEvent(TestInProgressEventArgs args)
        {
            if (TestInProgressEvent == null) return;
            TestInProgressEvent(this, args);
        }

        private void RaiseTestFinishedEvent(TestFinishedEventArgs args)
        {
            if (TestFinishedEvent == null) return;
            TestFinishedEvent(this, args);
        }
        private void RaiseTestCancelledEvent(TestCancelledEventArgs args)
        {
            if (TestCancelledEvent == null) return;
            TestCancelledEvent(this, args);
        }

        /// <summary>
        /// Protected, unlike the other raisers, so derived classes can raise state changes.
        /// </summary>
        protected void RaiseEngineStateChangedEvent(EngineStateEventArgs args)
        {
            if (EngineStateChangedEvent == null) return;
            EngineStateChangedEvent(this, args);
        }

        #endregion
    }
}
