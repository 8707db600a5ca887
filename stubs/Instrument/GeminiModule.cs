// The Gemini optical module of the instrument stand-in: answers GeminiRequest messages (the OLTS, OPM and
// OLS interfaces share them) with values computed from the simulated link in the settings. A unit measures
// the launch power less the link's loss at each wavelength; a self-reference or a referencing step (a loss
// measurement carrying no reference) is taken with the units' reference cords joined, so the link is not in its path.
// The far unit is played too: the link comes up a moment after the units are set to test, the app's shift to the
// next fiber moves the cable (the link drops and comes up again), and with an MPO switch joined, the far unit's
// switch follows "channel:" messages (the link drops until the local switch is set again) and a run announced with
// a project name tests the MPO link itself. A single-sided ORL measurement sees what the ORL reference's steps put
// on the port: the reference cord's end open, then terminated, then the link (see SingleSidedReturnLossDb).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gemini;
using Gemini.Olts;
using LANLADOR.Foundation.Common;

namespace Instrument
{
    public class GeminiModule
    {
        public const string LINK_STATUS_EVENT = "gemini.linkstatus.changed";
        public const string OPM_DATA_EVENT = "gemini.opm.new.data";
        public const int LIVE_DATA_PERIOD_MS = 500;
        /// <summary>How long the units take to find each other once set to test, or once both switches are set.</summary>
        public const int LINK_UP_DELAY_MS = 1000;
        /// <summary>How long the far unit takes to move its MPO switch after a "channel:" message.</summary>
        public const int FAR_SWITCH_DELAY_MS = 300;
        /// <summary>Return loss of the reference cord's open end (a flat end's reflection, glass to air).</summary>
        public const double OPEN_END_RETURN_LOSS_DB = 14.6;
        /// <summary>Return loss of the module's own reflections, all it sees with the reference cord's end terminated.</summary>
        public const double BACKGROUND_RETURN_LOSS_DB = 60.0;
        /// <summary>A single-sided ORL measurement this soon after the last on its engine belongs to a running ORL test.</summary>
        public const int ORL_TEST_GAP_MS = 500;
        public const int MAIN = 1;
        public const int REMOTE = 0;

        private static readonly int[] Tones = { 270, 1000, 2000 };

        private readonly InstrumentSettings _settings;
        private readonly object _lock = new object();
        private readonly Dictionary<int, GeminiOlsStateResponse> _olsStates = new Dictionary<int, GeminiOlsStateResponse>();
        private int _role = MAIN;
        private int _vflState;
        private System.Threading.Timer _liveData;
        private FoundationPipe _linkPipe;
        private string _linkAddress;
        private readonly HashSet<int> _farSwitched = new HashSet<int>();
        private readonly Dictionary<int, string> _farFibers = new Dictionary<int, string>();
        private bool _mpoTestRun;
        private readonly Dictionary<int, int> _orlSteps = new Dictionary<int, int>();
        private readonly Dictionary<int, DateTime> _orlTimes = new Dictionary<int, DateTime>();

        public GeminiModule(InstrumentSettings settings)
        {
            _settings = settings;
        }

        /// <summary>Engines are numbered from 1 in the order the settings list them.</summary>
        public int EngineId(int index)
        {
            return index + 1;
        }

        /// <summary>Serves GeminiRequests arriving on a service pipe; replies go back to the sender.</summary>
        public void Serve(FoundationPipe pipe)
        {
            pipe.SetOnDataReceived((address, port, data) =>
            {
                GeminiRequest request = ProtoBuf.Serializer.Deserialize<GeminiRequest>(new MemoryStream(data, false));
                GeminiResponse response = Handle(request);
                byte[] bytes;
                using (var stream = new MemoryStream())
                {
                    ProtoBuf.Serializer.Serialize(stream, response);
                    bytes = stream.ToArray();
                }
                pipe.WriteData(bytes, 0, bytes.Length, address, port);

                // Once the units are set to test, the link between them comes up.
                if (request.type == MessageTypes.SetMode && response.error_code == 0 && request.set_modes != null)
                {
                    lock (_lock) { _linkPipe = pipe; _linkAddress = address; _mpoTestRun = false; }
                    Later(LINK_UP_DELAY_MS, () => SendLinkStatus(pipe, address, request.set_modes.engine_ids, LinkStatus.Linked));
                }
                if (request.type == MessageTypes.SendMessageToRemote && response.error_code == 0)
                    FarUnitReceived(pipe, address, request.engine_id, request.send_request?.message_to_send ?? "");
                // A power meter started at a wavelength sends its readings as events until a start at -1 stops it.
                if (request.type == MessageTypes.PerformOpmTest && response.error_code == 0)
                    SetLiveData(pipe, address, request.opm_request);
            });
        }

