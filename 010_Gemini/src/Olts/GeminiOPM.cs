/*
 * Turns Gemini OPM data events into OPMTestData lists for one registered listener, and starts and
 * stops live OPM readings by sending a PerformOpmTest request through the base device's protocol.
 * Each event is deserialized, its readings are scaled by 1/100, and every result is written to a
 * per-wavelength cache and to that wavelength's age counter. When the event reports a wave ID, the
 * listener gets the cached readings of every wavelength still young enough in that counter, not
 * just the event's own readings. The cache and counter are shared only by these event handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    /// <summary>
    /// Allows reading of the ports available on the gemin.
    /// </summary>
    public class GeminiOPM : GeminiDevice, IOPM, IEngineActivator
    {
        /// <summary>
        /// Timeout in milliseconds passed only when stopping live data.
        /// </summary>
        private const int DEFAULT_TIMEOUT_MS = 1000;
        /// <summary>
        /// Raw OPM readings arrive as hundredths, so dividing by this gives the value; for example
        /// -1523 becomes -15.23.
        /// </summary>
        private const double OPM_DB_CONST = 100.0;
        /// <summary>
        /// A wavelength's counter is dropped once it exceeds this value, which happens on the
        /// fourth event in a row that lacks it.
        /// </summary>
        private const int MAX_COUNT_BEFORE_REMOVE = 4;

        /// <summary>
        /// Wavelength lists recorded per engine by GetWavelengths; one entry per engine, replaced
        /// on each call.
        /// </summary>
        private Dictionary<OLTSEngine, IList<int>> _wavelengths;
        //第一个是波长，第二个是该波长刷新的次数
        private Dictionary<int, int> _waveCount;
        /// <summary>
        /// Latest reading per integer wavelength; entries are replaced but never removed, so it can
        /// hold wavelengths no longer in _waveCount.
        /// </summary>
        private Dictionary<int, OPMTestData> _cache;

        private readonly FoundationPipe _pipe;
        private readonly string OPM_DATA_EVENT = "gemini.opm.new.data";
        private OnTestDataReceived<List<OPMTestData>> _newDataListener;

        public GeminiOPM(FoundationPipe pipe) : base(pipe)
        {
            _wavelengths = new Dictionary<OLTSEngine, IList<int>>();
            _waveCount = new Dictionary<int, int>();
            _cache = new Dictionary<int, OPMTestData>();

            _pipe = pipe;
            // Subscribing here means events arrive from construction on, but they are dropped
            // until SetOnTestDataReceived supplies a listener.
            _pipe.AddFoundationEventListener(OPM_DATA_EVENT, OpmDataEvent);
        }

        public void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback,
            bool useCache = false)
        {
            //Need to cache wavelengths per engine since OPM may have been written over to talk to sweep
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
            // Remove then Add replaces any earlier list for this engine, since Add alone would
            // throw on a duplicate key.
            if (_wavelengths.ContainsKey(engine))
            {
                _wavelengths.Remove(engine);
            }
            _wavelengths.Add(engine, engine.Wavelengths);
            // The callback runs synchronously with the engine's own list; no device request is
            // made.
            callback(engine.Wavelengths, engine);
        }

        public void SetOnTestDataReceived(OnTestDataReceived<List<OPMTestData>> dataReceived)
        {
            _newDataListener = dataReceived;
        }

        private void OpmDataEvent(string id, string address, int port, byte[] data)
        {
            Logger.GetLogger().Verbose("GeminiOPM: {0}", "New OPM data has been received");
            // Checked before deserializing, so events nobody listens to are not parsed at all.
            if (_newDataListener == null)
            {
                //We aren't listeing for new data we'll let it just get swallowed
                return;
            }
            GeminiResponse message = null;
            try
            {
                message = ProtoBuf.Serializer.Deserialize<GeminiResponse>(new MemoryStream(data));
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("GeminiOPM: {0}. {1}", "Error trying to deserialize the gemini new opm data event", ex);
                return;
            }

            int tone = message.opm_response.tone;
            List<int> readings = message.opm_response.readings;
            List<int> wavelengths = message.opm_response.wavelengths;
            bool isWaveId = message.opm_response.wave_id_detected;

            var results = new List<OPMTestData>();
            // 这个for循环将上层传下来的results转换为Results
            for (int i = 0; i < wavelengths.Count; i++)
            {
                // Readings and wavelengths are paired by index, and every item shares the
                // message's tone and wave ID flag.
                OPMTestData data2 = new OPMTestData
                {
                    Tone = tone,
                    Wavelength = wavelengths[i],
                    PowerMeasurement = readings[i] / OPM_DB_CONST,
                    IsWaveId = isWaveId,
                };
                results.Add(data2);
            }

            // Caching must come before the count update and the lookup below, so
            // GetResultsBasedOnCount finds a cached entry for each wavelength in this event.
            AddToCache(results);
            UpdateWaveCount(results);

            if (results.Count > 0)
            {
                // All results share one wave ID flag, so checking the first is enough; an empty
                // event skips this and passes the empty list on.
                if (results[0].IsWaveId)
                {
                    _newDataListener(GetResultsBasedOnCount());
                    return;
                }
            }
            _newDataListener(results);
        }


        /// <summary>
        /// This function will use the power and wavelength counts to create new results that will be returned.
        /// </summary>
        private List<OPMTestData> GetResultsBasedOnCount()
        {
            var list = new List<OPMTestData>();
            // Walks the wavelengths still in _waveCount, that is, seen in this event or one of the
            // three before it, and returns each one's latest cached reading; a key missing from
            // the cache is logged and skipped.
            foreach (KeyValuePair<int, int> entry in _waveCount)
            {
                if (!_cache.ContainsKey(entry.Key))
                {
                    Logger.GetLogger().Error("GeminiOPM: {0}", "Results cache is invalid");
                    continue;
                }
                OPMTestData data = _cache[entry.Key];
                list.Add(data);
            }
            return list;
        }

        private void AddToCache(List<OPMTestData> results)
        {
            foreach (OPMTestData result in results)
            {
                var wavelength = (int)result.Wavelength;
                if (_cache.ContainsKey(wavelength))
                {
                    _cache.Remove(wavelength);
                }
                _cache.Add(wavelength, result);
            }
        }

        private void UpdateWaveCount(List<OPMTestData> results)
        {
            // 每来一个新的波长数据就将_waveCount的Value清0.
            foreach (OPMTestData result in results)
            {
                // Wavelengths present in this event restart at zero, so after the increment below
                // they hold 1.
                var wavelength = (int)result.Wavelength;
                if (_waveCount.ContainsKey(wavelength))
                {
                    _waveCount[wavelength] = 0;
                }
                else {
                    _waveCount.Add(wavelength, 0);
                }
            }

            // 这是为了将所有键值对都加到keys这个key里面，这个key是所有出现过的波长
            var keys = new List<int>();
            // Keys are copied first so counters can be updated and entries removed without
            // enumerating the dictionary that is being changed.
            foreach (KeyValuePair<int, int> entry in _waveCount)
            {
                keys.Add(entry.Key);
            }

            var toRemove = new List<int>();
            // 如果_waveCount >4 则将这个波长从key中移除掉
            foreach (int key in keys)
            {
                // Example: a wavelength last seen three events ago now goes from 3 to 4 and stays;
                // one last seen four events ago reaches 5 and is removed.
                _waveCount[key] += 1;
                if (_waveCount[key] > MAX_COUNT_BEFORE_REMOVE)
                {
                    toRemove.Add(key);
                }
            }

            // Removal happens after the counting loop so _waveCount is not changed while keys are
            // still being counted.
            foreach (var remove in toRemove)
            {
                _waveCount.Remove(remove);
            }
        }

        public void StartLiveData(OLTSEngine engine, int wavelength, OnActivated activated, OnErrorListener errorCallback)
        {
            // Error responses go to errorCallback; any other completion calls activated, and the
            // response body is not read.
            var request = GenerateStartStopRequest(engine, wavelength);
            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                {
                    errorCallback(error);
                    return;
                }
                activated();
            });
        }

        public void StopLiveData(OLTSEngine engine, OnActivated activated, OnErrorListener errorCallback)
        {
            Logger.GetLogger().Log("Stop live data has been sent");
            // A wavelength of -1 in the same request type is what stops live data.
            var request = GenerateStartStopRequest(engine, -1);
            // Unlike start, stop passes a 1000 ms timeout and a retry count of 1.
            _protocol.SendRequest(request, (response, error) =>
            {
                Logger.GetLogger().Log("Stop live data received");
                // An OpmAlreadyStopppedException counts as success, so stopping an already stopped
                // OPM still calls activated.
                if (error != null && !(error is OpmAlreadyStopppedException))
                {
                    errorCallback(error);
                    return;
                }
                activated();
            },DEFAULT_TIMEOUT_MS, 1);
        }

        /// <summary>
        /// Builds the PerformOpmTest request with the engine ID on both the outer and OPM parts and
        /// exactly one wavelength entry.
        /// </summary>
        private GeminiRequest GenerateStartStopRequest(OLTSEngine engine, int wavelength)
        {
            var request = new GeminiRequest
            {
                type = MessageTypes.PerformOpmTest,
                engine_id = engine.ID
            };
            request.opm_request = new GeminiPerformOpmTestRequest
            {
                engine_id = engine.ID
            };
            request.opm_request.wavelengths.Add(wavelength);
            return request;
        }
    }
}
