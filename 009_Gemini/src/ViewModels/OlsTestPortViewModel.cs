/*
 * Controls one optical light source port. It keeps the chosen modulation, wavelength set and tone
 * as bindable state, shows them as status text, and pushes them to the IOLS device through
 * SetState while the port is on or being switched. SetPortAndDevice must run first: it stores the
 * device and engine, builds wavelength options, requests tones and reads the device's current
 * state. GetState waits for that state in a separate task, then runs UpdateState on the captured
 * synchronization context. UpdateState copies the device values into the members and sets On last.
 * Status text reads strings from Activity's resources.
 */
using Android.Content;
using Android.Support.V4.App;
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Olts;
using Gemini.Services;
using Gemini.Shared;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Gemini.ViewModels
{
    public class OlsTestPortViewModel : ViewModelBase
    {
        static readonly string TAG = "OlsTestPortViewModel: {0}";

        readonly IMessenger _messenger;
        /// <summary>
        /// Used at startup and whenever the device reports a tone of 0.
        /// </summary>
        const int DEFAULT_TONE = 1000;

        ILogger _logger;

        #region private members
        /// <summary>
        /// Backing field of On. UpdateDeviceBasedOnMembers reads it directly to decide whether to
        /// skip an update and whether to send Off.
        /// </summary>
        bool _on = false;
        IOLS _ols;
        OLTSEngine _engine;
        List<int> _tones;
        /// <summary>
        /// Holds the wavelengths sent to the device. UpdateState refills this same list in place
        /// rather than replacing it.
        /// </summary>
        List<int> _selectedWavelength;
        OLSModes _selectedModulation;
        List<OLSModes> _modulations;
        int _selectedTone;
        int _selectedWavelengthOptionIndex;
        List<string> _wavelengthOptions;
        /// <summary>
        /// Joins paired wavelengths in option and status text and splits them back, so "1310/1550"
        /// maps to the list 1310, 1550.
        /// </summary>
        static readonly char SPLIT_CHAR = '/';
        string _statusText;
        PhysicalPorts _portType;
        bool _showDetails;
        #endregion

        #region public bindable properties
        FragmentActivity _activity;
        public FragmentActivity Activity
        {
            get => _activity;
            set
            {
                if (Equals(_activity, value))
                    return;

                _activity = value;
                RaisePropertyChanged(() => Activity);
            }
        }

        public OlsTestPortViewModel(ILogger logger, IMessenger messenger)
        {
            _logger = logger;
            _messenger = messenger;
            WavelengthOptions = new List<string>();
            SelectedTone = DEFAULT_TONE;
            SelectedModulation = OLSModes.WaveId;
            // The list starts empty rather than null. An update before any selection therefore
            // sends an empty wavelength list instead of stopping at the null check.
            SelectedWavelength = new List<int>();
            Modulations = new List<OLSModes>
            {
                OLSModes.WaveId,
                OLSModes.ContinuousWave,
                OLSModes.Tone
            };
        }

        public List<int> Tones
        {
            get => _tones;
            set
            {
                if (Equals(_tones, value))
                    return;

                _tones = value;
                RaisePropertyChanged(() => Tones);
            }
        }

        public OLSModes SelectedModulation
        {
            get => _selectedModulation;
            set
            {
                if (_selectedModulation == value)
                    return;

                _selectedModulation = value;
                RaisePropertyChanged(() => SelectedModulation);
            }
        }

        public int SelectedTone
        {
            get => _selectedTone;
            set
            {
                if (_selectedTone == value)
                    return;

                _selectedTone = value;
                RaisePropertyChanged(() => SelectedTone);
            }
        }

        /// <summary>
        /// Changes made inside the list raise no notification, because the reference stays the
        /// same.
        /// </summary>
        List<int> SelectedWavelength
        {
            get => _selectedWavelength;
            set
            {
                if (Equals(_selectedWavelength, value))
                    return;

                _selectedWavelength = value;
                RaisePropertyChanged(() => SelectedWavelength);
            }
        }

        public int SelectedWavelengthOptionIndex
        {
            get => _selectedWavelengthOptionIndex;
            set
            {
                if (_selectedWavelengthOptionIndex == value)
                    return;

                _selectedWavelengthOptionIndex = value;
                RaisePropertyChanged(() => SelectedWavelengthOptionIndex);
            }
        }

        public List<OLSModes> Modulations
        {
            get => _modulations;
            set
            {
                if (Equals(_modulations, value))
                    return;

                _modulations = value;
                RaisePropertyChanged(() => Modulations);
            }
        }

        public List<string> WavelengthOptions
        {
            get => _wavelengthOptions;
            set
            {
                if (Equals(_wavelengthOptions, value))
                    return;

                _wavelengthOptions = value;
                RaisePropertyChanged(() => WavelengthOptions);
            }
        }

        public string StatusText
        {
            get => _statusText;
            set
            {
                if (string.Equals(_statusText, value, StringComparison.CurrentCulture))
                    return;

                _statusText = value;
                RaisePropertyChanged(() => StatusText);
            }
        }

        public bool On
        {
            get => _on;
            set
            {
                if (_on == value)
                    return;

                _on = value;
                RaisePropertyChanged(() => On);

                // The message is sent for both directions of the switch, carrying the port type,
                // before the device is updated.
                _messenger.Send(new OLSPortStatusChangedMessage(_portType));

                // Passing true lets a switch to off reach the device, because it is sent as
                // Off mode.
                UpdateDeviceBasedOnMembers(true);
            }
        }

        public PhysicalPorts PortType
        {
            get => _portType;
            set
            {
                if (_portType == value)
                    return;

                _portType = value;
                RaisePropertyChanged(() => PortType);
            }
        }

        public bool ShowDetails
        {
            get => _showDetails;
            set
            {
                if (_showDetails == value)
                    return;

                _showDetails = value;
                RaisePropertyChanged(() => ShowDetails);
            }
        }
        #endregion

        #region public methods called from view
        //
        // Method: SetPortAndDevice
        //
        // This method must be called after instantiating this ViewModel. Calling it updates the device settings.
        // 
        public async Task SetPortAndDevice(OLTSEngine engine, IOLS device)
        {
            _ols = device;
            _engine = engine;

            // Starts with single wavelengths only; pairs are added only when Tone modulation is
            // chosen.
            WavelengthOptions = WavelengthsToWavelengthOptions(engine.Wavelengths, false);
            PortType = engine.Port;

            // This reads Activity's resources, so Activity must already be assigned before this
            // method is called.
            UpdateStatusTextFromMembers();
            // Tones arrive through a callback and may be set after this method returns.
            GetTones(device, engine);

            try
            {
                // Errors reported by the device are rethrown inside GetState and are logged here
                // rather than passed to the caller. GetState returns the inner task, not its
                // continuation, so this await can finish before UpdateState has applied the device
                // values.
                await GetState();
            }
            catch (Exception e)
            {
                OnErrorReceived(e);
            }
        }

        public void ShowDetailsClicked()
        {
            ShowDetails = !ShowDetails;
        }

        public void ToneOptionSelected(int tone)
        {
            SelectedTone = tone;
            // The tone reaches the device only while the port is on; otherwise it is stored and
            // shown in the status text.
            UpdateDeviceBasedOnMembers();
        }

        public void WavelengthOptionSelected(string wavelengthOption)
        {
            if (wavelengthOption == null || wavelengthOption == string.Empty)
            {
                _logger.Error(TAG, "Invalid wavelength option selected");
                return;
            }

            // An option with no numeric part yields an empty list, which is still stored and sent.
            SelectedWavelength = WavelengthOptionToWavelength(wavelengthOption);
            UpdateDeviceBasedOnMembers();
        }

        public void ModulationSelected(OLSModes modulation)
        {
            SelectedModulation = modulation;
            // Only Tone adds paired wavelength options; choosing any other mode
            // rebuilds the single-wavelength list.
            if (modulation == OLSModes.Tone)
            {
                WavelengthOptions = WavelengthsToWavelengthOptions(_engine.Wavelengths, true);
            }
            else
            {
                // Rebuilding the options leaves SelectedWavelength and
                // SelectedWavelengthOptionIndex unchanged, so a pair chosen under Tone is still
                // the value that gets sent.
                WavelengthOptions = WavelengthsToWavelengthOptions(_engine.Wavelengths, false);
            }

            UpdateDeviceBasedOnMembers();
        }

        //
        // Method: UpdateDeviceBasedOnMembers
        // 
        // Note: UpdateDeviceBasedOnMembers(true) may cause an exception to be thrown through the onErrorEvent method
        // 
        public void UpdateDeviceBasedOnMembers(bool updateOnState = false)
        {
            // Status text is refreshed even when the update is then skipped, so the view shows the
            // choice while the port is off.
            UpdateStatusTextFromMembers();

            // With the default argument, a port that is off ignores changes. On's setter passes
            // true, so switching off still sends a state.
            if (!updateOnState && !_on)
            {
                _logger.Info(TAG, "Ignorning the update. The device is not on and we are not supposed to change the on/off state");
                return;
            }

            if (_ols == null)
            {
                StatusText = "Error: Invalid OLS state";
                return;
            }

            // When switching off, the stored modulation is kept and only Off is sent, so turning
            // the port back on restores the previous mode.
            var modulation = _on ? SelectedModulation : OLSModes.Off;
            var wavelength = SelectedWavelength;

            if (wavelength == null)
            {
                _logger.Info(TAG, "No wavelength selected");
                return;
            }

            // Results come back through callbacks. The success callback only logs, and failures
            // reported through the error callback are logged by OnErrorReceived.
            _ols.SetState(_engine, modulation, wavelength, SelectedTone, UpdateUiStateFromDeviceInfo, OnErrorReceived);
        }

        void UpdateUiStateFromDeviceInfo(OLTSEngine engine, OLSModes mode, int tone, IList<int> wavelengths)
        {
            _logger.Info(TAG, string.Format("Engine: {0}, OLSMode: {1}, Tone: {2}, Wavelengths: {3}", engine.ID, mode, tone, wavelengths));
        }

        void OnErrorReceived(Exception error)
        {
            if (error == null)
            {
                _logger.Error(TAG, "Error was null");
                return;
            }

            // The message is logged when present; otherwise the whole exception is logged.
            if (error.Message != null)
                _logger.Error(TAG, error.Message);
            else
                _logger.Error(TAG, error);
        }

        #endregion


        void UpdateStatusTextFromMembers()
        {
            StatusText = String.Format("{0} - {1}", GetTextFromListOfInts(SelectedWavelength), GetTextFromModulation(SelectedModulation));
        }

        void GetTones(IOLS device, OLTSEngine engine)
        {
            // The received tones are copied into a new List, so the Tones setter sees a new
            // reference and raises a change.
            device.GetTones(engine, (IList<int> tones) =>
            {
                var list = new List<int>();
                foreach (var tone in tones)
                {
                    list.Add(tone);
                }

                Tones = list;
            },
            OnErrorReceived, false);
        }

        void UpdateState(OLSModes mode, int tone, IList<int> wavelengths)
        {
            // The device's list replaces the selection in place; the second clear-and-copy below
            // produces the same contents.
            SelectedWavelength.Clear();
            foreach (var wavelength in wavelengths)
            {
                SelectedWavelength.Add(wavelength);
            }
            // Off keeps the last chosen modulation, so the view still shows which mode would
            // resume.
            SelectedModulation = mode == OLSModes.Off ? SelectedModulation : mode;
            SelectedWavelength.Clear();
            foreach (var item in wavelengths)
            {
                SelectedWavelength.Add(item);
            }
            // Formatted like an option string, so 1310 and 1550 become "1310/1550" and can match a
            // paired entry.
            var selectedWavelengthString = GetTextFromListOfInts(SelectedWavelength);

            var index = 0;

            // The last matching option wins, and with no match the index stays 0. For options
            // "1310", "1550" and a device reporting 1550, the index becomes 1.
            for (int i = 0; i < WavelengthOptions.Count; i++)
            {
                if (WavelengthOptions[i].Equals(selectedWavelengthString))
                {
                    index = i;
                }
            }
            SelectedWavelengthOptionIndex = index;

            SelectedTone = tone == 0 ? DEFAULT_TONE : tone;
            UpdateStatusTextFromMembers();
            // Set last: turning On sends the members to the device, which by now hold its own state.
            On = mode != OLSModes.Off;
        }

        Task GetState()
        {
            var cts = new CancellationTokenSource();

            // The success callback replaces this value before setting the event. If the error
            // callback fires instead, the task faults and the continuation that reads it does not
            // run.
            OLSModes? state = 0;

            int tone = int.MinValue;
            IList<int> wavelengths = null;
            Exception exception = null;

            // The device reports through callbacks, so this task blocks on the event until one of
            // them fires. The pair of callbacks thus becomes a task that either completes or
            // faults.
            var task = Task.Factory.StartNew(() =>
            {
                var manualEvent = new ManualResetEvent(false);

                _ols.GetState(_engine, (engine, rmode, rtone, rwavelengths) =>
                {
                    state = rmode;
                    tone = rtone;
                    wavelengths = rwavelengths;
                    manualEvent.Set();
                }, rexception =>
                {
                    exception = rexception;
                    manualEvent.Set();
                });

                manualEvent.WaitOne();

                // Rethrowing faults the task, which the await in SetPortAndDevice catches.
                if (exception != null)
                    throw exception;
            });

            // Runs only when the task completed without a fault, on the synchronization context
            // current at this call, so UpdateState sets bindable properties there.
            // TaskScheduler.FromCurrentSynchronizationContext throws if no context is present. The
            // token source is never cancelled.
            task.ContinueWith((p) => { UpdateState(state.GetValueOrDefault(), tone, wavelengths); }, cts.Token, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());

            return task;
        }

        #region Helpers
        /// <summary>
        /// Null gives an empty string. Otherwise values are joined with SPLIT_CHAR and no trailing
        /// separator, so [1310, 1550] gives "1310/1550".
        /// </summary>
        static string GetTextFromListOfInts(List<int> list)
        {
            if (list == null)
                return string.Empty;

            var builder = new StringBuilder();

            for (int i = 0; i < list.Count; i++)
            {
                var value = list[i];
                builder.Append(value);

                if (i + 1 < list.Count)
                    builder.Append(SPLIT_CHAR);
            }

            return builder.ToString();
        }

        string GetTextFromModulation(OLSModes modes)
        {
            // Every branch reads Activity.Resources, so Activity must be set before any status
            // text is built. Unrecognised values get the unknown-status string.
            switch (modes)
            {
                case OLSModes.Off:
                    return Activity.Resources.GetString(Resource.String.OLS_Status_Off);

                case OLSModes.WaveId:
                    return Activity.Resources.GetString(Resource.String.OLS_Status_WR);

                case OLSModes.ContinuousWave:
                    return Activity.Resources.GetString(Resource.String.OLS_Status_CW);

                case OLSModes.Tone:
                    return Activity.Resources.GetString(Resource.String.OLS_Status_LFSD);

                default:
                    return Activity.Resources.GetString(Resource.String.OLS_Status_Unknown);
            }
        }

        static List<T> IListToList<T>(IList<T> list)
        {
            var ret = new List<T>();

            foreach (var item in list)
            {
                ret.Add(item);
            }

            return ret;
        }



        //
        // Method: WavelengthOptionToWavelength
        // 
        // Wavelength options generally combong the wavelengths with the split char. For instance if the user selects
        // 1490/1550 as a wavelength this method will output the list 1490 and 1550.
        // 
        static List<int> WavelengthOptionToWavelength(string wavelengthOption)
        {
            var SinglewavelengthOption = new [] { wavelengthOption };
            // Text without the split char is treated as a single entry. For example, "1550" gives
            // [1550] and "1310/1550" gives [1310, 1550].
            var wavelengthsStrings = wavelengthOption.Contains(SPLIT_CHAR.ToString()) ? wavelengthOption.Split(SPLIT_CHAR) : SinglewavelengthOption;
            var wavelengths = new List<int>();

            foreach (var wavelengthString in wavelengthsStrings)
            {
                try
                {
                    // A non-numeric part throws FormatException, which is logged and the part
                    // dropped, so "abc/1550" gives [1550].
                    var value = Int32.Parse(wavelengthString);
                    wavelengths.Add(value);
                }
                catch (FormatException)
                {
                    Logger.GetLogger().Log(TAG, "Invalid wavelength detected");
                }
            }

            return wavelengths;
        }

        //
        // Method: WavelengthsToWavelengthOptions
        // 
        // Converts a list of wavelengths to wavelength options. If EWL (external wavelength testing is available)
        // this method will combine wavelengths so XWT tests can performed. 
        //
        static List<string> WavelengthsToWavelengthOptions(IList<int> wavelengths, bool includePairs)
        {
            var wavelengthOption = new List<string>();

            // Each wavelength is added on its own. With includePairs it also gets one entry per
            // smaller distinct wavelength, smaller first. For [1310, 1550] this gives "1310",
            // "1550" without pairs and "1310", "1550", "1310/1550" with them.
            foreach (var wavelength1 in wavelengths)
            {
                wavelengthOption.Add(wavelength1.ToString());

                if (includePairs)
                {
                    foreach (var wavelength2 in wavelengths)
                    {
                        // Equal values are skipped, so a wavelength never pairs with itself,
                        // though a duplicated input still adds its single entry twice.
                        if (wavelength1 != wavelength2 && wavelength2 <= wavelength1)
                        {
                            // The format puts wavelength2, the smaller value, first, then
                            // SPLIT_CHAR, then wavelength1. This matches GetTextFromListOfInts
                            // when the device reports the pair in ascending order.
                            wavelengthOption.Add(String.Format("{1}{2}{0}", wavelength1, wavelength2, SPLIT_CHAR));
                        }
                    }
                }
            }
            return wavelengthOption;
        }
        #endregion
    }
}
