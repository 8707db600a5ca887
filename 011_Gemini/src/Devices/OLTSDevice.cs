/*
 * Wraps an IOLTS implementation to drive optical loss test engines: it loads the engines and their
 * wavelengths, runs the referencing procedures and tests, tracks link state, and exchanges JSON
 * messages with the unit at the other end of the fiber. Construction starts LoadEnginesAsync,
 * which resolves with the device once every engine's wavelengths are stored. Only at that point
 * are the state and message listeners attached and IsInitialized set, and engine-indexed calls
 * rely on the _engines and _wavelengths filled by that step. Callback-style IOLTS operations are
 * turned into tasks through TaskCompletionSource objects. Remote reference requests block worker
 * threads on per-engine ManualResetEventSlim slots, which HandleMessageFromRemote fills when the
 * replies arrive. The same handler answers requests from the far end from the references in
 * ReferenceStore, and raises events for fiber switch, fiber test, test completed, cancel and
 * test-environment messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using Foundation.Utils.Logging;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Services;
using Gemini.Shared;
using Newtonsoft.Json;

namespace Gemini.Devices
{
    /// <summary>
    /// Implements IReferencedDevice by forwarding every reference call at the end of the class to
    /// ReferenceStore. Engine-indexed members index _engines by list position, while the message
    /// inboxes are indexed by each engine's ID.
    /// </summary>
    public class OLTSDevice : IReferencedDevice
    {
        /// <summary>
        /// Tolerance for treating a float ORL reference as unset. During ORL referencing, a stored
        /// reference within 0.001 of zero is replaced by the measured power.
        /// </summary>
        private const float EPSILON = 0.001f;
        /// <summary>
        /// Milliseconds used for every blocking wait in the remote-reference paths: the ORL
        /// referencing wait, each message send attempt, and the wait for a self or ORL reference
        /// reply from the far end.
        /// </summary>
        private const int DEFAULT_ORL_REFERENCING_TIME_OUT = 10000;
        private const int ERROR_NO_REFERENCE = 2; // code meaning we don't have the requested reference
        private const int ERROR_OLD_REFERENCE = 3; // code meaning we don't have a recent enough reference
        private const int RESULTS_SUCCESS = 1; // code meaning it was successful
        private const int REFERENCE_REQUEST = 4; // code meaning this message is a request for a reference
        private const int ERROR_UNKNOWN = 5; // code meaning some unknown error occurred.
        private const int ORL_NAN_RESULT = 900; // code used natively
        /// <summary>
        /// Link delay passed alongside the single engine activated by the self-referencing and
        /// single-engine one-jumper procedures.
        /// </summary>
        private const int OLT_DEFAULT_LINK_DELAY = 100;
        /// <summary>
        /// Result codes carried in SelfReferenceMessage replies. The reply handler sends
        /// SELF_REFERENCE_NOT_FOUND when no self reference is stored, and
        /// ThrowExceptionIfSelfRefResultsAreInvalid maps both codes to exceptions on the requesting
        /// side.
        /// </summary>
        private const int SELF_REFERENCE_NOT_FOUND = 100;
        private const int SELF_REFERENCE_OLD = 101;
        /// <summary>
        /// Number of LoadOltsEnginesAsync attempts allowed by LoadEnginesAsync. Only a
        /// TimeoutException uses up an attempt; any other exception ends the loop at once.
        /// </summary>
        private const int MAX_NUMBER_INITIALIZATION_RETIES = 3;
        /// <summary>
        /// Written to the debug log in place of a result code when no max ORL reply has been
        /// stored.
        /// </summary>
        private const int NO_RESULT = 45;
        private readonly bool _emulationMode;
        private readonly ILogger _logger;
        /// <summary>
        /// Resolved from the service locator in the constructor; receives the ready entry after
        /// loading and ORL referencing failures.
        /// </summary>
        private IAFLFoundationLoggingService _lanladorLogger;
        /// <summary>
        /// Held by WaitForLinkStatus so that reading the current state and registering a listener
        /// happen as one step for each waiter; the state-change handler itself does not take it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Engines in the order returned by GetEngines. List positions are the engine indexes
        /// accepted by the public methods; engine.ID is what the message arrays and remote messages
        /// use.
        /// </summary>
        private IList<OLTSEngine> _engines;
        /// <summary>
        /// Wavelength list per engine, filled by GetWavelengths callbacks; its count reaching
        /// HardwareEngineCount is the signal that loading has finished.
        /// </summary>
        private readonly Dictionary<OLTSEngine, IList<int>> _wavelengths;
        /// <summary>
        /// Last known state per engine: set to Searching during loading, then overwritten by each
        /// state change reported through SetOnStateChanged.
        /// </summary>
        private readonly Dictionary<OLTSEngine, OLTSStates> _engineState;
        /// <summary>
        /// At most one pending link-state listener per engine index; StartListeningForStateChange
        /// unsubscribes the previous one before storing a new one.
        /// </summary>
        private readonly Dictionary<int, EngineConnectionListener> _waitForLinkCallbacks;
        private readonly IOLTS _ioltsImplementation;
        /// <summary>
        /// Reference storage built over _referenceData; ClearReferenceData, GetReferenceData,
        /// SetReferenceData, MergeOrSetReferenceData, HasReferenceData and ClearReferences all
        /// delegate to it.
        /// </summary>
        protected internal ReferencedDevice ReferenceStore { get; set; }
        private Dictionary<int, IList<OltsReferenceData>> _referenceData;
        public int HardwareEngineCount { get; private set; }
        public int UserEngineCount { get; set; }
        /// <summary>
        /// Usable engine count is the smaller of the two; for example 4 hardware engines with
        /// UserEngineCount 2 gives 2.
        /// </summary>
        public int EngineCount { get { return Math.Min(UserEngineCount, HardwareEngineCount); } }
        public bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Per-engine wait handles for remote self and ORL reference replies, four slots each and
        /// indexed by engine ID. A request replaces the slot with a fresh unset event;
        /// HandleMessageFromRemote sets it when the matching reply arrives.
        /// </summary>
        private ManualResetEventSlim[] _messageBlocksSelfReference;
        private ManualResetEventSlim[] _messageBlocksOrlReference;
        /// <summary>
        /// Reply inboxes indexed by engine ID. A request clears its slots before sending so a
        /// previous reply is never read, and incoming indexes are bounds-checked by IsInboxIndex.
        /// </summary>
        private OrlReferenceMessage[] _messageInboxOrlMax;
        private OrlReferenceMessage[] _messageInboxOrlMin;
        private SelfReferenceMessage[] _messageInboxSelfRef;
        private HttpClient _simulatorClient;
        /// <summary>
        /// Resolved and initialised once all engine wavelengths are loaded, immediately before
        /// IsInitialized is set.
        /// </summary>
        protected internal IReferenceSerializer ReferenceSerializer { get; set; }

        /// <summary>
        /// Receives the engine's position in _engines and its new state; raised from the
        /// ListenForStateChanges handler and also used for the temporary link waiters.
        /// </summary>
        public delegate void EngineConnectionListener(int engineIndex, OLTSStates connected);

        /// <summary>
        /// Subscribed to from outside and also by WaitForLinkStatus, which adds and removes its own
        /// listeners through _waitForLinkCallbacks.
        /// </summary>
        public event EngineConnectionListener OnEngineConnectionChanged;

        /// <summary>
        /// Raised when the far end sends a fiber switch message, with its engine, fiber group and
        /// fiber.
        /// </summary>
        public event Action<int, string, long> OnFiberSwitchRequested;
        public event Action<int, string, long> OnTestFiberRequested;
        /// <summary>
        /// Raised with the sender as this device when a test completed message with a non-null body
        /// arrives.
        /// </summary>
        public event EventHandler<TestCompletedEventArgs> OnTestCompletedRequested;
        public event Action<string> OnCancelAutoTestRequested;
        public event Action<TestEnvironment> OnTestEnvironmentReceived;

        /// <summary>
        /// Modes last requested through SetOltsMode, keyed by engine index. They are assigned
        /// before the hardware confirms, so they hold the request even if SetMode later fails.
        /// </summary>
        public Dictionary<int, GeminiModes> Modes { get; private set; }
        /// <summary>
        /// Task started by the constructor; it yields this device, or null when every load attempt
        /// timed out or another exception ended loading.
        /// </summary>
        internal Task<OLTSDevice> Initialization { get; private set; }

        public IList<OLTSEngine> Engines
        {
            get
            {
                // Never returns null: a null engine list yields a new empty list on each call,
                // which is not the stored field.
                if (_engines != null)
                    return _engines;
                return new List<OLTSEngine>();
            }
        }


        /// <summary>
        /// Sets up empty stores and the four-slot message arrays, then starts loading before
        /// returning. Callers must await Initialization, or use InstanceAsync, before calling
        /// engine-indexed members.
        /// </summary>
        public OLTSDevice(IOLTS oltsImplementation, bool emulationMode, ILogger logger, Action<OLTSDevice> ready)
        {
            // The service locator must be configured before construction, because this lookup runs
            // first.
            _lanladorLogger =
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IAFLFoundationLoggingService>();
            _ioltsImplementation = oltsImplementation;
            _emulationMode = emulationMode;
            _logger = logger;
            _engines = new List<OLTSEngine>();
            _referenceData = new Dictionary<int, IList<OltsReferenceData>>();
            // ReferenceStore is built over the same dictionary held in _referenceData.
            ReferenceStore = new ReferencedDevice(_referenceData, true, null);
            _wavelengths = new Dictionary<OLTSEngine, IList<int>>();
            _engineState = new Dictionary<OLTSEngine, OLTSStates>();
            _waitForLinkCallbacks = new Dictionary<int, EngineConnectionListener>();

            // Four slots per array; a message path reached with an engine ID of four or more
            // indexes past the end on the sending side.
            _messageBlocksSelfReference = new ManualResetEventSlim[4];
            _messageBlocksOrlReference = new ManualResetEventSlim[4];
            _messageInboxOrlMax = new OrlReferenceMessage[4];
            _messageInboxOrlMin = new OrlReferenceMessage[4];
            _messageInboxSelfRef = new SelfReferenceMessage[4];

            Modes = new Dictionary<int, GeminiModes>();

            // Loading runs asynchronously with retries; see LoadEnginesAsync.
            Initialization = LoadEnginesAsync();
        }

        /// <summary>
        /// Returns the constructor's loading task, so the awaited value is the device, or null if
        /// loading failed.
        /// </summary>
        public static Task<OLTSDevice> InstanceAsync(IOLTS oltsImplementation, bool emulationMode, ILogger logger)
        {
            var device = new OLTSDevice(oltsImplementation, emulationMode, logger, null);
            return device.Initialization;
        }

        /// <summary>
        /// Wraps the callback-based Initialise in a task. The task completes only through the ready
        /// callback, so an engine-load failure, which Initialise only logs, leaves it pending.
        /// </summary>
        private Task<OLTSDevice> InitializeAsync()
        {
            var result = new TaskCompletionSource<OLTSDevice>();

            Initialise(obj => { result.TrySetResult(obj); });
            return result.Task;
        }

        /// <summary>
        /// Makes one GetEngines attempt without retries. Success goes through the same
        /// OnGetEnginesSuccess path used by LoadOltsEnginesAsync.
        /// </summary>
        private void Initialise(Action<OLTSDevice> ready )
        {
            Logger.GetLogger().Log("OLTSDevice.Initialise() Loading engines and initializing device properties.");

            _ioltsImplementation.GetEngines(engines =>
            {
                OnGetEnginesSuccess(engines, ready);
            },
                exception =>
                {
                    OnGetEnginesException(exception);
                }, false);
        }

        /// <summary>
        /// Retries loading while the failures are timeouts. For example, timeouts on attempts one
        /// and two followed by success on the third return the device; three timeouts end the loop
        /// with null after three 300 ms pauses.
        /// </summary>
        public async Task<OLTSDevice> LoadEnginesAsync()
        {
            Logger.GetLogger()
                .Log("[OLTSDevice] LoadEnginesAsync() Loading engines and initializing device properties.");
            OLTSDevice device = null;
            var i = 0;
            do
            {
                try
                {
                    device = await LoadOltsEnginesAsync();
                    // Success leaves the loop immediately with the loaded device.
                    break;
                }
                catch (TimeoutException e)
                {
                    // The counter advances only on timeouts, so it alone decides when
                    // MAX_NUMBER_INITIALIZATION_RETIES ends the loop.
                    i++;
                    Logger.GetLogger()
                        .Log("[OLSTDevice] LoadEnginesAsync() Times:{1} TimeoutException {0}", e.Message, i);
                }
                catch (Exception e)
                {
                    Logger.GetLogger().Log("[OLSTDevice] LoadEnginesAsync() Ex {0}", e);
                    // Any other failure stops retrying; device stays null and is returned as such.
                    break;
                }

                // The pause also runs after the final timeout, before the loop condition ends the
                // loop.
                await Task.Delay(300);
                Logger.GetLogger()
                    .Log("[OLSTDevice] LoadEnginesAsync() retry {0} out of {1}", i, MAX_NUMBER_INITIALIZATION_RETIES);
            }
            while (i < MAX_NUMBER_INITIALIZATION_RETIES);

            return device;
        }

        /// <summary>
        /// Turns one GetEngines call into a task by racing a success source against a failure
        /// source.
        /// </summary>
        private async Task<OLTSDevice> LoadOltsEnginesAsync()
        {
            var resultTask = new TaskCompletionSource<OLTSDevice>();
            var exceptionTask = new TaskCompletionSource<Exception>();

            _ioltsImplementation.GetEngines(engines =>
                {
                    // The success source completes only when OnGetEnginesSuccess calls ready,
                    // which happens after every engine's wavelengths are stored.
                    OnGetEnginesSuccess(engines, oltsDevice => { resultTask.TrySetResult(oltsDevice); });
                },
                exception =>
                {
                    exceptionTask.TrySetResult(exception);
                }, false);

            // Returns when either source finishes. The success source is checked first, so success
            // wins if both happen to be complete.
            await Task.WhenAny(new List<Task> {resultTask.Task, exceptionTask.Task});

            if (resultTask.Task.IsCompleted)
            {
                Logger.GetLogger().Log("OLTSDevice.LoadOltsEnginesAsync() Engines were successfully loaded");
                return await resultTask.Task;
            }

            Logger.GetLogger().Log("OLTSDevice.LoadOltsEnginesAsync() Engines didn't load. Exception instead");
            // Throws the exception object reported by the IOLTS callback itself, so a
            // TimeoutException reaches the retry loop in LoadEnginesAsync with its type intact.
            throw await exceptionTask.Task;
        }

        /// <summary>
        /// Records the engines, then requests wavelengths for each one; the last callback to arrive
        /// finishes setup and calls ready.
        /// </summary>
        private void OnGetEnginesSuccess(IList<OLTSEngine> engines, Action<OLTSDevice> ready)
        {
            Logger.GetLogger().Log("OLTSDevice.Initialise() {0} engines loaded", engines);
            _engines = engines;
            // Both counts are reset to the hardware count, so any earlier UserEngineCount is
            // overwritten on each load.
            HardwareEngineCount = _engines.Count;
            UserEngineCount = HardwareEngineCount;

            var i = 0;
            while (i < HardwareEngineCount)
            {
                var engine = _engines[i];
                // Every engine starts as Searching until the state listener reports otherwise.
                _engineState[engine] = OLTSStates.Searching;
                // A per-iteration copy so the error callback logs the index of its own engine
                // rather than the loop's final value.
                var index = i;
                _ioltsImplementation.GetWavelengths(engine, (wavelengths, oltsEngine1) =>
                {
                    // Keyed by the engine passed to the callback, so a repeated report for the
                    // same engine overwrites its entry and does not advance the count.
                    _wavelengths[oltsEngine1] = wavelengths;
                    // Callbacks may arrive in any order, and only the one that fills the last slot
                    // runs setup. For example, with two engines the first callback leaves the
                    // count at 1 and returns; the second brings it to 2 and continues.
                    if (HardwareEngineCount == _wavelengths.Count)
                    {
                        if (GeminiEnvironment.SimulateMessaging)
                            InitMessageSimulator();

                        // Listeners are attached only after every engine has wavelengths, so state
                        // changes and remote messages before then are not handled by this class.
                        ListenForStateChanges();
                        ListenForMessages();

                        // wl lists only the wavelengths of the engine whose callback completed
                        // loading, not those of all engines.
                        var wl = wavelengths != null ? string.Join(",", wavelengths) : string.Empty;
                        var message = $"OLTSDevice - ready - Engines {_engines}, Wavelengths {wl}";
                        _lanladorLogger.LogEntry(message, LANLADORLoggingLevel.Info, null);

                        ReferenceSerializer = CommonServiceLocator.ServiceLocator.Current.GetInstance<IReferenceSerializer>();
                        ReferenceSerializer.Init();

                        // IsInitialized becomes true just before ready, so the code awaiting the
                        // load sees an initialised device.
                        IsInitialized = true;
                        ready(this);
                    }
                },
                    exception => 
                        _logger.Error("OLTSDevice - Failed to retrieve Wavelengths for engine {0} - {1}", index, exception.Message),
                    false);

                i++;
            }
        }

        private void OnGetEnginesException(Exception exception)
        {
            _logger.Error("OLTSDevice - Failed to retrieve Engines - {0}", exception.Message);
        }

        /// <summary>
        /// Looks up the engine by list position, then its recorded state. An out-of-range index
        /// throws ArgumentOutOfRangeException, and an engine with no recorded state throws
        /// KeyNotFoundException.
        /// </summary>
        public OLTSStates GetStatus(int engine)
        {
            var olTSEngine = _engines[engine];
            return _engineState[olTSEngine];
        }

        public bool IsConnected(int engine)
        {
            var status = GetStatus(engine);
            // Both Linked and Testing count as connected; Searching and any other state do not.
            return status == OLTSStates.Linked || status == OLTSStates.Testing;
        }

        public bool IsTesting(int engine)
        {
            return GetStatus(engine) == OLTSStates.Testing;
        }

        /// <summary>
        /// Measures a two-jumper reference and resolves with its loss and length data, or faults
        /// with the IOLTS exception. The result is not written to ReferenceStore here.
        /// </summary>
        public Task<OltsReferenceData> RunTwoJumperReferencing(int engineIndex, FiberType fiberType,
            TestDirections direction)
        {
            var tcs = new TaskCompletionSource<OltsReferenceData>();
            var ioltsEngine = _engines[engineIndex];
            var wavelengths = _wavelengths[ioltsEngine];

            var referenceData = new OltsReferenceData
            {
                ReferencingMethod = ReferencingMethod.TWO_JUMPER,
                EngineIndex = engineIndex
            };

            // One refractive index per wavelength, chosen from the fiber type; the same list order
            // is passed to the measurement.
            var iors = RefractiveIndexes.GetIorValues(fiberType, wavelengths);
            _ioltsImplementation.MeasureOltsTwoJumperReference(ioltsEngine, direction, iors, wavelengths, OPMType.Coupled,
                (lossReferenceData, lengthReferenceData) =>
                {
                    referenceData.Loss = lossReferenceData;
                    referenceData.Length = lengthReferenceData;
                    tcs.TrySetResult(referenceData);
                },
                exception =>
                {
                    _logger.Error("OLTSDevice - Failed to run two jumper OLTS referencing: {0}", exception);
                    tcs.TrySetException(exception);
                });
            return tcs.Task;
        }

        /// <summary>
        /// Resets the engines, activates only the chosen engine as main in AutoTest, waits a fixed
        /// time, then measures a self reference. The result is returned but not stored in
        /// ReferenceStore by this method.
        /// </summary>
        public async Task<OltsReferenceData> RunSelfReferencingAsync(int engineIndex, FiberType fiberType,
            TestDirections direction)
        {
            var tcs = new TaskCompletionSource<OltsReferenceData>();
            var ioltsEngine = _engines[engineIndex];
            var wavelengths = _wavelengths[ioltsEngine];


            var selectedEngine = Engines[engineIndex];
            // The engine at engineIndex must have ModeType 0 and sit on one of the two center
            // ports; any other engine throws before the hardware is touched.
            if (selectedEngine.ModeType != 0 || ((selectedEngine.Port != PhysicalPorts.RightCenter) &&
                                                 (selectedEngine.Port != PhysicalPorts.LeftCenter)))
            {
                throw new NotSupportedException("No suitable engine found.");
            }

            // The activation steps need IEngineActivatorAsync; an implementation without it throws
            // NotSupportedException.
            var activator = _ioltsImplementation as IEngineActivatorAsync;

            if (selectedEngine == null || activator == null)
            {
                throw new NotSupportedException("Could not perform single engine SM 1 jumper referencing step 1");
            }

            // One token source is shared by the three setup calls; nothing in this method cancels
            // it.
            var cancellationTokenSource = new CancellationTokenSource();

            // The order matters: clean slate, then the main role, then activation of only this
            // engine with the default link delay of 100.
            await activator.CleanSlateAysnc(cancellationTokenSource);
            await _ioltsImplementation.SetIsMainOrRemoteAsync(true, cancellationTokenSource);
            await activator.ActivateEnginesAsync(new List<OLTSEngine>() {selectedEngine}, new List<int>() { OLT_DEFAULT_LINK_DELAY }, GeminiModes.AutoTest, cancellationTokenSource);

            // A fixed 500 ms pause follows activation; unlike the single-engine procedures, this
            // method does not wait for the engine to reach Linked.
            await Task.Delay(500);

            var referenceData = new OltsReferenceData
            {
                ReferencingMethod = ReferencingMethod.SELF_REFERENCE,
                EngineIndex = engineIndex
            };

            var iors = RefractiveIndexes.GetIorValues(fiberType, wavelengths);
            _ioltsImplementation.MeasureOltsSelfReference(ioltsEngine, direction, iors, wavelengths, OPMType.Coupled,
                (lossReferenceData, lengthReferenceData) =>
                {
                    referenceData.Loss = lossReferenceData;
                    referenceData.Length = lengthReferenceData;
                    tcs.TrySetResult(referenceData);
                },
                exception =>
                {
                    _logger.Error("OLTSDevice - Failed to run OLTS Self referencing: {0}", exception);
                    tcs.TrySetException(exception);
                });
            // Waits for the measurement callback to fire. A failed measurement
            // surfaces as its original exception.
            return await tcs.Task;
        }

        /// <summary>
        /// Measures a three-jumper reference, passing calCordLength to the IOLTS, and resolves with
        /// loss and length data or faults with the IOLTS exception.
        /// </summary>
        public Task<OltsReferenceData> RunThreeJumperReferencing(int engineIndex, FiberType fiberType,
            TestDirections direction, double calCordLength)
        {
            var tcs = new TaskCompletionSource<OltsReferenceData>();
            var ioltsEngine = _engines[engineIndex];
            var wavelengths = _wavelengths[ioltsEngine];

            var referenceData = new OltsReferenceData
            {
                ReferencingMethod = ReferencingMethod.THREE_JUMPER,
                EngineIndex = engineIndex
            };

            var iors = RefractiveIndexes.GetIorValues(fiberType, wavelengths);
            _ioltsImplementation.MeasureOltsThreeJumperReference(ioltsEngine, direction, iors, wavelengths, OPMType.Coupled,
                calCordLength, (lossReferenceData, lengthReferenceData) =>
                {
                    referenceData.Loss = lossReferenceData;
                    referenceData.Length = lengthReferenceData;
                    tcs.TrySetResult(referenceData);
                },
                exception =>
                {
                    _logger.Error("OLTSDevice - Failed to run three jumper OLTS referencing: {0}", exception);
                    tcs.TrySetException(exception);
                });

            // Runs as soon as the measurement call returns, so only a failure already reported by
            // then prevents the merge. Loss and Length are present on referenceData only if the
            // success callback has already run.
            if (tcs.Task.Exception == null)
            {
                MergeOrSetReferenceData(referenceData, engineIndex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Same measurement call as RunThreeJumperReferencing; only the ReferencingMethod tag and
        /// the log text differ.
        /// </summary>
        public Task<OltsReferenceData> RunThreeJumperReferencingMPO(int engineIndex, FiberType fiberType,
            TestDirections direction, double calCordLength)
        {
            var tcs = new TaskCompletionSource<OltsReferenceData>();
            var ioltsEngine = _engines[engineIndex];
            var wavelengths = _wavelengths[ioltsEngine];

            var referenceData = new OltsReferenceData
            {
                ReferencingMethod = ReferencingMethod.THREE_JUMPER_MPO,
                EngineIndex = engineIndex
            };

            var iors = RefractiveIndexes.GetIorValues(fiberType, wavelengths);
            _ioltsImplementation.MeasureOltsThreeJumperReference(ioltsEngine, direction, iors, wavelengths, OPMType.Coupled,
                calCordLength, (lossReferenceData, lengthReferenceData) =>
                {
                    referenceData.Loss = lossReferenceData;
                    referenceData.Length = lengthReferenceData;
                    tcs.TrySetResult(referenceData);
                },
                exception =>
                {
                    _logger.Error("OLTSDevice - Failed to run three jumper OLTS referencing (MPO): {0}", exception);
                    tcs.TrySetException(exception);
                });

            if (tcs.Task.Exception == null)
            {
                MergeOrSetReferenceData(referenceData, engineIndex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Selects a multimode engine on a center port, activates it alone as main, waits for it to
        /// link, notifies the listener, then runs a bidirectional loss and length test and returns
        /// the raw results.
        /// </summary>
        public async Task<IList<object>> SingleEngineMM1JumperReferencingStep1(IsMeasuringListener listener,
            int engineIndex)
        {

            var dual = false;
            var singleMain = false;
            var singleRemote = false;

            // Dual is true when at least one engine has ModeType 0 and another is MULTIMODE. For
            // example, a main engine plus a multimode engine gives dual; engines that are all
            // MULTIMODE do not.
            foreach (var engine in Engines)
            {
                singleMain |= engine.ModeType == 0;
                singleRemote |= engine.ModeType == EngineModeType.MULTIMODE;
            }

            dual = singleRemote && singleMain;

            List<PhysicalPorts> centerPorts;
            if (!dual)
            {
                centerPorts = new List<PhysicalPorts>();

                // Without dual engines, engineIndex 0 or less means LeftCenter and any positive
                // value means RightCenter.
                centerPorts.Add(engineIndex <= 0 ? PhysicalPorts.LeftCenter : PhysicalPorts.RightCenter);
            }
            else
            {
                // is a dual engine model
                centerPorts = new List<PhysicalPorts>(); // meaning PCA or PCB
                centerPorts.Add(PhysicalPorts.LeftCenter);
                centerPorts.Add(PhysicalPorts.RightCenter);

            }
                
            // Takes the first match in list order; with dual engines whichever center port appears
            // first in Engines is used, whatever engineIndex was.
            var selectedEngine = Engines.FirstOrDefault(engine => engine.ModeType == EngineModeType.MULTIMODE && centerPorts.Contains(engine.Port));
            var activator = _ioltsImplementation as IEngineActivatorAsync;

            // No matching engine, or an IOLTS without IEngineActivatorAsync, throws before any
            // hardware call.
            if (selectedEngine == null || activator == null)
            {
                throw new NotSupportedException("Could not perform single engine MM 1 jumper referencing step 1");
            }

            var cancellationTokenSource = new CancellationTokenSource();

            await activator.CleanSlateAysnc(cancellationTokenSource);
            await _ioltsImplementation.SetIsMainOrRemoteAsync(true, cancellationTokenSource);
            await activator.ActivateEnginesAsync(new List<OLTSEngine>() { selectedEngine }, new List<int>() { OLT_DEFAULT_LINK_DELAY }, GeminiModes.AutoTest, cancellationTokenSource);
            // Waits for Linked on the index derived from the selected engine's port rather than
            // engineIndex; this wait has no timeout.
            await this.WaitForLink(GeminiEngineUtility.GetEngineIndex(selectedEngine.Port));
            // The listener is told after the link is up and before measuring starts.
            listener?.Invoke();

            const TestTypes testTypes = TestTypes.Olts | TestTypes.Length;
            // Runs Olts and Length bidirectionally with a single refractive index of 1.47 for the
            // engine's own wavelengths, with no reference dictionaries passed.
            return await _ioltsImplementation.PerformTestsAsync(selectedEngine, testTypes, TestDirections.Bidirectional, new List<double>() { 1.47 },
                selectedEngine.Wavelengths, OPMType.Coupled, null, null, null, null, cancellationTokenSource);
        }

        /// <summary>
        /// Step two repeats step one exactly: same engine selection, activation and test.
        /// </summary>
        public async Task<IList<object>> SingleEngineMM1JumperReferencingStep2(IsMeasuringListener listener,
            int engineIndex)
        {
            return await SingleEngineMM1JumperReferencingStep1(listener, engineIndex);
        }

        /// <summary>
        /// Like step one but on the end ports: Left or Right, chosen the same way from engineIndex,
        /// or both when dual.
        /// </summary>
        public async Task<IList<object>> SingleEngineMMJumperReferencingStep3(IsMeasuringListener listener, int engineIndex)
        {
            var dual = false;
            var singleMain = false;
            var singleRemote = false;

            //Dual engine
            foreach (var engineIndex1 in Engines)
            {
                singleMain |= engineIndex1.ModeType == 0;
                singleRemote |= engineIndex1.ModeType == EngineModeType.MULTIMODE;
            }

            dual = singleRemote && singleMain;

            List<PhysicalPorts> endPorts;
            if (!dual)
            {
                endPorts = new List<PhysicalPorts>();

                // Without dual engines, engineIndex 0 or less picks Left and any positive value
                // picks Right.
                endPorts.Add(engineIndex <= 0 ? PhysicalPorts.Left : PhysicalPorts.Right);
            }
            else
            {
                // is a dual engine model
                endPorts = new List<PhysicalPorts>(); // meaning OLT2 or OLT5
                endPorts.Add(PhysicalPorts.Left);
                endPorts.Add(PhysicalPorts.Right);
            }

            // Takes the first multimode engine in list order on one of the chosen end ports.
            var selectedEngine =
                Engines.FirstOrDefault(
                    engine =>  engine.ModeType == EngineModeType.MULTIMODE && endPorts.Contains(engine.Port));
            var activator = _ioltsImplementation as IEngineActivatorAsync;

            if (selectedEngine == null || activator == null)
            {
                throw new NotSupportedException("Could not perform single engine MM 1 jumper referencing step 3");
            }

            var cancellationTokenSource = new CancellationTokenSource();

            await activator.CleanSlateAysnc(cancellationTokenSource);
            await _ioltsImplementation.SetIsMainOrRemoteAsync(true, cancellationTokenSource);
            await activator.ActivateEnginesAsync(new List<OLTSEngine>() { selectedEngine }, new List<int>() { OLT_DEFAULT_LINK_DELAY }, GeminiModes.AutoTest, cancellationTokenSource);
            await this.WaitForLink(GeminiEngineUtility.GetEngineIndex(selectedEngine.Port));
            listener?.Invoke();

            const TestTypes testTypes = TestTypes.Olts | TestTypes.Length;
            return await _ioltsImplementation.PerformTestsAsync(selectedEngine, testTypes, TestDirections.Bidirectional, new List<double>() { 1.47 },
                selectedEngine.Wavelengths, OPMType.Coupled, null, null, null, null, cancellationTokenSource);
        }

        /// <summary>
        /// Single-mode variant of step one: the same center-port choice, but the selected engine
        /// must have ModeType 0 instead of MULTIMODE.
        /// </summary>
        public async Task<IList<object>> SingleEngineSM1JumperReferencingStep1(IsMeasuringListener listener,
            int engineIndex)
        {
            var dual = false;
            var singleMain = false;
            var singleRemote = false;

            foreach (var engine in Engines)
            {
                singleMain |= engine.ModeType == 0;
                singleRemote |= engine.ModeType == EngineModeType.MULTIMODE;
            }

            dual = singleRemote && singleMain;

            List<PhysicalPorts> centerPorts;
            if (!dual)
            {
                centerPorts = new List<PhysicalPorts>();

                centerPorts.Add(engineIndex <= 0 ? PhysicalPorts.LeftCenter : PhysicalPorts.RightCenter);
            }
            else
            {
                // is a dual engine model
                centerPorts = new List<PhysicalPorts>(); // meaning PCA or PCB
                centerPorts.Add(PhysicalPorts.LeftCenter);
                centerPorts.Add(PhysicalPorts.RightCenter);

            }

            // Takes the first ModeType 0 engine in list order on one of the chosen center ports.
            var selectedEngine =
                Engines.FirstOrDefault(
                    engine => engine.ModeType == 0/* meaning main */ && centerPorts.Contains(engine.Port));
            var activator = (_ioltsImplementation as IEngineActivatorAsync);

            if (selectedEngine == null || activator == null)
            {
                throw new NotSupportedException("Could not perform single engine SM 1 jumper referencing step 1");
            }

            var cancellationTokenSource = new CancellationTokenSource();

            await activator.CleanSlateAysnc(cancellationTokenSource);
            await _ioltsImplementation.SetIsMainOrRemoteAsync(true, cancellationTokenSource);
            await activator.ActivateEnginesAsync(new List<OLTSEngine>() { selectedEngine }, new List<int>() { OLT_DEFAULT_LINK_DELAY }, GeminiModes.AutoTest, cancellationTokenSource);
            await this.WaitForLink(GeminiEngineUtility.GetEngineIndex(selectedEngine.Port));
            listener?.Invoke();

            const TestTypes testTypes = TestTypes.Olts | TestTypes.Length;
            return await _ioltsImplementation.PerformTestsAsync(selectedEngine, testTypes, TestDirections.Bidirectional, new List<double>() { 1.47 },
                selectedEngine.Wavelengths, OPMType.Coupled, null, null, null, null, cancellationTokenSource);
        }

        /// <summary>
        /// Step two repeats single-mode step one exactly.
        /// </summary>
        public async Task<IList<object>> SingleEngineSM1JumperReferencingStep2(IsMeasuringListener listener,
            int engineIndex)
        {
            return await SingleEngineSM1JumperReferencingStep1(listener, engineIndex);
        }

        /// <summary>
        /// Single-mode step three: a ModeType 0 engine on the Left or Right end port, then the same
        /// activation, link wait and test.
        /// </summary>
        public async Task<IList<object>> SingleEngineSM1JumperReferencingStep3(IsMeasuringListener listener,
            int engineIndex)
        {
            var dual = false;
            var singleMain = false;
            var singleRemote = false;

            foreach (var engine in Engines)
            {
                singleMain |= engine.ModeType == 0;
                singleRemote |= engine.ModeType == EngineModeType.MULTIMODE;
            }

            dual = singleRemote && singleMain;

            List<PhysicalPorts> endPorts;
            if (!dual)
            {
                endPorts = new List<PhysicalPorts>();

                endPorts.Add(engineIndex <= 0 ? PhysicalPorts.Left : PhysicalPorts.Right);
            }
            else
            {
                // is a dual engine model
                endPorts = new List<PhysicalPorts>(); // meaning OLT2 or OLT5
                endPorts.Add(PhysicalPorts.Left);
                endPorts.Add(PhysicalPorts.Right);
            }

            var selectedEngine =
                Engines.FirstOrDefault(
                    engine =>  engine.ModeType == 0/* meaning main */ && endPorts.Contains(engine.Port));
            var activator = (_ioltsImplementation as IEngineActivatorAsync);

            if (selectedEngine == null || activator == null)
            {
                throw new NotSupportedException("Could not perform single engine SM 1 jumper referencing step 3");
            }

            var cancellationTokenSource = new CancellationTokenSource();

            await activator.CleanSlateAysnc(cancellationTokenSource);
            await _ioltsImplementation.SetIsMainOrRemoteAsync(true, cancellationTokenSource);
            await activator.ActivateEnginesAsync(new List<OLTSEngine>() { selectedEngine }, new List<int>() { OLT_DEFAULT_LINK_DELAY }, GeminiModes.AutoTest, cancellationTokenSource);
            await this.WaitForLink(GeminiEngineUtility.GetEngineIndex(selectedEngine.Port));
            listener?.Invoke();

            const TestTypes testTypes = TestTypes.Olts | TestTypes.Length;
            return await _ioltsImplementation.PerformTestsAsync(selectedEngine, testTypes, TestDirections.Bidirectional, new List<double>() { 1.47 },
                selectedEngine.Wavelengths, OPMType.Coupled, null, null, null, null, cancellationTokenSource);
        }

        /// <summary>
        /// Step one of the modified one-jumper procedure. It always uses the engine on LeftCenter,
        /// whatever the caller's engine, and produces loss data only.
        /// </summary>
        public Task<OltsReferenceData> RunModifiedOneJumperReferencingStepOne(FiberType fiberType,
            TestDirections direction)
        {
            var tcs = new TaskCompletionSource<OltsReferenceData>();
            var engineIndex = GeminiEngineUtility.GetEngineIndex(PhysicalPorts.LeftCenter);
            var ioltsEngine = _engines[engineIndex];
            var wavelengths = _wavelengths[ioltsEngine];
            var iors = RefractiveIndexes.GetIorValues(fiberType, wavelengths);

            var stepData = new OltsReferenceData
            {
                ReferencingMethod = ReferencingMethod.ONE_JUMPER,
                EngineIndex = engineIndex
            };

            // Only loss data comes back from step one; stepData.Length is left unset.
            _ioltsImplementation.MeasureOltsOneJumperReferenceStepOne(ioltsEngine, direction, iors, wavelengths,
                lossReferenceData =>
                {
                    stepData.Loss = lossReferenceData;
                    tcs.TrySetResult(stepData);
                },
                exception =>
                {
                    _logger.Error("OLTSDevice - Failed to run step one of one jumper OLTS referencing: {0}", exception);
                    tcs.TrySetException(exception);
                });
            return tcs.Task;
        }

        /// <summary>
        /// Step two on the LeftCenter engine. It feeds step one's loss into the measurement and
        /// resolves with new loss data.
        /// </summary>
        public Task<OltsReferenceData> RunModifiedOneJumperReferencingStepTwo(FiberType fiberType,
            TestDirections direction, OltsReferenceData stepOneData)
        {
            var tcs = new TaskCompletionSource<OltsReferenceData>();
            var engineIndex = GeminiEngineUtility.GetEngineIndex(PhysicalPorts.LeftCenter);
            var ioltsEngine = _engines[engineIndex];
            var wavelengths = _wavelengths[ioltsEngine];
            var iors = RefractiveIndexes.GetIorValues(fiberType, wavelengths);

            var stepData = new OltsReferenceData
            {
                ReferencingMethod = ReferencingMethod.ONE_JUMPER,
                EngineIndex = engineIndex
            };

            // stepOneData must carry the Loss from step one; it is read here before the call
            // starts.
            _ioltsImplementation.MeasureOltsOneJumperReferenceStepTwo(ioltsEngine, direction, iors, wavelengths,
                stepOneData.Loss,
                lossReferenceData =>
                {
                    stepData.Loss = lossReferenceData;
                    tcs.TrySetResult(stepData);
                },
                exception =>
                {
                    _logger.Error("OLTSDevice - Failed to run step two of one jumper OLTS referencing: {0}", exception);
                    tcs.TrySetException(exception);
                });
            return tcs.Task;
        }

        /// <summary>
        /// Step three measures on the Left and Right engines at once, both fed with step two's
        /// loss. It resolves with a dictionary holding both engines' data once both have reported.
        /// </summary>
        public Task<Dictionary<int, OltsReferenceData>> RunModifiedOneJumperReferencingStepThree(FiberType fiberType,
            TestDirections direction, OltsReferenceData stepTwoData)
        {
            // The dictionary passed as the source's AsyncState collects each engine's data as it
            // arrives; the final result is a copy of it.
            var tcs = new TaskCompletionSource<Dictionary<int, OltsReferenceData>>(
                new Dictionary<int, OltsReferenceData>());
            var leftEngineIndex = GeminiEngineUtility.GetEngineIndex(PhysicalPorts.Left);
            var ioltsEngine1 = _engines[leftEngineIndex];
            var wavelengths1 = _wavelengths[ioltsEngine1];
            // Records which engine indexes have reported. It is shared by both callbacks and also
            // serves as their lock object.
            var resultComplete = new Dictionary<int, int>(2);

            // Each engine uses its own wavelengths and refractive indexes, so the two measurements
            // may cover different wavelength lists.
            var rightEngineIndex = GeminiEngineUtility.GetEngineIndex(PhysicalPorts.Right);
            var ioltsEngine = _engines[rightEngineIndex];
            var wavelengths = _wavelengths[ioltsEngine];
            var iors = RefractiveIndexes.GetIorValues(fiberType, wavelengths);

            // start first OLTS step 3
            _ioltsImplementation.MeasureOltsOneJumperReferenceStepThree(ioltsEngine, direction, iors, wavelengths,
                stepTwoData.Loss,
                (lossReferenceData, lengthReferenceData) =>
                {
                    OnModifiedOneJumperStepThreeDataReceived(rightEngineIndex, tcs, lossReferenceData,
                        lengthReferenceData, resultComplete);
                },
                exception =>
                {
                    _logger.Error(
                        "OLTSDevice - Failed to run step three of one jumper OLTS referencing on right engine: {0}",
                        exception);
                    // A failure on either engine faults the task; a later success from the other
                    // engine cannot change it, because TrySetResult then does nothing.
                    tcs.TrySetException(exception);
                });

            // start second OLTS step 3
            var iors1 = RefractiveIndexes.GetIorValues(fiberType, wavelengths1);
            _ioltsImplementation.MeasureOltsOneJumperReferenceStepThree(ioltsEngine1, direction, iors1, wavelengths1,
                stepTwoData.Loss, (lossReferenceData, lengthReferenceData) =>
                {
                    OnModifiedOneJumperStepThreeDataReceived(leftEngineIndex, tcs, lossReferenceData,
                        lengthReferenceData,
                        resultComplete);
                },
                exception =>
                {
                    _logger.Error(
                        "OLTSDevice - Failed to run step three of one jumper OLTS referencing on left engine: {0}",
                        exception);
                    tcs.TrySetException(exception);
                });
            return tcs.Task;
        }

        /// <summary>
        /// Max variant of the shared ORL step: the false flag fills MaxOrlLoss.
        /// </summary>
        public Task RunOrlMaxReferencingStep(int engineIndex, FiberType fiberType, TestDirections testDirections,
            IDictionary<int, OltsReferenceData> dataToAugment, ReferencingMethod referencingMethod)
        {
            return RunMinOrMaxOrlReferencingStep(fiberType, testDirections, dataToAugment, referencingMethod,
                engineIndex, false);
        }

        /// <summary>
        /// Min variant of the shared ORL step: the true flag fills MinOrlLoss.
        /// </summary>
        public Task RunOrlMinReferencingStep(int engineIndex, FiberType fiberType, TestDirections testDirections,
            IDictionary<int, OltsReferenceData> dataToAugment, ReferencingMethod referencingMethod)
        {
            return RunMinOrMaxOrlReferencingStep(fiberType, testDirections, dataToAugment, referencingMethod,
                engineIndex, true);
        }

        /// <summary>
        /// Runs a single-sided ORL test on one engine and stores its results in
        /// dataToAugment[engineIndex], as MinOrlLoss or MaxOrlLoss depending on isMin. The returned
        /// task faults on timeout or on an IOLTS error.
        /// </summary>
        public Task RunMinOrMaxOrlReferencingStep(FiberType fiberType, TestDirections testDirections,
            IDictionary<int, OltsReferenceData> dataToAugment, ReferencingMethod referencingMethod, int engineIndex,
            bool isMin)
        {
            var oltsEngine = _engines[engineIndex];
            var wavelengths = _wavelengths[oltsEngine];

            // This check runs before the task is created, so RemoteToMain throws directly from the
            // call instead of faulting the returned task.
            if (testDirections == TestDirections.RemoteToMain)
            {
                throw new ArgumentException("Remote to main only is currently not supported");
            }

            var iors = RefractiveIndexes.GetIorValues(fiberType, wavelengths);

            // instantiate reference saving object if not done already
            if (!dataToAugment.ContainsKey(engineIndex))
            {
                dataToAugment.Add(engineIndex, new OltsReferenceData(referencingMethod));
            }

            Exception returnedException = null;

            // The work runs on a separate task that blocks a thread for up to
            // DEFAULT_ORL_REFERENCING_TIME_OUT while it waits for the IOLTS callback.
            return Task.Factory.StartNew(() =>
            {
                var reset = new ManualResetEvent(false);
                IList<object> results = null;

                _ioltsImplementation.PerformSingleSidedOrlTest(oltsEngine, iors, wavelengths,
                    testResults =>
                    {
                        results = testResults;
                        var resultsDictionary = new Dictionary<string, ORLTestData>();
                        foreach (var result in testResults)
                        {
                            if (result is ORLTestData orlData)
                            {
                                // Key built from engine, direction and the wavelength truncated to
                                // int, so two results with the same direction and whole wavelength
                                // produce the same key.
                                var orlReferenceKey = GeminiReferenceUtility.MakeOrlRefKey(oltsEngine,
                                    orlData.TestDirection, (int) orlData.Wavelength);
                                if (isMin)
                                {
                                    // A min reference that is effectively zero is filled from the
                                    // measured power; a nonzero value from the IOLTS is kept.
                                    if (Math.Abs(orlData.MinOrlReference) < EPSILON)
                                    {
                                        orlData.MinOrlReference = orlData.OrlPowerMeasurement;
                                    }
                                }
                                else
                                {
                                    if (Math.Abs(orlData.MaxOrlReference) < EPSILON)
                                    {
                                        orlData.MaxOrlReference = orlData.OrlPowerMeasurement;
                                    }
                                }

                                // Dictionary.Add throws on a repeated key inside the callback.
                                resultsDictionary.Add(orlReferenceKey, orlData);
                            }
                        }

                        if (isMin)
                        {
                            // Replaces the whole min dictionary for this engine rather than
                            // merging it with earlier entries.
                            dataToAugment[engineIndex].MinOrlLoss = resultsDictionary;
                        }
                        else
                        {
                            dataToAugment[engineIndex].MaxOrlLoss = resultsDictionary;
                        }

                        reset.Set();
                    },
                    exception =>
                    {
                        returnedException = exception;
                        var message = $"OLTSDevice - Failed to run ORL max referencing: {exception}";
                        _lanladorLogger.LogEntry(message, LANLADORLoggingLevel.Error, exception);
                        reset.Set();
                    });

                // The wait's return value is ignored. No results and no error after the wait
                // becomes a TimeoutException, and a reported error is rethrown; either one faults
                // the returned task.
                reset.WaitOne(DEFAULT_ORL_REFERENCING_TIME_OUT);
                if (results == null && returnedException == null)
                {
                    throw new TimeoutException("Could not get reference");
                }

                if (returnedException != null)
                {
                    throw returnedException;
                }
            });
        }

        /// <summary>
        /// Stores one engine's step-three data and completes the task once both OLT2 and OLT5 have
        /// reported. The result dictionary holds the data of both engines.
        /// </summary>
        private void OnModifiedOneJumperStepThreeDataReceived(int engineIndex,
            TaskCompletionSource<Dictionary<int, OltsReferenceData>> tcs,
            Dictionary<string, PowerTestData> lossReferenceData,
            Dictionary<string, LengthTestData> lengthReferenceData, Dictionary<int, int> resultComplete)
        {
            var stepData = new OltsReferenceData
            {
                ReferencingMethod = ReferencingMethod.ONE_JUMPER_MODIFIED,
                EngineIndex = engineIndex,
                Loss = lossReferenceData,
                Length = lengthReferenceData
            };

            // Skips the store merge once the other engine's failure has already faulted the task.
            if (tcs.Task.Exception == null)
            {
                MergeOrSetReferenceData(stepData, engineIndex);
            }

            var shouldSetValue = false;
            var collected = (Dictionary<int, OltsReferenceData>) tcs.Task.AsyncState;
            lock (resultComplete)
            {
                // A second report from the same engine makes Add throw, because the engine index
                // is already a key.
                resultComplete.Add(engineIndex, engineIndex);
                collected[engineIndex] = stepData;
                var leftEngineIndex = GeminiEngineUtility.GetEngineIndex(PhysicalPorts.Left);
                var rightEngineIndex = GeminiEngineUtility.GetEngineIndex(PhysicalPorts.Right);
                // Completion needs both the Left and Right indexes; for example, Right arriving
                // first leaves the check false until Left also arrives.
                shouldSetValue = resultComplete.ContainsKey(leftEngineIndex) &&
                                 resultComplete.ContainsKey(rightEngineIndex);
            }

            if (shouldSetValue)
            {
                // A copy is handed out so that the result is not the same object as the AsyncState
                // dictionary.
                tcs.TrySetResult(new Dictionary<int, OltsReferenceData>(collected));
            }
        }

        /// <summary>
        /// Builds the references this test needs, replaces remote-to-main entries with values
        /// fetched from the far end when self or single-engine ORL referencing is in use, runs the
        /// test, and adjusts length in the results.
        /// </summary>
        public async Task<OLTSResult> RunOltsTestsAsync(int engineIndex, FiberType fiberType, TestDirections direction,
            TestTypes testTypes, IEnumerable<TestMethod> testMethods = null)
        {
            var tcs = new TaskCompletionSource<OLTSResult>();

            // No test types completes with a null result without touching the hardware.
            if (testTypes == TestTypes.None)
            {
                tcs.SetResult(null);

                return await tcs.Task;
            }

            // automatically throw in the legacy reference type test for single test runs;
            // this is the most correct choice for users, because they can change reference types from the UI
            // and the reference types will be re-run for them.
            // retestall needs to specify the return types it's making `TestTypes.OpticalLength`, for example, 
            // in order to get correct un-cached results back from the OLTS.
            if (testTypes.HasFlag(TestTypes.Olts)) { testTypes = testTypes | TestTypes.Length; }

            var ioltsEngine = _engines[engineIndex];
            var wavelengths = _wavelengths[ioltsEngine];
            var iors = RefractiveIndexes.GetIorValues(fiberType, wavelengths);
            var allReferenceData = GetReferenceData(engineIndex);
            
            OltsReferenceData referenceData = null;
            // A null reference list leaves referenceData null, which fails the next check.
            if (allReferenceData != null)
            {
                // build out the reference data based on what the caller's asking for. 
                referenceData = testMethods != null ? 
                    allReferenceData.BuildReferenceDataForTests(testMethods) :
                    allReferenceData.BuildReferenceDataForTests(testTypes);
            }            

            // Missing or insufficient references end the call with InvalidReferenceException
            // rather than running a test.
            if (referenceData == null || !referenceData.SupportsTestTypes(testTypes))
            {
                tcs.SetException(new InvalidReferenceException("Improper References"));
                return await tcs.Task;
            }

            // With self referencing, the remote-to-main coupled loss references come from the far
            // end; the reply is also kept in the inbox for the later length adjustment.
            if (referenceData.ReferencingMethodList.Contains(ReferencingMethod.SELF_REFERENCE))
            {
                var selfRefData = await GetRemoteSelfReferenceDataSync(ioltsEngine);
                if (selfRefData == null)
                {
                    _logger.Error("No remote self reference found");
                    return null;
                }

                // Each remote entry carries a wavelength index, which is mapped back to a
                // wavelength before building the key.
                foreach (var selfRef in selfRefData.SelfReferenceData)
                {
                    var wavelength = WavelengthToIndexMap.GetWavelengthForIndex(selfRef.Wavelength);
                    var selfRefKey = GeminiReferenceUtility.MakeOltsRefKey(ioltsEngine, OPMType.Coupled,
                        TestDirections.RemoteToMain, wavelength);
                    var newSelfRefPowertestData = new PowerTestData
                    {
                        PowerMeasurement = selfRef.Result,
                        TestDirection = TestDirections.RemoteToMain,
                        Wavelength = wavelength,
                        OpmType = OPMType.Coupled
                    };
                    // Remove then Add, so an existing key is overwritten instead of Add throwing.
                    referenceData.Loss.Remove(selfRefKey);
                    referenceData.Loss.Add(selfRefKey, newSelfRefPowertestData);
                }
            }

            if (referenceData.ReferencingMethodList.Contains(ReferencingMethod.SINGLE_ENGINE_ORL_APC) ||
                referenceData.ReferencingMethodList.Contains(ReferencingMethod.SINGLE_ENGINE_ORL_UPC))
            {
                // Remote ORL references are fetched only when the test covers the remote-to-main
                // direction.
                if ((direction == TestDirections.Bidirectional) || (direction == TestDirections.RemoteToMain))
                {
                    // Fills both ORL inboxes for this engine ID; on failure it throws, ending this
                    // call with the corresponding exception.
                    await GetRemoteOrlReferenceData(ioltsEngine);

                    foreach (var maxOrlValue in _messageInboxOrlMax[ioltsEngine.ID].OrlReferenceValue)
                    {
                        // Pairs each max entry with the min entry for the same wavelength index; a
                        // max entry without a min partner is logged and skipped.
                        var minOrlValue =
                            _messageInboxOrlMin[ioltsEngine.ID].OrlReferenceValue.Find(x =>
                                x.Wavelength == maxOrlValue.Wavelength);
                        if (minOrlValue == null)
                        {
                            _logger.Error(
                                $"No corresponding Min value found for remote ORL wavelength: {maxOrlValue.Wavelength}");
                            continue;
                        }

                        var wavelength = WavelengthToIndexMap.GetWavelengthForIndex(maxOrlValue.Wavelength);
                        // The far end sends absolute values in hundredths, so dividing by -100
                        // restores the signed value: 4525 becomes -45.25.
                        var minOrlValueNegated = (float) (minOrlValue.Result / -100.0);
                        var maxOrlValueNegated = (float) (maxOrlValue.Result / -100.0);
                        _logger.Info("Wavelength {0} Result {1}", wavelength, maxOrlValue.Result);
                        var maxORLData = new ORLTestData
                        {
                            Wavelength = wavelength,
                            MaxOrlReference = maxOrlValueNegated,
                            TestDirection = TestDirections.RemoteToMain,
                            OrlPowerMeasurement = maxOrlValueNegated
                        };
                        var minORLData = new ORLTestData
                        {
                            Wavelength = wavelength,
                            MinOrlReference = minOrlValueNegated,
                            TestDirection = TestDirections.RemoteToMain,
                            OrlPowerMeasurement = minOrlValueNegated
                        };

                        var orlReferenceKey =
                            GeminiReferenceUtility.MakeOrlRefKey(ioltsEngine, TestDirections.RemoteToMain, wavelength);

                        // Remove before Add keeps both dictionaries free of duplicate-key
                        // exceptions when a local entry already exists.
                        referenceData.MaxOrlLoss.Remove(orlReferenceKey);
                        referenceData.MinOrlLoss.Remove(orlReferenceKey);
                        referenceData.MaxOrlLoss.Add(orlReferenceKey, maxORLData);
                        referenceData.MinOrlLoss.Add(orlReferenceKey, minORLData);
                    }
                }
            }

            Exception returnedException = null;
            OLTSResult oLTSResults = null;

            _logger.Info("OLTSDevice - Calling Iolts.PerformTests");
            // Passes all four reference dictionaries; the callbacks complete tcs with the wrapped
            // results or with the IOLTS exception.
            _ioltsImplementation.PerformTests(ioltsEngine, testTypes, direction, iors, wavelengths, OPMType.Coupled,
                referenceData.Loss, referenceData.Length, referenceData.MinOrlLoss, referenceData.MaxOrlLoss,
                results =>
                {
                    oLTSResults = new OLTSResult(results);
                    _logger.Info("OLTSDevice - Iolts.PerformTests results callback");

                    if (referenceData.ReferencingMethodList.Contains(ReferencingMethod.SELF_REFERENCE))
                    {
                        // Self-referenced results have their length shifted by the value packed
                        // into the remote reply.
                        ApplyRemoteLengthReferenceToResult(ioltsEngine, oLTSResults);
                    }

                    // A negative length is clamped to zero; for example -0.4 becomes 0.
                    if (oLTSResults.LengthMeasurement.Length < 0)
                        oLTSResults.LengthMeasurement.Length = 0;

                    if ((testTypes & TestTypes.Orl) == TestTypes.Orl)
                    {
                        if ((direction == TestDirections.Bidirectional) || (direction == TestDirections.RemoteToMain))
                        {
                            tcs.TrySetResult(oLTSResults);
                            return;
                        }
                    }

                    tcs.TrySetResult(oLTSResults);
                },
                exception =>
                {
                    returnedException = exception;
                    _logger.Error("OLTSDevice - Failed to run OLTS: {0}", exception);
                    tcs.TrySetException(returnedException);
                });

            return await tcs.Task;
        }

        /// <summary>
        /// Subtracts EngineId / 10.0 from the measured length, using the reply stored in the inbox
        /// for this engine ID. The far end packs its reference length as length * 10 + engine ID,
        /// so a reply EngineId of 123 subtracts 12.3.
        /// </summary>
        private void ApplyRemoteLengthReferenceToResult(OLTSEngine engine, OLTSResult results)
        {
            var message = _messageInboxSelfRef[engine.ID];
            if (results.LengthMeasurement != null)
            {
                var refractiveIndex = message.EngineId / 10.0;
                results.LengthMeasurement.Length -= refractiveIndex;
            }
        }

        /// <summary>
        /// Sends a self-reference request to the far end and waits for the reply that
        /// HandleMessageFromRemote stores in the inbox. Throws if the send fails after retries or
        /// the reply is missing or reports an error.
        /// </summary>
        private async Task<SelfReferenceMessage> GetRemoteSelfReferenceDataSync(OLTSEngine engine)
        {
            var results = new SelfReferenceMessage();
            await Task.Run(() =>
            {
                var requestMessage = new SelfReferenceMessage
                {
                    EngineId = engine.ID,
                    ResultCode = REFERENCE_REQUEST
                };
                var message = new OLTSMessage
                {
                    TextMessage = JsonConvert.SerializeObject(requestMessage),
                    EngineID = engine.ID.ToString()
                };

                // blocker tracks only the send callbacks; the reply is awaited on the separate
                // per-engine event created next.
                var blocker = new ManualResetEventSlim(false);
                // A fresh unset event and a cleared inbox slot come before sending, so an earlier
                // reply cannot satisfy this request.
                _messageBlocksSelfReference[engine.ID] = new ManualResetEventSlim(false);
                _messageInboxSelfRef[engine.ID] = null;
                Exception sendException = null;
                var sent = false;
                var retries = 3;
                // The post-decrement gives three attempts: checks see 3, 2 and 1, and the third
                // failure logs a retry number of 0.
                while (retries-- > 0 && !sent)
                {
                    SendOLTSMessage(engine, message, () =>
                        {
                            sent = true;
                            blocker.Set();
                        },
                        error =>
                        {
                            sendException = error;
                            blocker.Set();
                        });

                    // Each attempt waits up to 10 s for either send callback; the wait ends
                    // without a result if neither fires.
                    blocker.Wait(DEFAULT_ORL_REFERENCING_TIME_OUT);

                    if (!sent || sendException != null)
                    {
                        sent = false;
                        sendException = null;
                        Logger.GetLogger().Log(
                            "Unable to send message for engine: {0} for ORL bi-directional test. Retrying # {1}",
                            engine.ID, retries);
                        // A 5 s pause after a failed attempt, then the event is reset for the next
                        // one.
                        Task.Delay(5000).Wait();
                        blocker.Reset();
                    }
                }

                if (sendException != null || !sent)
                {
                    throw new CouldNotSendMessageException("Remote reference message could not be sent");
                }

                // The wait's result is ignored; if no reply arrived, the inbox slot is still null
                // and the check below throws RemoteSelfReferenceNotFoundException.
                _messageBlocksSelfReference[engine.ID].Wait(DEFAULT_ORL_REFERENCING_TIME_OUT);
                results = _messageInboxSelfRef[engine.ID];
                ThrowExceptionIfSelfRefResultsAreInvalid(results);
            });

            return results;
        }

        /// <summary>
        /// Null and SELF_REFERENCE_NOT_FOUND both mean not found, and SELF_REFERENCE_OLD means old;
        /// every other result code is accepted.
        /// </summary>
        private static void ThrowExceptionIfSelfRefResultsAreInvalid(SelfReferenceMessage message)
        {
            if (message == null)
            {
                throw new RemoteSelfReferenceNotFoundException();
            }

            if (message.ResultCode == SELF_REFERENCE_OLD)
            {
                throw new RemoteSelfReferenceOldException();
            }

            if (message.ResultCode == SELF_REFERENCE_NOT_FOUND)
            {
                throw new RemoteSelfReferenceNotFoundException();
            }
        }

        /// <summary>
        /// Convenience form that runs loss and length tests through RunOltsTestsAsync.
        /// </summary>
        public Task<OLTSResult> RunOltsTest(int engineIndex, FiberType fiberType, TestDirections direction,
            IEnumerable<TestMethod> testMethods = null)
        {
            return RunOltsTestsAsync(engineIndex, fiberType, direction,
                TestTypes.Olts | TestTypes.Length,
                testMethods);
        }

        /// <summary>
        /// Requests both the min and max ORL references from the far end for this engine ID and
        /// waits for the replies. It returns true only when both are present with acceptable codes,
        /// otherwise it throws.
        /// </summary>
        private async Task<bool> GetRemoteOrlReferenceData(OLTSEngine engine)
        {
            await Task.Run(() =>
            {
                // Fresh event and cleared inboxes before sending, so earlier replies are never
                // used.
                _messageBlocksOrlReference[engine.ID] = new ManualResetEventSlim(false);
                _messageInboxOrlMax[engine.ID] = null;
                _messageInboxOrlMin[engine.ID] = null;
                var messageMax = GenerateOrlReferenceRequest(engine, 1);
                var messageMin = GenerateOrlReferenceRequest(engine, 0);
                // The min request goes first. Only the max reply sets the event, so the min reply
                // must already be stored when the wait ends for the check below to pass.
                if (!this.TrySendMessageToRemote(engine, messageMin).Result)
                {
                    throw new CouldNotSendMessageException("Remote reference message could not be sent");
                }

                if (!this.TrySendMessageToRemote(engine, messageMax).Result)
                {
                    throw new CouldNotSendMessageException("Remote reference message could not be sent");
                }

                // Waits up to 10 s; a timeout is only logged, and the checks that follow then find
                // a null inbox and throw.
                var success = _messageBlocksOrlReference[engine.ID].Wait(DEFAULT_ORL_REFERENCING_TIME_OUT);
                this._logger.Debug($"OltsDevice::GetRemoteOrlReferenceData after wait ORL Ref |{success}| " +
                                   $"{(_messageInboxOrlMax[engine.ID] == null ? NO_RESULT : _messageInboxOrlMax[engine.ID].ResultCode)} " +
                                   DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff"));

                ThrowExceptionIfOrlResultsAreInvalid(_messageInboxOrlMax[engine.ID]);
                ThrowExceptionIfOrlResultsAreInvalid(_messageInboxOrlMin[engine.ID]);
            });
            return true;
        }

        /// <summary>
        /// orlType 1 asks for the max reference and 0 for the min, matching MaxOrMin in the reply
        /// handler. EngineID is left unset here; SendOLTSMessage fills it on hardware.
        /// </summary>
        private static OLTSMessage GenerateOrlReferenceRequest(OLTSEngine engine, int orlType)
        {
            var requestMessage = new OrlReferenceMessage
            {
                ResultCode = REFERENCE_REQUEST,
                EngineId = engine.ID,
                MaxOrMin = orlType,
                OrlReferenceValue = new List<WavelengthIndexResultPair<int>>()
            };
            var serializedRequestMessage = JsonConvert.SerializeObject(requestMessage);
            var message = new OLTSMessage
            {
                TextMessage = serializedRequestMessage
            };
            return message;
        }

        /// <summary>
        /// Same three-attempt send loop as the self-reference path, with a 200 ms pause between
        /// attempts, but it reports failure as false instead of throwing.
        /// </summary>
        private Task<bool> TrySendMessageToRemote(OLTSEngine engine, OLTSMessage message)
        {
            return Task.Run(() =>
            {
                var blocker = new ManualResetEventSlim(false);
                var retries = 3;
                var sent = false;
                Exception sendException = null;

                while (retries-- > 0 && !sent)
                {
                    this.SendOLTSMessage(engine, message, () =>
                        {
                            sent = true;
                            blocker.Set();
                        },
                        error =>
                        {
                            sendException = error;
                            blocker.Set();
                        });

                    blocker.Wait(DEFAULT_ORL_REFERENCING_TIME_OUT);

                    if (!sent || sendException != null)
                    {
                        sent = false;
                        sendException = null;
                        Logger.GetLogger().Log(
                            "Unable to send message for engine: {0} for ORL bi-directional test. Retrying # {1}",
                            engine.ID, retries);
                        Task.Delay(200).Wait();
                        blocker.Reset();
                    }
                }

                return sent;
            });
        }

        /// <summary>
        /// A null message means unknown, ERROR_OLD_REFERENCE means old and ERROR_NO_REFERENCE means
        /// not referenced; any other code, including ERROR_UNKNOWN, is accepted.
        /// </summary>
        private static void ThrowExceptionIfOrlResultsAreInvalid(OrlReferenceMessage message)
        {
            if (message == null)
            {
                throw new RemoteOrlReferenceUnknownException();
            }

            if (message.ResultCode == ERROR_OLD_REFERENCE)
            {
                throw new RemoteOrlOldReferenceException();
            }

            if (message.ResultCode == ERROR_NO_REFERENCE)
            {
                throw new RemoteOrlNotReferencedException();
            }
        }

        /// <summary>
        /// Records every reported state change and forwards it as OnEngineConnectionChanged; this
        /// is what completes WaitForLinkStatus waiters.
        /// </summary>
        private void ListenForStateChanges()
        {
            _ioltsImplementation.SetOnStateChanged((state, oltsEngine, remoteEngine) =>
            {
                // IndexOf gives -1 for an engine not in the list, and that value is passed on to
                // listeners.
                var engineIndex = _engines.IndexOf(oltsEngine);

                _engineState[oltsEngine] = state;
                _logger.Info("OLTSDevice - IOLTS Engine {0} state changed to {1}", engineIndex, state);
                _logger.Info($"TURBO_TIMING  OLTSDevice.ListenForStateChanges delegate  state{state} |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");


                // Raised on whatever thread the IOLTS reports from; link waiters compare the index
                // and state they expect.
                OnEngineConnectionChanged?.Invoke(engineIndex, state);

                _logger.Info(
                    $"TURBO_TIMING  OLTSDevice.ListenForStateChanges  after OnEngineConnectionChanged |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

            });
        }

        /// <summary>
        /// Each incoming message is handled, and any reply is sent back to the engine whose ID
        /// matches the reply's EngineID.
        /// </summary>
        private void ListenForMessages()
        {
            _ioltsImplementation.SetOnOLTSMessageReceived((message) =>
            {
                var outMessage = HandleMessageFromRemote(message);
                // Most messages produce no reply; only reference requests from the far end do.
                if (outMessage == null) return;
                OLTSEngine engine = null;
                foreach (var engine1 in _engines)
                {
                    // int.Parse throws if EngineID is not a number.
                    if (engine1.ID == int.Parse(outMessage.EngineID))
                    {
                        engine = engine1;
                        break;
                    }
                }

                if (engine == null)
                {
                    _logger.Error("We cant repond to a over the fiber message because we cant find the correct engine object.");
                    return;
                }

                SendOLTSMessage(engine, outMessage,
                    () =>
                    {
                        Logger.GetLogger().Log("Message to remote.");
                    },
                    error =>
                    {
                        _logger.Error("Failed to send message {0}", error);
                    });
            });
        }

        /// <summary>
        /// The optional source receives true on send success and false on failure. SetResult is
        /// used, so the source passed in must not already be completed.
        /// </summary>
        public void SendCancelAutoTestMessage(OLTSEngine engine, string msg,
            TaskCompletionSource<bool> tcs = null)
        {
            SendOLTSMessage(engine, CreateCancelAutoTestMessage(msg),
                () =>
                {
                    Logger.GetLogger().Log("Successfully sent CancelAutoTestMessage.");
                    tcs?.SetResult(true);
                },
                error =>
                {
                    _logger.Error("Failed to send CancelAutoTestMessage {0}", error);
                    tcs?.SetResult(false);
                });
        }

        /// <summary>
        /// Like the cancel message, but TrySetResult leaves an already completed source untouched.
        /// </summary>
        public void SendTestEnvironmentMessage(OLTSEngine engine, TestEnvironment testEnvironment, TaskCompletionSource<bool> tcs = null)
        {
            var testEnvironmentMessage = CreateTestEnvironmentMessage(testEnvironment);
            _logger.Info($"SendTestEnvironmentMessage() Sending Message: {testEnvironmentMessage} to Engine: {engine}");

            SendOLTSMessage(engine, testEnvironmentMessage,
                () =>
                {
                    Logger.GetLogger().Log("Successfully sent TestEnvironmentMessage.");
                    tcs?.TrySetResult(true);
                },
                exception =>
                {
                    _logger.Error($"Failed to send {nameof(TestEnvironmentMessage)}: {exception}");
                    tcs?.TrySetResult(false);
                });
        }

        /// <summary>
        /// Picks the message type by searching the lowercased JSON text for marker words,
        /// deserialises it, and routes it. Fiber, test, cancel and environment messages raise
        /// events; reference requests produce a reply; reference replies fill inboxes and wake
        /// waiters.
        /// </summary>
        private OLTSMessage HandleMessageFromRemote(OLTSMessage message)
        {
            if (message?.TextMessage == null)
            {
                _logger.Info("Message from remote was null");
                return null;
            }

            MainRemoteMessage mainRemoteMessage = null;
            TestingFiberMessage testMessage = null;
            OrlReferenceMessage orlReferenceMessage = null;
            TestCompletedMessage testCompleted = null;
            CancelAutoTestMessage cancelAutoTest = null;
            SelfReferenceMessage selfRefMessage = null;
            TestEnvironmentMessage testEnvironmentMessage = null;

            // The first marker found wins, so the order of these checks sets the precedence; text
            // matching none of them is read as an ORL reference message.
            if (message.TextMessage.ToLower().Contains("engine"))
            {
                mainRemoteMessage = JsonConvert.DeserializeObject<MainRemoteMessage>(message.TextMessage);
            }
            else if (message.TextMessage.ToLower().Contains("ftest"))
            {
                testMessage = JsonConvert.DeserializeObject<TestingFiberMessage>(message.TextMessage);
            }
            else if (message.TextMessage.ToLower().Contains("tpassed"))
            {
                testCompleted = JsonConvert.DeserializeObject<TestCompletedMessage>(message.TextMessage);
            }
            else if (message.TextMessage.ToLower().Contains("cancelautomsg"))
            {
                cancelAutoTest = JsonConvert.DeserializeObject<CancelAutoTestMessage>(message.TextMessage);
            }
            else if (message.TextMessage.ToLower().Contains("sr"))
            {
                selfRefMessage = JsonConvert.DeserializeObject<SelfReferenceMessage>(message.TextMessage);
            }
            else if(message.TextMessage.ToLower().Contains("j1"))
            {
                testEnvironmentMessage = JsonConvert.DeserializeObject<TestEnvironmentMessage>(message.TextMessage);
            }
            else
            {
                orlReferenceMessage = JsonConvert.DeserializeObject<OrlReferenceMessage>(message.TextMessage);
            }

            if (mainRemoteMessage != null)
            {
                return HandleMainRemoteMessageFromRemote(mainRemoteMessage);
            }

            if (testMessage != null)
            {
                return HandleMainRemoteMessageFromRemote(testMessage);
            }

            if (testCompleted != null)
            {
                return HandleMainRemoteMessageFromRemote(testCompleted);
            }

            if (cancelAutoTest != null)
            {
                return HandleMainRemoteMessageFromRemote(cancelAutoTest);
            }

            // A self-reference message is either a request from the far end, which is answered, or
            // a reply to this device's own request.
            if (selfRefMessage != null)
            {
                if (selfRefMessage.ResultCode == REFERENCE_REQUEST)
                {
                    return HandleSelfReferencingMessageFromRemoteSafe(selfRefMessage);
                }

                // The replier packs length * 10 + engine ID into EngineId, so the remainder gives
                // the inbox slot; for example 122 goes to slot 2.
                var engineIndex = selfRefMessage.EngineId % 10;
                if (!IsInboxIndex(engineIndex, _messageInboxSelfRef))
                {
                    _logger.Error("Self reference message for unknown engine {0}", selfRefMessage.EngineId);
                    return null;
                }

                // The reply is stored before the event is set, so the waiting thread reads it
                // after waking.
                _messageInboxSelfRef[engineIndex] = selfRefMessage;
                var block = _messageBlocksSelfReference[engineIndex];
                block?.Set();

                return null;
            }

            if (testEnvironmentMessage != null)
            {
                return HandleMainRemoteMessageFromRemote(testEnvironmentMessage);
            }

            if (orlReferenceMessage != null)
            {
                // ORL requests are answered from local references; anything else is treated as a
                // reply to this device's own request.
                if (orlReferenceMessage.ResultCode == REFERENCE_REQUEST)
                {
                    return HandleOrlReferencingMessageOnRemoteFromMainSafe(orlReferenceMessage);
                }

                // Bounds-checks against the inbox length, which is four for all ORL arrays.
                if (!IsInboxIndex(orlReferenceMessage.EngineId, _messageInboxOrlMin))
                {
                    _logger.Error("ORL reference message for unknown engine {0}", orlReferenceMessage.EngineId);
                    return null;
                }

                // MaxOrMin 0 stores a min reply without waking anyone; any other value stores a
                // max reply and sets the event.
                if (orlReferenceMessage.MaxOrMin == 0)
                {
                    _messageInboxOrlMin[orlReferenceMessage.EngineId] = orlReferenceMessage;
                }
                else
                {
                    _messageInboxOrlMax[orlReferenceMessage.EngineId] = orlReferenceMessage;
                    var block = _messageBlocksOrlReference[orlReferenceMessage.EngineId];
                    block?.Set();
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// True for 0 up to the array length minus one; used to reject replies for engine IDs
        /// without a slot.
        /// </summary>
        private static bool IsInboxIndex(int index, Array inbox)
        {
            return index >= 0 && index < inbox.Length;
        }

        private OLTSMessage HandleMainRemoteMessageFromRemote(MainRemoteMessage message)
        {
            _logger.Info("Received switch fiber message for engine {0} to fiber {1} / {2}",
                message.Engine,
                message.FiberGroup,
                message.Fiber);

            // Raised only when a handler is subscribed; the message is otherwise just logged.
            OnFiberSwitchRequested?.Invoke(message.Engine, message.FiberGroup, message.Fiber);

            return null;
        }

        private OLTSMessage HandleMainRemoteMessageFromRemote(TestingFiberMessage message)
        {
            _logger.Info("Received testing fiber message for engine {0} to fiber {1} / {2}",
                message.Engine,
                message.FiberGroup,
                message.Fiber);

            // This event is invoked only when a handler is subscribed, like the others.
            OnTestFiberRequested?.Invoke(message.Engine, message.FiberGroup, message.Fiber);

            return null;
        }

        private OLTSMessage HandleMainRemoteMessageFromRemote(TestCompletedMessage message)
        {
            _logger.Info("Received test completed message for engine {0} ", message?.Engine);

            // A null message is logged with a null engine and then ignored.
            if (message == null) return null;

            OnTestCompletedRequested?.Invoke(this, new TestCompletedEventArgs(message.Engine, message.DidPass));

            return null;
        }

        private OLTSMessage HandleMainRemoteMessageFromRemote(TestEnvironmentMessage message)
        {
            _logger.Info("Received test completed message for Serial Number and OperatorId {0} ", message.SerialNumber);


            // The message is turned into a TestEnvironment before being raised.
            OnTestEnvironmentReceived?.Invoke(Models.TestEnvironment.FromMessage(message));

            return null;
        }

        private OLTSMessage HandleMainRemoteMessageFromRemote(CancelAutoTestMessage message)
        {
            _logger.Info("QRT Received CancelAutoTestMessage with message {0} ", message.InternalMessage);

            // A cancel message with no subscriber is only logged.
            if (OnCancelAutoTestRequested != null)
            {
                OnCancelAutoTestRequested(message.InternalMessage);

                return null;
            }

            return null;
        }

        /// <summary>
        /// Any exception while building the reply, such as an engine ID matching no engine, becomes
        /// an ERROR_UNKNOWN reply instead of escaping the message handler.
        /// </summary>
        private OLTSMessage HandleOrlReferencingMessageOnRemoteFromMainSafe(OrlReferenceMessage message)
        {
            try
            {
                return HandleOrlReferencingMessageFromRemote(message);
            }
            catch (Exception)
            {
                return GenerateOltsErrorMessageForOrlRequest(ERROR_UNKNOWN, message.EngineId);
            }
        }

        /// <summary>
        /// Builds an ORL reference reply from the first stored reference for the engine that has
        /// ORL data, sending only main-to-remote values.
        /// </summary>
        private OLTSMessage HandleOrlReferencingMessageFromRemote(OrlReferenceMessage message)
        {
            var engineId = message.EngineId;
            // Returns null for an unknown ID; engine.Port on the next line then throws, which the
            // Safe wrapper turns into an ERROR_UNKNOWN reply.
            var engine = GetEngineForEngineId(engineId);
            var referenceData = GetReferenceData(GeminiEngineUtility.GetEngineIndex(engine.Port));

            // No stored references at all, or none with ORL data below, gives an
            // ERROR_NO_REFERENCE reply.
            if (referenceData == null)
            {
                return GenerateOltsErrorMessageForOrlRequest(ERROR_NO_REFERENCE, message.EngineId);
            }

            OltsReferenceData oltsReferenceData = null;
            foreach (var data in referenceData)
            {
                if ((data.EngineIndex == GeminiEngineUtility.GetEngineIndex(engine.Port)) && data.HasORL())
                {
                    oltsReferenceData = data;
                    break;
                }
            }

            if (oltsReferenceData == null)
            {
                return GenerateOltsErrorMessageForOrlRequest(ERROR_NO_REFERENCE, message.EngineId);
            }

            var orlReferenceValue = new List<WavelengthIndexResultPair<int>>();
            // MaxOrMin 1 returns max references; any other value returns min references.
            if (message.MaxOrMin == 1)
            {
                foreach (var maxORLLoss in oltsReferenceData.GetMaxORLLosses())
                {
                    if (maxORLLoss.TestDirection == TestDirections.MainToRemote)
                    {
                        // Values are rounded to two decimals and sent as absolute hundredths;
                        // -45.25 goes out as 4525, which the requester turns back into -45.25.
                        orlReferenceValue.Add(new WavelengthIndexResultPair<int>
                        {
                            Result = Math.Abs((int) (Math.Round(maxORLLoss.MaxOrlReference, 2) * 100)),
                            Wavelength = (byte) WavelengthToIndexMap.GetIndexForWavelength((int) maxORLLoss.Wavelength)
                        });
                    }
                }
            }
            else
            {
                foreach (var minORLLoss in oltsReferenceData.GetMinORLLosses())
                {
                    if (minORLLoss.TestDirection == TestDirections.MainToRemote)
                    {
                        orlReferenceValue.Add(new WavelengthIndexResultPair<int>
                        {
                            Result = Math.Abs((int) (Math.Round(minORLLoss.MinOrlReference, 2) * 100)),
                            Wavelength = (byte) WavelengthToIndexMap.GetIndexForWavelength((int) minORLLoss.Wavelength)
                        });
                    }
                }
            }

            // The reply echoes the request's engine ID and MaxOrMin, so the requester can route it
            // to the right inbox.
            var replyMessage = new OrlReferenceMessage
            {
                OrlReferenceValue = orlReferenceValue,
                EngineId = message.EngineId,
                MaxOrMin = message.MaxOrMin
            };
            var textMessage = JsonConvert.SerializeObject(replyMessage);
            return new OLTSMessage
            {
                TextMessage = textMessage,
                EngineID = $"{message.EngineId}"
            };
        }

        private OLTSMessage HandleSelfReferencingMessageFromRemoteSafe(SelfReferenceMessage message)
        {
            try
            {
                return HandleSelfReferencingMessageFromRemote(message);
            }
            catch (Exception)
            {
                return GenerateOltsErrorMessageForSelfReferenceRequest(ERROR_UNKNOWN, message.EngineId);
            }
        }

        /// <summary>
        /// Builds a self-reference reply from the first stored reference for this engine that has
        /// self-reference data, sending loss values for every direction except remote-to-main.
        /// </summary>
        private OLTSMessage HandleSelfReferencingMessageFromRemote(SelfReferenceMessage message)
        {
            var engineId = message.EngineId;
            var engine = GetEngineForEngineId(engineId);
            var referenceData = GetReferenceData(GeminiEngineUtility.GetEngineIndex(engine.Port));
            if (referenceData == null)
            {
                return GenerateOltsErrorMessageForSelfReferenceRequest(SELF_REFERENCE_NOT_FOUND, message.EngineId);
            }

            OltsReferenceData oltsReferenceData = null;
            foreach (var data in referenceData)
            {
                if ((data.EngineIndex == GeminiEngineUtility.GetEngineIndex(engine.Port)) &&
                    data.HasDataForReferencingMethod(ReferencingMethod.SELF_REFERENCE))
                {
                    oltsReferenceData = data;
                    break;
                }
            }

            if (oltsReferenceData == null)
            {
                return GenerateOltsErrorMessageForSelfReferenceRequest(SELF_REFERENCE_NOT_FOUND, message.EngineId);
            }

            var selfRefReferenceValue = new List<WavelengthIndexResultPair<float>>();

            var wavelengths = oltsReferenceData.GetLosses();

            foreach (var wavelength in wavelengths)
            {
                // Only remote-to-main entries are left out; every other direction is sent to the
                // far end.
                if (wavelength.TestDirection != TestDirections.RemoteToMain)
                {
                    selfRefReferenceValue.Add(new WavelengthIndexResultPair<float>
                    {
                        Wavelength = (byte) WavelengthToIndexMap.GetIndexForWavelength((int) wavelength.Wavelength),
                        Result = (float) wavelength.PowerMeasurement
                    });
                }
            }

            var replyMessage = new SelfReferenceMessage
            {
                SelfReferenceData = selfRefReferenceValue,
                ResultCode = RESULTS_SUCCESS,
                EngineId = ((int) oltsReferenceData.GetLength().Length * 10) + message.EngineId
            };

            var textMessage = JsonConvert.SerializeObject(replyMessage);

            return new OLTSMessage
            {
                TextMessage = textMessage,
                EngineID = $"{message.EngineId}"
            };
        }

        /// <summary>
        /// Linear search by ID; returns null when no engine has that ID.
        /// </summary>
        private OLTSEngine GetEngineForEngineId(int engineId)
        {
            foreach (var engine in _engines)
            {
                if (engine.ID == engineId) return engine;
            }

            return null;
        }

        /// <summary>
        /// Error reply for an ORL request: only the result code and the engine ID are set.
        /// </summary>
        private static OLTSMessage GenerateOltsErrorMessageForOrlRequest(int errorCode, int engineId)
        {
            var replyMessage = new ReferenceOrlMessage
            {
                OrlResults = null,
                ResultCode = errorCode,
                EngineId = engineId
            };
            var textMessage = JsonConvert.SerializeObject(replyMessage);
            var message = new OLTSMessage
            {
                TextMessage = textMessage,
                EngineID = $"{engineId}"
            };
            return message;
        }

        /// <summary>
        /// Error reply for a self-reference request, with no reference values and the given result
        /// code.
        /// </summary>
        private static OLTSMessage GenerateOltsErrorMessageForSelfReferenceRequest(int errorCode, int engineId)
        {
            var replyMessage = new SelfReferenceMessage
            {
                SelfReferenceData = null,
                ResultCode = errorCode,
                EngineId = engineId
            };
            var textMessage = JsonConvert.SerializeObject(replyMessage);
            var message = new OLTSMessage
            {
                TextMessage = textMessage,
                EngineID = $"{engineId}"
            };

            return message;
        }

        public Task EnableMainMode()
        {
            return EnableMainOrRemote(true);
        }

        public Task EnableRemoteMode()
        {
            return EnableMainOrRemote(false);
        }

        public Task SetOltsMode(Dictionary<int, GeminiModes> modes)
        {
            return SetOltsMode(modes, new List<int>());
        }

        /// <summary>
        /// Converts the index-keyed modes to EngineModes, records them in Modes, and asks the IOLTS
        /// to apply them; the task completes when the IOLTS confirms or faults on its error.
        /// </summary>
        public Task SetOltsMode(Dictionary<int, GeminiModes> modes, List<int> linkDelays)
        {
            _logger.Info("OLTSDevice - Setting OLTS Mode");

            var tcs = new TaskCompletionSource<List<EngineModes>>();
            var engineModes = new List<EngineModes>();

            // Indexes _engines before the empty check, so an unknown engine index throws here
            // rather than faulting the task.
            foreach (var engine in modes.Keys)
            {
                engineModes.Add(new EngineModes(_engines[engine], modes[engine]));
            }

            // An empty mode set faults the returned task with ArgumentException and does not
            // change Modes.
            if (modes.Count == 0)
            {
                _logger.Info("OLTSDevice - Setting OLTS Mode - No engines specified");
                tcs.TrySetException(new ArgumentException("No engines specified", nameof(modes)));

                return tcs.Task;
            }

            // A null delay list is replaced by an empty one before it reaches the IOLTS.
            if (linkDelays == null)
            {
                linkDelays = new List<int>();
            }

            Modes = modes;

            _logger.Info($"TURBO_TIMING  OLTSDevice.SetOltsMode  before SetMode() |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");


            _ioltsImplementation.SetMode(engineModes, linkDelays,
                () =>
                {
                    tcs.TrySetResult(engineModes);
                },
                exception =>
                {
                    _logger.Error("OLTSDevice - Failed to set OLTS mode: {0}", exception.Message);
                    tcs.TrySetException(exception);
                });

            _logger.Info($"TURBO_TIMING  OLTSDevice.SetOltsMode  after SetMode() |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

            return tcs.Task;
        }

        /// <summary>
        /// Completes when the engine reaches Linked; it does not fault and has no timeout.
        /// </summary>
        public Task<bool> WaitForLink(int engine)
        {
            return WaitForLinkStatus(engine, OLTSStates.Linked);
        }

        /// <summary>
        /// Completes when the engine returns to Searching.
        /// </summary>
        public Task<bool> WaitForUnlink(int engine)
        {
            return WaitForLinkStatus(engine, OLTSStates.Searching);
        }

        /// <summary>
        /// Sends a fiber test request to the far end; send failure resolves the task with false
        /// rather than faulting it.
        /// </summary>
        public Task<bool> RequestRemoteTestFiber(int engineIndex, string fiberGroup, long fiber)
        {
            _logger.Info("OLTSDevice.RequestRemoteTestFiber() - sending fiber test message for fiber {0} on engine {1}",
                fiber,
                engineIndex);

            var tcs = new TaskCompletionSource<bool>();

            SendOLTSMessage(_engines[engineIndex], CreateTestingFiberMessage(engineIndex, fiberGroup, fiber),
                () =>
                {
                    _logger.Info("OLTSDevice.RequestRemoteTestFiber() - Fiber test message for fiber {0} sent on engine {1}", fiber, engineIndex);
                    tcs.TrySetResult(true);
                }, 
                exception =>
                {
                    tcs.TrySetResult(false);
                    _logger.Error("OLTSDevice.RequestRemoteTestFiber() - Failed to send Fiber test message for fiber {0} sent on engine {1} - {2}", fiber, engineIndex, exception.Message);
                });

            return tcs.Task;
        }

        /// <summary>
        /// Sends a fiber switch request; the task resolves true on send success and false on
        /// failure.
        /// </summary>
        public Task<bool> RequestRemoteSwitchToFiber(int engineIndex, string fiberGroup, long fiber)
        {
            _logger.Info("OLTSDevice.RequestRemoteSwitchToFiber() - sending fiber switch message for fiber {0} on engine {1}",
                fiber,
                engineIndex);
            var tcs = new TaskCompletionSource<bool>();

            SendOLTSMessage(_engines[engineIndex], CreateFiberSwitchMessage(engineIndex,fiberGroup, fiber),
                () =>
                {
                    _logger.Info("OLTSDevice.RequestRemoteSwitchToFiber() - Fiber switch message for fiber {0} successfully sent on engine {1}", fiber, engineIndex);
                    tcs.TrySetResult(true);
                }, 
                exception =>
                {
                    tcs.TrySetResult(false);
                    _logger.Error("OLTSDevice.RequestRemoteSwitchToFiber() - Failed to send Fiber switch message for fiber {0} sent on engine {1} - {2}", fiber, engineIndex, exception.Message);
                });
            return tcs.Task;
        }

        /// <summary>
        /// Sends a test result to the far end; the task resolves true on send success and false on
        /// failure.
        /// </summary>
        public Task<bool> RequestRemoteTestCompleted(int engineIndex, bool didTestPass)
        {
            _logger.Info("OLTSDevice.RequestRemoteTestCompleted() - Sending test completed message on engine {0}", engineIndex);
            var tcs = new TaskCompletionSource<bool>();

            SendOLTSMessage(_engines[engineIndex], CreateTestCompletedMessage(engineIndex, didTestPass),
                () =>
                {
                    _logger.Info("OLTSDevice.RequestRemoteTestCompleted() - Test completed message sent on engine {0}", engineIndex);
                    tcs.TrySetResult(true);
                },
                exception =>
                {
                    tcs.TrySetResult(false);
                    _logger.Error("OLTSDevice.RequestRemoteTestCompleted() - Failed to send Test completed message sent on engine {0} - {1}", engineIndex, exception.Message);
                });

            return tcs.Task;
        }

        /// <summary>
        /// Unsubscribes every stored link waiter. Their tasks stay incomplete and their dictionary
        /// entries remain.
        /// </summary>
        public void CancelEventCallbacks()
        {
            foreach (var waitForLinkCallback in _waitForLinkCallbacks.Values)
            {
                if (waitForLinkCallback != null)
                    OnEngineConnectionChanged -= waitForLinkCallback;
            }

            _logger.Info("OLTSDevice.CancelEventCallbacks() - EventCallbacks has been unlinked from listener");
        }

        /// <summary>
        /// On hardware, stamps the engine ID onto the message and hands it to the IOLTS. In
        /// emulation without simulated messaging, success is reported on a background thread; in
        /// emulation with simulated messaging neither callback is invoked.
        /// </summary>
        public void SendOLTSMessage(OLTSEngine engine, OLTSMessage message, OnMessageSent callback,
            OnErrorListener exceptionCallback)
        {
            if (!_emulationMode)
            {
                // The outgoing EngineID is always overwritten with the engine's ID, whatever the
                // message builder set.
                message.EngineID = $"{engine.ID}";
                _ioltsImplementation.SendOLTSMessage(engine, message, callback, exceptionCallback);
                return;
            }

            if (!GeminiEnvironment.SimulateMessaging)
            {
                RunBackground(() => { callback(); });
                return;
            }
        }

        /// <summary>
        /// Serialises a fiber switch request; EngineID is filled later by SendOLTSMessage.
        /// </summary>
        private static OLTSMessage CreateFiberSwitchMessage(int engine, string fiberGroup, long fiber)
        {
            var tMessage = new MainRemoteMessage(engine, fiberGroup, fiber);
            var serializedMessage = JsonConvert.SerializeObject(tMessage);
            var message = new OLTSMessage
            {
                TextMessage = serializedMessage
            };
            return message;
        }

        private static OLTSMessage CreateTestingFiberMessage(int engine, string fiberGroup, long fiber)
        {
            var tMessage = new TestingFiberMessage(engine, fiberGroup, fiber);
            var serializedMessage = JsonConvert.SerializeObject(tMessage);
            var message = new OLTSMessage
            {
                TextMessage = serializedMessage
            };
            return message;
        }

        private static OLTSMessage CreateTestCompletedMessage(int engine, bool didTestPass)
        {
            return new OLTSMessage(JsonConvert.SerializeObject(new TestCompletedMessage(engine, didTestPass)));
        }

        private static OLTSMessage CreateCancelAutoTestMessage(string msg)
        {
            var tMessage = new CancelAutoTestMessage(msg);
            var serializedMessage = JsonConvert.SerializeObject(tMessage);
            var message = new OLTSMessage
            {
                TextMessage = serializedMessage
            };
            return message;
        }

        private static OLTSMessage CreateTestEnvironmentMessage(TestEnvironment testEnvironment)        
            => new OLTSMessage(JsonConvert.SerializeObject(new TestEnvironmentMessage(testEnvironment)));
        

        /// <summary>
        /// Runs the action on the thread pool and logs any exception it throws instead of letting
        /// it escape.
        /// </summary>
        private void RunBackground(Action action)
        {
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    _logger.Error(e.ToString());
                }
            });
        }

        /// <summary>
        /// Sets the main or remote role through the IOLTS; the task resolves with the requested
        /// flag on success or faults with the IOLTS exception.
        /// </summary>
        private Task EnableMainOrRemote(bool main)
        {
            var tcs = new TaskCompletionSource<bool>();

            _logger.Info("OLTSDevice - Enabling {0} Mode", main ? "Main" : "Remote");
            _ioltsImplementation.SetIsMainOrRemote(main,
                () =>
                {
                    tcs.TrySetResult(main);
                    _logger.Info("OLTSDevice.cs - Set Main: {0}", main);
                },
                exception =>
                {
                    _logger.Error("OLTSDevice - Failed to set {0} mode - {1} ", main ? "Main" : "Remote",
                        exception.Message);
                    tcs.TrySetException(exception);
                });
            return tcs.Task;
        }

        /// <summary>
        /// Resolves at once if the engine is already in the desired state; otherwise it registers a
        /// listener that resolves it on the first matching change for this engine index.
        /// Registering replaces any earlier waiter for the same engine, leaving that waiter's task
        /// incomplete.
        /// </summary>
        public Task<bool> WaitForLinkStatus(int engine, OLTSStates desired)
        {
            var tcs = new TaskCompletionSource<bool>();

            _logger.Info($"TURBO_TIMING  OLTSDevice.WaitForLinkStatus desired {desired} |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

            lock (_lock)
            {
                // The check and the registration happen under one lock, so two waiters cannot both
                // miss the state and register over each other.
                if (GetStatus(engine) == desired)
                {
                    _logger.Info("OLTSDevice.WaitForLinkStatus() - eng {0} already at {1}", engine, desired);
                    tcs.TrySetResult(true);
                }
                else
                {
                    _logger.Info("OLTSDevice.WaitForLinkStatus() - eng {0} waiting for {1}", engine, desired);

                    StartListeningForStateChange(engine, (changedEngine, state) =>
                    {
                        // Changes for other engines or other states are ignored; the listener
                        // stays subscribed until the desired state arrives.
                        if ((engine != changedEngine) || (state != desired)) return;
                        StopListeningForStateChange(engine);
                        _logger.Info("OLTSDevice.WaitForLinkStatus() - eng {0} now at {1}", engine, desired);
                        tcs.TrySetResult(true);
                    });

                    _logger.Info($"TURBO_TIMING  OLTSDevice.WaitForLinkStatus after change |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

                }
            }

            return tcs.Task;
        }

        /// <summary>
        /// Removes the stored listener for this engine from the event; the dictionary entry itself
        /// is kept.
        /// </summary>
        private void StopListeningForStateChange(int engine)
        {
            if (_waitForLinkCallbacks.ContainsKey(engine) && (_waitForLinkCallbacks[engine] != null))
                OnEngineConnectionChanged -= _waitForLinkCallbacks[engine];
        }

        private void StartListeningForStateChange(int engine, EngineConnectionListener listener)
        {
            // Unsubscribing first keeps at most one waiter per engine attached to the event.
            StopListeningForStateChange(engine);

            _waitForLinkCallbacks[engine] = listener;
            OnEngineConnectionChanged += listener;
        }

        /// <summary>
        /// Acts only in emulation mode without simulated messaging. It fires Linked or Searching
        /// for the engine through the emulated IOLTS; the implementation must be EmulatedOLTS or
        /// the cast throws.
        /// </summary>
        public void EmulateStateChange(bool connected, int engine)
        {
            if (!GeminiEnvironment.EmulationMode || GeminiEnvironment.SimulateMessaging)
            {
                return;
            }

            var olTSEngine = _engines[engine];
            ((EmulatedOLTS) _ioltsImplementation).FireOnStateChanged(
                connected ? OLTSStates.Linked : OLTSStates.Searching, olTSEngine, null);
        }

        private void InitMessageSimulator()
        {
        }

        private void PollForSimulatorStateChange(int engine)
        {
        }

        private void PollForSimulatorMessageReceived(int engine)
        {
        }

        /// <summary>
        /// Removes the stored references for one engine index from ReferenceStore.
        /// </summary>
        public void ClearReferenceData(int engineIndex)
        {
            ReferenceStore.ClearReferenceData(engineIndex);
        }

        public IList<OltsReferenceData> GetReferenceData(int engineIndex)
        {
            return ReferenceStore.GetReferenceData(engineIndex);
        }

        /// <summary>
        /// Stores a reference for an engine index through ReferenceStore.
        /// </summary>
        public void SetReferenceData(OltsReferenceData reference, int engineIndex)
        {
            ReferenceStore.SetReferenceData(reference, engineIndex);
        }

        /// <summary>
        /// Used by the three-jumper and modified one-jumper step-three paths to merge new
        /// measurements into the engine's stored references.
        /// </summary>
        public void MergeOrSetReferenceData(OltsReferenceData reference, int engineIndex)
        {
            ReferenceStore.MergeOrSetReferenceData(reference, engineIndex);
        }

        public bool HasReferenceData(int engineIndex)
        {
            return this.ReferenceStore.HasReferenceData(engineIndex);
        }

        /// <summary>
        /// Asks ReferenceStore whether the engine has references for one particular test method.
        /// </summary>
        public bool HasReferenceData(int engineIndex, TestMethod testMethod)
        {
            return this.ReferenceStore.HasReferenceData(engineIndex, testMethod);
        }

        /// <summary>
        /// Clears all stored references; clearArchive is passed through to ReferenceStore.
        /// </summary>
        public void ClearReferences(bool clearArchive)
        {
            this.ReferenceStore.ClearReferences(clearArchive);
        }
    }
}