        public GeminiResponse Handle(GeminiRequest request)
        {
            var response = new GeminiResponse { type = request.type, messageId = request.message_id, tag = request.tag };
            try
            {
                switch (request.type)
                {
                    case MessageTypes.GetDeviceInformation:
                        response.info_response = new GeminiDeviceInfoResponse
                        {
                            serial_number = _settings.SerialNumber,
                            description = _settings.Description,
                            model_information = _settings.Model,
                            firmware_version = _settings.FirmwareVersion,
                            protocol_version = _settings.ProtocolVersion,
                            transmit_hardware_version = _settings.HardwareVersion,
                            receive_hardware_version = _settings.HardwareVersion,
                            calibration_date = _settings.CalibrationDate
                        };
                        break;
                    case MessageTypes.GetEngines:
                        response.engine_response = new GeminiEnginesResponse();
                        for (int i = 0; i < _settings.Engines.Count; i++)
                            response.engine_response.engines.Add(ToGeminiEngine(i));
                        break;
                    case MessageTypes.GetWavelengths:
                        response.wavelength_response = new GeminiWavelengthResponse();
                        response.wavelength_response.wavelength.AddRange(Engine(request.engine_id).Wavelengths);
                        break;
                    case MessageTypes.GetTones:
                        response.tone_response = new GeminiTonesResponse();
                        response.tone_response.tones.AddRange(Tones);
                        break;
                    case MessageTypes.GetOlsState:
                        Engine(request.engine_id);
                        response.ols_response = OlsState(request.engine_id);
                        break;
                    case MessageTypes.SetLocalOlsState:
                        response.ols_response = SetOlsState(request.ols_request);
                        break;
                    case MessageTypes.PerformOpmTest:
                        response.opm_response = PerformOpmTest(request.opm_request);
                        break;
                    case MessageTypes.SetIsMainOrRemote:
                        lock (_lock) { _role = request.tag == MAIN ? MAIN : REMOTE; }
                        response.tag = _role;
                        break;
                    case MessageTypes.GetIsMainOrRemote:
                        response.tag = _role;
                        break;
                    case MessageTypes.PerformOltsTest:
                        response.olts_response = PerformOltsTest(Engine(request.engine_id), request.olts_request);
                        break;
                    case MessageTypes.PerformSingleSidedOrl:
                        Engine(request.engine_id);
                        response.olts_response = PerformSingleSidedOrl(request.engine_id, request.olts_request);
                        break;
                    case MessageTypes.GetVFLState:
                        response.vfl_state = _vflState;
                        break;
                    case MessageTypes.SetVFLState:
                        _vflState = request.vfl_state;
                        response.vfl_state = _vflState;
                        break;
                    case MessageTypes.GetDebugInfo:
                        response.debug_info = new GeminiDebugInformation { debug_info = string.Format("role={0} vfl={1}", _role, _vflState) };
                        break;
                    case MessageTypes.SetMode:
                        if (request.set_modes != null)
                            foreach (int id in request.set_modes.engine_ids)
                                Engine(id);
                        break;
                    case MessageTypes.SetLinkDelay:
                    case MessageTypes.SendMessageToRemote:
                    case MessageTypes.SetRemoteToneGen:
                        break;
                    case MessageTypes.SoftReset:
                    case MessageTypes.CleanSlate:
                        lock (_lock) { _olsStates.Clear(); _vflState = 0; _mpoTestRun = false; }
                        break;
                    default:
                        response.error_code = (int)GeminiErrorCodes.NotImplemented;
                        break;
                }
            }
            catch (ModuleException e)
            {
                response.error_code = (int)e.Code;
            }
            return response;
        }

