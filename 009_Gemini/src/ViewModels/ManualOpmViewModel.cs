/*
 * Drives a manual optical power meter screen. It accepts a power meter and its live-data engines,
 * starts live data on the left-port engine, and turns each batch of readings into bindable
 * properties. SetDevice runs detection on a worker task and waits up to DEFAULT_START_TIMEOUT for
 * a start callback to signal _startEvent. StopDevice retries StopOnce up to DEFAULT_STOP_RETRY
 * times. Readings are dropped unless OnResume has been called, and they are applied on the UI
 * thread through the marshal service. A reference toggle stores one batch of power values per
 * wavelength and attaches them to later readings, switching display units from dBm to dB.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Gemini.ManualMode;
using Gemini.Olts;
using Gemini.Services;
using Gemini.Shared;
using LANLADOR.Foundation.Common;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Android.Support.V4.App;

namespace Gemini.ViewModels
{
    public class ManualOpmViewModel : ViewModelBase, IGeminiDeviceControl
    {
        private FragmentActivity _activity;
        public FragmentActivity Activity
        {
            get { return _activity; }
            set
            {
                if (Equals(_activity, value))
                    return;
                _activity = value;
                RaisePropertyChanged("Activity");
            }
        }

        /// <summary>
        /// Resolves the logger and marshal service from the service locator. The
        /// PreferredConstructor attribute makes MvvmLight's SimpleIoc pick this constructor.
        /// </summary>
        [PreferredConstructor]
        public ManualOpmViewModel()
            : this(ServiceLocator.Current.GetInstance<ILogger>(),
                ServiceLocator.Current.GetInstance<IMarshalService>())
        {
        }

        private readonly ILogger _logger;
        private readonly IMarshalService _marshalService;
        /// <summary>
        /// Both are assigned by DeviceAndEnginesDetected. The start, stop and wavelength paths use
        /// them.
        /// </summary>
        private IOPM _opm;
        private OLTSEngine _opmEngine;
        private readonly int DEFAULT_WAVELENGTH = 1310;
        /// <summary>
        /// _started marks that a start request was sent and is set before the device confirms it.
        /// _isStopped becomes false on each start and true only when a stop succeeds; IsStopped
        /// combines both.
        /// </summary>
        private bool _started;
        private bool _isStopped;
        /// <summary>
        /// Set by the reference button. The next batch received is stored as the reference, and
        /// then the flag is cleared.
        /// </summary>
        private bool _takeReference;
        /// <summary>
        /// Reference power per wavelength, keyed by the wavelength truncated to int. Null means no
        /// reference is held.
        /// </summary>
        private Dictionary<int, double> _references;
        private bool _resumed;
        /// <summary>
        /// Pause in milliseconds after each failed stop attempt.
        /// </summary>
        private readonly int DEFAULT_QUEUE_WAIT_TIME = 1000;
        /// <summary>
        /// Longest wait in milliseconds for a start callback inside SetDevice's task. The task
        /// completes whether or not the callback came.
        /// </summary>
        private readonly int DEFAULT_START_TIMEOUT = 5000;
        private readonly int DEFAULT_STOP_RETRY = 3;
        private readonly string TAG = "ManualOpmViewModel {0}";

        public ManualOpmViewModel(ILogger logger, IMarshalService marshalService)
        {
            // Only the logger is checked; the marshal service is stored as given.
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _logger = logger;
            _marshalService = marshalService;
            // The screen starts disabled, in dBm, at 1310 and unreferenced. DeviceEnabled becomes
            // true only when the first batch of readings arrives.
            DeviceEnabled = false;
            HasError = false;
            SelectedWavelength = DEFAULT_WAVELENGTH;
            IsReferenced = false;
            ModeText = "Unknown";
            _started = false;
            _isStopped = true;
            DisplayUnits = OpmUnits.DBM;
            _resumed = false;
        }

        private bool _deviceEnabled;

        public bool DeviceEnabled
        {
            get { return _deviceEnabled; }
            set
            {
                if (_deviceEnabled == value)
                {
                    return;
                }
                _deviceEnabled = value;
                RaisePropertyChanged("DeviceEnabled");
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // The comparison ignores case, so a message that differs only in letter case is
                // neither stored nor notified.
                if (string.Equals(_errorMessage, value,
                    StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        private bool _hasError;
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (_hasError == value)
                {
                    return;
                }
                _hasError = value;
                RaisePropertyChanged("HasError");
            }
        }


        private OpmUnits _units;
        public OpmUnits DisplayUnits
        {
            get { return _units; }
            set
            {
                if (_units == value)
                {
                    return;
                }
                _units = value;
                RaisePropertyChanged("DisplayUnits");
            }
        }

        private bool _isReferenced;
        public bool IsReferenced
        {
            get { return _isReferenced; }
            set
            {
                if (_isReferenced == value)
                {
                    return;
                }
                _isReferenced = value;
                RaisePropertyChanged("IsReferenced");
            }
        }

        /// <summary>
        /// Called when reference button is clicked.
        /// </summary>
        public void ReferenceButtonClicked()
        {
            // Turning the reference off discards stored values and returns to dBm. Turning it on
            // only requests a reference: IsReferenced and dB are set now, but the values are
            // captured from the next batch.
            if (IsReferenced) // Toggle
            {
                _references = null;
                DisplayUnits = OpmUnits.DBM;
                IsReferenced = false;
            }
            else // Take
            {
                _takeReference = true;
                DisplayUnits = OpmUnits.DB;
                IsReferenced = true;
            }
        }

        private string _modeText;

        public string ModeText
        {
            get { return _modeText; }
            set
            {
                if (string.Equals(_modeText, value,
                    StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _modeText = value;
                RaisePropertyChanged("ModeText");
            }
        }

        private string _toneText;

        public string ToneText
        {
            get { return _toneText; }
            set
            {
                if (string.Equals(_toneText, value,
                    StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _toneText = value;
                RaisePropertyChanged("ToneText");
            }
        }

        private List<OPMTestData> _testDataList;

        public List<OPMTestData> TestData
        {
            get { return _testDataList; }
            set
            {
                // Compared by reference, so assigning a new list for each batch always notifies.
                if (Equals(TestData, value))
                    return;
                _testDataList = value;
                RaisePropertyChanged("TestData");
            }
        }

        public void OnResume()
        {
            _resumed = true;
        }

        public void OnPause()
        {
            _resumed = false;
        }

        /// <summary>
        /// Called when an OPM device (and live data engines) have been detected. Should only be triggered once. 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="engines"></param>
        public void DeviceAndEnginesDetected(IOPM device, List<OLTSEngine> engines)
        {
            // Fields are stored before validation. A null device or null engines therefore leaves
            // them null, which the later start and wavelength paths check.
            _opm = device;
            _opmEngine = GetOpmEngine(engines);
            // An engine list without a sensor-port engine is treated the same as no engines.
            if (device == null || engines == null || engines.Count == 0 || _opmEngine == null)
            {
                // Left unstarted, so StopOnce returns false and WavelengthSelected does nothing.
                DeviceEnabled = false;
                HasError = false;
                _started = false;
                return;
            }
            // The data callback is registered before StartOpm so that the first readings are
            // handled.
            _opm.SetOnTestDataReceived(OnNewTestDataReceived);
            SetWavelengthsFromEngine();
            StartOpm();
        }

        private void SetWavelengthsFromEngine()
        {
            if (_opmEngine == null)
            {
                return;
            }

            var wavelengths = new List<int>();
            // Copied and sorted ascending so the order does not depend on the engine; for example,
            // 1550, 1310 becomes 1310, 1550.
            foreach (var wavelength in _opmEngine.OPMWavelengths)
            {
                wavelengths.Add(wavelength);
            }

            wavelengths.Sort();

            Wavelengths = wavelengths;
        }

        private List<int> _wavelengths;
        public List<int> Wavelengths
        {
            get { return _wavelengths; }
            set
            {
                if (Equals(_wavelengths, value))
                    return;
                _wavelengths = value;
                RaisePropertyChanged("Wavelengths");
            }
        }

        private int _selectedWavelength;
        public int SelectedWavelength
        {
            get { return _selectedWavelength; }
            set
            {
                if (_selectedWavelength == value)
                {
                    return;
                }
                _selectedWavelength = value;

                RaisePropertyChanged("SelectedWavelength");
            }
        }

        private bool _isReceivingWaveId;
        public bool IsReceivingWaveId
        {
            get { return _isReceivingWaveId; }
            set
            {
                if (_isReceivingWaveId == value)
                {
                    return;
                }
                _isReceivingWaveId = value;
                RaisePropertyChanged("IsReceivingWaveId");
            }
        }

        private ManualResetEvent _startEvent;

        /// <summary>
        /// Called to set the Foundation OPM device. 
        /// </summary>
        /// <param name="device">This should be an instance of an OPM, which implements
        /// the <see cref="IOPM"/> interface.</param>
        /// <param name="engines"></param>
        /// <param name="additionalParams"></param>
        public Task SetDevice(object device, List<OLTSEngine> engines, params object[] additionalParams)
        {
            // A null device, or one that is not an IOPM, resets the state and returns null instead
            // of a task, so callers must check the result before awaiting it.
            if (device == null || !(device is IOPM))
            {
                DeviceAndEnginesDetected(null, null);
                _started = false;
                return null;
            }
            return Task.Run(() =>
            {
                // A fresh event is created per call, and the start callbacks set it. If detection
                // fails or a start was already sent, nothing sets it and the wait ends after the
                // 5000 ms timeout.
                _startEvent = new ManualResetEvent(false);
                var opm = device as IOPM;
                DeviceAndEnginesDetected(opm, engines);
                _startEvent.WaitOne(DEFAULT_START_TIMEOUT);
            });
        }

        public Task<bool> StopDevice(CancellationTokenSource token)
        {
            _logger.Info(TAG, "Creating stop OPM task");
            return Task.Run(() =>
            {
                var success = false;
                // If no start was ever sent, each attempt returns false at once, so the task
                // returns false after three 1000 ms sleeps. A device that never answers costs
                // three 1500 ms waits plus three sleeps, about 7.5 s.
                for (int i = 0; i < DEFAULT_STOP_RETRY; i++)
                {
                    if (success = StopOnce(token)) break;
                    Thread.Sleep(DEFAULT_QUEUE_WAIT_TIME);
                    Logger.GetLogger().Log("Trying to stop the OPM......");

                }

                return success;
            });
        }

        private bool StopOnce(CancellationTokenSource token)
        {
            if (!_started)
            {
                return false; // hardware was never in start mode
            }
            // Blocks until a callback fires, 1500 ms pass, or the token is cancelled. Cancellation
            // makes Wait throw OperationCanceledException, which faults the StopDevice task.
            var reset = new ManualResetEventSlim(false);
            Exception exception = null;
            var success = false;
            _logger.Info(TAG, "Trying to stop the OPM");
            _opm.StopLiveData(_opmEngine, () =>
            {
                _isStopped = true;
                _logger.Info(TAG, "OPM has been stopped");
                success = true;
                reset.Set();
            }, (Exception error) =>
            {
                _logger.Error(TAG, "Could not stop the OPM{0}", error);
                exception = error;
                success = false;
                reset.Set();
            });
            // A timed-out or failed stop returns false and leaves _started set, so the next retry
            // sends another stop request.
            if (!reset.Wait(1500, token.Token))
            {
                return false;
            }
            if (exception != null)
            {
                return false;
            }
            // Reached only after the success callback has set success to true, so this clears
            // _started.
            _started &= !success; //hardware in start mode if unsuccessful

            return true;
        }

        public bool IsStopped
        {
            // True only after a confirmed stop with no start pending.
            get { return _isStopped && !_started; }
        }

        /// <summary>
        /// Returns the first engine on the left physical port. A list without one yields null,
        /// which DeviceAndEnginesDetected treats as no device.
        /// </summary>
        private static OLTSEngine GetOpmEngine(List<OLTSEngine> engines)
        {
            if (engines == null)
            {
                return null;
            }
            OLTSEngine opmEngine = null;
            foreach (var engine in engines)
            {
                if (engine.Port == PhysicalPorts.Left)
                {
                    opmEngine = engine;
                    break;
                }
            }
            return opmEngine;
        }

        /// <summary>
        /// Acts only after a start request was sent. The new wavelength is stored before the device
        /// check, so SelectedWavelength changes even when no device is present.
        /// </summary>
        public void WavelengthSelected(int wavelength)
        {
            if (!_started)
            {
                Logger.GetLogger().Log("jsalkdjfkasjdflkjasdkfjalsdfjkajsldkfjaksjdflkjaskdfjkasjdfkasdklfjlaskjdfkajsldkfj");
                return;
            }
            if (SelectedWavelength == wavelength)
            {
                return;
            }
            SelectedWavelength = wavelength;
            if (_opm == null || _opmEngine == null)
            {
                DeviceEnabled = false;
                HasError = false;
                _started = false;
                return;
            }
            _isStopped = false;
            _logger.Info("Starting live data wavelength");
            // Sends a new start request on the same engine at the new wavelength, without stopping
            // first. Errors go through DisplayException so that properties change on the UI
            // thread.
            _opm.StartLiveData(_opmEngine, SelectedWavelength, () =>
            {
                _logger.Verbose(TAG, "OPM has been started");
                _startEvent.Set();
            }, (Exception e) =>
            {
                _startEvent.Set();
                DisplayException(e);
            });
        }

        private void DisplayException(Exception e)
        {
            _marshalService.RunOnUiThread(() =>
            {
                DisplayExceptionUiThread(e);
            });
        }

        /// <summary>
        /// Always leaves HasError true. The message falls back to a generic text when the exception
        /// or its message is null.
        /// </summary>
        private void DisplayExceptionUiThread(Exception exception)
        {
            if (exception == null)
            {
                // Should never happen
                ErrorMessage = "An unknown error occured.";
                _logger.Error(TAG, "Error was null");
                HasError = true;
                return;
            }
            if (exception.Message != null)
            {
                ErrorMessage = exception.Message;
                _logger.Error(TAG, exception.Message);
            }
            else
            {
                ErrorMessage = "An unknown error occured.";
                _logger.Error(TAG, exception);
            }
            HasError = true;
        }

        private void OnNewTestDataReceived(List<OPMTestData> data)
        {
            // Batches arriving while paused are dropped, not queued, so the screen only shows
            // readings received after OnResume.
            if (!_resumed)
            {
                return;
            }
            _logger.Info(TAG, "Got some test data");
            if (data == null)
            {
                _logger.Error(TAG, "OnNewTestDataReceived called with null data");
                return;
            }
            if (data.Count == 0)
            {
                _logger.Error(TAG, "OnNewTestDataReceived called with no data");
                return;
            }
            // All property changes happen on the UI thread; the batch is captured in the closure.
            _marshalService.RunOnUiThread(() =>
            {
                if (!DeviceEnabled)
                {
                    DeviceEnabled = true;
                }
                // The reference is taken from this batch before being applied, so the first
                // referenced batch shows each reading against itself.
                if (_takeReference)
                {
                    SetReferenceData(data);
                    _takeReference = false;
                }
                ModeText = GetModeTextFromData(data);
                ToneText = GetToneTextFromData(data);
                // Mode, tone and wave-id state are taken from the first reading only.
                IsReceivingWaveId = data[0].IsWaveId;
                _logger.Verbose(TAG, "Changed test data");
                ApplyReferenceData(data);
                TestData = data;
                _logger.Verbose(TAG, "Done changing test data");
            });
        }

        private void ApplyReferenceData(List<OPMTestData> results)
        {
            if (!IsReferenced)
            {
                return;
            }
            if (_references == null)
            {
                IsReferenced = false;
                return;
            }
            // Each reading gets the stored power for its truncated wavelength; for example, 1310.4
            // uses key 1310. A reading with no stored value turns referencing off and reverts to
            // dBm, but readings already matched in this batch keep their reference.
            foreach (var result in results)
            {
                var wavelength = (int)result.Wavelength;
                if (_references.ContainsKey(wavelength))
                {
                    var mw = _references[(int)result.Wavelength];
                    result.Reference = mw;
                }
                else
                {
                    IsReferenced = false;
                    DisplayUnits = OpmUnits.DBM;
                }
            }
        }

        private void SetReferenceData(List<OPMTestData> data)
        {
            _references = new Dictionary<int, double>();

            foreach (var datum in data)
            {
                // Two readings whose wavelengths truncate to the same value make Add throw
                // ArgumentException.
                _references.Add((int)datum.Wavelength, datum.PowerMeasurement);
            }
        }

        private static string GetToneTextFromData(IList<OPMTestData> data)
        {
            if (data == null || data.Count == 0)
            {
                return string.Empty;
            }
            var d = data[0];
            if (!d.IsReceivingTone)
            {
                return string.Empty;
            }
            // Tones below 1000 are shown in Hz, otherwise in kHz. For example, 270 gives "270 Hz"
            // and 2000 gives "2 kHz".
            if (d.Tone < 1000)
            {
                return string.Format("{0} Hz", d.Tone);
            }
            return string.Format("{0} kHz", (d.Tone / 1000).Value);
        }

        private string GetModeTextFromData(IList<OPMTestData> data)
        {
            // Wave ID takes precedence over a received tone. The text comes from Activity's
            // resources, so Activity must be set before readings arrive.
            if (data[0].IsWaveId)
                return Activity.Resources.GetString(Resource.String.opm_waveid_text);
            else if (data[0].IsReceivingTone)
                return Activity.Resources.GetString(Resource.String.opm_cw_text);
            else
                return "";
        }

        private void StartOpm()
        {
            if (_started)
            {
                return; // so we don't send the same message twice
            }
            // Set before the request is sent, so a second call returns immediately even before the
            // device has confirmed.
            _started = true;
            _logger.Info("Start OPM");
            _isStopped = false;
            _opm.StartLiveData(_opmEngine, SelectedWavelength, () =>
            {
                _startEvent.Set();
                _logger.Info(TAG, "OPM has been started");
            }, (Exception e) =>
            {
                _startEvent.Set(); // stop waiting. Error shown via event
                DisplayException(e);
            });
        }
    }
}
