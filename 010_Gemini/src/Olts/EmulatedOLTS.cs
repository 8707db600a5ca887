/*
 * Emulates an optical loss test set in memory: it offers four fixed engines, each supporting 1310
 * and 1550, and answers reference and test requests with random values drawn between the constant
 * bounds instead of reading hardware. The reference methods check their arguments, fill
 * dictionaries keyed by GeminiReferenceUtility keys, and hand them back about two seconds later
 * from a task continuation. PerformTests runs synchronously. It looks up those references by the
 * same keys and, when RequireReferences is false, measures any missing sets itself and waits for
 * them. The one-jumper reference takes three calls, and step three reads the entries that steps
 * one and two write. State shared across calls is the engine list, the wavelength map, the
 * main/remote flag, one Random and two listeners, and GetFactory hands out one shared instance.
 */
using Foundation.Utils.Tasking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gemini.Olts
{
    /// <summary>
    /// Most members finish on the calling thread. The loss, length and ORL reference methods other
    /// than MeasureZeroReference return before their callback fires. Each instance owns its own
    /// engines, wavelength map and Random, so instances made with the public constructor share
    /// nothing with the GetFactory instance.
    /// </summary>
    public class EmulatedOLTS : IOLTS, IEngineActivator, IOltsTesting
    {
        /// <summary>
        /// Each Min/Max pair below bounds one uniform draw made through GetRandomDouble. For
        /// example, a loss reference falls in [-3.1, -2.9), and a loss reading in a test falls in
        /// [0.5, 1.75) before its reference is added.
        /// </summary>
        public const double MinLossReference = -3.1;
        public const double MaxLossReference = -2.9;
        public const double MinLossMeasurement = 0.5;
        public const double MaxLossMeasurement = 1.75;
        public const double MinLengthReference = 1.0;
        public const double MaxLengthReference = 2.0;
        public const double MinLengthMeasurement = 148.0;
        public const double MaxLengthMeasurement = 152.0;
        /// <summary>
        /// Here the Min constant is the higher of the two values. GetRandomDouble works with either
        /// order: r * (-55 - -50) + -50 spans (-55, -50], so r = 0.4 gives -52.
        /// </summary>
        public const double MinOrlMinReference = -50.0;
        public const double MaxOrlMinReference = -55.0;
        /// <summary>
        /// The max ORL reference is drawn from [-24.8, -24.6). This range lies well above the min
        /// ORL reference range.
        /// </summary>
        public const double MinOrlMaxReference = -24.8;
        public const double MaxOrlMaxReference = -24.6;
        public const double MinOrlMeasurement = -50.0;
        public const double MaxOrlMeasurement = -24.8;

        /// <summary>
        /// Set by SetOnStateChanged and invoked only by FireOnStateChanged.
        /// </summary>
        private OnStateChangedListener _stateChangedListener;
        /// <summary>
        /// Set by SetOnOLTSMessageReceived. SendOLTSMessage and FireOnOLTSMessageReceived both
        /// deliver messages to it.
        /// </summary>
        private OnOLTSMessageReceived _oltsMessageReceived;
        /// <summary>
        /// Starts true, is changed only by SetIsMainOrRemote, and is reported by GetIsMainOrRemote.
        /// </summary>
        private bool _isMain;
        /// <summary>
        /// The one generator behind every random power and length value of this instance.
        /// </summary>
        private Random _random;
        /// <summary>
        /// Handed out by GetEngines. SetEnginesList swaps it without touching _wavelengths.
        /// </summary>
        private List<OLTSEngine> _engines;
        /// <summary>
        /// Every wavelength check indexes this map with the caller's engine. An engine missing from
        /// the map makes that lookup throw KeyNotFoundException before any data is built.
        /// </summary>
        private Dictionary<OLTSEngine, IList<int>> _wavelengths;
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first calls to GetFactory
        /// still build exactly one instance.
        /// </summary>
        private static readonly Lazy<EmulatedOLTS> _singleton = new Lazy<EmulatedOLTS>(() => new EmulatedOLTS());

        /// <summary>
        /// When true, PerformTests throws if a reference dictionary it needs is null. When false,
        /// it measures the missing references itself and blocks until they arrive.
        /// </summary>
        public bool RequireReferences = true;

        public EmulatedOLTS()
        {
            _isMain = true;
            // The four engines have fixed indices and ports. Only the two outer engines get an
            // explicit ModeType; the two centre engines keep the default value.
            _engines = new List<OLTSEngine>()
            {
                new OLTSEngine(0) { Port = PhysicalPorts.Left, ModeType = EngineModeType.MULTIMODE },
                new OLTSEngine(1) { Port = PhysicalPorts.Right, ModeType = EngineModeType.SINGLEMODE },
                new OLTSEngine(2) { Port = PhysicalPorts.LeftCenter },
                new OLTSEngine(3) { Port = PhysicalPorts.RightCenter }
            };
            // The keys are the same instances held in _engines, so engines obtained from
            // GetEngines resolve here. Each engine gets its own list, so changing one engine's
            // list leaves the others intact.
            _wavelengths = new Dictionary<OLTSEngine, IList<int>>();
            _wavelengths.Add(_engines[0], new List<int>() { 1310, 1550 });
            _wavelengths.Add(_engines[1], new List<int>() { 1310, 1550 });
            _wavelengths.Add(_engines[2], new List<int>() { 1310, 1550 });
            _wavelengths.Add(_engines[3], new List<int>() { 1310, 1550 });
            _random = new Random();
        }

        /// <summary>
        /// return a singleton of EmulatedOLTS for automagical use.
        /// </summary>
        /// <returns></returns>
        public static EmulatedOLTS GetFactory()
        {
            // Value builds the instance on first access, and every later call returns that same
            // instance.
            return _singleton.Value;
        }

        public Task SetIsMainOrRemoteAsync(bool isMain, CancellationTokenSource cancelSource)
        {
            // Only the callback form, SetIsMainOrRemote, changes the role here; this async form
            // always throws NotSupportedException.
            throw new NotSupportedException();
        }

        public void GetEngines(OnEnginesReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            // The callback receives the _engines list itself, not a copy, so a caller that edits
            // it edits this emulator's engines. useCache has no effect.
            callback(_engines);
        }

        public void CleanSlate(OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            // Completes at once on the calling thread. A null listener throws
            // NullReferenceException here.
            listener();
        }

        public void SetMode(List<EngineModes> modes, List<int> linkDelays, OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            // Modes and delays are not stored. Completion is signalled at once on the calling
            // thread.
            listener();
        }
        public void SetMode(List<EngineModes> modes, OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            // Forwards with an empty delay list, which the overload above does not read.
            this.SetMode(modes, new List<int>(), listener, exceptionCallback);
        }

        public void GetDebugInfo(OLTSEngine engine, OnDebugInfoReceived callback, OnErrorListener exceptionCallback)
        {
            // The failure goes to exceptionCallback rather than being thrown, and callback is
            // never invoked. A null exceptionCallback throws NullReferenceException.
            exceptionCallback(new NotImplementedException());
        }

        public void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to get wavelengths.");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            // Passes the engine's own stored list together with the engine. An engine missing from
            // the map throws KeyNotFoundException here, after the null checks.
            callback(_wavelengths[engine], engine);
        }

        public void GetIsMainOrRemote(OnIsMainOrRemoteReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            // Reports the flag set at construction or by the last SetIsMainOrRemote call.
            callback(_isMain);
        }

        public void GetDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            // The identity fields are fixed, and only the timestamp changes between calls because
            // DateTime.Now is read each time.
            callback(new DeviceInformation("0.0.1", "0.0.0.1", "EMU1234", DateTime.Now, "Emulator", "0.0.0.1", "UNKNOWN", "UNKNOWN"));
        }

        public void PerformSingleSidedOrlTest(OLTSEngine engine, IList<double> iors, IList<int> wavelengths, OnTestDataReceived<IList<object>> callback, OnErrorListener exceptionCallback)
        {
            // Performs no argument checks and no delay. It builds one ORLTestData per requested
            // wavelength and delivers the list synchronously. A null wavelengths list throws when
            // the foreach starts.
            var isOrlMin = new List<object>();
            foreach (var wl in wavelengths)
            {
                ORLTestData result = new ORLTestData();

                result.Wavelength = wl;
                isOrlMin.Add(result);

                // The max reference falls in [-24.8, -24.6), and the min reference falls in (-55,
                // -50] from the reversed pair above.
                result.MaxOrlReference = GetRandomDouble(MinOrlMaxReference, MaxOrlMaxReference);
                result.MinOrlReference = GetRandomDouble(MinOrlMinReference, MaxOrlMinReference);
            }

            callback(isOrlMin);
        }

        public void MeasureOltsOneJumperReferenceStepOne(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OnReferencesReceived<PowerTestData> onLossRefReceived, OnErrorListener exceptionCallback)
        {
            // Step one of the one-jumper reference. It draws one open-air reading per wavelength
            // and returns it in a new dictionary. Every entry is labelled RemoteToMain, whatever
            // testDirections holds.
            if (engine == null)
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            if (onLossRefReceived == null)
                throw new ArgumentNullException("onLossRefReceived", "onLossRefReceived must not be null.");
            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");

            // All wavelengths are checked before anything is drawn, so one unsupported value
            // throws with nothing produced.
            foreach (var wl in wavelengths)
            {
                if (!_wavelengths[engine].Contains(wl))
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wl));
            }

            var lossReferences = new Dictionary<string, PowerTestData>();

            foreach (var wl in wavelengths)
            {
                double power = GetPowerMeasurement(MinLossReference, MaxLossReference);
                PowerTestData result = new PowerTestData();
                result.PowerMeasurement = power;
                result.OpmType = OPMType.OpenAir;
                result.TestDirection = TestDirections.RemoteToMain;
                result.Wavelength = wl;

                // A wavelength listed twice yields the same key. The ContainsKey branch then keeps
                // the later draw instead of letting Add throw.
                var key = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.OpenAir, TestDirections.RemoteToMain, wl);
                if (lossReferences.ContainsKey(key))
                {
                    lossReferences[key] = result;
                }
                else
                {
                    lossReferences.Add(key, result);
                }
            }
            // The method returns right away, and the callback runs in a continuation about two
            // seconds later. Callers must not expect data when this call returns, and an exception
            // thrown inside the callback stays in the discarded continuation task.
            Task.Delay(2000).ContinueWith(t =>
            {
                onLossRefReceived(lossReferences);
            });
        }

        public void MeasureOltsOneJumperReferenceStepTwo(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, Dictionary<string, PowerTestData> stepTwoLossResults, OnReferencesReceived<PowerTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // Step two writes into the caller's dictionary rather than a new one. For each
            // wavelength it adds or replaces a coupled MainToRemote entry and a coupled
            // RemoteToMain entry, then hands back that same dictionary. Any step-one entries
            // already placed in it therefore survive.
            if (engine == null)
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            if (stepTwoLossResults == null)
                throw new ArgumentNullException("stepTwoLossResults", "stepTwoLossResults must not be null.");
            if (onRefsReceived == null)
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");
            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");

            foreach (var wl in wavelengths)
            {
                if (!_wavelengths[engine].Contains(wl))
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wl));
            }

            for (var i = 0; i < wavelengths.Count; i++)
            {
                var wl = wavelengths[i];

                // Both directions get independent draws from the loss reference range, and each
                // entry is timestamped when it is built.
                double measure = GetPowerMeasurement(MinLossReference, MaxLossReference);
                var result1 = new PowerTestData()
                {
                    PowerMeasurement = measure,
                    OpmType = OPMType.Coupled,
                    TestDirection = TestDirections.MainToRemote,
                    Wavelength = wl,
                    TimeStamp = DateTime.Now
                }; //PowerTestData
                var key1 = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.MainToRemote, wl);
                // Replacing an existing key means that re-running step two on the same dictionary
                // overwrites the earlier coupled readings.
                if (stepTwoLossResults.ContainsKey(key1))
                {
                    stepTwoLossResults[key1] = result1;
                }
                else
                {
                    stepTwoLossResults.Add(key1, result1);
                }

                measure = GetPowerMeasurement(MinLossReference, MaxLossReference);
                var result2 = new PowerTestData()
               {
                   PowerMeasurement = measure,
                   OpmType = OPMType.Coupled,
                   TestDirection = TestDirections.RemoteToMain,
                   Wavelength = wl,
                   TimeStamp = DateTime.Now
               }; //PowerTestData
                var key2 = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.RemoteToMain, wl);
                if (stepTwoLossResults.ContainsKey(key2))
                {
                    stepTwoLossResults[key2] = result2;
                }
                else
                {
                    stepTwoLossResults.Add(key2, result2);
                }
            }

            // Delivery is delayed the same way as in step one. The dictionary is already complete
            // when the method returns, because it was filled synchronously.
            Task.Delay(2000).ContinueWith(t =>
            {
                onRefsReceived(stepTwoLossResults);
            });
        }

        public void MeasureOltsOneJumperReferenceStepThree(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, Dictionary<string, PowerTestData> stepThreeLossResults, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // Step three needs stepThreeLossResults to hold three keys per wavelength: coupled
            // MainToRemote and coupled RemoteToMain as step two writes them, and open-air
            // RemoteToMain as step one writes it. A missing key makes the dictionary indexer throw
            // KeyNotFoundException.
            if (engine == null)
                throw new ArgumentNullException("engine");
            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths");
            if (stepThreeLossResults == null)
                throw new ArgumentNullException("stepThreeLossResults");
            if (onRefsReceived == null)
                throw new ArgumentNullException("onRefsReceived");
            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");

            foreach (var wl in wavelengths)
            {
                if (!_wavelengths[engine].Contains(wl))
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wl));
            }

            var lossReferences = new Dictionary<string, PowerTestData>();

            // Ends as the index of the largest wavelength, and ties keep the earlier index. For
            // {1550, 1310} it stays 0.
            int maxIndex = 0;
            for (var i = 0; i < wavelengths.Count; i++)
            {
                var wl = wavelengths[i];
                if (wl > wavelengths[maxIndex])
                {
                    maxIndex = i;
                }

                var keyRemaining1 = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.MainToRemote, wl);
                // This copies the step-two MainToRemote entry. It uses Add, so a wavelength listed
                // twice throws ArgumentException on its second pass.
                lossReferences.Add(keyRemaining1, stepThreeLossResults[keyRemaining1]);

                // A fresh open-air draw, which is not stored itself and serves only as the base of
                // the corrected value below.
                double power = GetPowerMeasurement(MinLossReference, MaxLossReference);
                PowerTestData result = new PowerTestData();
                result.PowerMeasurement = power;
                result.OpmType = OPMType.OpenAir;
                result.TestDirection = TestDirections.MainToRemote;
                result.Wavelength = wl;

                var keyRemaining2 = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.OpenAir, TestDirections.RemoteToMain, wl);
                var sum1 = stepThreeLossResults[keyRemaining2];
                var keySum2 = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.RemoteToMain, wl);
                var sum2 = stepThreeLossResults[keySum2];
                // The fresh draw is shifted by the gap between the stored open-air and coupled
                // RemoteToMain readings. For example, -3.0 - (-2.95 - -3.05) = -3.0 - 0.1 = -3.1.
                var finalMeasurementNumber = result.PowerMeasurement - (sum1.PowerMeasurement - sum2.PowerMeasurement);

                PowerTestData finalMeasurement = new PowerTestData();
                finalMeasurement.PowerMeasurement = finalMeasurementNumber;
                finalMeasurement.OpmType = OPMType.Coupled;
                finalMeasurement.TestDirection = TestDirections.RemoteToMain;
                finalMeasurement.Wavelength = wl;

                // This is the same key as keySum2. The corrected value goes into the new
                // dictionary, and the caller's coupled RemoteToMain entry is left unchanged.
                var keyResult = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.RemoteToMain, wl);
                if (lossReferences.ContainsKey(keyResult))
                {
                    lossReferences[keyResult] = finalMeasurement;
                }
                else
                {
                    lossReferences.Add(keyResult, finalMeasurement);
                }
            }
            var lengthReferences = new Dictionary<string, LengthTestData>();

            // One length reference per engine, drawn from [1.0, 2.0) and tied to the largest
            // wavelength. wavelengths must be non-empty and iors must have an entry at maxIndex,
            // or the indexing below throws.
            double lengthReference = GetLengthMeasurement(MinLengthReference, MaxLengthReference);
            var lengthResult = new LengthTestData();
            lengthResult.Wavelength = wavelengths[maxIndex];
            lengthResult.MeasuredLength = lengthReference;
            lengthResult.LengthReference = 0;
            lengthResult.Ior = iors[maxIndex];
            lengthResult.OpmType = OPMType.OpenAir;

            var lengthKey = GeminiReferenceUtility.MakeLengthRefKey(engine);
            if (lengthReferences.ContainsKey(lengthKey))
            {
                lengthReferences[lengthKey] = lengthResult;
            }
            else
            {
                lengthReferences.Add(lengthKey, lengthResult);
            }
            // Both dictionaries are delivered together after the usual delay of about two seconds.
            Task.Delay(2000).ContinueWith(t =>
            {
                onRefsReceived(lossReferences, lengthReferences);
            });
        }

        public void MeasureOltsTwoJumperReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // Two-jumper references go straight to the shared routine with selfReference left
            // false.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback);
        }

        public void MeasureOltsSelfReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // Self references use the same routine with the selfReference flag set.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback, true);
        }

        public void MeasureOltsThreeJumperReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
            OPMType opmType, double calCordLength, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // Wraps the callback so that, inside the delayed continuation, calCordLength is
            // subtracted from every length reference before forwarding. A reference of 1.6 with a
            // 0.5 cord becomes 1.1. The LengthTestData objects are changed in place.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, opmType, delegate(Dictionary<string, PowerTestData> powerTestData, Dictionary<string, LengthTestData> lengthTestData)
            {
                foreach (var td in lengthTestData)
                {
                    td.Value.MeasuredLength -= calCordLength;
                }
                onRefsReceived(powerTestData, lengthTestData);
            }, exceptionCallback);
        }

        public void MeasureOrlMinReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            OnTestDataReceived<IList<object>> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // The min ORL reference is drawn from (-55, -50]; see MeasureOrlReference.
            MeasureOrlReference(engine, testDirections, iors, wavelengths, opmType, true, onRefsReceived, exceptionCallback);
        }

        public void MeasureOrlMaxReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            OnTestDataReceived<IList<object>> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // The max ORL reference is drawn from [-24.8, -24.6); see MeasureOrlReference.
            MeasureOrlReference(engine, testDirections, iors, wavelengths, opmType, false, onRefsReceived, exceptionCallback);

        }

        public void MeasureOltsReference2or3Jumper(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback, bool selfReference = false)
        {
            // Builds loss references only for the directions testDirections selects. The caller's
            // opmType goes into both the data and the key, so PerformTests finds them only when
            // called with the same opmType.
            if (engine == null)
            {
                throw new ArgumentNullException("engine");
            }

            if (wavelengths == null)
            {
                throw new ArgumentNullException("wavelengths");
            }

            if (onRefsReceived == null)
            {
                throw new ArgumentNullException("onRefsReceived");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback");
            }

            // As in the one-jumper steps, every wavelength is checked against the engine's list
            // before any value is drawn.
            foreach (var wl in wavelengths)
            {
                if (!_wavelengths[engine].Contains(wl))
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wl));
            }

            var lossReferences = new Dictionary<string, PowerTestData>();
            var lengthReferences = new Dictionary<string, LengthTestData>();

            // Tracks the index of the largest wavelength for the length reference below. For
            // {1310, 1550} it ends as 1.
            int maxIndex = 0;
            for (var i = 0; i < wavelengths.Count; i++)
            {
                var wl = wavelengths[i];
                if (wl > wavelengths[maxIndex])
                {
                    maxIndex = i;
                }
                // Bidirectional adds two entries per wavelength. For {1310, 1550} that gives four
                // loss references in all.
                if ((testDirections == TestDirections.Bidirectional) || (testDirections == TestDirections.MainToRemote))
                {
                    double measure = GetPowerMeasurement(MinLossReference, MaxLossReference);
                    var result1 = new PowerTestData()
                    {
                        PowerMeasurement = measure,
                        OpmType = opmType,
                        TestDirection = TestDirections.MainToRemote,
                        Wavelength = wl
                    };
                    var key1 = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.MainToRemote, wl);
                    if (lossReferences.ContainsKey(key1))
                    {
                        lossReferences[key1] = result1;
                    }
                    else
                    {
                        lossReferences.Add(key1, result1);
                    }
                }

                if ((testDirections == TestDirections.Bidirectional) || (testDirections == TestDirections.RemoteToMain))
                {
                    double measure = GetPowerMeasurement(MinLossReference, MaxLossReference);
                    var result2 = new PowerTestData()
                    {
                        PowerMeasurement = measure,
                        OpmType = opmType,
                        TestDirection = TestDirections.RemoteToMain,
                        Wavelength = wl
                    };
                    var key2 = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.RemoteToMain, wl);
                    if (lossReferences.ContainsKey(key2))
                    {
                        lossReferences[key2] = result2;
                    }
                    else
                    {
                        lossReferences.Add(key2, result2);
                    }
                }
            }

            // Exactly one length reference is made per call, whatever the direction. It is drawn
            // from [1.0, 2.0) and carries iors at the largest wavelength's index.
            double lengthReference = GetLengthMeasurement(MinLengthReference, MaxLengthReference);
            var lengthResult = new LengthTestData();
            lengthResult.Wavelength = wavelengths[maxIndex];
            lengthResult.MeasuredLength = lengthReference;
            lengthResult.LengthReference = 0;
            lengthResult.Ior = iors[maxIndex];
            lengthResult.OpmType = OPMType.OpenAir;

            var lengthKey = GeminiReferenceUtility.MakeLengthRefKey(engine);
            if (lengthReferences.ContainsKey(lengthKey))
            {
                lengthReferences[lengthKey] = lengthResult;
            }
            else
            {
                lengthReferences.Add(lengthKey, lengthResult);
            }
            // Both dictionaries arrive together in the continuation about two seconds later.
            Task.Delay(2000).ContinueWith(t =>
            {
                onRefsReceived(lossReferences, lengthReferences);
            });
        }

        public void MeasureOrlReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            bool isOrlMinRef, OnTestDataReceived<IList<object>> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // Works on a copy from here on, so the caller's list is not read again.
            wavelengths = wavelengths.ToList();
            if (engine == null)
            {
                throw new ArgumentNullException("engine");
            }

            if (wavelengths == null)
            {
                throw new ArgumentNullException("wavelengths");
            }

            if (onRefsReceived == null)
            {
                throw new ArgumentNullException("onRefsReceived");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback");
            }

            // The output is a flat list rather than a keyed dictionary. Every entry is labelled
            // Coupled, whatever opmType holds. Wavelengths are not checked against the engine
            // here.
            var minOrMaxOrlOutputData = new List<Object>();

            foreach (var wl in wavelengths)
            {
                if ((testDirections == TestDirections.Bidirectional) || (testDirections == TestDirections.MainToRemote))
                {
                    // The min reference falls in (-55, -50], since the literal -50 equals
                    // MinOrlMinReference. The max reference falls in [-24.8, -24.6).
                    var opm = isOrlMinRef ? GetPowerMeasurement(-50, MaxOrlMinReference) : GetPowerMeasurement(MinOrlMaxReference, MaxOrlMaxReference);

                    var result1 = ORLTestData.BuildAsReferenceContainer(isOrlMinRef, opm, wl, OPMType.Coupled, TestDirections.MainToRemote, DateTime.Now); //ORLTestData
                    minOrMaxOrlOutputData.Add(result1);
                }

                if ((testDirections == TestDirections.Bidirectional) || (testDirections == TestDirections.RemoteToMain))
                {
                    var opm = isOrlMinRef ? GetPowerMeasurement(-50, MaxOrlMinReference) : GetPowerMeasurement(MinOrlMaxReference, MaxOrlMaxReference);

                    var result2 = ORLTestData.BuildAsReferenceContainer(isOrlMinRef, opm, wl, OPMType.Coupled, TestDirections.RemoteToMain, DateTime.Now);
                    minOrMaxOrlOutputData.Add(result2);
                }
            }
            // The list is delivered after about two seconds, like the loss references.
            Task.Delay(2000).ContinueWith(t =>
            {
                onRefsReceived(minOrMaxOrlOutputData);
            });
        }

        public void MeasureOpmReference(OLTSEngine engine, IList<int> wavelengths, OPMType opmType, OnReferencesReceived<PowerTestData> callback, OnErrorListener exceptionCallback)
        {
            // OPM references are not emulated; every call throws NotSupportedException.
            throw new NotSupportedException();
        }

        public Task<IList<object>> PerformTestsAsync(OLTSEngine engine, TestTypes tests, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences,
            Dictionary<string, ORLTestData> minOrlReferences, Dictionary<string, ORLTestData> maxOrlReferences, CancellationTokenSource source)
        {
            // Only the callback form, PerformTests, runs tests here.
            throw new NotSupportedException();
        }

        public void PerformTests(OLTSEngine engine, TestTypes tests, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences,
            Dictionary<string, ORLTestData> minOrlReferences, Dictionary<string, ORLTestData> maxOrlReferences,
            OnTestDataReceived<IList<object>> callback, OnErrorListener exceptionCallback)
        {
            // PerformTests runs in order: argument checks, loss and length references, ORL
            // references, per-wavelength results, one length result, then a pause before the
            // callback. All of it blocks the calling thread.
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            }

            if (wavelengths == null)
            {
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            foreach (var wl in wavelengths)
            {
                if (!_wavelengths[engine].Contains(wl))
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wl));
            }

            // Either the Olts flag or the Length flag demands both dictionaries. For example,
            // tests = Length alone still throws on a null lossReferences when RequireReferences is
            // true.
            if (((tests & TestTypes.Olts) == TestTypes.Olts) || ((tests & TestTypes.Length) == TestTypes.Length))
            {
                if ((lossReferences == null) && (RequireReferences))
                {
                    // A missing reference is reported as NullReferenceException here, not as
                    // ArgumentNullException.
                    throw new NullReferenceException("lossReferences cannot be null when taking an OLTS test.");
                }

                if ((lengthReferences == null) && (RequireReferences))
                {
                    throw new NullReferenceException("lengthReferences cannot be null when taking a Length test.");
                }

                if (!RequireReferences)
                {
                    // The fallback measures bidirectional references over all of the engine's
                    // wavelengths with an index of 1.47 for each. It passes the caller's opmType
                    // so the keys match the lookups below. Both dictionaries are replaced even if
                    // only one was null.
                    if (lossReferences == null || lengthReferences == null)
                    {
                        // The event bridges the delayed continuation back to this synchronous
                        // method. The delegate assigns the captured parameters, so the code below
                        // sees the measured dictionaries.
                        var refsDone = new ManualResetEventSlim();
                        MeasureOltsReference2or3Jumper(engine, TestDirections.Bidirectional, new List<double>() { 1.47, 1.47 }, _wavelengths[engine], opmType,
                            delegate(Dictionary<string, PowerTestData> lossRefs, Dictionary<string, LengthTestData> lengthRefs)
                        {
                            lossReferences = lossRefs;
                            lengthReferences = lengthRefs;
                            refsDone.Set();
                        }, exceptionCallback);
                        // Blocks for about two seconds until the continuation has delivered the
                        // references.
                        refsDone.Wait();
                    }
                }

                // Last guard before the result loops read these dictionaries.
                if (lossReferences == null)
                {
                    throw new InvalidReferenceException("Loss references passed are not valid.");
                }

                if (lengthReferences == null)
                {
                    throw new InvalidReferenceException("Length references passed are not valid.");
                }
            }

            if ((tests & TestTypes.Orl) == TestTypes.Orl)
            {
                if ((minOrlReferences == null) && (RequireReferences))
                {
                    throw new NullReferenceException("minOrlReferences cannot be null when taking an ORL test.");
                }

                if ((maxOrlReferences == null) && (RequireReferences))
                {
                    throw new NullReferenceException("maxOrlReferences cannot be null when taking an ORL test.");
                }

                // With RequireReferences off, each missing ORL reference set is requested and
                // awaited. A given set is kept.
                ManualResetEventSlim minOrlDone = null;
                ManualResetEventSlim maxOrlDone = null;
                // The ORL fallback uses the caller's directions and wavelengths with a Coupled OPM
                // type. GeminiResultsParser turns the returned list into the keyed dictionary the
                // lookups below need.
                if (!RequireReferences && minOrlReferences == null)
                {
                    minOrlDone = new ManualResetEventSlim();
                    MeasureOrlReference(engine, testDirections, iors, wavelengths, OPMType.Coupled, true,
                        (refs) => { minOrlReferences = GeminiResultsParser.MakeORLDataDictionary(engine, refs); minOrlDone.Set(); }, exceptionCallback);
                }

                if (!RequireReferences && maxOrlReferences == null)
                {
                    maxOrlDone = new ManualResetEventSlim();
                    MeasureOrlReference(engine, testDirections, iors, wavelengths, OPMType.Coupled, false,
                        (refs) => { maxOrlReferences = GeminiResultsParser.MakeORLDataDictionary(engine, refs); maxOrlDone.Set(); }, exceptionCallback);
                }

                // Both measurements start before either wait, so their delays overlap and the
                // total pause is about two seconds, not four.
                if (minOrlDone != null)
                {
                    minOrlDone.Wait();
                }

                if (maxOrlDone != null)
                {
                    maxOrlDone.Wait();
                }
            }

            var results = new List<object>();

            // Ends as the index of the largest requested wavelength, because the comparison is >.
            // For {1310, 1550} it is 1, so the length result uses 1550 and iors[1].
            int minWavelengthIndex = 0;
            for (var i = 0; i < wavelengths.Count; i++)
            {
                var wl = wavelengths[i];
                if (wl > wavelengths[minWavelengthIndex])
                {
                    minWavelengthIndex = i;
                }

                if ((tests & TestTypes.Olts) == TestTypes.Olts)
                {
                    if ((testDirections == TestDirections.Bidirectional) || (testDirections == TestDirections.MainToRemote))
                    {
                        // The loss falls in [0.5, 1.75), and the reported power adds the
                        // reference. With loss 1.0 and reference -3.0, the power is -2.0. A
                        // missing key throws ReferenceNotFoundException and ends the run with no
                        // callback.
                        var loss = GetPowerMeasurement(MinLossMeasurement, MaxLossMeasurement);
                        var lossRefKey = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.MainToRemote, wl);
                        if (!lossReferences.ContainsKey(lossRefKey))
                        {
                            throw new ReferenceNotFoundException(string.Format("Loss Reference not found for key: {0}", lossRefKey));
                        }
                        var lossRef = lossReferences[lossRefKey];

                        var result1 = new LossTestData()
                        {
                            PowerMeasurement = loss + lossRef.PowerMeasurement,
                            Reference = lossRef.PowerMeasurement,
                            LossMeasurement = loss,
                            TestDirection = TestDirections.MainToRemote,
                            Wavelength = wl,
                            OpmType = opmType
                        };

                        results.Add(result1);
                    }

                    if ((testDirections == TestDirections.RemoteToMain) || (testDirections == TestDirections.Bidirectional))
                    {
                        // Same as above for the RemoteToMain reference, looked up under the
                        // caller's opmType.
                        var loss = GetPowerMeasurement(MinLossMeasurement, MaxLossMeasurement);
                        var lossRefKey = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.RemoteToMain, wl);
                        if (!lossReferences.ContainsKey(lossRefKey))
                        {
                            throw new ReferenceNotFoundException(string.Format("Loss Reference not found for key: {0}", lossRefKey));
                        }
                        var lossRef = lossReferences[lossRefKey];

                        var result2 = new LossTestData()
                        {
                            PowerMeasurement = loss + lossRef.PowerMeasurement,
                            Reference = lossRef.PowerMeasurement,
                            LossMeasurement = loss,
                            TestDirection = TestDirections.RemoteToMain,
                            Wavelength = wl,
                            OpmType = opmType
                        };

                        results.Add(result2);
                    }
                }

                if ((tests & TestTypes.Orl) == TestTypes.Orl)
                {
                    // ORL results come only from this MainToRemote branch. Bidirectional gives one
                    // ORL entry per wavelength, and RemoteToMain alone gives none.
                    if ((testDirections == TestDirections.Bidirectional) || (testDirections == TestDirections.MainToRemote))
                    {
                        // The raw ORL reading falls in [-50, -24.8).
                        double orl = GetPowerMeasurement(-50, MinOrlMaxReference);
                        // One key is looked up in both reference sets, and each set must contain
                        // it or ReferenceNotFoundException is thrown.
                        var orlRefKey = GeminiReferenceUtility.MakeOrlRefKey(engine, TestDirections.MainToRemote, wl);
                        if (!minOrlReferences.ContainsKey(orlRefKey))
                        {
                            throw new ReferenceNotFoundException(string.Format("Min ORL Reference not found for key: {0}", orlRefKey));
                        }
                        var minRef = minOrlReferences[orlRefKey];
                        if (!maxOrlReferences.ContainsKey(orlRefKey))
                        {
                            throw new ReferenceNotFoundException(string.Format("Max ORL Reference not found for key: {0}", orlRefKey));
                        }
                        var maxRef = maxOrlReferences[orlRefKey];

                        // NormalizedReturnLoss comes from Convert.CalculateOrl, fed the raw
                        // reading and both reference values stored alongside it.
                        var result1 = new ORLTestData()
                        {
                            MinOrlReference = minRef.MinOrlReference,
                            MaxOrlReference = maxRef.MaxOrlReference,
                            OrlPowerMeasurement = orl,
                            NormalizedReturnLoss = Convert.CalculateOrl(orl, minRef.MinOrlReference, maxRef.MaxOrlReference),
                            TestDirection = TestDirections.MainToRemote,
                            Wavelength = wl
                        };

                        results.Add(result1);
                    }
                }
            }

            if ((tests & TestTypes.Length) == TestTypes.Length)
            {
                // One length result per run, built after the loop, measured in [148, 152) and
                // compared against the reference's MeasuredLength. For example, 150.3 is reported
                // against 1.4. It needs a non-empty wavelengths list and iors at that index.
                var lengthMeasurement = GetLengthMeasurement(MinLengthMeasurement, MaxLengthMeasurement);
                var lengthKey = GeminiReferenceUtility.MakeLengthRefKey(engine);
                if (!lengthReferences.ContainsKey(lengthKey))
                {
                    throw new ReferenceNotFoundException(string.Format("Length Reference not found for key: {0}", lengthKey));
                }
                var lengthReference = lengthReferences[lengthKey];
                var result = new LengthTestData()
                {
                    MeasuredLength = lengthMeasurement,
                    LengthReference = lengthReference.MeasuredLength,
                    Ior = iors[minWavelengthIndex],
                    Wavelength = wavelengths[minWavelengthIndex]
                };
                results.Add(result);
            }
            
            // The callback runs on the calling thread once the helper returns.
            TaskHelpers.SynchronousDelay(TimeSpan.FromSeconds(2.0));
            callback(results);
        }

        public void SendOLTSMessage(OLTSEngine engine, OLTSMessage message, OnMessageSent callback, OnErrorListener exceptionCallback)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine cannot be null");
            }

            if (message == null)
            {
                throw new ArgumentNullException("message", "message is null");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback cannot be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback cannot be null.");
            }

            // Works as a loopback: the message goes to the registered listener, then the sent
            // callback fires. With no listener registered, neither runs and no error is reported.
            if (_oltsMessageReceived != null)
            {
                _oltsMessageReceived(message);
                callback();
            }
        }

        public void SetIsMainOrRemote(bool isMain, OnMessageSent callback, OnErrorListener exceptionCallback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback cannot be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback cannot be null.");
            }

            // The new role is stored before the callback runs, so a GetIsMainOrRemote call inside
            // the callback already sees it.
            _isMain = isMain;
            callback();
        }

        public void SetOnStateChanged(OnStateChangedListener callback)
        {
            // Replaces any earlier listener. Passing null clears it, after which
            // FireOnStateChanged throws.
            _stateChangedListener = callback;
        }

        public void SetOnOLTSMessageReceived(OnOLTSMessageReceived callback)
        {
            // Replaces any earlier listener. Passing null silences SendOLTSMessage and makes
            // FireOnOLTSMessageReceived throw.
            _oltsMessageReceived = callback;
        }

        public void FireOnOLTSMessageReceived(OLTSMessage messageToFire)
        {
            // Needs a registered listener; with none set, this call throws NullReferenceException.
            _oltsMessageReceived(messageToFire);
        }

        public void FireOnStateChanged(OLTSStates state, OLTSEngine engine, OLTSEngine remoteEngine)
        {
            // Needs a registered listener; with none set, this call throws NullReferenceException.
            _stateChangedListener(state, engine, remoteEngine);
        }

        public void SetEnginesList(List<OLTSEngine> engines)
        {
            // GetEngines returns the new list from now on. Wavelength checks still use
            // _wavelengths, so new engines also need entries there through SetWavelengthList.
            _engines = engines;
        }

        public void SetWavelengthList(Dictionary<OLTSEngine, IList<int>> wavelengths)
        {
            // Replaces the map used by every wavelength check and by GetWavelengths and the
            // PerformTests fallback.
            _wavelengths = wavelengths;
        }

        public double GetPowerMeasurement(double min, double max)
        {
            // Power draws use the same shared generator and formula as length draws.
            return GetRandomDouble(min, max);
        }

        public double GetLengthMeasurement(double min, double max)
        {
            return GetRandomDouble(min, max);
        }

        public double GetRandomDouble(double min, double max)
        {
            // Maps NextDouble's [0, 1) onto [min, max) when min < max. With min 148, max 152 and r
            // 0.25, the result is 149.0.
            return _random.NextDouble() * (max - min) + min;
        }

        public void ActivateEngines(List<OLTSEngine> engines, List<int> linkDelays, bool cleanFirst, GeminiModes mode, OnActivated successCallback, OnErrorListener exceptionCallback)
        {
            // Reports success at once on the calling thread, and the arguments are not read.
            successCallback();
        }

        public void MeasureZeroReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // Builds the same layout as the shared reference routine, but every power and the
            // length are 0. The callback runs synchronously before this method returns, unlike the
            // other reference methods.
            if (engine == null)
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            if (onRefsReceived == null)
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");
            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");

            foreach (var wl in wavelengths)
            {
                if (!_wavelengths[engine].Contains(wl))
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wl));
            }

            var lossReferences = new Dictionary<string, PowerTestData>();

            int maxIndex = 0;
            for (var i = 0; i < wavelengths.Count; i++)
            {
                var wl = wavelengths[i];
                if (wl > wavelengths[maxIndex])
                {
                    maxIndex = i;
                }
                if ((testDirections == TestDirections.Bidirectional) || (testDirections == TestDirections.MainToRemote))
                {
                    double measure = 0;
                    PowerTestData result1 = new PowerTestData()
                    {
                        PowerMeasurement = measure,
                        OpmType = opmType,
                        TestDirection = TestDirections.MainToRemote,
                        Wavelength = wl
                    };

                    var key1 = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.MainToRemote, wl);
                    if (lossReferences.ContainsKey(key1))
                    {
                        lossReferences[key1] = result1;
                    }
                    else
                    {
                        lossReferences.Add(key1, result1);
                    }
                }

                if ((testDirections == TestDirections.Bidirectional) || (testDirections == TestDirections.RemoteToMain))
                {
                    double measure = 0;
                    var result2 = new PowerTestData()
                    {
                        PowerMeasurement = measure,
                        OpmType = opmType,
                        TestDirection = TestDirections.RemoteToMain,
                        Wavelength = wl
                    };
                    var key2 = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.RemoteToMain, wl);
                    if (lossReferences.ContainsKey(key2))
                    {
                        lossReferences[key2] = result2;
                    }
                    else
                    {
                        lossReferences.Add(key2, result2);
                    }
                }
            }

            var lengthReferences = new Dictionary<string, LengthTestData>();

            // The length reference here uses 0 for both measured length and reference, keeps the
            // largest wavelength and its iors entry, and is keyed per engine.
            var lengthResult = new LengthTestData();
            lengthResult.Wavelength = wavelengths[maxIndex];
            lengthResult.MeasuredLength = 0;
            lengthResult.LengthReference = 0;
            lengthResult.Ior = iors[maxIndex];
            lengthResult.OpmType = OPMType.OpenAir;
            var lengthKey = GeminiReferenceUtility.MakeLengthRefKey(engine);
            lengthReferences.Add(lengthKey, lengthResult);

            onRefsReceived(lossReferences, lengthReferences);
        }

        public Task SetLinkDelayAsync(int length, IList<OLTSEngine> engines, IList<int> linkDelays, CancellationToken cancellationToken)
        {
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();

            // If the token is already cancelled, Register runs TrySetCanceled at once, the later
            // TrySetResult returns false, and the task ends cancelled. Otherwise SetLinkDelay
            // completes the task before the registration is disposed.
            using (cancellationToken.Register(() => tcs.TrySetCanceled()))
            {
                this.SetLinkDelay(length, engines, linkDelays, () => tcs.TrySetResult(null), (ex) => tcs.TrySetException(ex));
            }

            return tcs.Task;
        }

        public void SetLinkDelay(int length, IList<OLTSEngine> engines, IList<int> linkDelays, OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            // A null listener is tolerated here, unlike in CleanSlate. The length, engines and
            // delays are not stored.
            if (listener != null)
            {
                listener();
            }
        }
    }
}