        private GeminiEngine ToGeminiEngine(int index)
        {
            EngineSettings settings = _settings.Engines[index];
            var engine = new GeminiEngine
            {
                engine_id = EngineId(index),
                port = settings.Port,
                opm_id = EngineId(index),
                photo_detector = 1,
                comm_wavelength = settings.CommWavelength
            };
            engine.ols_ids.Add(EngineId(index));
            engine.wavelengths.AddRange(settings.Wavelengths);
            engine.opm_wavelengths.AddRange(OpmWavelengths());
            return engine;
        }

        private EngineSettings Engine(int engineId)
        {
            if (engineId < 1 || engineId > _settings.Engines.Count)
                throw new ModuleException(GeminiErrorCodes.EngineDoesNotExist);
            return _settings.Engines[engineId - 1];
        }

        /// <summary>Each unit's power meter is broadband: it reads every wavelength the module's sources send.</summary>
        private List<int> OpmWavelengths()
        {
            return _settings.Engines.SelectMany(e => e.Wavelengths).Distinct().OrderBy(w => w).ToList();
        }

        private void CheckWavelengths(EngineSettings engine, IEnumerable<int> wavelengths)
        {
            foreach (int wavelength in wavelengths)
            {
                if (!engine.Wavelengths.Contains(wavelength) || !_settings.Link.LossDb.ContainsKey(wavelength.ToString()))
                    throw new ModuleException(GeminiErrorCodes.FailedToGetWavelength);
            }
        }

        private GeminiOlsStateResponse OlsState(int engineId)
        {
            lock (_lock)
            {
                GeminiOlsStateResponse state;
                if (!_olsStates.TryGetValue(engineId, out state))
                    state = new GeminiOlsStateResponse { engine_id = engineId, mode = OlsModes.Off, tone = 0 };
                return state;
            }
        }

        private GeminiOlsStateResponse SetOlsState(GeminiSetOlsRequest request)
        {
            if (request == null)
                throw new ModuleException(GeminiErrorCodes.NotImplemented);
            EngineSettings engine = Engine(request.engine_id);
            CheckWavelengths(engine, request.wavelengths);
            if (request.mode == OlsModes.Tone && !Tones.Contains(request.tone))
                throw new ModuleException(GeminiErrorCodes.InvalidOlsWaveIdMode);

            var state = new GeminiOlsStateResponse { engine_id = request.engine_id, mode = request.mode, tone = request.tone };
            state.wavelengths.AddRange(request.wavelengths);
            lock (_lock)
            {
                _olsStates[request.engine_id] = state;
            }
            return state;
        }

        /// <summary>The power meter reads the far unit's source across the link, one reading per wavelength asked.</summary>
        private GeminiOpmTestResponse PerformOpmTest(GeminiPerformOpmTestRequest request)
        {
            if (request == null)
                throw new ModuleException(GeminiErrorCodes.NotImplemented);
            EngineSettings engine = Engine(request.engine_id);
            if (request.wavelengths.Contains(-1))
                return new GeminiOpmTestResponse { engine_id = request.engine_id, tone = -1 };
            List<int> wavelengths = request.wavelengths.Count > 0 ? request.wavelengths : engine.Wavelengths.Take(1).ToList();
            CheckWavelengths(new EngineSettings { Wavelengths = OpmWavelengths() }, wavelengths);

            var response = new GeminiOpmTestResponse { engine_id = request.engine_id, tone = -1 };
            foreach (int wavelength in wavelengths)
            {
                response.wavelengths.Add(wavelength);
                response.readings.Add(Hundredths(_settings.SourcePowerDbm - _settings.LinkLossDb(wavelength)));
            }
            return response;
        }

