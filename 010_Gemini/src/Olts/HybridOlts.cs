using LANLADOR.Foundation.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Gemini.Olts
{
    /// <summary>
    /// Represents an OLTS that will run tests using a device running Gemini. This class will tunnel commands for two sides of a Gemini Olts system.
    /// </summary>
    public class HybridOlts : GeminiDevice, IOLTS, IEngineActivator, IOltsTesting
    {
        /// <summary>
        /// Describes the side of a dual engine device that is the unit the user connects the reference cord to.
        /// </summary>
        private const int MAIN = 1;

        /// <summary>
        /// Describes the side of a dual engine device that is not the unit the user connects the reference cord to.
        /// </summary>
        private const int REMOTE = 0;
        /// <summary>
        /// Temp constant to mimic results on the device.
        /// </summary>
        private const double RESULTS_FACTOR = 100;

        public bool RequireReferences;
        private OnStateChangedListener _stateChangedListener = null;

        private OnOLTSMessageReceived _oltsMessageReceived = null;
        /// <summary>
        /// Represents the status of the device. True - main, false - remote.
        /// </summary>
        protected bool IsMain { get; private set; }

        /// <summary>
        /// Represents the wavelengths that can be taken given whether the device is main or remote.
        /// </summary>
        protected Dictionary<OLTSEngine, IList<int>> Wavelengths;

        /// <summary>
        /// One Random instance, seeded from the clock when the object is constructed, serves every
        /// simulated reading. Random is not thread-safe, so concurrent reference calls can corrupt
        /// its state.
        /// </summary>
        private readonly Random _random;

        protected const double MinLossReference = -3.1;
        protected const double MaxLossReference = -2.9;
        protected const double MinLengthReference = 319.0;
        protected const double MaxLengthReference = 320.0;

        protected const double MinOrlMinReference = -50.0;
        protected const double MaxOrlMinReference = -55.0;
        protected const double MinOrlMaxReference = -24.8;
        protected const double MaxOrlMaxReference = -24.6;
        protected const double MinOrlMeasurement = -50.0;
        protected const double MaxOrlMeasurement = -24.8;

        /// <summary>
        /// Instantiates a new instance of this class.
        /// </summary>
        /// <param name="pipe">the pipe used to communicate with gemini.</param>

        public HybridOlts(FoundationPipe pipe)
            : base(pipe)
        {
            // A unit starts out as remote until SetIsMainOrRemote confirms main.
            IsMain = false;
            Wavelengths = new Dictionary<OLTSEngine, IList<int>>();
            // Device events are routed to HandleGeminiEvent from the moment the object is
            // constructed.
            _protocol.SetOnGeminiEventListener(HandleGeminiEvent);
            _random = new Random();
        }

        /// <summary>
        /// Sets the VFL on the Gemini device.
        /// </summary>
        /// <param name="mode">the mode of the VFL to set</param>
        /// <param name="callback">an action to perform after getting the current vfl mode.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void SetVFL(VflModes mode, OnVFLChangedListener callback, OnErrorListener exceptionCallback)
        {
            // The VFL is always addressed to the REMOTE engine id (0), whatever side this unit has
            // been set to.
            GeminiRequest request = new GeminiRequest { type = MessageTypes.SetVFLState, engine_id = REMOTE, vfl_state = (int)mode };
            _protocol.SendRequest(request, delegate(GeminiResponse response, Exception error)
            {
                if (error == null)
                {
                    // The callback receives the mode the device reports, which may differ from the
                    // mode that was requested.
                    VflModes actualVflState = (VflModes)response.vfl_state;
                    callback(actualVflState);
                }
                else
                {
                    exceptionCallback(error);
                }
            }, timeout: 3000);
        }

        /// <summary>
        /// Gets the debug info for a given engine.
        /// </summary>
        /// <param name="engine">the engine to get the debug info for.</param>
        /// <param name="callback">the callback to be invoked when we have the debug information</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void GetDebugInfo(OLTSEngine engine, OnDebugInfoReceived callback, OnErrorListener exceptionCallback)
        {
            GeminiRequest request = new GeminiRequest { type = MessageTypes.GetDebugInfo, engine_id = engine.ID };
            _protocol.SendRequest(request, delegate(GeminiResponse response, Exception error)
            {
                if (error == null)
                {
                    String debugInfoAsString = response.debug_info.debug_info;
                    callback(debugInfoAsString);
                }
                else
                {
                    exceptionCallback(error);
                }
            });
        }

        /// <summary>
        /// Resets Gemini Device without device power cycle or service menu
        /// </summary>
        public void SoftReset()
        {
            // Failures are only logged. The caller gets no error callback and no completion
            // signal.
            GeminiRequest request = new GeminiRequest { type = MessageTypes.SoftReset, engine_id = REMOTE };
            _protocol.SendRequest(request, delegate(GeminiResponse response, Exception error)
            {
                if (error != null)
                {
                    LANLADOR.Foundation.Common.Logger.GetLogger().Log("Failed to reset device.");
                }
            }, timeout: 3000);
        }


        /// <summary>
        /// Gets the wavelengths for a given engine
        /// </summary>
        /// <param name="engine">the engine to get the wavelengths from.</param>
        /// <param name="callback">an action to perform after getting the wavelengths.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        /// <param name="useCache">If true, a cached value is returned. If false(default), an up to date value is returned.</param>
        public void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, Boolean useCache = false)
        {
            if (_protocol == null)
            {
                throw new InvalidFoundationStateException("Protocol object should never be null.");
            }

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

            // This replaces any previous entry, so the cache always reflects engine.Wavelengths at
            // the time of the most recent call. useCache has no effect here.
            if (Wavelengths.ContainsKey(engine))
            {
                Wavelengths.Remove(engine);
            }

            Wavelengths.Add(engine, engine.Wavelengths);

            // The callback runs synchronously with the engine's own list, and no device request is
            // made.
            callback(engine.Wavelengths, engine);
        }

        /// <summary>
        /// Gets whether the device is main or remote
        /// </summary>
        /// <param name="callback">an action to perform with the status of the device.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        /// <param name="useCache">If true, a cached value is returned. If false(default), an up to date value is returned.</param>
        public void GetIsMainOrRemote(OnIsMainOrRemoteReceived callback, OnErrorListener exceptionCallback, Boolean useCache = false)
        {
            if (_protocol == null)
            {
                throw new InvalidFoundationStateException("Protocol object should never be null.");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            if (useCache)
            {
                // This returns the value last confirmed by SetIsMainOrRemote, which starts out
                // false, without contacting the device.
                callback(IsMain);
                return;
            }

            GeminiRequest request = new GeminiRequest { type = MessageTypes.GetIsMainOrRemote };
            _protocol.SendRequest(request, delegate(GeminiResponse response, Exception exception)
            {
                if (exception != null)
                {
                    exceptionCallback(exception);
                    return;
                }

                // A tag equal to MAIN (1) counts as main. Any other tag, including REMOTE (0), is
                // reported as remote.
                callback(response.tag == MAIN);
            }, timeout: 3000);
        }

        /// <summary>
        /// Calls PerformTests to measure for the specified wavelengths.
        /// </summary>
        /// <param name="engine">The OLTSEngine you want to measure wavelegths for</param>
        /// <param name="iors">A list of iors</param>
        /// <param name="wavelengths">The wavelengths to use in the measurements</param>
        /// <param name="callback">the test data received callback to invoke once completed</param>
        /// <param name="exceptionCallback">The exception to notify</param>
        public void PerformSingleSidedOrlTest(OLTSEngine engine, IList<Double> iors, IList<int> wavelengths, OnTestDataReceived<IList<Object>> callback, OnErrorListener exceptionCallback)
        {
            exceptionCallback(new NotImplementedException());
        }

        /// <summary>
        /// Performs the test provided in the parameters.
        /// </summary>
        /// <param name="callback">the test data received callback to invoke once completed</param>
        /// <param name="exceptionCallback">The exception to notify</param>
        public void PerformTests(OLTSEngine engine, TestTypes tests, TestDirections testDirections, IList<Double> iors, IList<Int32> wavelengths, OPMType opmType, Dictionary<String, PowerTestData> lossReferences, Dictionary<String, LengthTestData> lengthReferences, Dictionary<String, ORLTestData> minOrlReferences, Dictionary<String, ORLTestData> maxOrlReferences, OnTestDataReceived<IList<Object>> callback, OnErrorListener exceptionCallback)
        {
            GeminiDevice._protocol.SetOnGeminiEventListener(new OnGeminiEventListener(HandleGeminiEvent));
            OltsTestParameters testParameters = GetTestParameters(engine, tests, testDirections, iors, wavelengths, opmType, lossReferences, lengthReferences, minOrlReferences, maxOrlReferences);
            PerformTests(testParameters, callback, exceptionCallback);
        }

        public Task<IList<object>> PerformTestsAsync(OLTSEngine engine, TestTypes tests, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences,
            Dictionary<string, ORLTestData> minOrlReferences, Dictionary<string, ORLTestData> maxOrlReferences, CancellationTokenSource source)
        {
            var tcs = new TaskCompletionSource<IList<object>>();
            source.Token.Register(() => tcs.TrySetCanceled());
            try
            {
                PerformTests(engine, tests, testDirections, iors, wavelengths, opmType, lossReferences, lengthReferences, minOrlReferences, maxOrlReferences,
                    list => tcs.TrySetResult(list), error => tcs.TrySetException(error));
            }
            catch (Exception exception)
            {
                // Parameter checks throw before the request is sent; the task carries them.
                tcs.TrySetException(exception);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Performs the test provided in the parameters.
        /// </summary>
        /// <param name="callback">the test data received callback to invoke once completed</param>
        /// <param name="exceptionCallback">The exception to notify</param>
        /// <param name="parameters">olts test parameter needed.</param>
        protected void PerformTests(OltsTestParameters parameters, OnTestDataReceived<IList<Object>> callback, OnErrorListener exceptionCallback)
        {
            // This can throw synchronously, with NullReferenceException,
            // ArgumentOutOfRangeException or KeyNotFoundException, instead of reporting through
            // exceptionCallback.
            CheckPerformTestParams(parameters, exceptionCallback);

            GeminiRequest request = new GeminiRequest
            {
                type = MessageTypes.PerformOltsTest,
                engine_id = parameters.Engine.ID,
                olts_request = new GeminiPerformOltsRequest
                {
                    test_type = (int)parameters.TestType,
                    test_direction = (int)parameters.Direction,
                    wavelength_for_length = -1,
                }
            };

            for (int i = 0; i < parameters.Wavelengths.Count; i++)
            {
                request.olts_request.wavelengths.Add(parameters.Wavelengths[i]);
            }

            _protocol.SendRequest(request, delegate(GeminiResponse response, Exception error)
            {
                if (error != null)
                {
                    exceptionCallback(error);
                    return;
                }

                GeminiOltsTestResponse oltsResponse = response.olts_response;
                if (oltsResponse == null)
                {
                    exceptionCallback(new EmptyResponseException("PerformOlts response was empty"));
                    return;
                }

                try
                {
                    // Parser exceptions are routed to exceptionCallback. However, an exception
                    // thrown by callback itself is also caught here and reported as if it were a
                    // test failure.
                    var results = GeminiResultsParser.GetOltsTestData(oltsResponse, parameters);

                    callback(results);
                }
                catch (Exception exception)
                {
                    exceptionCallback(exception);
                }
            }, timeout: 20000);
        }

        /// <summary>
        /// Performs a OPM Test and gets test with average response.
        /// </summary>
        /// <param name="callback">the test data received callback to invoke once completed</param>
        /// <param name="exceptionCallback">The exception to notify</param>
        /// <param name="parameters">olts test parameter needed.</param>
        private void SendOPMCommand(OltsTestParameters parameters, OnTestDataReceived<IList<Object>> callback, OnErrorListener exceptionCallback)
        {
            GeminiRequest request = new GeminiRequest
            {
                type = MessageTypes.PerformOpmTest,
                engine_id = parameters.Engine.ID,
                opm_request = new GeminiPerformOpmTestRequest
                {
                    engine_id = parameters.Engine.ID,
                }
            };
            for (int i = 0; i < parameters.Wavelengths.Count; i++)
            {
                request.opm_request.wavelengths.Add(parameters.Wavelengths[i]);
            }
            // This blocks the calling thread for 2000 ms before the request is sent.
            Task.Delay(2000).Wait();
            _protocol.SendRequest(request, delegate(GeminiResponse response, Exception error)
            {
                if (error != null)
                {
                    exceptionCallback(error);
                    return;
                }

                GeminiOpmTestResponse opmResponse = response.opm_response;
                GeminiOltsTestResponse oltsResponse = new GeminiOltsTestResponse();

                // The OPM readings are repackaged as main-to-remote power results so that the OLTS
                // parser can read them.
                for (int i = 0; i < opmResponse.readings.Count; i++)
                {
                    oltsResponse.power_results_m_to_r.Add(opmResponse.readings[i]);
                }
                for (int i = 0; i < opmResponse.wavelengths.Count; i++)
                {
                    oltsResponse.wavelengths.Add(opmResponse.wavelengths[i]);
                }

                List<object> results = null;

                try
                {
                    results = GeminiResultsParser.GetOltsTestData(oltsResponse, parameters);

                    if (results == null)
                    {
                        throw new InvalidMessageException("Could not parse results. GeminiOLTS.SendOpmCommand");
                    }
                }
                catch (Exception e)
                {
                    exceptionCallback(e);
                    return;
                }

                callback(results);
            }, timeout: 3000);
        }

        /// <summary>
        /// Sends a message to a given engine
        /// </summary>
        /// <param name="callback">an action to perform after sending a message.</param>
        /// <param name="message">the message to send</param>
        /// <param name="engine">the engine to send the message to</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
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

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            // Only text messages are supported. Any message with a non-null ByteMessage is
            // rejected before a request is built.
            if (message.ByteMessage != null)
            {
                throw new NotImplementedException("message.ByteMessage is not supported.");
            }

            GeminiRequest request = new GeminiRequest
            {
                type = MessageTypes.SendMessageToRemote,
                send_request = new GeminiSendRequest
                {
                    message_to_send = message.TextMessage
                }
            };

            _protocol.SendRequest(request, delegate(GeminiResponse response, Exception exception)
            {
                if (exception != null)
                {
                    exceptionCallback(exception);
                    return;
                }

                // callback is never null-checked, so a null value fails only when the response
                // arrives.
                callback();
            }, timeout: 25000);
        }

        /// <summary>
        /// Sets whether the device is main or remote
        /// </summary>
        /// <param name="isMain">true if you wish the device to be main, false if you wish the device to be remote</param>
        /// <param name="callback">action to be performed after successfully setting the device</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void SetIsMainOrRemote(bool isMain, OnMessageSent callback, OnErrorListener exceptionCallback)
        {
             // CleanSlate runs before the null checks below, so it is invoked even when callback
             // turns out to be null and the method then throws.
             CleanSlate(() =>   
                { Logger.GetLogger().Log("[HybridOlts::SetIsMainOrRemoteClean Slate completed"); },  exceptionCallback);
            
            // This listener is registered again on every call. Whether repeated registration
            // replaces the previous listener or adds another one depends on the protocol.
            GeminiDevice._protocol.SetOnGeminiEventListener(new OnGeminiEventListener(HandleGeminiEvent));

            if (_protocol == null)
            {
                throw new InvalidFoundationStateException("Protocol should never be null.");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback cannot be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback cannot be null.");
            }

            GeminiRequest request = new GeminiRequest { type = MessageTypes.SetIsMainOrRemote, tag = isMain ? MAIN : REMOTE };
            Logger.GetLogger().Log("Setting unit to {0}", request.tag);
            _protocol.SendRequest(request, delegate(GeminiResponse response, Exception exception)
            {
                if (exception != null)
                {
                    exceptionCallback(exception);
                    return;
                }

                //Verify that the response is what we expect it to be.
                if (isMain)
                {
                    // The response tag must echo the requested side. IsMain is only updated after
                    // this check passes, so a mismatch leaves the cached side unchanged.
                    if (response.tag != MAIN)
                    {
                        exceptionCallback(new MainOrRemoteNotChangedException("Firmware reports that it could not change from remote to main."));
                        return;
                    }
                }
                else
                {
                    if (response.tag != REMOTE)
                    {
                        exceptionCallback(new MainOrRemoteNotChangedException("Firmware reports that it could not change from main to remote."));
                        return;
                    }
                }
                IsMain = isMain;
                // A linked_status of 0 means linked, and any other value means unlinked. The same
                // mapping is used in HandleLinkStatusChangedEvent.
                OLTSStates linkedStatus = response.linked_status == 0 ? OLTSStates.Linked : OLTSStates.Searching;
                // _engines[0] is reported as the main engine, and the remote engine is passed as
                // null. This throws if _engines is null or empty.
                OnStateChanged(linkedStatus, _engines[0], null);
                callback();
            }, timeout: 3000);
        }

        public Task SetIsMainOrRemoteAsync(bool isMain, CancellationTokenSource cancelSource)
        {
            var tcs = new TaskCompletionSource<object>();
            cancelSource.Token.Register(() => tcs.TrySetCanceled());
            SetIsMainOrRemote(isMain, () => tcs.TrySetResult(null), error => tcs.TrySetException(error));
            return tcs.Task;
        }

        public void SetOnStateChanged(OnStateChangedListener callback)
        {
            _stateChangedListener = callback;
        }

        public void SetOnOLTSMessageReceived(OnOLTSMessageReceived callback)
        {
            _oltsMessageReceived = callback;
        }

        protected virtual void OnStateChanged(OLTSStates state, OLTSEngine mainEngine, OLTSEngine remoteEngine)
        {
            if (_stateChangedListener != null)
            {
                _stateChangedListener(state, mainEngine, remoteEngine);
            }
        }

        protected virtual void OnOltsMessageReceived(OLTSMessage message)
        {
            if (_oltsMessageReceived != null)
            {
                try
                {
                    // Listener exceptions are logged and swallowed, so a faulty subscriber cannot
                    // break event dispatch.
                    _oltsMessageReceived(message);
                }
                catch (Exception e)
                {
                    Logger.GetLogger().Log("OnOltsMessageReceived: Olts message resulted in an exception. {0}", e);
                }
            }
        }

        /// <summary>
        /// Handles a gemini event given to us by the protocol listener.
        /// </summary>
        /// <param name="geminiEvent">the gemini event to use.</param>
        private void HandleLinkStatusChangedEvent(GeminiEvents geminiEvent)
        {
            if (geminiEvent == null)
            {
                Logger.GetLogger().Log("Status changed failed. Gemini event is null.");
                return;
            }

            try
            {
                // A constructor never returns null, so the null half of this check never holds and
                // the early return is never taken.
                OLTSEngine remoteEngine = new OLTSEngine(geminiEvent.remote_engine_id);

                if (remoteEngine == null && geminiEvent.linked_status == 0)
                {
                    Logger.GetLogger().Log("Error: {0}", "Could not find remote engine id. GeminiEventListener");
                    return;
                }

                OLTSStates linkedStatus = geminiEvent.linked_status == 0 ?
                    OLTSStates.Linked : OLTSStates.Searching;

                OLTSEngine mainEngine = null;

                // The event's engine_id is matched against the known engines. An event for an
                // unknown engine is logged and dropped, and no state change is raised.
                if (_engines != null)
                {
                    for (int i = 0; i < _engines.Count; i++)
                    {
                        if (geminiEvent.engine_id == _engines[i].ID)
                        {
                            mainEngine = _engines[i];
                            break;
                        }
                    }
                }

                if (mainEngine == null)
                {
                    Logger.GetLogger().Log("Error: {0}", "Could not find the local engine id. GeminiEventListener");
                    return;
                }

                OnStateChanged(linkedStatus, mainEngine, remoteEngine);
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log("Error: {0}", e);
            }
        }

        /// <summary>
        /// Handles the message received from the bench side.
        /// </summary>
        /// <param name="geminiEvent">the gemini event to use.</param>
        private void HandleMessageReceivedEvent(GeminiEvents geminiEvent)
        {
            // message_received is passed through unchanged and may be null or empty.
            OLTSMessage message = new OLTSMessage
            {
                TextMessage = geminiEvent.message_received
            };
            Logger.GetLogger().Log("[HybridOlts::HandleMessageReceivedEvent] OLTSMessage received: '{0}'", message.TextMessage);

            OnOltsMessageReceived(message);
        }

        /// <summary>
        /// Listens for updates from the Gemini Device. Will perform actions based on the event that is reported.
        /// </summary>
        /// <param name="geminiEvent">the event of the device</param>
        protected void HandleGeminiEvent(GeminiEvents geminiEvent)
        {
            // A null event throws NullReferenceException here, before the null check in
            // HandleLinkStatusChangedEvent is reached.
            switch (geminiEvent.type)
            {
                case EventTypes.LinkStatusChanged:
                    HandleLinkStatusChangedEvent(geminiEvent);
                    break;
                case EventTypes.ReceivedMessage:
                    HandleMessageReceivedEvent(geminiEvent);
                    break;
                default:
                    Logger.GetLogger().Log("Unhandled EventType: {0}", geminiEvent.type);
                    break;
            }
        }

        /// <summary>
        /// Generates OltsTestParameters for performing tests.
        /// Used in PerformTests.
        /// </summary>
        /// <returns>A fully initialized OltsPerformTestParameter.</returns>
        private static OltsTestParameters GetTestParameters(OLTSEngine engine, TestTypes tests, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths, OPMType opmType, Dictionary<string, PowerTestData> lossReferences,
            Dictionary<string, LengthTestData> lengthReferences, Dictionary<String, ORLTestData> minOrlReferences, Dictionary<String, ORLTestData> maxOrlReferences)
        {
            var result = new OltsTestParameters()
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
                ApplyReferences = true,
            };

            return result;
        }

        /// <summary>
        /// Checks whether the parameters are valid for performing a test.
        /// If a reference has not been taken, will take one if RequireReferences is false.
        /// <exception cref="System.NullReferenceException">
        /// Thrown when until the engine and or the wavelengths are null or where the engine is a NullEngine.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Thrown when the wavelength is not null, but is not supported by the Gemini device.
        /// </exception>
        /// </summary>
        /// <param name="parameters">the parameters used for running a test.</param>
        protected void CheckPerformTestParams(OltsTestParameters parameters, OnErrorListener exceptionCallback)
        {
            if (parameters.Engine == null)
            {
                throw new NullReferenceException("Engine must be specified to perform a test.");
            }

            if (parameters.Wavelengths == null)
            {
                throw new NullReferenceException("Wavelengths must not be null.");
            }

            foreach (int wavelength in parameters.Wavelengths)
            {
                // The indexer throws KeyNotFoundException unless GetWavelengths has first been
                // called for this engine, because that call is what populates the Wavelengths
                // cache.
                if (!Wavelengths[parameters.Engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("parameters", String.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            if (parameters.ApplyReferences)
            {
                // Both loss and length references are required whenever the test type includes
                // either the Olts flag or the Length flag.
                if ((parameters.TestType & TestTypes.Olts) == TestTypes.Olts || (parameters.TestType & TestTypes.Length) == TestTypes.Length)
                {
                    if (!RequireReferences)
                    {
                        if (parameters.LossReferences == null || parameters.LengthReferences == null)
                        {
                            // The references are assigned only in the 2000 ms continuation, so
                            // this waits for it before the null checks just below.
                            var referencesReady = new TaskCompletionSource<bool>();
                            MeasureOltsReference2or3Jumper(parameters.Engine, TestDirections.Bidirectional, parameters.Iors, Wavelengths[parameters.Engine],
                                parameters.OpmType, (lossReferences, lengthReferences) =>
                                {
                                    parameters.LossReferences = lossReferences;
                                    parameters.LengthReferences = lengthReferences;
                                    referencesReady.SetResult(true);
                                }, exceptionCallback);
                            referencesReady.Task.Wait();
                        }
                    }

                    if (parameters.LossReferences == null)
                    {
                        throw new NullReferenceException("lossReferences cannot be null when taking an OLTS test.");
                    }

                    if (parameters.LengthReferences == null)
                    {
                        throw new NullReferenceException("lengthReferences cannot be null when taking a Length test.");
                    }
                }
            }
        }

        /// <summary>
        /// Measures the reference for an one jumper reference.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measure.</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="onLossRefReceived">an action to perform when an one-jumper reference finishes measuring.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void MeasureOltsOneJumperReferenceStepOne(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OnReferencesReceived<PowerTestData> onLossRefReceived, OnErrorListener exceptionCallback)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            }

            if (wavelengths == null)
            {
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            }

            if (onLossRefReceived == null)
            {
                throw new ArgumentNullException("onLossRefReceived", "onLossRefReceived must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");
            }

            foreach (int wavelength in wavelengths)
            {
                // Wavelengths must already hold this engine, which GetWavelengths fills in.
                // Otherwise the indexer throws KeyNotFoundException before any validation message
                // is produced.
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths", String.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }


            // Gemini OLTS replaces existing loss references created by nonambig so no additional setup is needed.

            Dictionary<String, PowerTestData> lossReferences = new Dictionary<String, PowerTestData>();

            foreach (int wavelength in wavelengths)
            {
                double powerMeasurement = GetPowerMeasurement(MinLossReference, MaxLossReference);
                PowerTestData lossReference = new PowerTestData { PowerMeasurement = powerMeasurement, OpmType = OPMType.OpenAir,
                                                                  TestDirection = TestDirections.RemoteToMain,
                                                                  Wavelength = wavelength
                                                                };

                string key = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.OpenAir, TestDirections.RemoteToMain, wavelength);

                if (lossReferences.ContainsKey(key))
                {
                    lossReferences[key] = lossReference;
                }
                else
                {
                    lossReferences.Add(key, lossReference);
                }
            }


            // The callback runs on a thread-pool thread after about 2000 ms, and this method
            // returns straight away. An exception thrown by onLossRefReceived stays inside the
            // continuation task and never reaches exceptionCallback.
            Task.Delay(2000).ContinueWith((t) => onLossRefReceived(lossReferences));
        }

        /// <summary>
        /// Measures the reference for an one jumper step two.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measur.e</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="stepOneLossResults">the results from step one.</param>
        /// <param name="onRefsReceived">an action to invoke when step two completes.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void MeasureOltsOneJumperReferenceStepTwo(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, Dictionary<String, PowerTestData> stepOneLossResults, OnReferencesReceived<PowerTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            }

            if (wavelengths == null)
            {
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            }

            if (stepOneLossResults == null)
            {
                throw new ArgumentNullException("stepOneLossResults", "stepOneLossResults must not be null.");
            }

            if (onRefsReceived == null)
            {
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");
            }

            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths", String.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            for (int wavelengthPosition = 0; wavelengthPosition < wavelengths.Count; wavelengthPosition++)
            {
                int wavelength = wavelengths[wavelengthPosition];

                double powerMeasurement = GetPowerMeasurement(MinLossReference, MaxLossReference);
                PowerTestData lossReference = new PowerTestData { PowerMeasurement = powerMeasurement, OpmType = OPMType.Coupled, TestDirection = TestDirections.MainToRemote, Wavelength = wavelength, TimeStamp = DateTime.Now };

                string key = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.MainToRemote, wavelength);

                if (stepOneLossResults.ContainsKey(key))
                {
                    stepOneLossResults[key] = lossReference;
                }
                else
                {
                    stepOneLossResults.Add(key, lossReference);
                }

                powerMeasurement = GetPowerMeasurement(MinLossReference, MaxLossReference);
                PowerTestData lossReferenceInverse = new PowerTestData { PowerMeasurement = powerMeasurement, OpmType = OPMType.Coupled, TestDirection = TestDirections.RemoteToMain, Wavelength = wavelength, TimeStamp = DateTime.Now };

                string keyInverse = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.RemoteToMain, wavelength);

                if (stepOneLossResults.ContainsKey(keyInverse))
                {
                    stepOneLossResults[keyInverse] = lossReferenceInverse;
                }
                else
                {
                    stepOneLossResults.Add(keyInverse, lossReferenceInverse);
                }
            }

            // stepOneLossResults is changed in place and then handed back, so the caller's
            // step-one dictionary now also holds the coupled entries for both directions.
            Task.Delay(2000).ContinueWith((t) => onRefsReceived(stepOneLossResults));
        }

        /// <summary>
        /// Measures the reference for an one jumper step three.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measure.</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="stepTwoLossResults">the results from step one.</param>
        /// <param name="onRefsReceived">an action to invoke when step two completes.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void MeasureOltsOneJumperReferenceStepThree(OLTSEngine engine, TestDirections testDirections, IList<double> iors,
            IList<int> wavelengths, Dictionary<String, PowerTestData> stepTwoLossResults, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");
            }

            if (wavelengths == null)
            {
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");
            }

            if (stepTwoLossResults == null)
            {
                throw new ArgumentNullException("stepTwoLossResults", "stepTwoLossResults must not be null.");
            }

            if (onRefsReceived == null)
            {
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");
            }

            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths", String.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }


            Dictionary<String, PowerTestData> lossReferences = new Dictionary<String, PowerTestData>();
            int longestWavelengthPosition = 0;

            for (int wavelengthPosition = 0; wavelengthPosition < wavelengths.Count; wavelengthPosition++)
            {
                int wavelength = wavelengths[wavelengthPosition];

                // Strict greater-than keeps the first position on ties. With wavelengths [1310,
                // 1550, 1550] the chosen position is 1.
                if (wavelength > wavelengths[longestWavelengthPosition])
                {
                    longestWavelengthPosition = wavelengthPosition;
                }

                string keyRef = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.MainToRemote, wavelength);

                // Add the results of Step Two to the reference results
                lossReferences.Add(keyRef, stepTwoLossResults[keyRef]);

                double powerMeasurement = GetPowerMeasurement(MinLossReference, MaxLossReference);
                PowerTestData lossReferenceRemote = new PowerTestData { PowerMeasurement = powerMeasurement, OpmType = OPMType.OpenAir, TestDirection = TestDirections.MainToRemote, Wavelength = wavelength };

                // Get the result for that wavelength and test direciton in Step One.

                // Reminder PowerMeasurement = Power of Intr / Power of Ref (in dBm)
                string keyRemote = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.OpenAir, TestDirections.RemoteToMain, wavelength);
                // Both lookups use the dictionary indexer, so a wavelength whose open-air
                // remote-to-main entry from step one or coupled remote-to-main entry from step two
                // is absent throws KeyNotFoundException instead of reaching exceptionCallback.
                PowerTestData lossReferenceRemoteInverse = stepTwoLossResults[keyRemote];

                string keyInverse = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.RemoteToMain, wavelength);
                PowerTestData lossReferenceInverse = stepTwoLossResults[keyInverse];

                // Worked example: an open-air main-to-remote draw of -3.0, a step-one open-air
                // remote-to-main value of -2.95 and a coupled remote-to-main value of -3.05 give
                // -3.0 - (-2.95 - -3.05) = -3.0 - 0.10 = -3.10. Since every input lies in [-3.1,
                // -2.9], the result always lies in [-3.5, -2.5].
                PowerTestData lossTestValue = new PowerTestData { PowerMeasurement = lossReferenceRemote.PowerMeasurement - (lossReferenceRemoteInverse.PowerMeasurement - lossReferenceInverse.PowerMeasurement),
                                                                  OpmType = OPMType.Coupled, TestDirection = TestDirections.RemoteToMain, Wavelength = wavelength
                                                                };

                // This key matches keyInverse, so the derived value replaces the coupled
                // remote-to-main entry carried over from step two rather than adding another one.
                string lossRefKey = GeminiReferenceUtility.MakeOltsRefKey(engine, lossTestValue.OpmType, TestDirections.RemoteToMain, wavelength);

                if (lossReferences.ContainsKey(lossRefKey))
                {
                    lossReferences[lossRefKey] = lossTestValue;
                }
                else
                {
                    lossReferences.Add(lossRefKey, lossTestValue);
                }
            }

            Dictionary<String, LengthTestData> lengthReferences = new Dictionary<String, LengthTestData>();

            double measuredLength = GetLengthMeasurement(MinLengthReference, MaxLengthReference);
            // The length reference takes the ior at the position of the longest wavelength. iors
            // must therefore be non-null and at least as long as that position, or this throws. An
            // empty wavelengths list throws ArgumentOutOfRangeException here, after the callback
            // is already lost.
            LengthTestData lengthReferenceData = new LengthTestData { Wavelength = wavelengths[longestWavelengthPosition], MeasuredLength = measuredLength,
                                                                      LengthReference = 0, Ior = iors[longestWavelengthPosition], OpmType = OPMType.OpenAir
                                                                    };

            string lengthRefKey = GeminiReferenceUtility.MakeLengthRefKey(engine);

            if (lengthReferences.ContainsKey(lengthRefKey))
            {
                lengthReferences[lengthRefKey] = lengthReferenceData;
            }
            else
            {
                lengthReferences.Add(lengthRefKey, lengthReferenceData);
            }

            Task.Delay(2000).ContinueWith((t) => onRefsReceived(lossReferences, lengthReferences));
        }

        /// <summary>
        /// Measures a two jumper reference and performs the callback when it finishes.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measure.</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="opmType">the OPMType to use</param>
        /// <param name="onRefsReceived">callback to perform when reference is measured.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void MeasureOltsTwoJumperReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
            OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // Two-jumper and self references are generated identically, because the selfReference
            // flag is never read.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback, false);
        }

        public void MeasureOltsSelfReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
            OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback, true);
        }

        /// <summary>
        /// Measures a three jumper reference and performs the callback when it finishes.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measure.</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="opmType">the OPMType to use</param>
        /// <param name="calCordLength">the length of the cal cord used.</param>
        /// <param name="onRefsReceived">callback to perform when reference is measured.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void MeasureOltsThreeJumperReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
            OPMType opmType, double calCordLength, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
        {
            OnTwoReferencesReceived<PowerTestData, LengthTestData> remotePlantRefOnRefsReceived = delegate(Dictionary<String, PowerTestData> powerTestData, Dictionary<String, LengthTestData> lengthTestData)
            {
                foreach (KeyValuePair<String, LengthTestData> pair in lengthTestData)
                {
                    // This changes MeasuredLength on the LengthTestData objects themselves before
                    // they are forwarded. Worked example: a measured 319.5 with a calCordLength of
                    // 2.0 gives 317.5.
                    pair.Value.MeasuredLength -= calCordLength;
                }
                onRefsReceived(powerTestData, lengthTestData);
            };

            // Gemini OLTS only deviates from two jumper references by where the the length is set, regardless of with or without plant
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, opmType, remotePlantRefOnRefsReceived, exceptionCallback, false);
        }

        /// <summary>
        /// Measures a ORL reference for minimum at room temperature.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measure.</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="opmType">the OPMType to use</param>
        /// <param name="onRefsReceived">callback to perform when reference is measured.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void MeasureOrlMinReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
            OPMType opmType, OnTestDataReceived<IList<Object>> onRefsReceived, OnErrorListener exceptionCallback)
        {
            // Note that isOrlMinRef = true selects the (-50.0, -55.0) range, and false selects the
            // -24.8 to -24.6 range.
            MeasureOrlReference(engine, testDirections, iors, wavelengths, opmType, true, onRefsReceived, exceptionCallback);
        }

        /// <summary>
        /// Measures a ORL reference for maximum at extreme temperature.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measure.</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="opmType">the OPMType to use</param>
        /// <param name="onRefsReceived">callback to perform when reference is measured.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void MeasureOrlMaxReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
            OPMType opmType, OnTestDataReceived<IList<Object>> onRefsReceived, OnErrorListener exceptionCallback)
        {
            MeasureOrlReference(engine, testDirections, iors, wavelengths, opmType, false, onRefsReceived, exceptionCallback);
        }

        /// <summary>
        /// OPM references are not taken through the tunneled OLTS.
        /// </summary>
        public void MeasureOpmReference(OLTSEngine engine, IList<int> wavelengths, OPMType opmType,
            OnReferencesReceived<PowerTestData> callback, OnErrorListener exceptionCallback)
        {
            exceptionCallback(new NotImplementedException());
        }

        /// <summary>
        /// Performs 2 or 3 jumper reference tests.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measure.</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="opmType">the OPMType to use</param>
        /// <param name="onRefsReceived">callback to perform when reference is measured.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        /// <param name="selfReference">whether the reference is a self reference.</param>
        private void MeasureOltsReference2or3Jumper(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
            OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback, bool selfReference = false)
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

            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths", String.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            // Create OLTS Loss reference in buffer 1 for application to loss tests.
            Dictionary<String, PowerTestData> lossReferences = new Dictionary<String, PowerTestData>();

            Dictionary<String, LengthTestData> lengthReferences = new Dictionary<String, LengthTestData>();


            int longestWavelengthPosition = 0;
            for (int wavelengthPosition = 0; wavelengthPosition < wavelengths.Count; wavelengthPosition++)
            {
                int wavelength = wavelengths[wavelengthPosition];
                if (wavelength > wavelengths[longestWavelengthPosition])
                {
                    longestWavelengthPosition = wavelengthPosition;
                }

                // Only the Bidirectional, MainToRemote and RemoteToMain directions produce
                // entries. Any other direction value leaves lossReferences empty but still
                // produces a length reference.
                if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.MainToRemote)
                {
                    double powerMeasurement = GetPowerMeasurement(MinLossReference, MaxLossReference);
                    PowerTestData lossReference = new PowerTestData { PowerMeasurement = powerMeasurement, OpmType = opmType, TestDirection = TestDirections.MainToRemote, Wavelength = wavelength };

                    string key = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.MainToRemote, wavelength);

                    if (lossReferences.ContainsKey(key))
                    {
                        lossReferences[key] = lossReference;
                    }
                    else
                    {
                        lossReferences.Add(key, lossReference);
                    }
                }
                if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.RemoteToMain)
                {
                    double powerMeasurement = GetPowerMeasurement(MinLossReference, MaxLossReference);
                    PowerTestData lossReference = new PowerTestData { PowerMeasurement = powerMeasurement, OpmType = opmType, TestDirection = TestDirections.RemoteToMain, Wavelength = wavelength };

                    string key = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.RemoteToMain, wavelength);

                    if (lossReferences.ContainsKey(key))
                    {
                        lossReferences[key] = lossReference;
                    }
                    else
                    {
                        lossReferences.Add(key, lossReference);
                    }
                }
            }

            double measuredLength = GetLengthMeasurement(MinLengthReference, MaxLengthReference);
            // Whatever opmType is requested, the length reference is always tagged OpenAir.
            LengthTestData lengthReferenceData = new LengthTestData { Wavelength = wavelengths[longestWavelengthPosition], MeasuredLength = measuredLength, LengthReference = 0, Ior = iors[longestWavelengthPosition], OpmType = OPMType.OpenAir };

            string lengthRefKey = GeminiReferenceUtility.MakeLengthRefKey(engine);

            if (lengthReferences.ContainsKey(lengthRefKey))
            {
                lengthReferences[lengthRefKey] = lengthReferenceData;
            }
            else
            {
                lengthReferences.Add(lengthRefKey, lengthReferenceData);
            }

            // The callback arrives on a thread-pool thread after about 2000 ms. An exception
            // thrown inside it is lost in the task and never reaches exceptionCallback.
            Task.Delay(2000).ContinueWith((t) => onRefsReceived(lossReferences, lengthReferences));
        }

        /// <summary>
        /// Performs measure orl reference test.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measure.</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="opmType">the OPMType to use</param>
        /// <param name="isOrlMinRef">true if this is a min ref, false if this is a max ref.</param>
        /// <param name="onRefsReceived">an action to perform when finished.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        protected internal void MeasureOrlReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
            OPMType opmType, bool isOrlMinRef, OnTestDataReceived<IList<Object>> onRefsReceived, OnErrorListener exceptionCallback)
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
                throw new ArgumentNullException("onRefsReceived");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths", String.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }


            // Create OLM Orl reference in buffer 2 for application to orl tests.
            Dictionary<String, PowerTestData> orlReferences = new Dictionary<String, PowerTestData>();

            Dictionary<String, LengthTestData> lengthReferences = new Dictionary<String, LengthTestData>();

            int longestWavelength = 0;
            int longestWavelengthPosition = 0;
            int wavelengthPosition = -1;
            foreach (int wavelength in wavelengths)
            {
                wavelengthPosition++;

                // Starting from 0 means only a positive wavelength is ever chosen. If no value is
                // greater than 0, position 0 is kept, which throws below when the list is empty.
                if (wavelength > longestWavelength)
                {
                    longestWavelength = wavelength;
                    longestWavelengthPosition = wavelengthPosition;
                }
            }

            foreach (int wavelength in wavelengths)
            {
                if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.MainToRemote)
                {
                    // The min-reference range runs from -50.0 to -55.0, so max - min is negative.
                    // GetRandomDouble then returns values in (-55.0, -50.0], counting down from
                    // -50.0 rather than up.
                    double powerMeasurement = isOrlMinRef ? GetPowerMeasurement(MinOrlMeasurement, MaxOrlMinReference) : GetPowerMeasurement(MinOrlMaxReference, MaxOrlMaxReference);
                    PowerTestData lossReference = new PowerTestData
                    {
                        PowerMeasurement = powerMeasurement,
                        OpmType = OPMType.Coupled,
                        TestDirection = TestDirections.MainToRemote,
                        Wavelength = wavelength
                    };

                    string key = GeminiReferenceUtility.MakeOrlRefKey(engine, lossReference.TestDirection, wavelength);

                    if (orlReferences.ContainsKey(key))
                    {
                        orlReferences[key] = lossReference;
                    }
                    else
                    {
                        orlReferences.Add(key, lossReference);
                    }
                }
                if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.RemoteToMain)
                {
                    double powerMeasurement = isOrlMinRef ? GetPowerMeasurement(MinOrlMeasurement, MaxOrlMinReference) : GetPowerMeasurement(MinOrlMaxReference, MaxOrlMaxReference);
                    PowerTestData lossReference = new PowerTestData
                    {
                        PowerMeasurement = powerMeasurement,
                        OpmType = OPMType.Coupled,
                        TestDirection = TestDirections.RemoteToMain,
                        Wavelength = wavelength
                    };

                    string key = GeminiReferenceUtility.MakeOrlRefKey(engine, lossReference.TestDirection, wavelength);

                    if (orlReferences.ContainsKey(key))
                    {
                        orlReferences[key] = lossReference;
                    }
                    else
                    {
                        orlReferences.Add(key, lossReference);
                    }
                }
            }

            double measureLength = GetLengthMeasurement(MinLengthReference, MaxLengthReference);
            // Unlike the OLTS variants, this length reference carries the requested opmType.
            LengthTestData lengthReferenceData = new LengthTestData { Wavelength = wavelengths[longestWavelengthPosition], MeasuredLength = measureLength, LengthReference = 0, Ior = iors[longestWavelengthPosition], OpmType = opmType };

            string lengthRefKey = GeminiReferenceUtility.MakeLengthRefKey(engine);

            if (lengthReferences.ContainsKey(lengthRefKey))
            {
                lengthReferences[lengthRefKey] = lengthReferenceData;
            }
            else
            {
                lengthReferences.Add(lengthRefKey, lengthReferenceData);
            }

            // The ORL and length references built above are never passed to onRefsReceived. This
            // delay's continuation does nothing, so callers of MeasureOrlMinReference and
            // MeasureOrlMaxReference receive no callback.
            Task.Delay(2000).ContinueWith((t) => { });
        }

        /// <summary>
        /// Gets a power measurement between the given values.
        /// </summary>
        /// <param name="min">a min value for the desired power measurement.</param>
        /// <param name="max">a max value for the desired power measurement.</param>
        protected double GetPowerMeasurement(double min, double max)
        {
            return GetRandomDouble(min, max);
        }

        /// <summary>
        /// Gets a length measurement between the given values.
        /// </summary>
        /// <param name="min">a min value for the desired power measurement.</param>
        /// <param name="max">a max value for the desired power measurement.</param>
        protected double GetLengthMeasurement(double min, double max)
        {
            return GetRandomDouble(min, max);
        }

        private double GetRandomDouble(double min, double max)
        {
            // NextDouble returns a value in [0, 1), so the result lies in [min, max) when min <
            // max. Worked example: min = -3.1, max = -2.9 and a draw of 0.5 give 0.5 * 0.2 - 3.1 =
            // -3.0. If min > max, the range is mirrored to (max, min].
            return _random.NextDouble() * (max - min) + min;
        }

        /// <summary>
        /// Generates a zero reference, useful for measuring instrument resolution.
        /// </summary>
        /// <param name="engine">the engine to measure the references for.</param>
        /// <param name="testDirections">the directions to measure.</param>
        /// <param name="iors">the iors to use.</param>
        /// <param name="wavelengths">the wavelengths used.</param>
        /// <param name="opmType">the OPMType to use</param>
        /// <param name="onRefsReceived">callback to perform when reference is measured.</param>
        /// <param name="exceptionCallback">an action to perform when an exception occurs.</param>
        public void MeasureZeroReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
            OPMType opmType, OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived, OnErrorListener exceptionCallback)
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

            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths", String.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            Dictionary<String, PowerTestData> references = new Dictionary<String, PowerTestData>();

            int longestWavelengthPosition = 0;
            int wavelengthPosition = -1;
            foreach (int wavelength in wavelengths)
            {
                wavelengthPosition++;
                // Strict greater-than keeps the first index on ties. The Ior lookup below needs
                // iors to contain that index.
                if (wavelength > wavelengths[longestWavelengthPosition])
                {
                    longestWavelengthPosition = wavelengthPosition;
                }

                if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.MainToRemote)
                {
                    // A zero reading in every direction gives a reference that subtracts nothing
                    // from later measurements.
                    double powerMeasurement = 0;
                    PowerTestData orlReference = new PowerTestData { PowerMeasurement = powerMeasurement, OpmType = opmType, TestDirection = TestDirections.MainToRemote, Wavelength = wavelength };

                    string key = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.MainToRemote, wavelength);

                    if (references.ContainsKey(key))
                    {
                        references[key] = orlReference;
                    }
                    else
                    {
                        references.Add(key, orlReference);
                    }
                }
                if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.RemoteToMain)
                {
                    double powerMeasurement = 0;
                    PowerTestData orlReference = new PowerTestData { PowerMeasurement = powerMeasurement, OpmType = opmType, TestDirection = TestDirections.RemoteToMain, Wavelength = wavelength };

                    string key = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.RemoteToMain, wavelength);

                    if (references.ContainsKey(key))
                    {
                        references[key] = orlReference;
                    }
                    else
                    {
                        references.Add(key, orlReference);
                    }
                }
            }

            // Provide Length Offset in buffer 2 for application to length measurement for each measurement.
            Dictionary<String, LengthTestData> lengthReferences = new Dictionary<String, LengthTestData>();

            double measureLength = 0;
            LengthTestData lengthReferenceData = new LengthTestData { Wavelength = wavelengths[longestWavelengthPosition], MeasuredLength = measureLength, LengthReference = 0,
                                                                      Ior = iors[longestWavelengthPosition], OpmType = OPMType.OpenAir 
                                                                      };

            string lengthRefKey = GeminiReferenceUtility.MakeLengthRefKey(engine);
            // Add is safe here because the dictionary was created just above and is still empty.
            lengthReferences.Add(lengthRefKey, lengthReferenceData);

            // Unlike the other reference methods, this calls back synchronously on the caller's
            // thread, with no delay. Every value is exactly 0.
            onRefsReceived(references, lengthReferences);
        }
    }
}
