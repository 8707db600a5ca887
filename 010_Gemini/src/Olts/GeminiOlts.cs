/*
 * Drives an optical loss test set over the request/response protocol inherited from GeminiDevice.
 * It covers the VFL, the main/remote role, loss, length and ORL tests, reference measurements and
 * text messages to the far unit. Most operations build a GeminiRequest, send it with
 * _protocol.SendRequest using a timeout and retry argument, and report through a success delegate
 * or an error delegate; the Task variants block a pool thread on a ManualResetEventSlim until one
 * of those fires. The Wavelengths dictionary, filled in this class only by GetWavelengths, must
 * hold an engine before any test or reference call validates wavelengths against it. Device events
 * enter through HandleGeminiEvent, which routes link changes to the state listener and text
 * messages to the message listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    /// <summary>
    /// Adds OLTS behaviour on top of GeminiDevice. The constructor registers HandleGeminiEvent, and
    /// several test and role methods register it again before sending, so device events keep
    /// reaching this instance.
    /// </summary>
    public class GeminiOlts : GeminiDevice, IOLTS, IEngineActivator, IOltsTesting
    {
        /// <summary>
        ///     One jumper step 3 message.
        /// </summary>
        private const string ONE_JUMPER_STEP_3_MESSAGE = "1J_S3:";

        /// <summary>
        /// Max timeout wait for orl results becasue they take a very long time.
        /// </summary>
        private const int MAX_ORL_TIME_OUT = 8000;

        /// <summary>
        ///     Length switch threshold in adb.
        /// </summary>
        private const int LENGTH_SWITCH_THRESHOLD = 700;

        /// <summary>
        /// Timeout for setting the main/remote.
        /// </summary>
        private const int SET_MAIN_REMOTE_TIMEOUT = 20000;

        /// <summary>
        ///     Defines the value of the main.
        /// </summary>
        private const int MAIN = 1;

        /// <summary>
        ///     Defines the value of the remote.
        /// </summary>
        private const int REMOTE = 0;

        /// <summary>
        ///     Number of retries for requests.
        /// </summary>
        private const int DEFAULT_RETRIES = 10;
        
        /// <summary>
        ///     State changed listener.
        /// </summary>
        private OnStateChangedListener _stateChangedListener;
        /// <summary>
        ///     On message received listener.
        /// </summary>
        private OnOLTSMessageReceived _oltsMessageReceived;

        /// <summary>
        ///     Represents a dictionary of engine keys and known supported wavelengths pairs.
        /// </summary>
        protected Dictionary<OLTSEngine, IList<int>> Wavelengths;

        /// <summary>
        ///     Indicates if the local unit is the main unit (versus remote). 
        ///     (only one unit should be main while attached to a fiber jumper)
        /// </summary>
        protected bool IsMain { get; private set; }

        /// <summary>
        /// When false, CheckPerformTestParams measures bidirectional references itself if loss or
        /// length references are missing. When true, the default, a missing reference dictionary
        /// makes an OLTS or length test throw NullReferenceException.
        /// </summary>
        public bool RequireReferences = true;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="pipe">pipe used to talk to the Gemini.</param>
        public GeminiOlts(FoundationPipe pipe) : base(pipe)
        {
            // The unit counts as remote until SetIsMainOrRemote gets a confirming response.
            // GetIsMainOrRemote with useCache returns this value, and OnOltsMessageReceived reacts
            // to the one-jumper message only while it is false.
            IsMain = false;

            // Starts empty. Every test and reference method indexes it with its engine, so calling
            // one before GetWavelengths for that engine throws KeyNotFoundException from the
            // dictionary indexer.
            Wavelengths = new Dictionary<OLTSEngine, IList<int>>();

            // Without this registration, link status and received message events from the device
            // would not reach OnStateChanged or OnOltsMessageReceived.
            _protocol.SetOnGeminiEventListener(HandleGeminiEvent);
        }

        public FoundationPipe Pipe { get; private set; }

        /// <summary>
        /// Sends SetVFLState for engine 0, with the mode cast to int. The success callback gets the
        /// vfl_state echoed in the response, cast back to VflModes, so it reports the mode the
        /// device confirms rather than the one requested.
        /// </summary>
        public void SetVFL(VflModes mode, OnVFLChangedListener callback, OnErrorListener exceptionCallback)
        {
            var request = new GeminiRequest
            {
                type = MessageTypes.SetVFLState,
                engine_id = 0,
                vfl_state = (int)mode
            };
            // Uses a 3000 ms timeout with DEFAULT_RETRIES (10) as the retry argument. On error
            // only exceptionCallback runs, and the return keeps callback from seeing a missing
            // response.
            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                {
                    exceptionCallback(error);
                    return;
                }

                callback((VflModes)response.vfl_state);
            }, 3000, DEFAULT_RETRIES);
        }

        /// <summary>
        /// Asks for debug information for one engine by its ID. No timeout or retry values are
        /// passed, so the protocol's defaults apply to this request.
        /// </summary>
        public void GetDebugInfo(OLTSEngine engine, OnDebugInfoReceived callback, OnErrorListener exceptionCallback)
        {
            var request = new GeminiRequest
            {
                type = MessageTypes.GetDebugInfo,
                engine_id = engine.ID
            };
            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                {
                    exceptionCallback(error);
                    return;
                }

                // The callback receives the nested debug_info member of the response's debug_info
                // object, not the object itself.
                callback(response.debug_info.debug_info);
            });
        }

        /// <summary>
        /// Sends SoftReset to engine 0 without notifying the caller. A failure is only logged, so a
        /// caller cannot learn from this method whether the reset was accepted.
        /// </summary>
        public void SoftReset()
        {
            var request = new GeminiRequest
            {
                type = MessageTypes.SoftReset,
                engine_id = 0
            };
            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                    Logger.GetLogger().Log("Failed to reset device.");
            }, 3000, DEFAULT_RETRIES);
        }

        /// <summary>
        ///     Get a list of supported wavelengths for the specified engine.
        /// </summary>
        /// <param name="engine">Engine to get wavelengths for.</param>
        /// <param name="useCache">Use the cached version instead of requested it again.</param>
        /// <param name="callback">Called when wavelengths are received.</param>
        /// <param name="exceptionCallback">An optional exception occurred callback.</param>
        public void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            // All guards throw synchronously to the caller instead of going through
            // exceptionCallback. They run before the cache is touched, so a bad argument leaves
            // Wavelengths unchanged.
            if (_protocol == null)
                throw new InvalidFoundationStateException("Protocol object should never be null.");

            if (engine == null)
                throw new ArgumentNullException("engine", "engine must be specified to get wavelengths.");

            if (callback == null)
                throw new ArgumentNullException("callback", "callback must not be null.");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");

            // No device request is made whatever useCache is; the list comes from
            // engine.Wavelengths. Removing first lets a repeated call replace the entry, where Add
            // alone would throw ArgumentException on a duplicate key.
            if (Wavelengths.ContainsKey(engine))
                Wavelengths.Remove(engine);

            Wavelengths.Add(engine, engine.Wavelengths);

            // The callback runs synchronously on the calling thread before this method returns. It
            // receives the same list object that was stored in the cache.
            callback(engine.Wavelengths, engine);
        }

        /// <summary>
        ///     Check whether the local unit in main or remote.
        /// </summary>
        /// <param name="useCache">Use the cached information instead of requesting it from the device.</param>
        /// <param name="callback">Called when main or remote information is available.</param>
        /// <param name="exceptionCallback">An optional exception occurred callback.</param>
        public void GetIsMainOrRemote(OnIsMainOrRemoteReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            // The guards throw synchronously. The null check on callback also protects the cached
            // path below, which invokes callback directly.
            if (_protocol == null)
                throw new InvalidFoundationStateException("Protocol object should never be null.");

            if (callback == null)
                throw new ArgumentNullException("callback", "callback must not be null.");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");

            // The cached value changes only when SetIsMainOrRemote succeeds, so it reflects the
            // last confirmed switch made through this instance.
            if (useCache)
            {
                callback(IsMain);
                return;
            }

            // Only the message type is set; the device answers with its current role in the tag
            // field.
            var request = new GeminiRequest
            {
                type = MessageTypes.GetIsMainOrRemote
            };
            _protocol.SendRequest(request, (response, exception) =>
            {
                if (exception != null)
                {
                    exceptionCallback(exception);
                    return;
                }

                // Only a tag equal to MAIN (1) reports true. For example, tag 1 gives true, while
                // tag 0 (REMOTE) or any other number gives false.
                callback(response.tag == MAIN);
            }, 3000, DEFAULT_RETRIES);
        }
        
        /// <summary>
        /// Runs an ORL test in the fixed main-to-remote direction. The test has a long timeout, and
        /// the per-wavelength results are parsed by GeminiResultsParser.GetOrlTestData. The iors
        /// argument is checked for null, but the request below carries only wavelengths.
        /// </summary>
        public void PerformSingleSidedOrlTest(OLTSEngine engine, IList<double> iors, IList<int> wavelengths, OnTestDataReceived<IList<object>> callback, OnErrorListener exceptionCallback)
        {
            if (iors == null)
                throw new ArgumentNullException("iors");
            
            // wavelength_for_length -1 is the same value the reference requests send when no
            // length reference wavelength is set.
            var request = new GeminiRequest
            {
                type = MessageTypes.PerformSingleSidedOrl,
                engine_id = engine.ID,
                olts_request = new GeminiPerformOltsRequest
                {
                    test_type = (int) TestTypes.Orl,
                    test_direction = (int) TestDirections.MainToRemote,
                    wavelength_for_length = -1
                }
            };

            // Wavelengths are copied in the caller's order. A null wavelengths list fails here
            // with NullReferenceException, because only iors is checked above.
            for (int i = 0; i < wavelengths.Count; i++)
            {
                request.olts_request.wavelengths.Add(wavelengths[i]);
            }

            // length_wavelength holds the number of wavelengths, so a request for 1310 and 1550
            // sends 2.
            request.olts_request.length_wavelength = wavelengths.Count;

            // MAX_ORL_TIME_OUT (8000 ms) with a retry argument of 2 replaces the 3000 ms used by
            // the short requests.
            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                {
                    exceptionCallback(error);
                    return;
                }

                // A response that arrives with no olts_response is reported as
                // EmptyResponseException, so the parser never sees null.
                var results = response.olts_response;
                if (results == null)
                {
                    exceptionCallback(new EmptyResponseException("PerformSingleSidedOrlTest response was empty"));
                    return;
                }

                // These checks only log. If the number of main-to-remote results differs from the
                // number of requested wavelengths, one log line is written and the per-wavelength
                // check is skipped. For example, asking for two wavelengths and getting one result
                // logs once and still parses.
                if (request.olts_request != null)
                {
                    if (request.olts_request.wavelengths.Count != response.olts_response.orl_results_m_to_r.Count)
                        LANLADOR.Foundation.Common.Logger.GetLogger().Log("GeminiOLTS: re has an invalid main to remote count.");
                    else
                    {
                        for (int i = 0; i < response.olts_response.wavelengths.Count; i++)
                        {
                            // A value of exactly 0 is logged as a missing result for that
                            // wavelength, but it still goes to the parser and the callback
                            // unchanged.
                            if (response.olts_response.orl_results_m_to_r[i] == 0)
                                LANLADOR.Foundation.Common.Logger.GetLogger().Log("GeminiOLTS: {0} is missing main to remote ORL results.", response.olts_response.wavelengths[i]);
                        }
                    }
                }

                // The callback is inside the try as well, so an exception thrown by the caller's
                // own handler is passed to exceptionCallback just like a parse failure.
                List<object> parsedResults = null;
                try
                {
                    parsedResults = GeminiResultsParser.GetOrlTestData(results);
                    
                    // Returned on main thread
                    callback(parsedResults);
                }
                catch (Exception exc)
                {
                    exceptionCallback(exc);
                }
            }, MAX_ORL_TIME_OUT, 2);
        }

        /// <summary>
        /// Public entry that builds parameters with ApplyReferences always true, so the reference
        /// checks in CheckPerformTestParams always apply on this path.
        /// </summary>
        public void PerformTests(OLTSEngine engine, TestTypes tests, 
            TestDirections testDirections, IList<double> iors,
            IList<int> wavelengths, OPMType opmType,
            Dictionary<string, PowerTestData> lossReferences,
            Dictionary<string, LengthTestData> lengthReferences,
            Dictionary<string, ORLTestData> minOrlReferences,
            Dictionary<string, ORLTestData> maxOrlReferences,
            OnTestDataReceived<IList<object>> callback, OnErrorListener exceptionCallback)
        {
            // With TestTypes.None the method returns before sending anything, and neither callback
            // is invoked.
            if (tests == TestTypes.None)
                return;

            // Registers the event handler again before the test, so link and message events during
            // the test are still handled here.
            _protocol.SetOnGeminiEventListener(HandleGeminiEvent);

            // Make a parameters object that represents the basic test parameters.
            var parameters = GetTestParameters(engine, tests, testDirections, iors, wavelengths, opmType, lossReferences, lengthReferences, minOrlReferences, maxOrlReferences);
            // Validation in the protected overload throws synchronously out of this call, before
            // any request is sent.
            PerformTests(parameters, callback, exceptionCallback);
        }
        
        /// <summary>
        /// Copies stored loss references into the request so the device can use them for the length
        /// measurement. The lookup uses only Coupled references at the engine's communication
        /// wavelength, one for each direction.
        /// </summary>
        private void SetLengthReferenceInformation(OLTSEngine engine, GeminiPerformOltsRequest request, OltsTestParameters parameters)
        {
            // Both keys use engine.CommWavelength rather than the test wavelengths, so references
            // measured only at other wavelengths are never found here.
            string m2rKey = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.MainToRemote, engine.CommWavelength);
            string r2mKey = GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.Coupled, TestDirections.RemoteToMain, engine.CommWavelength);

            bool applyReference = false;

            if (parameters.LossReferences != null)
            {
                if (parameters.LossReferences.ContainsKey(m2rKey))
                {
                    PowerTestData m2rData = parameters.LossReferences[m2rKey];
                    // Power is scaled by 100 and truncated toward zero. For example, -3.456
                    // becomes -345.6, which the cast turns into -345.
                    request.reference = (int)(m2rData.PowerMeasurement * 100d);
                    applyReference = true;
                }

                if (parameters.LossReferences.ContainsKey(r2mKey))
                {
                    PowerTestData r2mData = parameters.LossReferences[r2mKey];
                    request.reference_rtom = (int)(r2mData.PowerMeasurement * 100d);
                    applyReference = true;
                }
            }

            // Either direction alone is enough to enable the length settings; a direction without
            // a stored reference keeps its default request value.
            if (applyReference == true)
            {
                request.wavelength_for_length = engine.CommWavelength;
                // The length wavelength and LENGTH_SWITCH_THRESHOLD (700) are set only when at
                // least one reference was copied.
                request.threshold = LENGTH_SWITCH_THRESHOLD;
                LANLADOR.Foundation.Common.Logger.GetLogger().Log("GeminiOLTS", "SetLengthReferenceInformation: Set reference information. ");
            }
            else
            {
                // With no references found, the request sends -1, the same value used by the ORL
                // and reference requests.
                request.wavelength_for_length = -1;
            }
        }

        public Task<IList<object>> PerformTestsAsync(OLTSEngine engine, TestTypes tests, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths, OPMType opmType, Dictionary<string, PowerTestData> lossReferences,
            Dictionary<string, LengthTestData> lengthReferences, Dictionary<string, ORLTestData> minOrlReferences,
            Dictionary<string, ORLTestData> maxOrlReferences,CancellationTokenSource source)
        {
            // Runs on a pool thread and blocks it until the callback-based PerformTests reports
            // back. Validation errors from CheckPerformTestParams are thrown inside this task
            // body, so they fault the returned task.
            return Task.Factory.StartNew(() =>
            {
                // Create a reset event.
                var reset = new ManualResetEventSlim(false);
                // Both captured variables are written in the callbacks before reset.Set(), so they
                // are visible once Wait returns true.
                Exception exception = null;

                IList<object> results = null;

                // Make a parameters object that represents the basic test parameters.
                var parameters = new OltsTestParameters { Engine = engine, TestType = tests, Direction = testDirections,
                                                        Iors = iors, Wavelengths = wavelengths, OpmType = opmType,
                                                        LossReferences = lossReferences, LengthReferences = lengthReferences,
                                                        MinOrlReferences = minOrlReferences, MaxOrlReferences = maxOrlReferences,
                                                        ApplyReferences = lossReferences != null};

                // Unlike the public callback overload, ApplyReferences here is true only when
                // lossReferences is not null, so passing null skips the reference checks entirely.
                PerformTests(parameters, list =>
                {
                    results = list;
                    reset.Set();
                }, error =>
                {
                    exception = error;
                    reset.Set();
                });

                // If the wait times out after SET_MAIN_REMOTE_TIMEOUT ms, a TimeoutException is
                // thrown. Cancelling the token throws
                // OperationCanceledException.
                if (!reset.Wait(SET_MAIN_REMOTE_TIMEOUT, source.Token))
                    throw new TimeoutException("The OLTS test did not complete in time.");

                // A device or parse error captured by the error callback is rethrown here, so the
                // task faults with that exception instead of returning null results.
                if (exception != null)
                    throw exception;
                
                return results;
            });
        }
        
        /// <summary>
        /// Shared test path. The order is: validate, possibly auto-measure references, fill length
        /// reference fields, append wavelengths, then send once with a retry argument of 2.
        /// </summary>
        protected void PerformTests(OltsTestParameters parameters, OnTestDataReceived<IList<object>> callback, OnErrorListener exceptionCallback)
        {
            // This can block while references are auto-measured, and it throws synchronously for
            // bad parameters instead of using exceptionCallback for them.
            CheckPerformTestParams(parameters, exceptionCallback);

            var request = new GeminiRequest
            {
                type = MessageTypes.PerformOltsTest,
                engine_id = parameters.Engine.ID,
                olts_request = new GeminiPerformOltsRequest
                {
                    test_type = (int) parameters.TestType,
                    test_direction = (int) parameters.Direction
                }
            };

            // This must run before the send, because it writes the reference, reference_rtom,
            // wavelength_for_length and threshold fields into the request that goes out.
            SetLengthReferenceInformation(parameters.Engine, request.olts_request, parameters);

            // Wavelengths were already checked against the engine's supported list, so only
            // supported values reach the device.
            for (int i = 0; i < parameters.Wavelengths.Count; i++)
                request.olts_request.wavelengths.Add(parameters.Wavelengths[i]);

            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                {
                    exceptionCallback(error);
                    return;
                }

                // A missing olts_response is turned into EmptyResponseException rather than passed
                // to the parser.
                var results = response.olts_response;
                if (results == null)
                {
                    exceptionCallback(new EmptyResponseException("PerformOlts response was empty"));
                    return;
                }

                // The bitwise test means any test type that includes the Orl flag gets the ORL
                // diagnostics. For example, Olts combined with Orl qualifies, while Olts alone
                // does not.
                if (request.olts_request != null && (request.olts_request.test_type & (int)TestTypes.Orl) != 0 && response.olts_response != null)
                {
                    // The count checks sit inside the loop, so a mismatch is logged once per
                    // returned wavelength. Two wavelengths with a short remote-to-main list
                    // produce two identical log lines.
                    for (int i = 0; i < response.olts_response.wavelengths.Count; i++)
                    {
                        if (response.olts_response.wavelengths.Count != response.olts_response.orl_results_m_to_r.Count)
                            LANLADOR.Foundation.Common.Logger.GetLogger().Log("GeminiOLTS: Main to remote ORL values are invalid.");
                        else
                        {
                            // The index is used only when the counts match, so it cannot run past
                            // the end of the ORL result list.
                            if (response.olts_response.orl_results_m_to_r[i] == 0)
                                LANLADOR.Foundation.Common.Logger.GetLogger().Log("GeminiOLTS: {0} is missing main to remote ORL results.", response.olts_response.wavelengths[i]);
                        }

                        if (response.olts_response.wavelengths.Count != response.olts_response.orl_results_r_to_m.Count)
                            LANLADOR.Foundation.Common.Logger.GetLogger().Log("GeminiOLTS: Remote to main ORL values are invalid.");
                        else
                        {
                            if (response.olts_response.orl_results_r_to_m[i] == 0)
                                LANLADOR.Foundation.Common.Logger.GetLogger().Log("GeminiOLTS: {0} is missing remote to main ORL results.", response.olts_response.wavelengths[i]);
                        }
                    }
                }

                List<object> parsedResults = null;
                try
                {
                    // The parser gets the original parameters along with the raw results. The
                    // callback is inside the try, so an exception from the caller's handler also
                    // ends up in exceptionCallback.
                    parsedResults = GeminiResultsParser.GetOltsTestData(results, parameters);

                    // Returned on main thread
                    callback(parsedResults);
                }
                catch (Exception exc)
                {
                    exceptionCallback(exc);
                }
            }, SET_MAIN_REMOTE_TIMEOUT, 2);
        }

        /// <summary>
        ///     Send an OLTS message. This message will be packaged as part of the communications
        ///     wavelengths and sent to the remote device.
        /// </summary>
        /// <param name="engine">Engine to send the message on.</param>
        /// <param name="message">Message to send.</param>
        /// <param name="callback">Called when the message was successfully sent.</param>
        /// <param name="exceptionCallback">An optional exception occurred callback.</param>
        public void SendOLTSMessage(OLTSEngine engine, OLTSMessage message, OnMessageSent callback, OnErrorListener exceptionCallback)
        {
            // callback is the only optional delegate: it may be null, and the success path checks
            // it before calling.
            if (engine == null)
                throw new ArgumentNullException("engine", "engine cannot be null");

            if (message == null)
                throw new ArgumentNullException("message", "message is null");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");

            // Only text messages can be sent; a message carrying ByteMessage is refused before any
            // request is built.
            if (message.ByteMessage != null)
                throw new NotImplementedException("message.ByteMessage is not supported.");

            // The text goes in send_request.message_to_send, addressed by the local engine ID.
            var request = new GeminiRequest
            {
                engine_id = engine.ID,
                type = MessageTypes.SendMessageToRemote,
                send_request = new GeminiSendRequest
                {
                    message_to_send = message.TextMessage
                }
            };

            // The timeout is 25000 ms with DEFAULT_RETRIES, much longer than the 3000 ms used for
            // state requests.
            _protocol.SendRequest(request, (response, exception) =>
            {
                if (exception != null)
                {
                    exceptionCallback(exception);
                    return;
                }

                if(callback != null)
                    callback();
            }, 25000, DEFAULT_RETRIES);
        }

        public Task SetIsMainOrRemoteAsync(bool isMain, CancellationTokenSource cancelSource)
        {
            // Wraps the callback-based SetIsMainOrRemote in a task that blocks a pool thread until
            // the role change is confirmed, fails, times out or is cancelled.
            return Task.Factory.StartNew(() =>
            {
                // Set by either callback, so Wait returns as soon as one of them has stored its
                // outcome.
                var reset = new ManualResetEventSlim(false);
                Exception exception = null;

                SetIsMainOrRemote(isMain, () =>
                {
                    reset.Set();
                }, error =>
                {
                    exception = error;
                    reset.Set();
                });

                // A timeout here throws a TimeoutException. Otherwise the task completes normally
                // unless an error arrived or the token was cancelled.
                if (!reset.Wait(SET_MAIN_REMOTE_TIMEOUT, cancelSource.Token))
                    throw new TimeoutException("The main/remote switch did not complete in time.");

                // A firmware refusal, such as MainOrRemoteNotChangedException, is rethrown so the
                // task faults with it.
                if (exception != null)
                    throw exception;
            });
        }

        /// <summary>
        ///     Give the device a command to make the local unit main or remote.
        ///     The command will respond with wether or not the device could change and follows up with a state changed event.
        /// </summary>
        /// <param name="isMain">If true, change the unit to main. If false, change the unit to remote.</param>
        /// <param name="callback">Called when the local unit is set to become the main or remote.</param>
        /// <param name="exceptionCallback">An optional exception occurred callback.</param>
        public async void SetIsMainOrRemote(bool isMain, OnMessageSent callback, OnErrorListener exceptionCallback)
        {
            // The rest of the method, including the guard checks and the request, runs only after
            // CleanSlateAysnc completes, using a fresh token source that nothing else can cancel.
            await CleanSlateAysnc(new CancellationTokenSource());

            // Registers the event handler again so the state change event that follows the role
            // switch is handled by this instance.
            _protocol.SetOnGeminiEventListener(HandleGeminiEvent);

            if (_protocol == null)
                throw new InvalidFoundationStateException("Protocol should never be null.");

            if (callback == null)
                throw new ArgumentNullException("callback", "callback cannot be null.");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback cannot be null.");

            // The tag carries the requested role: MAIN (1) for main and REMOTE (0) for remote.
            var request = new GeminiRequest
            {
                type = MessageTypes.SetIsMainOrRemote,
                tag = isMain ? MAIN : REMOTE
            };

            Logger.GetLogger().Log("Setting unit to {0}", request.tag);

            // The response must echo the requested role in its tag. Anything else is treated as a
            // refusal, and IsMain is left unchanged.
            _protocol.SendRequest(request, (response, exception) =>
            {
                if (exception != null)
                {
                    exceptionCallback(exception);
                    return;
                }

                // For example, asking for main and receiving tag 0 reports "could not change from
                // remote to main", and the state listener is not called.
                if (isMain)
                {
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
                
                // IsMain is updated only after the firmware confirms the switch, so the cached
                // role used by GetIsMainOrRemote and OnOltsMessageReceived never runs ahead of the
                // device.
                IsMain = isMain;

                // The link counts as connected only when linked_status equals LinkStatus.Linked. Any
                // other value is reported as Searching.
                var state = (OLTSStates)(response.linked_status == LinkStatus.Linked ? OLTSStates.Linked : OLTSStates.Searching);

                // Raise the state changed event (On main thread).
                OnStateChanged(state, _engines?[0], null);

                // Done, it worked.
                callback();
            }, 3000, DEFAULT_RETRIES);
        }
        /// <summary>
        ///     Set a callback for when the connection state changes.
        /// </summary>
        /// <param name="callback">Called when the local device's remote connection  changes.</param>
        public void SetOnStateChanged(OnStateChangedListener callback)
        {
            // Only one listener is kept; a new call replaces the previous one, and null turns
            // notifications off.
            _stateChangedListener = callback;
        }

        /// <summary>
        ///     Set a callback for when OLTS messages are received from the remote device.
        /// </summary>
        /// <param name="callback">Called when OLTS messages are received.</param>
        public void SetOnOLTSMessageReceived(OnOLTSMessageReceived callback)
        {
            // Only one message listener is kept; setting null stops delivery, because
            // OnOltsMessageReceived checks for null.
            _oltsMessageReceived = callback;
        }

        /// <summary>
        ///     Performs the state changed delegates safely.
        /// </summary>
        /// <param name="state">State of the remote.</param>
        /// <param name="mainEngine">engine state changed on</param>
        /// <param name="remoteEngine">engine state changed on</param>
        protected virtual void OnStateChanged(OLTSStates state, OLTSEngine mainEngine, OLTSEngine remoteEngine)
        {
            // With no listener the state change is dropped without logging. An exception thrown by
            // the listener is not caught in this method.
            if (_stateChangedListener != null)
            {
                // The two timing log lines bracket the delegate call. Each writes milliseconds
                // since DateTime.MinValue and a timestamp, so their difference shows how long the
                // listener took.
                Logger.GetLogger().Log($"TURBO_TIMING GeminiOlts.OnStateChanged: main {mainEngine} remote{remoteEngine} state {state}{$"|{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now:MM/dd/yyyy HH:mm:ss.ffff}"}");
                _stateChangedListener(state, mainEngine, remoteEngine);
                Logger.GetLogger().Log($"TURBO_TIMING GeminiOlts.OnStateChanged: after delegate main {mainEngine} remote{remoteEngine} state {state}{$"|{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now:MM/dd/yyyy HH:mm:ss.ffff}"}");
            }
        }

        /// <summary>
        ///     Performs the message received delegate safely.
        /// </summary>
        /// <param name="message">Message to send back to callback.</param>
        protected virtual void OnOltsMessageReceived(OLTSMessage message)
        {
            // The ordinal, case-sensitive comparison must match the whole text exactly. A null
            // TextMessage compares as unequal, and a unit already set as main ignores the message.
            if (!IsMain && string.Compare(message.TextMessage, ONE_JUMPER_STEP_3_MESSAGE, StringComparison.Ordinal) == 0)
            {
                // Confirms the remote role first. Only after the firmware agrees are the Left and
                // Right engines switched to AutoTest. SetIsMainOrRemote returns at its first
                // await, so the listener below runs without waiting for the switch.
                SetIsMainOrRemote(false, () =>
                {
                    // We are remote and doing one jumper.
                    List <EngineModes> modes = new List<EngineModes> { new EngineModes(_engines[GeminiEngineUtility.GetEngineIndex(PhysicalPorts.Left)], GeminiModes.AutoTest), new EngineModes(_engines[GeminiEngineUtility.GetEngineIndex(PhysicalPorts.Right)], GeminiModes.AutoTest)  };
                    // No extra int values are passed, success needs no action, and a failure is
                    // only logged.
                    SetMode(modes, new List<int>(), () => { }, exception =>
                     {
                         Logger.GetLogger().Log("OnOltsMessageReceived: SetMode exception. {0}", exception);
                     });
                }, exception =>
                {
                    // A failure to switch roles is only logged, and the AutoTest modes are then
                    // not set.
                    Logger.GetLogger().Log("OnOltsMessageReceived: SetIsMainOrRemote exception. {0}", exception);
                });
            }

            // The listener is called for every message, including the one-jumper message handled
            // above.
            if (_oltsMessageReceived != null)
            {
                try
                {
                    // Returned on main thread.
                    string eId = (message.EngineID ?? "null");
                    // A missing EngineID is written as the text "null", and braces in the message
                    // text are replaced with spaces before logging.
                    Logger.GetLogger().Log("TURBO_TIMING GeminiOlts.OnOltsMessageReceived: engine" + eId + " message " + message.ToString().Replace('{',' ').Replace('}',' ') + $"|{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now:MM/dd/yyyy HH:mm:ss.ffff}");
                    _oltsMessageReceived(message);
                }
                catch (Exception exc)
                {
                    // Listener exceptions are caught and logged so they do not propagate into the
                    // device event handling.
                    Logger.GetLogger().Log("OnOltsMessageReceived: Olts message resulted in an exception. {0}", exc);
                }
            }
        }

        private void HandleLinkStatusChangedEvent(GeminiEvents geminiEvent)
        {
            // A null event is logged and dropped; no state change is raised.
            if (geminiEvent == null)
            {
                Logger.GetLogger().Log("Status changed failed. Gemini event is null.");
                return;
            }

            // Everything, including the listener call in OnStateChanged, runs inside this try, so
            // any exception is logged instead of leaving the event handler.
            try
            {
                // The remote engine ID, link status and message text are logged with the same
                // timing stamps used in OnStateChanged.
                Logger.GetLogger().Log("TURBO_TIMING GeminiOlts.HandleLinkStatusChangedEvent: remote " + geminiEvent.remote_engine_id + " status " + geminiEvent.linked_status + " message " + geminiEvent.message_received.Replace('{', ' ').Replace('}', ' ') + $"|{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now:MM/dd/yyyy HH:mm:ss.ffff}");

                // Create the remote engine.
                var remoteEngine = new OLTSEngine(geminiEvent.remote_engine_id);

                // Create the state message.
                var state = (OLTSStates)(geminiEvent.linked_status == LinkStatus.Linked ? OLTSStates.Linked : OLTSStates.Searching);
                
                // The local engine is found by matching the event's engine_id against _engines;
                // the first match wins.
                OLTSEngine engine = null;

                if (_engines != null)
                {
                    for (int i = 0; i < _engines.Count; i++)
                    {
                        if (geminiEvent.engine_id == _engines[i].ID)
                        {
                            engine = _engines[i];
                            break;
                        }
                    }
                }

                // An event for an unknown local engine, or one that arrives while _engines is
                // null, is logged and raises no state change.
                if (engine == null)
                {
                    Logger.GetLogger().Log("Error: {0}", "Could not find the local engine id. GeminiEventListener");
                    return;
                }

                // Returned on main thread.
                OnStateChanged(state, engine, remoteEngine);
            }
            catch (Exception exc)
            {
                Logger.GetLogger().Log("Error: {0}", exc);
            }
        }

        private void HandleMessageReceivedEvent(GeminiEvents geminiEvent)
        {
            // Only TextMessage is filled from the event; no engine ID is copied into the message.
            var message = new OLTSMessage
            {
                TextMessage = geminiEvent.message_received
            };

            // Logs the raw text before OnOltsMessageReceived can act on the one-jumper message or
            // pass it to the listener.
            Logger.GetLogger().Log("[GeminiOlts::HandleMessageReceivedEvent] OLTSMessage received: '{0}'", message.TextMessage);

            // Returned on main thread.
            OnOltsMessageReceived(message);
        }

        /// <summary>
        /// Single entry point for device events. It is registered in the constructor and again
        /// before tests and role changes, and it dispatches on the event type.
        /// </summary>
        protected void HandleGeminiEvent(GeminiEvents geminiEvent)
        {
            // Every event is logged first, including types that are not handled below.
            Logger.GetLogger().Log("[GeminiOlts::HandleGeminiEvent] GeminiEvent received: '{0}' message: {1}", geminiEvent.type, geminiEvent.message_received);

            switch (geminiEvent.type)
            {
                case EventTypes.ReceivedMessage:
                    HandleMessageReceivedEvent(geminiEvent);
                    break;
                case EventTypes.LinkStatusChanged:
                    HandleLinkStatusChangedEvent(geminiEvent);
                    break;
                // Any other event type is only logged; no listener is called.
                default:
                    Logger.GetLogger().Log("Unhandled EventType: {0}", geminiEvent.type);
                    break;
            }
        }
        
        private static OltsTestParameters GetTestParameters(OLTSEngine engine, TestTypes tests, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths, OPMType opmType, Dictionary<string, PowerTestData> lossReferences,
            Dictionary<string, LengthTestData> lengthReferences,Dictionary<string, ORLTestData> minOrlReferences,Dictionary<string, ORLTestData> maxOrlReferences)
        {
            // ApplyReferences is fixed at true here. The async path computes it from
            // lossReferences instead.
            return new OltsTestParameters { Engine = engine, TestType = tests, Direction = testDirections,
                                            Iors = iors, Wavelengths = wavelengths, OpmType = opmType,
                                            LossReferences = lossReferences, LengthReferences = lengthReferences,
                                            MinOrlReferences = minOrlReferences, MaxOrlReferences = maxOrlReferences, 
                                            ApplyReferences = true };
        }

        /// <summary>
        /// Throws synchronously for bad parameters. It can also block while it measures missing
        /// references, and in that case the auto-reference error goes to exceptionCallback.
        /// </summary>
        protected void CheckPerformTestParams(OltsTestParameters parameters, OnErrorListener exceptionCallback)
        {
            // Check for null parameters.
            if (parameters.Engine == null)
                throw new NullReferenceException("Engine must be specified to perform a test.");

            // A null engine or wavelength list is reported as NullReferenceException here, unlike
            // the other methods, which throw ArgumentNullException.
            if (parameters.Wavelengths == null)
                throw new NullReferenceException("Wavelengths must not be null.");

            // Every requested wavelength must be in the cached list for the engine; the first
            // unsupported one aborts the test before anything is sent.
            foreach (int wavelength in parameters.Wavelengths)
            {
                if (!Wavelengths[parameters.Engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("parameters", string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            // See if references are to be applied.
            if (parameters.ApplyReferences)
            {
                // Make sure they are present for olts and length tests.
                if ((parameters.TestType & TestTypes.Olts) == TestTypes.Olts ||
                        (parameters.TestType & TestTypes.Length) == TestTypes.Length)
                {
                    // The auto-reference callback fills the parameters only when the response
                    // arrives, so this waits for it (or its error) before the null checks below.
                    if (!RequireReferences)
                    {
                        // If references are not required, and the user has not supplied them, then attempt to figure them out.
                        if (parameters.LossReferences == null || parameters.LengthReferences == null)
                        {
                            // The completion source lets this thread wait for the reference
                            // callback. TrySetResult on the error path leaves both reference
                            // fields null, so the null checks below then throw.
                            var referencesReady = new TaskCompletionSource<bool>();
                            // The auto reference is always bidirectional and uses every supported
                            // wavelength of the engine, not just the wavelengths requested for
                            // this test.
                            MeasureOltsReference2or3Jumper(parameters.Engine, TestDirections.Bidirectional, parameters.Iors,
                                Wavelengths[parameters.Engine], parameters.OpmType, (lossReferences, lengthReferences) =>
                                {
                                    // Both dictionaries are written into the shared parameters
                                    // object, so the test that follows sends these references.
                                    parameters.LossReferences = lossReferences;
                                    parameters.LengthReferences = lengthReferences;
                                    referencesReady.SetResult(true);
                                }, exception =>
                                {
                                    // On failure the caller is notified through exceptionCallback,
                                    // and then the NullReferenceException below is thrown as well.
                                    exceptionCallback(exception);
                                    referencesReady.TrySetResult(false);
                                }, false);
                            // Blocks the calling thread until the reference response or its error
                            // arrives.
                            referencesReady.Task.Wait();
                        }
                    }

                    // Only null is rejected. An empty dictionary passes, and
                    // SetLengthReferenceInformation then finds no keys and sends -1.
                    if (parameters.LossReferences == null)
                        throw new NullReferenceException("lossReferences cannot be null when taking an OLTS test.");

                    // This check applies even to a test that includes the Olts flag but not the
                    // Length flag, because both flags share the enclosing condition.
                    if (parameters.LengthReferences == null)
                        throw new NullReferenceException("lengthReferences cannot be null when taking a Length test.");
                }
            }
        }

        /// <summary>
        /// Step one of the one-jumper procedure. It measures an open-air reference and returns only
        /// the loss data keyed by engine, OPM type, direction and wavelength; the length data is
        /// dropped.
        /// </summary>
        public void MeasureOltsOneJumperReferenceStepOne(OLTSEngine engine, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths,
            OnReferencesReceived<PowerTestData> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
            // All guards throw synchronously before the wavelength check and the measurement.
            if (engine == null)
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");

            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");

            if (onRefsReceived == null)
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");

            // Wavelengths[engine] requires a prior GetWavelengths call for this engine; otherwise
            // the indexer throws KeyNotFoundException.
            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths",
                        string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            // Runs inside the response try block of MeasureOltsReference2or3Jumper, so any
            // exception in this lambda reaches exceptionCallback.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, OPMType.OpenAir, (lossData, lengthData) =>
            {
                var convertedTestData = new Dictionary<string, PowerTestData>();
                foreach (PowerTestData data in lossData.Values)
                {
                    // The key is rebuilt from each item's own OPM type, direction and integer
                    // wavelength. A wavelength of 1550.0 gives the same key as the request value
                    // 1550.
                    convertedTestData.Add(GeminiReferenceUtility.MakeOltsRefKey(engine, data.OpmType, data.TestDirection, (int)data.Wavelength), data);
                }

                // Only loss references are delivered; step one produces no length reference.
                onRefsReceived(convertedTestData);
            }, exceptionCallback, false);
        }

        /// <summary>
        /// Step two of the one-jumper procedure. It measures open-air power, subtracts it from the
        /// matching step-one value, and then signals the far unit with the step-three message
        /// before delivering the results.
        /// </summary>
        public void MeasureOltsOneJumperReferenceStepTwo(OLTSEngine engine, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths,
            Dictionary<string, PowerTestData> stepOneLossResults,
            OnReferencesReceived<PowerTestData> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
            if (engine == null)
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");

            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");

            // Step-one results are required because every step-two key is looked up in them.
            if (stepOneLossResults == null)
                throw new ArgumentNullException("stepOneLossResults", "stepOneLossResults must not be null.");

            if (onRefsReceived == null)
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");

            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths",
                        string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            // Runs inside the reference response try block, so a step-two key missing from
            // stepOneLossResults raises KeyNotFoundException, which exceptionCallback receives.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, OPMType.OpenAir, (lossData, lengthData) =>
            {
                foreach (string key in lossData.Keys)
                {
                    // Each value becomes step one minus step two. For example, -3.0 and -5.5 give
                    // -3.0 - (-5.5) = 2.5. Only the objects change, not the dictionary, so
                    // assigning while enumerating Keys is allowed.
                    lossData[key].PowerMeasurement = stepOneLossResults[key].PowerMeasurement - lossData[key].PowerMeasurement;
                }

                // On the far unit this message makes OnOltsMessageReceived switch that unit to
                // remote and its Left and Right engines to AutoTest, if it is not already main.
                SendOLTSMessage(engine, new OLTSMessage(ONE_JUMPER_STEP_3_MESSAGE), async () =>
                {
                    // The results are held back for one second after the send is confirmed, giving
                    // the far unit time to react to the message.
                    await Task.Delay(1000);
                    // The adjusted step-two dictionary is delivered; it is the same dictionary
                    // instance the measurement produced.
                    onRefsReceived(lossData);
                }, exceptionCallback);
            }, exceptionCallback, false);
        }

        // For bi-directional OLTS test step 3, Left engine  will sit off to the side and collect 
        // power at Left-center (adapter B opm) for main to remote direction and Left engine  
        // will collect power at Left opm for remote to main direction
        // Use Left-center opm (adapter B) power for reference
        public void MeasureOltsOneJumperReferenceStepThree(OLTSEngine engine, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths,
            Dictionary<string, PowerTestData> stepTwoLossResults,
            OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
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

            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths",
                        string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            // Runs inside the reference response try block, so missing keys or duplicate adds
            // become calls to exceptionCallback.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, OPMType.Coupled, (lossData, lengthData) =>
            {
                var convertedTestData = new Dictionary<string, PowerTestData>();
                var convertedLengthData = new Dictionary<string, LengthTestData>();

                // Add step 3 power to step 2 power
                foreach (string key in lossData.Keys)
                {
                    // The measured object is adjusted in place and then stored under a key for the
                    // given engine.
                    PowerTestData data = lossData[key];
                    // The step-two lookup always uses the LeftCenter engine with OpenAir type, so
                    // it succeeds only when stepTwoLossResults holds keys built that way.
                    string refKey = GeminiReferenceUtility.MakeOltsRefKey(_engines[GeminiEngineUtility.GetEngineIndex(PhysicalPorts.LeftCenter)], OPMType.OpenAir,
                        data.TestDirection, (int)data.Wavelength);

                    PowerTestData data2 = stepTwoLossResults[refKey];

                    // Powers are added. For example, a step-three value of -4.2 and a step-two
                    // value of 2.5 give -1.7.
                    data.PowerMeasurement = data.PowerMeasurement + data2.PowerMeasurement;

                    convertedTestData.Add(GeminiReferenceUtility.MakeOltsRefKey(engine, data.OpmType, data.TestDirection,
                        (int) data.Wavelength), data);
                }

                // The length source is keyed by the same single MakeLengthRefKey(engine) value, so
                // at most one entry is copied and Add cannot hit a duplicate.
                foreach (string key in lengthData.Keys)
                {
                    convertedLengthData.Add(GeminiReferenceUtility.MakeLengthRefKey(engine), lengthData[key]);
                }

                // Both dictionaries are delivered together on the thread that ran the response
                // callback.
                onRefsReceived(convertedTestData, convertedLengthData);
            }, exceptionCallback, false);
        }

        /// <summary>
        /// Returns the step-two open-air power stored under the LeftCenter engine's key. The
        /// direction is chosen by port: MainToRemote when engine is on the Left port, and
        /// RemoteToMain for any other port.
        /// </summary>
        private double GetModifiedOneJumperReferencingAdjustedStep3(Dictionary<string, PowerTestData> step2ReferenceData, OLTSEngine engine, double waveLength)
        {
            // The wavelength is truncated to int for the key, so 1550.7 is looked up as 1550.
            string refKey = "";
            if (engine.Port == PhysicalPorts.Left)
            {
                refKey = GeminiReferenceUtility.MakeOltsRefKey(_engines[GeminiEngineUtility.GetEngineIndex(PhysicalPorts.LeftCenter)], OPMType.OpenAir, TestDirections.MainToRemote, (int)waveLength);
            }
            else
            {
                refKey = GeminiReferenceUtility.MakeOltsRefKey(_engines[GeminiEngineUtility.GetEngineIndex(PhysicalPorts.LeftCenter)], OPMType.OpenAir, TestDirections.RemoteToMain, (int)waveLength);
            }

            try
            {
                // A missing key throws KeyNotFoundException; it is logged and then rethrown to the
                // caller.
                return step2ReferenceData[refKey].PowerMeasurement;
            }
            catch (Exception exc)
            {
                Logger.GetLogger().Log("Could not get the one jumper modified adjusted step 3 power. Error={0}", exc);
                throw exc;
            }
        }

        public void MeasureOltsTwoJumperReference(OLTSEngine engine, TestDirections testDirections,
           IList<double> iors, IList<int> wavelengths, OPMType opmType,
           OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
           OnErrorListener exceptionCallback)
        {
            // Plain two-jumper reference: the shared measurement without the SelfReference flag,
            // and the results are passed through unchanged.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback, false);
        }

        public void MeasureOltsSelfReference(OLTSEngine engine, TestDirections testDirections,
        IList<double> iors, IList<int> wavelengths, OPMType opmType,
        OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
        OnErrorListener exceptionCallback)
        {
            // Same as the two-jumper reference, except that TestTypes.SelfReference is added to
            // the test type sent to the device.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, opmType, onRefsReceived, exceptionCallback, true);
        }

        public void MeasureOltsThreeJumperReference(OLTSEngine engine, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths, OPMType opmType, double calCordLength,
            OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
            // Three-jumper reference: the shared measurement, followed by subtracting the
            // calibration cord length from each measured length.
            MeasureOltsReference2or3Jumper(engine, testDirections, iors, wavelengths, opmType, (powerTestData, lengthTestData) =>
            {
                foreach(KeyValuePair<string, LengthTestData> entry in lengthTestData)
                {
                    // The length objects are changed in place. For example, a measured 2.3 with
                    // calCordLength 2.0 becomes 0.3, in whatever unit both values share.
                    entry.Value.MeasuredLength = entry.Value.MeasuredLength - calCordLength;
                }
                onRefsReceived(powerTestData, lengthTestData);
            }, exceptionCallback, false);
        }

        public void MeasureOrlMinReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors,
            IList<int> wavelengths, OPMType opmType,
            OnTestDataReceived<IList<object>> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
            // Min and max ORL references both go to MeasureOrlReference; only the isOrlMinRef flag
            // differs.
            MeasureOrlReference(engine, testDirections, iors, wavelengths, opmType, true, onRefsReceived, exceptionCallback);
        }

        public void MeasureOrlMaxReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors,
            IList<int> wavelengths, OPMType opmType,
            OnTestDataReceived<IList<object>> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
            // Forwards with isOrlMinRef false; the rest of the arguments are passed unchanged.
            MeasureOrlReference(engine, testDirections, iors, wavelengths, opmType, false, onRefsReceived, exceptionCallback);
        }

        /// <summary>
        /// Shared reference measurement for the two-jumper, three-jumper, self-reference and
        /// one-jumper methods. It sends a loss-plus-length test without references and splits the
        /// parsed results into power and length dictionaries keyed for the engine.
        /// </summary>
        private void MeasureOltsReference2or3Jumper(OLTSEngine engine, TestDirections testDirections, IList<double> iors,
            IList<int> wavelengths, OPMType opmType,
            OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
            OnErrorListener exceptionCallback, bool selfReference = false)
        {
            // Registers the event handler again before the measurement, as the test methods do.
            _protocol.SetOnGeminiEventListener(HandleGeminiEvent);

            // Create the test parameters.
            var parameters = new OltsTestParameters
            {
                Engine = engine,
                TestType = TestTypes.Olts | TestTypes.Length,
                Direction = testDirections,
                Iors = iors,
                Wavelengths = wavelengths,
                OpmType = opmType,
                ApplyReferences = false
            };

            // The self-reference flag is ORed into the combined Olts and Length test type, so all
            // three bits are sent.
            if (selfReference)
            {
                parameters.TestType |= TestTypes.SelfReference;
            }

            // Check some parameters.
            if (engine == null)
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");

            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");

            if (onRefsReceived == null)
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");

            // The parameters object is built before these checks, but nothing is sent until all of
            // them pass; each failure throws synchronously.
            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths",
                        string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            // Construct the request message.
            var request = new GeminiRequest
            {
                type = MessageTypes.PerformOltsTest,
                engine_id = parameters.Engine.ID,
                olts_request = new GeminiPerformOltsRequest
                {
                    test_type = (int)parameters.TestType,
                    test_direction = (int)parameters.Direction,
                    wavelength_for_length = -1
                }
            };

            // No reference or threshold fields are set, so the device measures without applying
            // stored references.
            for (int i = 0; i < parameters.Wavelengths.Count; i++)
                request.olts_request.wavelengths.Add(parameters.Wavelengths[i]);

            // Send the request.
            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                {
                    exceptionCallback(error);
                    return;
                }

                // An empty response becomes EmptyResponseException instead of reaching the parser.
                var results = response.olts_response;
                if (results == null)
                {
                    exceptionCallback(new EmptyResponseException("PerformOlts response was empty"));
                    return;
                }

                // The parse, the key building and the caller's callback all run in this try, so
                // any exception from them, including ArgumentException from a duplicate key, goes
                // to exceptionCallback.
                try
                {
                    // For example, results for 1310 and 1550 main-to-remote plus one length give
                    // two power entries and one length entry.
                    List<object> parsedResults = GeminiResultsParser.GetOltsTestData(results, parameters);
                    var powerTestData = new Dictionary<string, PowerTestData>();
                    var lengthTestData = new Dictionary<string, LengthTestData>();
                    foreach (object data in parsedResults)
                    {
                        if (data is PowerTestData)
                        {
                            // Power results are keyed by engine, OPM type, direction and integer
                            // wavelength, the same key format PerformTests later looks up.
                            PowerTestData testData = data as PowerTestData;
                            powerTestData.Add(GeminiReferenceUtility.MakeOltsRefKey(engine, testData.OpmType,
                                testData.TestDirection, (int)testData.Wavelength), testData);
                        }
                        else if (data is LengthTestData)
                            lengthTestData.Add(GeminiReferenceUtility.MakeLengthRefKey(engine), data as LengthTestData);
                    }

                    // Invoke callback.
                    onRefsReceived(powerTestData, lengthTestData);
                }
                catch (Exception exc)
                {
                    // The timeout is 20000 ms with a retry argument of 1, fewer than the test
                    // path's 2.
                    exceptionCallback(exc);
                }
            }, SET_MAIN_REMOTE_TIMEOUT, 1);
        }

        /// <summary>
        /// Validates the arguments, then measures through PerformSingleSidedOrlTest. The result
        /// list goes straight to onRefsReceived without any re-keying.
        /// </summary>
        protected internal void MeasureOrlReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors,
            IList<int> wavelengths,OPMType opmType,
            bool isOrlMinRef, OnTestDataReceived<IList<object>> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
            // Registers the event handler again before the ORL measurement.
            _protocol.SetOnGeminiEventListener(HandleGeminiEvent);

            // Create the test parameters.
            var parameters = new OltsTestParameters
            {
                Engine = engine,
                TestType = TestTypes.Orl,
                Direction = testDirections,
                Iors = iors,
                Wavelengths = wavelengths,
                OpmType = opmType,
                ApplyReferences = false
            };

            // Check some parameters.
            if (engine == null)
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");

            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");

            if (onRefsReceived == null)
                throw new ArgumentNullException("onRefsReceived");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");

            // Wavelengths[engine] must already be cached by GetWavelengths, or the indexer throws
            // KeyNotFoundException.
            foreach (int wavelength in wavelengths)
            {
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths",
                        string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }

            // Forwards engine, wavelengths and callbacks to PerformSingleSidedOrlTest with a fixed
            // two-entry IOR list of 1.47. That method always uses the main-to-remote direction and
            // the ORL test type.
            PerformSingleSidedOrlTest(engine, new List<double>(){1.47, 1.47}, wavelengths, onRefsReceived, exceptionCallback);
        }

        /// <summary>
        /// Builds ORL power references without contacting the device: -50 when isOrlMinRef is true,
        /// -25 otherwise. Each wavelength gets one entry per direction, and the dictionary is
        /// delivered synchronously.
        /// </summary>
        protected internal void DummyMeasureOrlPowerReference(OLTSEngine engine, IList<int> wavelengths, bool isOrlMinRef,
            OnReferencesReceived<PowerTestData> onOrlRefReceived,
            OnErrorListener exceptionCallback)
        {
            // Check params.
            if (engine == null)
                throw new ArgumentNullException("engine", "engine must be specified to perform a test.");

            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");

            if (onOrlRefReceived == null)
                throw new ArgumentNullException("onOrlRefReceived", "onOrlRefReceived must not be null.");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");

            // Make the power data.
            var orlRefs = new Dictionary<string, PowerTestData>();
            // For example, wavelengths 1310 and 1550 with isOrlMinRef true give four entries, each
            // at -50, with Coupled type.
            foreach (int wavelength in wavelengths)
            {
                // Set main to remote.
                double dataPowerMeasurement = isOrlMinRef
                                                  ? -50
                                                  : -25;

                // A new object is made for each direction so the two dictionary entries never
                // share state.
                PowerTestData data = new PowerTestData();
                data.PowerMeasurement = dataPowerMeasurement;
                data.OpmType = OPMType.Coupled;
                data.TestDirection = TestDirections.MainToRemote;
                data.Wavelength = wavelength;

                // Keys come from MakeOrlRefKey, not MakeOltsRefKey, so ORL references and loss
                // references use separate key formats.
                string key = GeminiReferenceUtility.MakeOrlRefKey(engine, data.TestDirection, wavelength);
                // A repeated wavelength overwrites the earlier entry instead of throwing, as Add
                // would.
                if (orlRefs.ContainsKey(key))
                    orlRefs[key] = data;
                else
                    orlRefs.Add(key, data);

                // Set remote to main.
                dataPowerMeasurement = isOrlMinRef
                                                  ? -50
                                                  : -25;

                data = new PowerTestData();
                data.PowerMeasurement = dataPowerMeasurement;
                data.OpmType = OPMType.Coupled;
                data.TestDirection = TestDirections.RemoteToMain;
                data.Wavelength = wavelength;

                key = GeminiReferenceUtility.MakeOrlRefKey(engine, data.TestDirection, wavelength);
                if (orlRefs.ContainsKey(key))
                    orlRefs[key] = data;
                else
                    orlRefs.Add(key, data);
            }

            // The callback runs on the caller's thread before the method returns.
            onOrlRefReceived(orlRefs);
        }

        public void MeasureOpmReference(OLTSEngine engine, IList<int> wavelengths, OPMType opmType,
                                        OnReferencesReceived<PowerTestData> callback, OnErrorListener exceptionCallback)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds zero loss references and a single zero length reference without contacting the
        /// device, and delivers them synchronously. It needs at least one wavelength, and an iors
        /// entry at the index of the largest wavelength.
        /// </summary>
        public void MeasureZeroReference(OLTSEngine engine, TestDirections testDirections,
            IList<double> iors, IList<int> wavelengths, OPMType opmType,
            OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
            OnErrorListener exceptionCallback)
        {
            // Check params.
            if (engine == null)
                throw new ArgumentNullException("engine", @"engine must be specified to perform a test.");

            // The guards throw synchronously. iors is not checked here; a null or too short iors
            // list fails later, when the length entry reads from it.
            if (wavelengths == null)
                throw new ArgumentNullException("wavelengths", "wavelengths must not be null.");

            if (onRefsReceived == null)
                throw new ArgumentNullException("onRefsReceived", "onRefsReceived must not be null.");

            if (exceptionCallback == null)
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback must not be null.");
            
            // Check parameters.
            foreach (int wavelength in wavelengths)
            {
                // Wavelengths[engine] requires GetWavelengths to have cached this engine.
                if (!Wavelengths[engine].Contains(wavelength))
                {
                    throw new ArgumentOutOfRangeException("wavelengths",
                        string.Format("unsupported wavelength specified: {0}", wavelength));
                }
            }
            
            // Build the power parameters.
            var powerData = new Dictionary<string, PowerTestData>();
            // Index of the largest wavelength. The strict comparison keeps the first index on
            // ties, so [1550, 1550] keeps index 0.
            int greatestIndex = 0;
            // An empty wavelength list adds no power entries; the later wavelengths[greatestIndex]
            // read then throws ArgumentOutOfRangeException.
            for (int index = 0; index < wavelengths.Count; index++)
            {
                int wavelength = wavelengths[index];

                // Track the index of the greater wavelength.
                if (wavelength > wavelengths[greatestIndex])
                    greatestIndex = index;

                // Bidirectional and MainToRemote produce a main-to-remote entry. Any other
                // direction value adds no power entries, but the length entry is still added.
                if (testDirections == TestDirections.Bidirectional ||
                    testDirections == TestDirections.MainToRemote)
                {
                    // Make power test data for main to remote.
                    double dataPowerMeasurement = 0;
                    // Zero power is the reference value; the OPM type comes from the caller's
                    // opmType.
                    PowerTestData data = new PowerTestData();
                    data.PowerMeasurement = dataPowerMeasurement;
                    data.OpmType = opmType;
                    data.TestDirection = TestDirections.MainToRemote;
                    data.Wavelength = wavelength;

                    // Add to result list.
                    string key = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.MainToRemote, wavelength);
                    // A repeated wavelength replaces the earlier entry instead of making Add
                    // throw.
                    if (powerData.ContainsKey(key))
                        powerData[key] = data;
                    else
                        powerData.Add(key, data);
                }

                // Bidirectional and RemoteToMain produce a remote-to-main entry, so Bidirectional
                // yields two entries per wavelength.
                if (testDirections == TestDirections.Bidirectional || testDirections == TestDirections.RemoteToMain)
                {
                    // Make power test data for remote to main.
                    double dataPowerMeasurement = 0;
                    PowerTestData data = new PowerTestData();
                    data.PowerMeasurement = dataPowerMeasurement;
                    data.OpmType = opmType;
                    data.TestDirection = TestDirections.RemoteToMain;
                    data.Wavelength = wavelength;

                    // Add to result list.
                    string key = GeminiReferenceUtility.MakeOltsRefKey(engine, opmType, TestDirections.RemoteToMain, wavelength);
                    // The same overwrite rule applies for repeated wavelengths in this direction.
                    if (powerData.ContainsKey(key))
                        powerData[key] = data;
                    else
                        powerData.Add(key, data);
                }
            }

            // Build the length parameters.
            var lengthData = new Dictionary<string, LengthTestData>();

            // Only add 1 length since it's always iOTDR.
            const double dataMeasuredLength = 0;
            LengthTestData data2 = new LengthTestData();
            // For example, wavelengths [1310, 1550] give greatestIndex 1, so the length entry uses
            // 1550.
            data2.Wavelength = wavelengths[greatestIndex];
            data2.MeasuredLength = dataMeasuredLength;
            data2.LengthReference = 0;
            // iors is indexed in parallel with wavelengths, so it must have an entry at
            // greatestIndex; with iors [1.467, 1.468] and the example above, the IOR is 1.468.
            data2.Ior = iors[greatestIndex];
            // The length entry always uses OpenAir, whatever opmType the power entries use.
            data2.OpmType = OPMType.OpenAir;

            // Add to result list.
            string key2 = GeminiReferenceUtility.MakeLengthRefKey(engine);
            // MakeLengthRefKey depends only on the engine, which is why exactly one length entry
            // is produced.
            lengthData.Add(key2, data2);

            // Notify callback on main thread.
            onRefsReceived(powerData, lengthData);
        }
    }
}