        private GeminiOltsTestResponse PerformOltsTest(EngineSettings engine, GeminiPerformOltsRequest request)
        {
            if (request == null)
                throw new ModuleException(GeminiErrorCodes.NotImplemented);
            CheckWavelengths(engine, request.wavelengths);
            var testTypes = (TestTypes)request.test_type;
            // A measurement that carries no loss reference is a referencing step, taken with the reference cords alone,
            // unless it belongs to an MPO run that named its project.
            bool linkInPath = (testTypes & TestTypes.SelfReference) == 0 && (request.wavelength_for_length != -1 || _mpoTestRun);
            var direction = (TestDirections)request.test_direction;
            bool m2r = direction == TestDirections.MainToRemote || direction == TestDirections.Bidirectional;
            bool r2m = direction == TestDirections.RemoteToMain || direction == TestDirections.Bidirectional;

            var response = new GeminiOltsTestResponse();
            foreach (int wavelength in request.wavelengths)
            {
                double loss = linkInPath ? _settings.LinkLossDb(wavelength) : 0.0;
                int power = Hundredths(_settings.SourcePowerDbm - loss);
                response.wavelengths.Add(wavelength);
                if ((testTypes & TestTypes.Olts) != 0)
                {
                    if (m2r) response.power_results_m_to_r.Add(power);
                    if (r2m) response.power_results_r_to_m.Add(power);
                }
                if ((testTypes & TestTypes.Orl) != 0)
                {
                    int reflected = Hundredths(ReflectedDbm(_settings.Link.OrlDb));
                    if (m2r) response.orl_results_m_to_r.Add(reflected);
                    if (r2m) response.orl_results_r_to_m.Add(reflected);
                }
            }
            // Length comes back in quarter units; a self-reference measures none, a referencing step the cords.
            if ((testTypes & TestTypes.Length) != 0 && (testTypes & TestTypes.SelfReference) == 0)
                response.length_raw = (int)Math.Round((linkInPath ? _settings.Link.LengthMeters : _settings.Link.CordLengthMeters) * GeminiResultsParser.LENGTH_DIVISION);
            return response;
        }

        private GeminiOltsTestResponse PerformSingleSidedOrl(int engineId, GeminiPerformOltsRequest request)
        {
            if (request == null)
                throw new ModuleException(GeminiErrorCodes.NotImplemented);
            var response = new GeminiOltsTestResponse();
            double returnLoss = SingleSidedReturnLossDb(engineId);
            foreach (int wavelength in request.wavelengths)
            {
                _settings.LinkLossDb(wavelength);
                response.wavelengths.Add(wavelength);
                response.orl_results_m_to_r.Add(Hundredths(ReflectedDbm(returnLoss)));
            }
            return response;
        }

        /// <summary>
        /// What is on the engine's port: measurements taken one at a time follow the ORL reference's steps (the cord's
        /// end open, then terminated, then joined to the link, and round again); one within ORL_TEST_GAP_MS of the last
        /// belongs to a running ORL test, on the link.
        /// </summary>
        private double SingleSidedReturnLossDb(int engineId)
        {
            lock (_lock)
            {
                DateTime now = DateTime.UtcNow, last;
                int step;
                _orlSteps.TryGetValue(engineId, out step);
                if (_orlTimes.TryGetValue(engineId, out last) && (now - last).TotalMilliseconds < ORL_TEST_GAP_MS)
                    step = 2;
                _orlTimes[engineId] = now;
                _orlSteps[engineId] = (step + 1) % 3;
                return step == 0 ? OPEN_END_RETURN_LOSS_DB : step == 1 ? double.PositiveInfinity : _settings.Link.OrlDb;
            }
        }

        /// <summary>The power reflected back into the port: the module's own reflections and a return loss's share of the source.</summary>
        private double ReflectedDbm(double returnLossDb)
        {
            double sourceMw = Math.Pow(10, _settings.SourcePowerDbm / 10);
            return 10 * Math.Log10(sourceMw * (Math.Pow(10, -returnLossDb / 10) + Math.Pow(10, -BACKGROUND_RETURN_LOSS_DB / 10)));
        }

        private void SetLiveData(FoundationPipe pipe, string address, GeminiPerformOpmTestRequest request)
        {
            lock (_lock)
            {
                _liveData?.Dispose();
                _liveData = request.wavelengths.Contains(-1) ? null : new System.Threading.Timer(_ =>
                {
                    var reading = new GeminiResponse { type = MessageTypes.PerformOpmTest, opm_response = PerformOpmTest(request) };
                    using (var stream = new MemoryStream())
                    {
                        ProtoBuf.Serializer.Serialize(stream, reading);
                        pipe.WriteEvent(address, OPM_DATA_EVENT, stream.ToArray());
                    }
                }, null, LIVE_DATA_PERIOD_MS, LIVE_DATA_PERIOD_MS);
            }
        }

