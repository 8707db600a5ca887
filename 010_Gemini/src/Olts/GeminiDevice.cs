/*
 * Wraps a device behind a layered request protocol and exposes engine, mode, link-delay,
 * clean-slate and device-information operations. The first instance to be constructed builds one
 * protocol stack that every instance then shares. It then asks the device for its firmware version
 * and may swap that stack for a parallel one. Each operation builds a GeminiRequest, hands it to
 * the shared protocol and reports through a done or error callback. The Async variants run on a
 * pool thread that blocks until a callback fires or the token is cancelled. Engine lists and
 * device information are cached, and manifest messages from the messenger can override the
 * calibration date.
 */
using LANLADOR.Foundation.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

using Gemini.Olts.Messages;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace Gemini.Olts
{
    /// <summary>
    /// Abstract base; subclasses supply the pipe through the protected constructor, and every
    /// operation here goes through the static protocol that constructor sets up.
    /// </summary>
    public abstract class GeminiDevice : IEngineActivatorAsync
    {
        #region Constants
        /// <summary>
        /// Passed together with DEFAULT_RETRIES only by CleanSlate, GetEngines and
        /// GetDeviceInformation; SetMode and SetLinkDelay call the SendRequest overload without
        /// these values.
        /// </summary>
        private const int DEFAULT_TIME_OUT = 3000; //3 seconds.
        /// <summary>
        /// Filler link delay for any engine whose position has no entry in the caller's delay list,
        /// including when that list is null or empty.
        /// </summary>
        private const int DEFAULT_LINK_DELAY = -1;
        /// <summary>
        /// Compared as a string, not as a parsed version, against the device's reported firmware
        /// version in the constructor.
        /// </summary>
        private const string FIRMWARE_VERSION_WITH_PARALLEL_SUPPORT = "v1.0.A165";
        private const int DEFAULT_RETRIES = 5;
        #endregion

        #region Fields
        /// <summary>
        /// Static, so it is shared by all instances and subclasses. The first constructor assigns
        /// it, and the device-information callback may later replace it with the parallel layer.
        /// </summary>
        protected static IGeminiProtocol _protocol = null;
        /// <summary>
        /// Last device-information response. It is set to null before each request to the device
        /// and reused only when a caller passes useCache.
        /// </summary>
        protected GeminiDeviceInfoResponse _deviceInfo = null;
        /// <summary>
        /// Engine list from the last successful GetEngines. It is set to null before each fresh
        /// request, so callers asking for the cache go to the device until a reply arrives.
        /// </summary>
        protected List<OLTSEngine> _engines = null;
        /// <summary>
        /// Set from ManfiestInformationChanged messages. When it is not null, its first element's
        /// CalibrationDate replaces the date parsed from the device reply.
        /// </summary>
        private List<FoundationManifest> CachedManifests;

        /// <summary>
        /// Runs on whatever thread the messenger delivers on; it replaces the list reference
        /// without taking _lock.
        /// </summary>
        private void UpdateManifestInformation(List<FoundationManifest> manifests)
        {
            CachedManifests = manifests;
        }

        #endregion

        /// <summary>
        /// Held only around the assignment of _deviceInfo in the GetDeviceInformation reply
        /// handler.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Resolved once per instance from the service locator, which is cast to SimpleIoc before
        /// the lookup.
        /// </summary>
        private IMessenger _messenger = (ServiceLocator.Current as SimpleIoc).GetInstance<IMessenger>();

        protected GeminiDevice(FoundationPipe pipe)
        {
            // Each instance registers itself, so every live device receives manifest updates, not
            // only the one that built the protocol.
            _messenger.Register<ManfiestInformationChanged>(this, (message) => UpdateManifestInformation(message.Manifests));

            // Only runs while no stack exists. Later instances reuse the existing stack, and the
            // pipe passed to them is not used here.
            if (_protocol == null)
            {
                // Stack order from the outside in: queued, then timeout, then the direct layer
                // that writes to the pipe.
                DirectGeminiProtocol protocol = DirectGeminiProtocol.GetInstance();
                protocol.SetPipe(pipe);

                TimeoutGeminiProtocol timeoutProtocol = new TimeoutGeminiProtocol(protocol);
                QueuedGeminiProtocol queuedProtocol = QueuedGeminiProtocol.GetSingleton();
                queuedProtocol.SetNextLayer(timeoutProtocol);
                _protocol = queuedProtocol;

                // This request goes through the queued stack just built, and its callback may run
                // after the constructor has returned. Requests sent in the meantime wait in the
                // queue.
                GetDeviceInformation((info) =>
                {
                    // String.Compare orders strings character by character, so a version such as
                    // "v1.0.A200" compares as greater. A null firmware version sorts before any
                    // string and keeps the queued protocol.
                    if (String.Compare(info.FirmwareVersion, FIRMWARE_VERSION_WITH_PARALLEL_SUPPORT) >= 0)
                    {
                        Logger.GetLogger().Log(string.Format("[GeminiDevice::GeminiDevice] Changing queue protocol to parallel protocol because firmware {0} supports it.", info.FirmwareVersion));

                        ParallelGeminiProtocol parallelProtocol = ParallelGeminiProtocol.GetSingleton();
                        // The parallel layer builds its own next layers from the same pipe instead
                        // of reusing the timeout and direct layers built above.
                        parallelProtocol.InitializeNextLayers(pipe);

                        // If we are currently waiting on some pending items.. we might as well
                        // send those to the new protocol.

                        List<QueueProtocolItem> itemsToSend = (_protocol as QueuedGeminiProtocol).PendingItemsInProtocol();

                        // The pending items are read before _protocol is reassigned, so nothing
                        // queued so far is lost. From here on, new requests from any instance go
                        // to the parallel layer.
                        _protocol = parallelProtocol;

                        // Each pending item is resent with its original listener, so callers
                        // waiting on those requests still get their reply.
                        foreach (var item in itemsToSend)
                        {
                            _protocol.SendRequest(item.Request, item.Listener);
                        }
                    }
                    else
                    {
                        Logger.GetLogger().Log(string.Format("[GeminiDevice::GeminiDevice] Not changing queue protocol to parallel protocol because firmware {0} does not support it.", info.FirmwareVersion));
                    }
                }, (exception) =>
                {
                    // On failure the queued protocol stays in place; nothing is retried here.
                    Logger.GetLogger().Log("[GeminiDevice::GeminiDevice] Failed to get device information to change queue protocol to parallel protocol.");
                });
            }
        }

        /// <summary>
        /// Returns null both for a null or empty input and when no engine could be parsed, so
        /// callers cannot tell these cases apart.
        /// </summary>
        protected IList<OLTSEngine> GetEnginesFromResponse(List<GeminiEngine> engines)
        {
            if (engines == null || engines.Count == 0)
            {
                return null;
            }

            List<OLTSEngine> result = new List<OLTSEngine>();

            // Port 99 is treated as a separate entry. Find returns the first such engine, or null
            // when there is none.
            GeminiEngine oldCommPort = engines.Find(x => x.port == 99);

            if (oldCommPort != null)
            {
                // The port-99 entry is rebuilt only when one of its two lists is empty; otherwise
                // its lists are used as sent.
                if (oldCommPort.wavelengths.Count == 0 || oldCommPort.opm_wavelengths.Count == 0)
                {
                    // Every engine on another port contributes its wavelengths to the port-99
                    // entry.
                    List<GeminiEngine> replacementEngines = engines.FindAll(x => x.port != 99);

                    List<int> commWavelengths = new List<int>();
                    List<int> opmWavelengths = new List<int>();

                    // Both lists are merged in engine order. The comm wavelength is overwritten on
                    // each pass, so the last non-99 engine's value wins. For example, [10,20] and
                    // [20,30] merge to [10,20,20,30] before Distinct.
                    foreach (var engine in replacementEngines)
                    {
                        commWavelengths.AddRange(engine.wavelengths);
                        opmWavelengths.AddRange(engine.opm_wavelengths);

                        // Do a little cheating and set the comm wavelength here.
                        oldCommPort.comm_wavelength = engine.comm_wavelength;
                    }

                    // Both lists are cleared even if only one was empty, so a non-empty list is
                    // also replaced by the merged union.
                    oldCommPort.wavelengths.Clear();
                    oldCommPort.opm_wavelengths.Clear();

                    // Distinct removes the overlap, turning the merged [10,20,20,30] from the
                    // example into [10,20,30].
                    oldCommPort.wavelengths.AddRange(commWavelengths.Distinct());
                    oldCommPort.opm_wavelengths.AddRange(opmWavelengths.Distinct());
                }
            }

            // The port-99 engine is parsed and returned along with the rest. Null entries are
            // logged and skipped instead of failing the whole list.
            foreach (GeminiEngine engine in engines)
            {
                OLTSEngine oltsEngine = ParseOltsEngine(engine);
                if (oltsEngine == null)
                {
                    Logger.GetLogger().Log("[GeminiDevice::GetEnginesFromResponse] Failed to parse gemini engine.");
                }
                else
                {
                    result.Add(oltsEngine);
                }
            }

            // Order follows GeminiEngineUtility.GetEngineIndex of each port, not the order the
            // device sent them in.
            result.Sort((x, y) =>
            {
                return GeminiEngineUtility.GetEngineIndex(x.Port).CompareTo(GeminiEngineUtility.GetEngineIndex(y.Port));
            });

            if (result.Count == 0)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// With an empty delay list, every engine gets DEFAULT_LINK_DELAY through
        /// GetLinkDelayOrDefaultValue.
        /// </summary>
        public void SetMode(List<EngineModes> modes, OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            SetMode(modes, new List<int>(), listener, exceptionCallback);
        }

        /// <summary>
        /// Throws at once on null modes or callbacks. The null check comes before anything is sent,
        /// so a bad call never reaches the device.
        /// </summary>
        public void SetMode(List<EngineModes> modes, List<int> linkDelays, OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            if (modes == null || listener == null || exceptionCallback == null)
                throw new InvalidFoundationStateException("SetMode parameters are invalid");

            // The TURBO_TIMING lines log milliseconds since DateTime.MinValue plus a wall-clock
            // stamp, so before, in-reply and after times can be lined up.
            Logger.GetLogger().Log(string.Format("TURBO_TIMING OLTSDevice.SetOltsMode  before SendRequest() |{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));

            // CreateSetModeRequest fills three index-aligned lists, one entry per mode.
            GeminiRequest request = new GeminiRequest()
            {
                type = MessageTypes.SetMode,
                set_modes = CreateSetModeRequest(modes, linkDelays)
            };

            // The lambda runs when the protocol delivers a reply or an error, which may happen
            // after SetMode has returned. The reply body is not examined.
            _protocol.SendRequest(request, (response, exception) =>
            {
                if (exception != null)
                {
                    exceptionCallback(exception);
                }
                else
                {
                    Logger.GetLogger().Log(string.Format("TURBO_TIMING GeminiDevice.SetOltsMode  in SendRequest() response delegate |{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));
                    listener();
                }
            });

            Logger.GetLogger().Log(string.Format("TURBO_TIMING GeminiDevice.SetOltsMode  after SendRequest() |{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));
        }

        /// <summary>
        /// Adapts the callback API to a Task. Cancelling only completes the task as cancelled; the
        /// request already handed to the protocol is not withdrawn, and its later result is dropped
        /// because the Try* calls do nothing on a finished task.
        /// </summary>
        public Task SetLinkDelayAsync(int length, IList<OLTSEngine> engines, IList<int> linkDelays, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<object>();

            // If the token is already cancelled, Register runs the callback immediately, so the
            // task may already be cancelled before the request is sent.
            CancellationTokenRegistration registration = cancellationToken.Register(()=> tcs.TrySetCanceled());
            // The continuation disposes the registration however the task ends, so the token holds
            // no reference once the task is finished.
            tcs.Task.ContinueWith(t => registration.Dispose());
            SetLinkDelay(length, engines, linkDelays, () => tcs.TrySetResult(null), ex => tcs.TrySetException(ex));
            return tcs.Task;
        }

        /// <summary>
        /// Unlike SetMode, nothing is validated here. Either callback may be null, which the ?.
        /// calls allow.
        /// </summary>
        public void SetLinkDelay(int length, IList<OLTSEngine> engines, IList<int> linkDelays, OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            GeminiRequest request = new GeminiRequest()
            {
                type = MessageTypes.SetLinkDelay,
                set_link_delay = CreateLinkDelayRequest(length, engines, linkDelays)
            };

            _protocol.SendRequest(request, (response, exception) =>
            {
                if (exception != null)
                {
                    exceptionCallback?.Invoke(exception);
                }
                else
                {
                    listener?.Invoke();
                }
            });
        }

        /// <summary>
        /// The task is marked cancelled without running if the token is already cancelled when
        /// Task.Run is called.
        /// </summary>
        public Task<bool> CleanSlateAysnc(CancellationTokenSource cancelSource)
        {
            return Task.Run(()=>
            {
                Logger.GetLogger().Log(string.Format("TURBO_TIMING GeminiDevice.CleanSlateAysnc  begin task block |{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));

                // Written by the error callback on another thread and read here only after the
                // event is set.
                Exception exception = null;

                // Block this task until OLT unit has finished CleanSlate.
                ManualResetEventSlim reset = new ManualResetEventSlim(false);
                CleanSlate(
                    ()=>
                    {
                        reset.Set();
                    },
                    (error)=>
                    {
                        exception = error;
                        reset.Set();
                    });

                // Wait(token) throws OperationCanceledException if the token is cancelled while
                // waiting, and Task.Run reports that as a cancelled task rather than false.
                reset.Wait(cancelSource.Token);

                // Reached only once the event has been set, so false means cancellation was seen
                // after the device had already replied.
                if(cancelSource.IsCancellationRequested)
                {
                    return false;
                }

                if(exception != null)
                {
                    // An error reported by CleanSlate faults the returned task.
                    throw exception;
                }

                Logger.GetLogger().Log(string.Format("TURBO_TIMING GeminiDevice.CleanSlateAysnc end task block |{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyyy HH:mm:ss.ffff")));

                return true;
            }, cancelSource.Token);
        }

        /// <summary>
        /// Both callbacks are required because the reply handler calls them without null checks.
        /// </summary>
        public void CleanSlate(OnDoneListener listener, OnErrorListener exceptionCallback)
        {
            if (listener == null || exceptionCallback == null)
            {
                throw new InvalidFoundationStateException("Listeners must be set");
            }

            Logger.GetLogger().Log(string.Format("TURBO_TIMING GeminiDevice.CleanSlate  about to send request |{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));


            GeminiRequest request = new GeminiRequest()
            {
                type = MessageTypes.CleanSlate
            };

            // The timeout and retry count here are passed straight to the protocol layer.
            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                {
                    exceptionCallback(error);
                }
                else
                {
                    listener();
                }
            }, DEFAULT_TIME_OUT, DEFAULT_RETRIES);

            Logger.GetLogger().Log(string.Format("TURBO_TIMING GeminiDevice.CleanSlate  after send request |{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fffff")));
        }

        /// <summary>
        /// Same blocking pattern as CleanSlateAysnc. The result may be null either because
        /// cancellation was seen after the wait or because the device reported no usable engines.
        /// </summary>
        public Task<IList<OLTSEngine>> GetEnginesAsync(CancellationTokenSource cancelSource)
        {
            return Task.Factory.StartNew(()=>
            {
                Logger.GetLogger().Log(string.Format("TURBO_TIMING GeminiDevice.GetEnginesAsync  start task |{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));

                IList<OLTSEngine> engines = null;
                Exception exception = null;

                ManualResetEventSlim reset = new ManualResetEventSlim(false);
                // Called with useCache left false, so every call here goes to the device.
                GetEngines((list) =>
                {
                    engines = list;

                    reset.Set();
                },
                (error) =>
                { 
                    exception = error;

                    reset.Set();
                });

                // Throws OperationCanceledException if cancelled while waiting, which ends the
                // task as cancelled.
                reset.Wait(cancelSource.Token);

                if(cancelSource.Token.IsCancellationRequested)
                {
                    return null;
                }

                if(exception!=null)
                {
                    throw exception;
                }

                Logger.GetLogger().Log(string.Format("TURBO_TIMING GeminiDevice.GetEnginesAsync  end task |{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));

                return engines;
            },cancelSource.Token);
        }

        /// <summary>
        /// With useCache, a cached list is returned synchronously on the caller's thread. Otherwise
        /// the callback runs later from the protocol's reply.
        /// </summary>
        public void GetEngines(OnEnginesReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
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

            // A cache that holds null (never fetched, cleared, or an empty device reply) always
            // falls through to a device request.
            if (useCache && _engines != null)
            {
                // This is an optimization for servers.
                callback(_engines);
                return;
            }

            // Clear our cache if we are about to update the device.
            _engines = null;

            // Don't have any cached data, pass through the reqeust to our device
            GeminiRequest request = new GeminiRequest()
            {
                type = MessageTypes.GetEngines
            };

            _protocol.SendRequest(request, (response, exception) =>
            {
                if (exception != null)
                {
                    exceptionCallback(exception);
                }
                else
                {
                    // A reply without engine_response is turned into an EmptyResponseException, so
                    // the caller waits on exactly one of the two callbacks.
                    GeminiEnginesResponse subResponse = response.engine_response;
                    if (subResponse == null)
                    {
                        // An empty reply is reported through exceptionCallback so callers
                        // waiting on the callbacks are released.
                        exceptionCallback(new EmptyResponseException("GetEngines call resulted in an empty response."));
                        return;
                    }

                    IList<OLTSEngine> engines;
                    try
                    {
                        // Conversion errors are caught and routed to exceptionCallback so they do
                        // not escape into the protocol's reply thread.
                        engines = GetEnginesFromResponse(subResponse.engines);
                    }
                    catch (Exception conversionEx)
                    {
                        exceptionCallback(conversionEx);
                        return;
                    }

                    // GetEnginesFromResponse returns a List or null, so the cast holds. A null
                    // result leaves the cache empty and is still passed to callback.
                    _engines = (List<OLTSEngine>)engines;
                    callback(engines);
                }
            }, DEFAULT_TIME_OUT, DEFAULT_RETRIES);
        }

        /// <summary>
        /// Both paths build DeviceInformation the same way; only the source of the fields differs.
        /// </summary>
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

            // The cached path runs synchronously, but it still recomputes the calibration date
            // from the current CachedManifests.
            if (useCache && _deviceInfo != null)
            {
                // This is an optimization for servers.
                DateTime retrievedCalibrationTime = DateTime.Now;

                // Without manifests, the date comes from the device string read as eight digits,
                // year then month then day. A null or malformed string yields DateTime.MinValue.
                if (CachedManifests == null)
                {
                    // The fallback.
                    retrievedCalibrationTime = DateTime.TryParseExact(
                            _deviceInfo.calibration_date, 
                            "yyyyMMdd", 
                            System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, 
                            System.Globalization.DateTimeStyles.None, out retrievedCalibrationTime) ? 
                        retrievedCalibrationTime : DateTime.MinValue;
                }
                else
                {
                    // Sometimes the manifest is loaded but it hasn't been set with the right timestamp yet.. 
                    retrievedCalibrationTime = CachedManifests[0].CalibrationDate.HasValue ? CachedManifests[0].CalibrationDate.Value : retrievedCalibrationTime;
                }

                // Calibration time comes from the branch above; every other field is copied from
                // the cached response.
                callback(
                    new DeviceInformation(
                        _deviceInfo.receive_hardware_version, 
                        _deviceInfo.transmit_hardware_version,
                        _deviceInfo.serial_number, 
                        retrievedCalibrationTime,
                        _deviceInfo.description,
                        _deviceInfo.protocol_version,
                        _deviceInfo.model_information,
                        _deviceInfo.firmware_version
                    )
                );
                return;
            }

            // Clear our cache if we are about to get information from the device.
            _deviceInfo = null;

            // Don't have any cached data, pass through the reqeust to our device
            GeminiRequest request = new GeminiRequest()
            {
                type = MessageTypes.GetDeviceInformation
            };

            // _deviceInfo was cleared just before this call, so useCache callers go to the device
            // until this reply is stored.
            _protocol.SendRequest(request, (response, exception) =>
            {
                if (exception != null)
                {
                    exceptionCallback(exception);
                }
                else
                {
                    // Same empty-reply rule as GetEngines: a missing info_response is reported as
                    // EmptyResponseException.
                    GeminiDeviceInfoResponse subResponse = response.info_response;
                    if (subResponse == null)
                    {
                        exceptionCallback(new EmptyResponseException("GetDeviceInfo call resulted in an empty response."));
                        return;
                    }

                    // Starting value that is kept only when a manifest is present but has no
                    // CalibrationDate.
                    DateTime retrievedCalibrationTime = DateTime.Now;

                    if (CachedManifests == null)
                    {
                        // The fallback.
                        retrievedCalibrationTime = DateTime.TryParseExact(
                                subResponse.calibration_date,
                                "yyyyMMdd",
                                System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat,
                                System.Globalization.DateTimeStyles.None, out retrievedCalibrationTime) ?
                            retrievedCalibrationTime : DateTime.MinValue;
                    }
                    else
                    {
                        // Sometimes the manifest is loaded but it hasn't been set with the right timestamp yet.. 
                        retrievedCalibrationTime = CachedManifests[0].CalibrationDate.HasValue ? CachedManifests[0].CalibrationDate.Value : retrievedCalibrationTime;
                    }

                    // The response is stored under _lock before the callback is built, so the
                    // constructor's firmware check and later cached calls see this reply.
                    lock (_lock)
                    {
                        _deviceInfo = subResponse;
                    }

                    // Built from the response just stored, with the calibration time chosen above.
                    callback(
                        new DeviceInformation(
                            _deviceInfo.receive_hardware_version,
                            _deviceInfo.transmit_hardware_version,
                            _deviceInfo.serial_number,
                            retrievedCalibrationTime,
                            _deviceInfo.description,
                            _deviceInfo.protocol_version,
                            _deviceInfo.model_information,
                            _deviceInfo.firmware_version
                        )
                    );
                }
            }, DEFAULT_TIME_OUT, DEFAULT_RETRIES);
        }

        #region Convertion for misc objects

        /// <summary>
        /// Returns null only for a null engine. Wavelengths and OPM wavelengths keep only entries
        /// greater than zero, so [0,10,-1] becomes [10].
        /// </summary>
        private static OLTSEngine ParseOltsEngine(GeminiEngine engine)
        {
            if (engine == null)
            {
                Logger.GetLogger().Log("GeminiDevice.cs: Can not parse null engine");
                return null;
            }

            OLTSEngine oltsEngine = new OLTSEngine(engine.engine_id);
            oltsEngine.Wavelengths = engine.wavelengths.FindAll(x => x > 0);

            if (oltsEngine.Wavelengths == null)
            {
                Logger.GetLogger().Log("Engine contained no wavelengths");
            }

            oltsEngine.CommWavelength = engine.comm_wavelength;
            oltsEngine.OPMWavelengths = engine.opm_wavelengths.FindAll(x => x > 0);
            if (oltsEngine.OPMWavelengths == null)
            {
                Logger.GetLogger().Log("Engine contained no OPM wavelengths");
            }

            try
            {
                // The raw port number is cast onto PhysicalPorts; the port-99 entry handled in
                // GetEnginesFromResponse is stored here as that value.
                oltsEngine.Port = (PhysicalPorts)engine.port;
            }
            catch (Exception exception)
            {
                Logger.GetLogger().Log("Failed to parse the physical ports. {0}", exception);
                oltsEngine.Port = PhysicalPorts.Unknown;
            }

            return oltsEngine;
        }

        /// <summary>
        /// The three lists engine_ids, modes and link_delays gain one entry per mode at the same
        /// index. For example, three modes with delays [5] give link_delays [5,-1,-1].
        /// </summary>
        private GeminiSetModeRequest CreateSetModeRequest(IList<EngineModes> modes, IList<int> linkDelays)
        {
            if (modes == null)
            {
                return null;
            }

            // A null list becomes one default per mode. An empty or short list is padded by
            // GetLinkDelayOrDefaultValue instead.
            if (linkDelays == null)
            {
                linkDelays = Enumerable.Repeat(DEFAULT_LINK_DELAY, modes.Count).ToList();
            }

            GeminiSetModeRequest request = new GeminiSetModeRequest();
            int index = 0;
            foreach (EngineModes mode in modes)
            {
                request.engine_ids.Add(mode.Engine.ID);
                request.modes.Add((int)mode.Mode);

                int linkDelay = GetLinkDelayOrDefaultValue(linkDelays, index++);

                request.link_delays.Add(linkDelay);
            }

            return request;
        }

        /// <summary>
        /// Same index alignment as CreateSetModeRequest, using engines instead of modes; a null
        /// engines list gives a null request body.
        /// </summary>
        private GeminiSetLinkDelayRequest CreateLinkDelayRequest(int length, IList<OLTSEngine> engines, IList<int> linkDelays)
        {
            if (engines == null)
            {
                return null;
            }

            if (linkDelays == null)
            {
                linkDelays = Enumerable.Repeat(DEFAULT_LINK_DELAY, engines.Count).ToList();
            }

            GeminiSetLinkDelayRequest request = new GeminiSetLinkDelayRequest();
            int index = 0;
            foreach (OLTSEngine engine in engines)
            {
                request.engine_ids.Add(engine.ID);
                // Set on every pass to the same value, so an empty engines list leaves length at
                // the request's initial value.
                request.length = length;

                int linkDelay = GetLinkDelayOrDefaultValue(linkDelays, index++);

                request.link_delays.Add(linkDelay);
            }

            return request;
        }

        /// <summary>
        /// Any index outside 0..Count-1 maps to DEFAULT_LINK_DELAY, which is how short delay lists
        /// are padded.
        /// </summary>
        private static int GetLinkDelayOrDefaultValue(IList<int> linkDelays, int index)
        {
            return index < 0 || index >= linkDelays.Count() ? DEFAULT_LINK_DELAY : linkDelays.ElementAt(index);
        }
        #endregion

        ///
        /// This method returns Task<bool> so it can be cancelled cooperatively.
        /// On cancellation, it returns false.
        ///
        public Task<bool> ActivateEnginesAsync(List<OLTSEngine> engines, GeminiModes mode, CancellationTokenSource cancelSource)
        {
            // The empty delay list means every engine gets DEFAULT_LINK_DELAY.
            return ActivateEnginesAsync(engines, new List<int>(), mode, cancelSource);
        }

        ///
        /// This method returns Task<bool> so it can be cancelled cooperatively.
        /// On cancellation, it returns false.
        ///
        public Task<bool> ActivateEnginesAsync(List<OLTSEngine> engines, List<int> linkDelays, GeminiModes mode, CancellationTokenSource cancelSource)
        {
            // Calls ActivateEngines with cleanFirst set to false, so no CleanSlate is sent.
            // Cancellation behaves as in CleanSlateAysnc: while waiting it ends as a cancelled
            // task, and after the wait it returns false.
            return Task.Factory.StartNew(() =>
            {
                Exception exception = null;
                ManualResetEventSlim reset = new ManualResetEventSlim(false);

                ActivateEngines(engines, linkDelays, false, mode,
                    new OnActivated(()=>
                    {
                        reset.Set();
                    }),
                    (error)=>
                    {
                        exception = error;
                        reset.Set();
                    });

                reset.Wait(cancelSource.Token);

                if(cancelSource.Token.IsCancellationRequested)
                {
                    return false;
                }

                if(exception!=null)
                {
                    throw exception;
                }

                return true;
            }, cancelSource.Token);
        }

        /// <summary>
        /// With cleanFirst, CleanSlate is sent without waiting for its reply, then SetMode is sent
        /// right after. A CleanSlate failure is passed to exceptionCallback, so that callback can
        /// fire even when successCallback also does.
        /// </summary>
        public void ActivateEngines(List<OLTSEngine> engines, List<int> linkDelays, bool cleanFirst, GeminiModes mode, OnActivated successCallback, OnErrorListener exceptionCallback)
        {
            if (cleanFirst)
            {
                CleanSlate(() => Logger.GetLogger().Log("GeminiDevice: {0}", "Cleaned the slate"),
                    exceptionCallback);
            }

            // Every engine gets the same mode, in list order, which also fixes which linkDelays
            // entry each engine receives.
            List<EngineModes> modes = new List<EngineModes>();
            foreach (OLTSEngine engine in engines)
            {
                modes.Add(new EngineModes(engine, mode));
            }

            // successCallback is wrapped in a lambda so it can be passed where SetMode expects an
            // OnDoneListener.
            SetMode(modes, linkDelays, () => successCallback(), exceptionCallback);
        }
    }

}
