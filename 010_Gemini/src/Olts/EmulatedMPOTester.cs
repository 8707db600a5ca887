/*
 * Emulates an MPO optical loss test set with no hardware: reference and test values are drawn at
 * random from fixed ranges and handed back through callbacks. The reference methods fill
 * dictionaries keyed by GeminiReferenceUtility key builders, and PerformTests looks up those same
 * keys per channel, wavelength and direction to build loss, ORL and length results. When
 * RequireReferences is false, PerformTests first generates its own references synchronously; when
 * that generation succeeds, they replace whatever was passed in. Results are then delivered from a
 * background task, which shares _isRunning and _runId with CancelOngoingTest under _lock so that a
 * cancelled or superseded run stops at its next check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gemini.Olts
{
    /// <summary>
    /// Every call except PerformTests completes synchronously on the caller's thread. PerformTests
    /// does its validation and reference setup first and then hands channel generation to a
    /// thread-pool task.
    /// </summary>
    public class EmulatedMPOTester : IEmulatedMPO
    {
        /// <summary>
        /// Power range for generated loss references. GetRandomDouble scales Random.NextDouble, so
        /// each value falls in [min, max).
        /// </summary>
        private const double MinLossReference = -10.0;
        private const double MaxLossReference = -9.0;

        /// <summary>
        /// The test range lies wholly below the reference range, so reference minus measurement is
        /// always positive. A reference in [-10, -9) and a measurement in [-20, -10.1) give a loss
        /// greater than 0.1 and less than 11.
        /// </summary>
        private const double MinLossMeasurement = -20.0;
        private const double MaxLossMeasurement = -10.1;

        /// <summary>
        /// Length range used for the per-channel references. Test lengths are drawn from the 50 to
        /// 150 range below, and each one is paired with its channel's reference length.
        /// </summary>
        private const double MinLengthReference = 1.0;
        private const double MaxLengthReference = 2.0;

        private const double MinLengthMeasurement = 50.0;
        private const double MaxLengthMeasurement = 150.00;

        /// <summary>
        /// Here the first bound is larger than the second, and GetRandomDouble still returns values
        /// between them. For example, NextDouble 0.2 gives -50 + 0.2 × (-5) = -51, so the results
        /// lie in (-55, -50].
        /// </summary>
        private const double MinOrlMinReference = -50.0;
        private const double MaxOrlMinReference = -55.0;

        /// <summary>
        /// Narrow range near -24.7 used when isOrlMinRef is false.
        /// </summary>
        private const double MinOrlMaxReference = -24.8;
        private const double MaxOrlMaxReference = -24.6;

        /// <summary>
        /// ORL test power spans from the min-reference bound (-50) up to the lower max-reference
        /// bound (-24.8).
        /// </summary>
        private const double MinOrlMeasurement = -50.0;
        private const double MaxOrlMeasurement = -24.8;

        /// <summary>
        /// Read at each PerformTests call. When true, a null reference dictionary for a requested
        /// test throws NullReferenceException before anything runs. When false, PerformTests
        /// generates the references itself.
        /// </summary>
        public bool RequireReferences = false;   //default

        /// <summary>
        /// The two engines created in the constructor. GetEngines hands out this same list
        /// instance.
        /// </summary>
        private readonly List<OLTSEngine> _engines;
        /// <summary>
        /// Guards claiming and clearing a run across PerformTests, its background task and
        /// CancelOngoingTest.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Written only by SetIsMainOrRemote and read back by GetIsMainOrRemote. It starts out
        /// false.
        /// </summary>
        private bool _isMain;

        /// <summary>
        /// Supported wavelengths per engine. Each method that takes wavelengths rejects any value
        /// missing from its engine's list, and an engine that is not a key makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<OLTSEngine, IList<int>> _wavelengths;

        /// <summary>
        /// One Random instance serves every generator, including the one the background task uses.
        /// </summary>
        private readonly Random _random;

        /// <summary>
        /// Set when PerformTests claims a run. It is cleared by CancelOngoingTest or when that
        /// run's task exits; while it is true, another PerformTests throws
        /// InvalidHardwareStateException.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Incremented once per started run. Each task keeps its own copy so it can tell whether it
        /// still owns the current run.
        /// </summary>
        private int _runId;

        /// <summary>
        /// Turns false as soon as CancelOngoingTest runs, possibly before the task has noticed and
        /// stopped.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        /// Builds engines 0 and 1, each supporting 1310 and 1550. The dictionary keys are these
        /// same instances, so lookups work with the engine objects handed out by GetEngines.
        /// </summary>
        public EmulatedMPOTester()
        {
            _engines = new List<OLTSEngine>();
            _engines.Add(new OLTSEngine(0));
            _engines.Add(new OLTSEngine(1));

            _wavelengths = new Dictionary<OLTSEngine, IList<int>>();
            _wavelengths.Add(_engines[0], new List<int> { 1310, 1550 });
            _wavelengths.Add(_engines[1], new List<int> { 1310, 1550 });

            _random = new Random();
        }

        /// <summary>
        /// Validates both callbacks, then passes the fixed engine list to callback on the caller's
        /// thread.
        /// </summary>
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

            callback.Invoke(_engines);
        }

        /// <summary>
        /// Checks both arguments and signals completion at once. No emulator state is reset.
        /// </summary>
        public void CleanSlate(OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener", "listener must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }
            listener.Invoke();
        }

        /// <summary>
        /// Accepts any non-null mode list, including an empty one, without storing it, and
        /// completes immediately.
        /// </summary>
        public void SetMode(List<EngineModes> modes, OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            if (modes == null)
            {
                throw new ArgumentNullException("modes", "modes must not be null.");
            }

            if (listener == null)
            {
                throw new ArgumentNullException("listener", "listener must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }
            listener.Invoke();
        }

        /// <summary>
        /// Reports a fixed DeviceInformation stamped with DateTime.Now, synchronously.
        /// </summary>
        public void GetSwitchDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            callback.Invoke(new DeviceInformation("0.0.1", "0.0.0.1", "EMU1234", DateTime.Now, "SwitchEmulator", "0.0.0.1", "UNKNOWN", "UNKNOWN"));
        }

        /// <summary>
        /// Same as the switch information except for the model string.
        /// </summary>
        public void GetModuleDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            callback.Invoke(new DeviceInformation("0.0.1", "0.0.0.1", "EMU1234", DateTime.Now, "MPOEmulator", "0.0.0.1", "UNKNOWN", "UNKNOWN"));
        }

        /// <summary>
        /// Reports the role last stored by SetIsMainOrRemote, or false if it was never set.
        /// </summary>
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

            callback.Invoke(_isMain);
        }

        /// <summary>
        /// The role is stored before callback runs, so a GetIsMainOrRemote issued from inside the
        /// callback already sees the new value.
        /// </summary>
        public void SetIsMainOrRemote(bool isMain, OnMessageSent callback, OnErrorListener exceptionCallback)
        {
            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            _isMain = isMain;
            callback.Invoke();
        }

        /// <summary>
        /// Passes the stored list instance itself together with the engine.
        /// </summary>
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
            callback.Invoke(_wavelengths[engine], engine);
        }
        /// <summary>
        /// The two-jumper and three-jumper methods produce identical emulated references, because
        /// both delegate to the shared generator.
        /// </summary>
        public void MeasureOltsTwoJumperReference(OLTSEngine engine, MPOPolarity polarity, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
            MeasureOltsReference2or3Jumper(engine,polarity,testDirections,iors,wavelengths,opmType,onRefsReceived,exceptionCallback);
        }

        public void MeasureOltsThreeJumperReference(OLTSEngine engine, MPOPolarity polarity, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
            MeasureOltsReference2or3Jumper(engine, polarity, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback);
        }

        /// <summary>
        /// Argument errors throw synchronously. Failures during generation, such as an empty
        /// wavelength list, null iors, iors with no entry at the longest wavelength's index, or an
        /// exception from onRefsReceived itself, are caught and passed to exceptionCallback; in
        /// those cases no references are delivered.
        /// </summary>
        void MeasureOltsReference2or3Jumper(OLTSEngine engine, MPOPolarity polarity, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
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

            // This check sits before the try, so an unsupported wavelength throws
            // ArgumentOutOfRangeException to the caller instead of reaching exceptionCallback.
            foreach (var wavelength in wavelengths)
            {
                if (!_wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            try
            {
                var lossReferences = new Dictionary<string, PowerTestData>();
                var lengthReferences = new Dictionary<string, LengthTestData>();


                // Generates one set per fiber, from 1 to FIBERSINMPO. The channel number is part
                // of every key, so channels never collide.
                for (var channelNumber = 1; channelNumber <= MpoHelperUtility.FIBERSINMPO; channelNumber++)
                {
                    // Tracks the index of the longest wavelength during the same loop, and ties
                    // keep the earlier index. For example, {1550, 1310} stays at index 0, so the
                    // length reference uses 1550 and iors[0].
                    var maxWavelengthIndex=0;
                    for (int indx = 0; indx < wavelengths.Count; indx++)
                    {
                        var wavelength = wavelengths[indx];
                        if (wavelength > wavelengths[maxWavelengthIndex])
                        {
                            maxWavelengthIndex = indx;
                        }
                        // Bidirectional yields two loss entries per wavelength, one per direction.
                        // A single direction yields one.
                        if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.MainToRemote)
                        {
                            var powerMeasurement = GetPowerMeasurement(MinLossReference, MaxLossReference);
                            var lossMeasurement = new PowerTestData()
                            {
                                PowerMeasurement = powerMeasurement,
                                OpmType = opmType,
                                TestDirection = TestDirections.MainToRemote,
                                Wavelength = wavelength
                            };

                            // This key must match the one PerformChannelTests builds from the same
                            // engine, opmType, direction, wavelength, polarity and channel, or
                            // that test throws ReferenceNotFoundException.
                            string key = GeminiReferenceUtility.MakeMpoOltsRefKey(engine,opmType, TestDirections.MainToRemote, wavelength, polarity,channelNumber);

                            // A wavelength listed twice produces the same key, so the later random
                            // value replaces the earlier one instead of Add throwing.
                            if (lossReferences.ContainsKey(key))
                            {
                                lossReferences[key] = lossMeasurement;
                            }
                            else
                            {
                                lossReferences.Add(key, lossMeasurement);
                            }
                        }
                        if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.RemoteToMain)
                        {
                            var powerMeasurement = GetPowerMeasurement(MinLossReference, MaxLossReference);
                            var lossMeasurement = new PowerTestData()
                            {
                                PowerMeasurement = powerMeasurement,
                                OpmType = opmType,
                                TestDirection = TestDirections.RemoteToMain,
                                Wavelength = wavelength
                            };
                            string key = GeminiReferenceUtility.MakeMpoOltsRefKey(engine, opmType, TestDirections.RemoteToMain, wavelength, polarity, channelNumber);

                            if (lossReferences.ContainsKey(key))
                            {
                                lossReferences[key] = lossMeasurement;
                            }
                            else
                            {
                                lossReferences.Add(key, lossMeasurement);
                            }
                        }

                    }

                    // Creates one length reference per channel, tagged with the longest wavelength
                    // and its IOR. Its own LengthReference is 0.0.
                    var lengthMeasurement = GetLengthMeasurement(MinLengthReference, MaxLengthReference);
                    var lengthData = new LengthTestData()
                    {
                        Wavelength = wavelengths[maxWavelengthIndex],
                        MeasuredLength = lengthMeasurement,
                        LengthReference = 0.0,
                        Ior = iors[maxWavelengthIndex], 
                        OpmType = opmType
                    };

                    string key2 = GeminiReferenceUtility.MakeMpoLengthRefKey(engine, polarity, channelNumber);

                    if (lengthReferences.ContainsKey(key2))
                    {
                        lengthReferences[key2] = lengthData;
                    }
                    else
                    {
                        lengthReferences.Add(key2, lengthData);
                    }
                }


                // Invoked once, on the caller's thread, only after every channel has been
                // generated.
                onRefsReceived.Invoke(lossReferences, lengthReferences);
            }
            catch (Exception ex)
            {
                // Also receives exceptions thrown by onRefsReceived, since that call is inside the
                // try.
                exceptionCallback.Invoke(ex);
            }
        }

        /// <summary>
        /// Min and max ORL references differ only in the power range drawn from.
        /// </summary>
        public void MeasureOrlMinReference(OLTSEngine engine, IList<int> wavelengths, OnReferencesReceived<PowerTestData> onOrlMinRefReceived, OnErrorListener exceptionCallback)
        {
            MeasureOrlReference(engine, wavelengths, true, onOrlMinRefReceived, exceptionCallback);
        }

        public void MeasureOrlMaxReference(OLTSEngine engine, IList<int> wavelengths, OnReferencesReceived<PowerTestData> onOrlMaxRefReceived, OnErrorListener exceptionCallback)
        {
            MeasureOrlReference(engine, wavelengths, false, onOrlMaxRefReceived, exceptionCallback);
        }

        /// <summary>
        /// There is no try/catch here, so any failure, including an exception from
        /// onOrlRefReceived, propagates to the caller instead of reaching exceptionCallback.
        /// </summary>
        protected internal void MeasureOrlReference(OLTSEngine engine, IList<int> wavelengths, bool isOrlMinRef, OnReferencesReceived<PowerTestData> onOrlRefReceived, OnErrorListener exceptionCallback)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            }

            if (wavelengths == null)
            {
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            }

            if (onOrlRefReceived == null)
            {
                throw new ArgumentNullException("onOrlRefReceived", "onOrlRefReceived must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must be null.");
            }

            foreach (var wavelength in wavelengths)
            {
                if (!_wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            var references = new Dictionary<string, PowerTestData>();

            // Channels 1 to 12 are fixed here. Both directions are always generated with
            // OPMType.Coupled, whatever direction a later test uses.
            for (var index = 1; index <= 12; index++)
            {
                foreach (var wavelength in wavelengths)
                {
                    // True draws from the min-reference range, false from the max-reference range.
                    var powerMeasurement = isOrlMinRef
                        ? GetPowerMeasurement(MinOrlMinReference, MaxOrlMinReference)
                        : GetPowerMeasurement(MinOrlMaxReference, MaxOrlMaxReference);

                    var powerData = new PowerTestData()
                    {
                        PowerMeasurement = powerMeasurement,
                        OpmType = OPMType.Coupled,
                        TestDirection = TestDirections.MainToRemote,
                        Wavelength = wavelength
                    };

                    // ORL keys leave out polarity and OPM type, so a single ORL reference set
                    // serves every polarity and OPM type.
                    var key = GeminiReferenceUtility.MakeMpoOrlRefKey(engine, powerData.TestDirection, wavelength, index);

                    if (references.ContainsKey(key))
                    {
                        references[key] = powerData;
                    }
                    else
                    {
                        references.Add(key, powerData);
                    }

                    powerMeasurement = isOrlMinRef
                        ? GetPowerMeasurement(MinOrlMinReference, MaxOrlMinReference)
                        : GetPowerMeasurement(MinOrlMaxReference, MaxOrlMaxReference);

                    powerData = new PowerTestData()
                    {
                        PowerMeasurement = powerMeasurement,
                        OpmType = OPMType.Coupled,
                        TestDirection = TestDirections.RemoteToMain,
                        Wavelength = wavelength
                    };

                    key = GeminiReferenceUtility.MakeMpoOrlRefKey(engine, powerData.TestDirection, wavelength, index);

                    if (references.ContainsKey(key))
                    {
                        references[key] = powerData;
                    }
                    else
                    {
                        references.Add(key, powerData);
                    }
                }
            }

            if (onOrlRefReceived != null)
            {
                onOrlRefReceived.Invoke(references);
            }
        }

        /// <summary>
        /// Validation and reference setup run synchronously and throw to the caller. Only
        /// per-channel generation and result delivery run on the background task, where every
        /// failure goes to exceptionCallback.
        /// </summary>
        public void PerformTests(OLTSEngine engine, MPOPolarity polarity, IList<int> channelsToTest, TestTypes tests, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences, Dictionary<string, PowerTestData> minOrlReferences, Dictionary<string, PowerTestData> maxOrlReferences, string projectName, string fiberGroupName, OnMPOTestDataListener callback, OnErrorListener exceptionCallback)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            }

            // An empty list is rejected here, ahead of the later wavelengths[0] lookups that would
            // otherwise fail inside the task.
            if (wavelengths == null || wavelengths.Count == 0)
            {
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null or empty.");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            foreach (var wavelength in wavelengths)
            {
                if (!_wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths", string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            // Requesting either OLTS or length testing requires both loss and length references,
            // because one generator produces them together.
            if ((tests & TestTypes.Olts) == TestTypes.Olts || (tests & TestTypes.Length) == TestTypes.Length)
            {
                if (lossReferences == null && RequireReferences)
                {
                    throw new NullReferenceException("lossReferences cannot be null when taking an OLTS test.");
                }

                if (lengthReferences == null && RequireReferences)
                {
                    throw new NullReferenceException("lengthReferences cannot be null when taking a Length test.");
                }

                // The lambda runs synchronously inside the call, so both dictionaries are already
                // reassigned when the checks below run. Generation uses all of the engine's
                // wavelengths, both directions, IOR 1.47 and the caller's polarity and opmType.
                // Every key a valid request can look up therefore exists for channels 1 to
                // FIBERSINMPO.
                if (!RequireReferences)
                {
                    this.MeasureOltsTwoJumperReference(engine,polarity,TestDirections.Bidirectional,
                        new List<double> {1.47,1.47},
                        this._wavelengths[engine], opmType,(lossRefs, lengthRefs) =>
                        {
                            lossReferences = lossRefs; lengthReferences = lengthRefs;
                        },
                        exceptionCallback);
                }

                // A null can reach this point only when RequireReferences is false, null was
                // passed in, and generation failed after already reporting to exceptionCallback.
                if (lossReferences == null)
                {
                    throw new InvalidReferenceException("Loss references passed are not valid.");
                }

                if (lengthReferences == null)
                {
                    throw new InvalidReferenceException("Length references passed are not valid.");
                }
            }

            // MeasureOrlReference has no catch, so any generation failure throws from here.
            // Otherwise both ORL dictionaries are assigned before the run starts.
            if ((tests & TestTypes.Orl) == TestTypes.Orl)
            {
                if (minOrlReferences == null && RequireReferences)
                {
                    throw new NullReferenceException("minOrlReferences cannot be null when taking an ORL test.");
                }

                if (maxOrlReferences == null && RequireReferences)
                {
                    throw new NullReferenceException("maxOrlReferences cannot be null when taking an ORL test.");
                }

                if (!RequireReferences)
                {
                    MeasureOrlReference(engine, _wavelengths[engine], true, (references) => { minOrlReferences = references; }, exceptionCallback);
                    MeasureOrlReference(engine, _wavelengths[engine], false, (references) => { maxOrlReferences = references; }, exceptionCallback);
                }
            }

            // Checking and setting the flag inside one lock stops two concurrent calls from both
            // starting. runId identifies this run to its task.
            int runId;
            lock (_lock)
            {
                if (_isRunning)
                {
                    throw new InvalidHardwareStateException("Test is currently in progress.");
                }
                _isRunning = true;
                runId = ++_runId;
            }

            // PerformTests returns as soon as the task is queued, without waiting for results.
            Task.Run(() =>
            {
                try
                {
                    var first = true;
                    var mpoTests = new List<MPOTestData>();
                    // channelsToTest is first read inside the task. A null list therefore reaches
                    // exceptionCallback, and an empty list finishes without any callback. A
                    // channel with no matching reference ends the run with
                    // ReferenceNotFoundException.
                    for (int i = 0; i < channelsToTest.Count; i++)
                    {
                        var channelNumber = channelsToTest[i];
                        mpoTests.Add(GenerateData(engine, polarity, channelNumber, tests, iors, wavelengths, testDirections, opmType, lossReferences, lengthReferences, minOrlReferences, maxOrlReferences));

                        // The first channel waits 2000 ms before delivery, and every delivery is
                        // followed by 500 ms. A cancel during the first wait means no results are
                        // delivered at all.
                        if (first)
                        {
                            PutTaskDelay(2000).Wait();
                            // The _runId comparison also stops a task whose run has been
                            // superseded by a newer PerformTests.
                            if (!_isRunning || _runId != runId)
                            {
                                exceptionCallback.Invoke(new OperationCanceledException());
                                return;
                            }
                            first = false;
                        }

                        // The second argument marks the last channel. For channels {3, 5, 7} the
                        // calls pass false, false, true.
                        callback.Invoke(mpoTests[i], i == channelsToTest.Count - 1);
                        PutTaskDelay(500).Wait();

                        if (!_isRunning || _runId != runId)
                        {
                            exceptionCallback.Invoke(new OperationCanceledException());
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches errors from GenerateData, missing references and exceptions thrown
                    // by callback, all of which end the run.
                    exceptionCallback.Invoke(ex);
                }
                finally
                {
                    // The flag is cleared on every exit path of the current run: success, cancel or exception.
                    // Without this, the next PerformTests would always throw "Test is currently in
                    // progress."
                    lock (_lock)
                    {
                        // After a cancel, a new run may already have started with a higher _runId.
                        // This check stops the old task from clearing the newer run's flag.
                        if (_runId == runId)
                        {
                            _isRunning = false;
                        }
                    }
                }
            });
        }

        public void PerformRemoteTest(OLTSEngine engine, MPOPolarity polarity, OnDoneListener callback, OnMpoProgressListener progressListener, OnErrorListener errorCallback)
        {
            // do nothing
        }

        /// <summary>
        /// Reports the message as sent at once and changes no state.
        /// </summary>
        public void SendOLTSMessage(OLTSEngine engine, OLTSMessage message, OnMessageSent callback, OnErrorListener exceptionCallback)
        {
            callback.Invoke();
        }

        public void SetOnStateChanged(OnStateChangedListener callback)
        {
            //do nothing
        }

        public void SetOnOLTSMessageReceived(OnOLTSMessageReceived callback)
        {
            //do nothing
        }

        /// <summary>
        /// The task blocks on this with .Wait(), so the pool thread sleeps for the given number of
        /// milliseconds.
        /// </summary>
        private async Task PutTaskDelay(int time)
        {
            await Task.Delay(time);
        }

        /// <summary>
        /// Wraps one channel's result list with its channel number and polarity.
        /// </summary>
        private MPOTestData GenerateData(OLTSEngine engine, MPOPolarity polarity, int channelNumber, TestTypes tests, IList<double> iors, IList<int> wavelengths, TestDirections testDirections, OPMType opmType, Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences, Dictionary<string, PowerTestData> minOrlReferences, Dictionary<string, PowerTestData> maxOrlReferences)
        {
            return new MPOTestData
            {
                ChannelNumber = channelNumber,
                MpoPolarity = polarity,
                TestResults = PerformChannelTests(engine, polarity, channelNumber, tests, iors, wavelengths, testDirections, opmType, lossReferences, lengthReferences, minOrlReferences, maxOrlReferences),
            };
        }

        /// <summary>
        /// Results come per wavelength in input order: OLTS MainToRemote and RemoteToMain, then ORL
        /// in the same direction order, then a single length entry last. For example, bidirectional
        /// OLTS, ORL and length over two wavelengths gives 2 × 4 + 1 = 9 entries.
        /// </summary>
        private IList<object> PerformChannelTests(OLTSEngine engine, MPOPolarity polarity, int channelNumber, TestTypes tests, IList<double> iors, IList<int> wavelengths, TestDirections testDirections, OPMType opmType, Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences, Dictionary<string, PowerTestData> minOrlReferences, Dictionary<string, PowerTestData> maxOrlReferences)
        {
            var results = new List<object>();

            // Uses the same longest-wavelength tracking as reference generation, so the length
            // entry picks the same wavelength and IOR index.
            var maxWavelengthIndex = 0;
            for (int indx = 0; indx < wavelengths.Count; indx++)
            {
                var wavelength = wavelengths[indx];
                if (wavelength > wavelengths[maxWavelengthIndex])
                {
                    maxWavelengthIndex = indx;
                }

                if ((tests & TestTypes.Olts) == TestTypes.Olts)
                {
                    if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.MainToRemote)
                    {
                        // For example, a reference of -9.5 and a measurement of -15.0 give a
                        // LossMeasurement of 5.5.
                        var powerMeasurement = GetPowerMeasurement(MinLossMeasurement, MaxLossMeasurement);

                        string key = GeminiReferenceUtility.MakeMpoOltsRefKey(engine, opmType, TestDirections.MainToRemote,
                            wavelength, polarity, channelNumber);

                        // A missing key throws here, and the task's catch passes the exception to
                        // exceptionCallback.
                        if (!lossReferences.ContainsKey(key))
                        {
                            throw new ReferenceNotFoundException(string.Format("Loss Reference not found for key: {0}", key));
                        }
                        var powerReference = lossReferences[key];

                        var lossMeasurement = new LossTestData
                        {
                            PowerMeasurement = powerMeasurement,
                            Reference = powerReference.PowerMeasurement,
                            LossMeasurement = powerReference.PowerMeasurement - powerMeasurement,
                            TestDirection = TestDirections.MainToRemote,
                            Wavelength = wavelength,
                            OpmType = opmType,
                        };

                        results.Add(lossMeasurement);
                    }
                    if (testDirections == TestDirections.RemoteToMain || testDirections == TestDirections.Bidirectional)
                    {
                        var powerMeasurement = GetPowerMeasurement(MinLossMeasurement, MaxLossMeasurement);

                        string key = GeminiReferenceUtility.MakeMpoOltsRefKey(engine, opmType, TestDirections.RemoteToMain,
                            wavelength, polarity, channelNumber);
                        if (!lossReferences.ContainsKey(key))
                        {
                            throw new ReferenceNotFoundException(string.Format("Loss Reference not found for key: {0}", key));
                        }
                        var powerReference = lossReferences[key];

                        var lossTestData = new LossTestData
                        {
                            PowerMeasurement = powerMeasurement,
                            Reference = powerReference.PowerMeasurement,
                            LossMeasurement = powerReference.PowerMeasurement - powerMeasurement,
                            TestDirection = TestDirections.RemoteToMain,
                            Wavelength = wavelength,
                            TimeStamp = DateTime.Now,
                            OpmType = opmType,
                        };

                        results.Add(lossTestData);
                    }
                }

                // Each ORL entry needs both a min and a max reference stored under the same key.
                if ((tests & TestTypes.Orl) == TestTypes.Orl)
                {
                    if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.MainToRemote)
                    {
                        var powerMeasurement = GetPowerMeasurement(MinOrlMeasurement, MaxOrlMeasurement);
                        string key = GeminiReferenceUtility.MakeMpoOrlRefKey(engine, TestDirections.MainToRemote, wavelength, channelNumber);

                        if (!minOrlReferences.ContainsKey(key))
                        {
                            throw new ReferenceNotFoundException(string.Format("Min ORL Reference not found for key: {0}", key));
                        }
                        var minReference = minOrlReferences[key];
                        if (!maxOrlReferences.ContainsKey(key))
                        {
                            throw new ReferenceNotFoundException(string.Format("Max ORL Reference not found for key: {0}", key));
                        }
                        var maxReference = maxOrlReferences[key];

                        // NormalizedReturnLoss is computed by Convert.CalculateOrl from the
                        // measurement and the two reference powers.
                        var ormLossTestData = new ORLTestData
                        {
                            NormalizedReturnLoss = Convert.CalculateOrl(powerMeasurement, minReference.PowerMeasurement, maxReference.PowerMeasurement),
                            TestDirection = TestDirections.MainToRemote,
                            Wavelength = wavelength,
                        };

                        results.Add(ormLossTestData);
                    }
                    if (testDirections == TestDirections.RemoteToMain || testDirections == TestDirections.Bidirectional)
                    {
                        var powerMeasurement = GetPowerMeasurement(MinOrlMeasurement, MaxOrlMeasurement);
                        string key = GeminiReferenceUtility.MakeMpoOrlRefKey(engine, TestDirections.RemoteToMain, wavelength, channelNumber);

                        if (!minOrlReferences.ContainsKey(key))
                        {
                            throw new ReferenceNotFoundException(string.Format("Min ORL Reference not found for key: {0}", key));
                        }
                        var minReference = minOrlReferences[key];
                        if (!maxOrlReferences.ContainsKey(key))
                        {
                            throw new ReferenceNotFoundException(string.Format("Max ORL Reference not found for key: {0}", key));
                        }
                        var maxReference = maxOrlReferences[key];

                        var ormLossTestData = new ORLTestData
                        {
                            NormalizedReturnLoss = Convert.CalculateOrl(powerMeasurement, minReference.PowerMeasurement, maxReference.PowerMeasurement), TestDirection = TestDirections.RemoteToMain, Wavelength = wavelength,
                        };

                        results.Add(ormLossTestData);
                    }
                }
            }

            // Produced once per channel, after the wavelength loop, not once per wavelength.
            if ((tests & TestTypes.Length) == TestTypes.Length)
            {
                var lengthMeasurement = GetLengthMeasurement(MinLengthMeasurement, MaxLengthMeasurement);
                string key = GeminiReferenceUtility.MakeMpoLengthRefKey(engine,  polarity, channelNumber);

                if (!lengthReferences.ContainsKey(key))
                {
                    throw new ReferenceNotFoundException(string.Format("Length Reference not found for key: {0}", key));
                }
                var lengthReference = lengthReferences[key];

                // Pairs the new measurement, between 50 and 150, with the reference run's measured
                // length, which is between 1 and 2 when the references were generated here.
                var lengthData = new LengthTestData
                {
                    MeasuredLength = lengthMeasurement,
                    LengthReference = lengthReference.MeasuredLength,
                    Ior = iors[maxWavelengthIndex],
                    Wavelength =  wavelengths[maxWavelengthIndex]
                };
                results.Add(lengthData);
            }

            return results;
        }

        /// <summary>
        /// Clears the flag only and leaves _runId unchanged. A running task notices at its next
        /// check after a delay and reports OperationCanceledException. When no run is active, the
        /// call has no visible effect.
        /// </summary>
        public void CancelOngoingTest()
        {
            lock (_lock)
            {
                _isRunning = false;
            }
        }

        /// <summary>
        /// Power and length readings both come from the same uniform generator.
        /// </summary>
        private double GetPowerMeasurement(double min, double max)
        {
            return GetRandomDouble(min, max);
        }

        private double GetLengthMeasurement(double min, double max)
        {
            return GetRandomDouble(min, max);
        }

        /// <summary>
        /// Maps NextDouble's [0, 1) onto the range between the bounds. For example, min -20, max
        /// -10.1 and NextDouble 0.5 give 0.5 × 9.9 - 20 = -15.05.
        /// </summary>
        private double GetRandomDouble(double min, double max)
        {
            return _random.NextDouble() * (max - min) + min;
        }
    }
}