        /// <summary>
        /// The far unit's side of a run: the fiber the main unit is on (the JSON of a fiber group and fiber, sent at
        /// each link-up and to shift to the next fiber) has its user move the cable when it names another fiber than
        /// the last, so the link drops and comes up again. In an MPO run, "channel:" moves its switch, so the link drops
        /// until the local switch is set again; a run that names its project or fiber group ("project:", "fibergroup:", which
        /// the app's parallel requests may deliver in either order, even after the first test) measures the link, one that
        /// names neither (a reference) the cords; "test complete:" ends the run.
        /// </summary>
        private void FarUnitReceived(FoundationPipe pipe, string address, int engineId, string message)
        {
            if (message.Contains("\"FiberGroup\":"))
            {
                string last;
                bool moved;
                lock (_lock)
                {
                    moved = _farFibers.TryGetValue(engineId, out last) && last != message;
                    _farFibers[engineId] = message;
                }
                if (moved)
                {
                    Later(FAR_SWITCH_DELAY_MS, () => SendLinkStatus(pipe, address, new[] { engineId }, LinkStatus.NotLinked));
                    Later(FAR_SWITCH_DELAY_MS + LINK_UP_DELAY_MS, () => SendLinkStatus(pipe, address, new[] { engineId }, LinkStatus.Linked));
                }
                return;
            }
            bool channel = message.StartsWith("channel:", StringComparison.OrdinalIgnoreCase);
            lock (_lock)
            {
                if (channel)
                    _farSwitched.Add(engineId);
                else if (message.StartsWith("project:", StringComparison.OrdinalIgnoreCase) || message.StartsWith("fibergroup:", StringComparison.OrdinalIgnoreCase))
                    _mpoTestRun = true;
                else if (message.StartsWith("test complete:", StringComparison.OrdinalIgnoreCase))
                    _mpoTestRun = false;
            }
            if (channel)
                Later(FAR_SWITCH_DELAY_MS, () => SendLinkStatus(pipe, address, new[] { engineId }, LinkStatus.NotLinked));
        }

        /// <summary>The local MPO switch was set: a link dropped by the far unit's switch comes up again.</summary>
        public void MpoChannelSet()
        {
            int[] engines;
            FoundationPipe pipe;
            string address;
            lock (_lock)
            {
                engines = _farSwitched.ToArray();
                _farSwitched.Clear();
                pipe = _linkPipe;
                address = _linkAddress;
            }
            if (engines.Length > 0 && pipe != null)
                Later(LINK_UP_DELAY_MS, () => SendLinkStatus(pipe, address, engines, LinkStatus.Linked));
        }

        private static void Later(int delayMs, Action action)
        {
            System.Threading.Tasks.Task.Delay(delayMs).ContinueWith(_ => action());
        }

        private void SendLinkStatus(FoundationPipe pipe, string address, IEnumerable<int> engineIds, LinkStatus status)
        {
            foreach (int engineId in engineIds)
            {
                var linked = new GeminiEvents
                {
                    type = EventTypes.LinkStatusChanged,
                    engine_id = engineId,
                    remote_engine_id = engineId,
                    remote_serial_number = _settings.RemoteSerialNumber,
                    linked_status = status
                };
                using (var stream = new MemoryStream())
                {
                    ProtoBuf.Serializer.Serialize(stream, linked);
                    pipe.WriteEvent(address, LINK_STATUS_EVENT, stream.ToArray());
                }
            }
        }

        /// <summary>Power travels in hundredths of a dBm.</summary>
        private static int Hundredths(double dbm)
        {
            return (int)Math.Round(dbm * GeminiResultsParser.RESULT_MULTIPLIER);
        }

        private class ModuleException : Exception
        {
            public ModuleException(GeminiErrorCodes code) : base(code.ToString())
            {
                Code = code;
            }

            public GeminiErrorCodes Code { get; }
        }
    }
}
