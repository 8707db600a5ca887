/*
 * Drives a manual ORL test screen. SetDevice supplies the device, the engine list and an optional
 * referenced device, and UpdateSelectedEngine enables the start command only for a non-multimode
 * engine. The single command both starts and stops. Starting requires a stored ORL reference with
 * maximum and minimum losses for the engine, and otherwise shows the referencing dialog. With a
 * reference in place, a background loop repeats single-sided ORL measurements until its
 * cancellation token fires. Each measurement's callback is marshalled to the UI thread, where the
 * results are normalized against the reference and replace Results. The cancellation source is
 * shared by the stop tap, OnPause and StopDevice, and IsStopped decides whether the next tap
 * starts or stops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Gemini.ManualMode;
using Gemini.Models;
using Gemini.Olts;
using Gemini.Shared;
using Gemini.Services;

namespace Gemini.ViewModels
{
    public class ManualOrlViewModel : ViewModelBase, IGeminiDeviceControl
    {
        /// <summary>
        /// Each measurement passes this value as both entries of a two-element list.
        /// </summary>
        private const double DEFAULT_IOR = 1.47;

        private readonly Services.ILogger _logger;
        private readonly IMarshalService _marshalService;

        /// <summary>
        /// Set to the first engine by SafeSetDevice, or to the user's choice by
        /// UpdateSelectedEngine.
        /// </summary>
        private OLTSEngine _selectedEngine;

        private IOLTS _olts;
        /// <summary>
        /// Taken from the first extra argument of SetDevice. It is null when no extra argument is
        /// given or when that argument is not an IReferencedDevice.
        /// </summary>
        private IReferencedDevice _referencedDevice;

        private ISubviewNavigationService _navigation;

        /// <summary>
        /// Replaced on each test start. The loop compares its own token with this field's current
        /// token to tell whether a newer run has replaced it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private RelayCommand _startTestCommand;
        public RelayCommand StartTestCommand
        {
            get { return _startTestCommand; }
            set
            {
                if (Equals(_startTestCommand, value))
                {
                    return;
                }

                _startTestCommand = value;
                RaisePropertyChanged(() => StartTestCommand);
            }
        }

        public ManualOrlViewModel(Services.ILogger logger, IMarshalService marshalService, ISubviewNavigationService nav)
        {
            // The command exists before CanRunORL is ever set, so the CanRunORL setter can call
            // RaiseCanExecuteChanged on it. CanRunORL starts false, so the command is disabled
            // until an engine is selected.
            StartTestCommand = new RelayCommand(StartOrStopOrlTestAsync, () => { return CanRunORL; });

            _logger = logger;
            _marshalService = marshalService;

            // The searching indicator stays on until a device arrives.
            DisplaySearching = true;

            _navigation = nav;
            // True means the next command invocation starts a test rather than stopping one.
            IsStopped = true;

            // An ObservableCollection, so the Clear and Add calls in the success handler update
            // the list without replacing the property.
            Results = new ObservableCollection<ORLTestData>();
            OLTSEngines = new List<OLTSEngine>();
        }

        private bool _displaySearching;
        public bool DisplaySearching
        {
            get { return _displaySearching; }
            set
            {
                if (_displaySearching == value)
                {
                    return;
                }
                _displaySearching = value;
                RaisePropertyChanged(() => DisplaySearching);
            }
        }

        private IList<ORLTestData> _results;
        public IList<ORLTestData> Results
        {
            get { return _results; }
            set
            {
                if (Equals(_results, value))
                {
                    return;
                }

                _results = value;
                RaisePropertyChanged(() => Results);
            }
        }

        private bool _displayTestingDialog;
        public bool DisplayTestingDialog
        {
            get { return _displayTestingDialog; }
            set
            {
                if (_displayTestingDialog == value)
                {
                    return;
                }
                _displayTestingDialog = value;
                RaisePropertyChanged(() => DisplayTestingDialog);
            }
        }

        private bool _displayReferencingDialog;
        public bool DisplayReferencingDialog
        {
            get { return _displayReferencingDialog; }
            set
            {
                if (_displayReferencingDialog == value)
                {
                    return;
                }
                _displayReferencingDialog = value;
                RaisePropertyChanged(() => DisplayReferencingDialog);
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        private List<OLTSEngine> _oltsEngines;
        public List<OLTSEngine> OLTSEngines
        {
            get { return _oltsEngines; }
            set
            {
                if (Equals(_oltsEngines, value))
                {
                    return;
                }

                _oltsEngines = value;
                RaisePropertyChanged(() => OLTSEngines);
            }
        }


        private bool _canRunORL;
        public bool CanRunORL
        {
            get { return _canRunORL; }
            private set
            {
                if (_canRunORL == value)
                {
                    return;
                }

                _canRunORL = value;
                RaisePropertyChanged(() => CanRunORL);

                // Makes a bound button re-query CanExecute, so it enables or disables as soon as
                // the engine choice changes.
                StartTestCommand.RaiseCanExecuteChanged();
            }
        }


        private bool _isStopped;
        public bool IsStopped
        {
            get { return _isStopped; }
            private set
            {
                if (_isStopped == value)
                {
                    return;
                }

                _isStopped = value;
               RaisePropertyChanged(() => IsStopped);
            }
        }

        public void OnResume()
        {
            // The searching indicator is shown only while no OLTS device is held.
            DisplaySearching = (_olts == null);

            DisplayReferencingDialog = false;
        }

        /// <summary>
        /// Cancels any running loop and puts the button back to its start state straight away. The
        /// loop's finally block sets the same flag again when it notices the cancellation.
        /// </summary>
        public void OnPause()
        {
            DisplaySearching = true;
            DisplayReferencingDialog = false;

            _cancellationTokenSource?.Cancel();

            IsStopped = true;
        }

        /// <summary>
        /// A null device is ignored and keeps the previous state. The referenced device is updated
        /// at once, but the device and engines are applied only on the UI thread, and not at all
        /// while the marshal service is inactive. Every path returns null, so callers have no task
        /// to await.
        /// </summary>
        public Task SetDevice(object device, List<OLTSEngine> engines, params object[] additionalParams)
        {
            if (device == null)
            {
                return null;
            }

            if (additionalParams != null && additionalParams.Length > 0)
            {
                _referencedDevice = additionalParams[0] as IReferencedDevice;
            }
            else
            {
                _referencedDevice = null;
            }

            if (_marshalService.Active)
            {
                _marshalService.RunOnUiThread((Action)(() =>
                {
                    this.SafeSetDevice(device, engines);
                }));
            }

            return null;
        }

        /// <summary>
        /// A device that is not an IOLTS leaves _olts null and the searching indicator on. A
        /// non-null engine list must hold at least one engine, because index 0 is read. A null list
        /// keeps the previously selected engine but clears OLTSEngines.
        /// </summary>
        private void SafeSetDevice(object device, List<OLTSEngine> engines)
        {
            _olts = device as IOLTS;
            if (engines != null)
            {
                _selectedEngine = engines[0];
            }

            DisplaySearching = (_olts == null);

            OLTSEngines = engines;
        }

        /// <summary>
        /// The token passed in is not used. Only this view model's own source is cancelled.
        /// </summary>
        public Task<bool> StopDevice(CancellationTokenSource token)
        {
            _cancellationTokenSource?.Cancel();

            return null;
        }


        /// <summary>
        /// IsStopped is cleared before the checks, so an early return for a null engine leaves the
        /// next tap going down the stop path; a missing reference is put back by ReferencingCanceled.
        /// </summary>
        private async void StartOrStopOrlTestAsync()
        {
            // Stopping only cancels the token. IsStopped goes back to true later, in the loop's
            // finally block, once the current measurement has returned.
            if (!IsStopped)
            {
                _logger.Debug("ManualOrlViewModel:: Stopping ORL Test");

                _cancellationTokenSource?.Cancel();
                return;
            }

            IsStopped = false;

            if (_selectedEngine == null)
            {
                _logger.Error("ManualOrlViewModel: Engine is null. Test will not start");
                return;
            }

            var displayReferenceDialog = false;

            // Check for a reference

            if (_referencedDevice == null || !_referencedDevice.HasReferenceData(GeminiEngineUtility.GetEngineIndex(_selectedEngine.Port)))
            {
                displayReferenceDialog = true;
            }

            // A usable ORL reference must exist and have both maximum and minimum losses. If any
            // of the three is missing, the referencing dialog is shown.
            if (!displayReferenceDialog)
            {
                var orlReference = _referencedDevice.GetReferenceData(GeminiEngineUtility.GetEngineIndex(_selectedEngine.Port)).GetReferenceForTest(Models.Constants.TestMethod.ORL);

                if (orlReference == null)
                {
                    displayReferenceDialog = true;
                }
                else if (orlReference.GetMaxORLLosses() == null)
                {
                    displayReferenceDialog = true;
                }
                else if (orlReference.GetMinORLLosses() == null)
                {
                    displayReferenceDialog = true;
                }
            }

            // This early return leaves IsStopped false.
            if (displayReferenceDialog)
            {
                DisplayTestingDialog = false;
                DisplayReferencingDialog = true;
                return;
            }

            // A new source for each run. A stop request only affects the run that owns it.
            _cancellationTokenSource = new CancellationTokenSource();

            // RunContinuousORLTestAsync is async void, so it returns at its first unfinished
            // await. This await therefore ends once the loop has started, not when the test ends.
            await Task.Run(() =>
            {
                var engine = this._selectedEngine;
                var ior = new List<double> { DEFAULT_IOR, DEFAULT_IOR };
                this.RunContinuousORLTestAsync(engine, ior);
            });
        }

        /// <summary>
        /// Captures the token once, so later replacement of the source does not affect this run's
        /// cancellation. The loop leaves only by cancellation or by an exception.
        /// </summary>
        private async void RunContinuousORLTestAsync(OLTSEngine selectedEngine, List<double> ior)
        {
            var token = _cancellationTokenSource.Token;

            try
            {
                // Catches a cancel that arrives between creating the source and starting the first
                // measurement.
                token.ThrowIfCancellationRequested();

                while (true)
                {
                    // Awaiting here causes the continuous loop semantics we need
                    // the app will stop measuring if any measurement fails
                    await PerformORLMeasurement(selectedEngine, ior);

                    // Cancellation is checked only between measurements. A measurement in progress
                    // runs until its callback fires.
                    token.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                this._logger.Debug("ManualOrlViewModel::RunContinuousORLTestAsync - Cancelled");
            }
            finally
            {
                // Runs on cancellation and on any other exit, so the button returns to its start
                // state, unless a newer run has started since (after a pause).
                if (token == _cancellationTokenSource.Token)
                    this.IsStopped = true;
            }
        }

        /// <summary>
        /// Turns the callback-based device call into a task that completes when either callback
        /// fires. Failures resolve to false instead of faulting the task, so the caller's await
        /// never throws because of a failed measurement.
        /// </summary>
        private Task<bool> PerformORLMeasurement(OLTSEngine selectedEngine, List<double> ior)
        {
            var measurementTaskSource = new TaskCompletionSource<bool>();

            this._olts.PerformSingleSidedOrlTest(
                selectedEngine,
                ior,
                selectedEngine.Wavelengths,
                delegate (System.Collections.Generic.IList<object> testData)
                {
                    // The UI update is queued before the task completes, so it is requested before
                    // the loop can start the next measurement.
                    this.CompleteOrlTestSuccess(testData);
                    measurementTaskSource.SetResult(true);
                },
                delegate (Exception exception)
                {
                    this.CompleteOrlTestFailure(exception);
                    measurementTaskSource.SetResult(false);
                });

            return measurementTaskSource.Task;
        }

        /// <summary>
        ///     Hides the referencing dialog and takes the user to the reference page
        /// </summary>
        public void ReferencingRequest()
        {
            DisplayReferencingDialog = false;
            _logger.Info("ManualOrlViewModel: Referencing Request");
            _navigation.TransitionToView(ManualModeViews.ORL_REFERENCE_VIEW);
        }

        /// <summary>
        ///     Hides the referencing dialog and cancels the start testing button command.
        /// </summary>
        public void ReferencingCanceled()
        {
            DisplayReferencingDialog = false;
            IsStopped = true;
            _logger.Info("ManualOrlViewModel: Referencing Canceled");
        }

        /// <summary>
        /// Device callbacks may arrive off the UI thread, so the update is marshalled there. While
        /// the marshal service is inactive the results are dropped, but the measurement still
        /// resolves as successful.
        /// </summary>
        private void CompleteOrlTestSuccess(IList<object> results)
        {
            if (_marshalService.Active)
            {
                _marshalService.RunOnUiThread((Action)(() =>
                {
                    this.SafeCompleteOrlTestSuccess(results);
                }));
            }
        }

        public void CompleteOrlTestFailure(Exception error)
        {
            if (_marshalService.Active)
            {
                _marshalService.RunOnUiThread((Action)(() =>
                {
                    this.SafeCompleteOrlTestFailure(error);
                }));
            }
        }

        /// <summary>
        /// For example, selecting a non-multimode engine sets CanRunORL to true and enables the
        /// button. A null engine or a multimode engine disables it.
        /// </summary>
        public void UpdateSelectedEngine(OLTSEngine oltsEngine)
        {
            _selectedEngine = oltsEngine;
            CanRunORL = (_selectedEngine != null && _selectedEngine.ModeType != EngineModeType.MULTIMODE);
        }

        private void SafeCompleteOrlTestSuccess(IList<object> results)
        {
            // Clears any message left by an earlier failed measurement.
            ErrorMessage = null;

            DisplayTestingDialog = false;

            // Looks up the reference again for the currently selected engine, so each batch of
            // results is normalized against the reference stored now.
            var orlReference = _referencedDevice.GetReferenceData(GeminiEngineUtility.GetEngineIndex(_selectedEngine.Port)).GetReferenceForTest(Models.Constants.TestMethod.ORL);

            // Update the results
            this.Results.Clear();

            foreach (var data in results)
            {
                var orlData = data as ORLTestData;

                if (orlData != null)
                {
                    if (orlReference != null)
                    {
                        this.Results.Add(orlReference.GetNormalizedResult(orlData));
                    }
                    else
                    {
                        _logger.Error("ManualOrlViewModel: Test taken without a valid reference. Results may be invalid.");
                        this.Results.Add(orlData);
                    }
                }
            }
        }

        /// <summary>
        /// ErrorMessage stays set until the next successful measurement clears it.
        /// </summary>
        private void SafeCompleteOrlTestFailure(Exception error)
        {
            DisplayTestingDialog = false;

            _logger.Error("ManualOrlViewModel: Test failed {0}", error.Message);

            ErrorMessage = error.Message;
        }
    }
}
