/*
 * Runs a remote MPO fiber test screen on Android, with a view model that talks to an OLTS engine.
 * OnCreateView caches the widgets. OnViewCreated awaits engine initialisation, builds the jumper
 * graphic and the polarity spinner, restores the saved polarity, attaches handlers, loads the
 * engine on the starting port, asks for channel 12 and shows the begin state. View model events
 * and property changes are marshalled to the UI thread and switch between the begin, in-progress
 * and finish button states. The port radio group reloads the engine, and _isLoadingEngine under
 * _lock drops a load requested while another is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using LANLADOR.Foundation.Common;
using CommonServiceLocator;
using Gemini.ExtensionMethods;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Views.TestResult;
using Gemini.Views.ViewHelpers;
using GalaSoft.MvvmLight.Ioc;

namespace Gemini.Playground
{
    public class RemoteMpoModeFragment : Fragments.BaseFragment
    {
        /// <summary>
        /// Bundle key for the selected polarity id; OnSaveInstanceState writes it and OnViewCreated
        /// reads it back through MpoConnectionMapping.ForId.
        /// </summary>
        const string KEY_POLARITY = "polarity";
        public RemoteMpoModeViewModel ViewModel { get; private set; }
        /// <summary>
        /// Channel passed to ViewModel.SetChannel at the end of view setup; its failure log calls
        /// this switching the MPO start fiber to 12.
        /// </summary>
        const int CHANNELTOSWITCHFORREMOTEMPO = 12;

        Button _beginButton;
        Button _cancelButton;
        MpoConnectionMapping _currentConnectionMapping;
        TextView _fiberGroupName;
        RemoteMpoFiberCounterAndInstruction _fiberGroupView;
        TextView _fiberRange;
        Button _finishButton;
        MpoOltsEngineGraphicView _mpoCardAndJumper;
        MpoCardAndJumper _mpoCardAndJumperContainer;
        Spinner _mpoSpinnerPolarity;
        TextView _polarity;
        RadioGroup _engineSelected;
        RadioButton leftPortRadiobutton;
        RadioButton rightPortRadiobutton;

        /// <summary>
        /// Lets Dispose run its body once; later calls return at the top.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Set and cleared under _lock in LoadEngineAsync, so a second load started while one is
        /// pending returns without loading.
        /// </summary>
        private bool _isLoadingEngine;
        private object _lock = new object();

        private IAudioService _audioService;


        /// <summary>
        /// Chains with null, so the preferred constructor resolves the view model from the service
        /// locator.
        /// </summary>
        public RemoteMpoModeFragment() 
            : this(null)
        {
        }

        /// <summary>
        /// PreferredConstructor marks this constructor for MvvmLight's SimpleIoc. If resolving a
        /// null view model throws InvalidOperationException, the error is logged and ViewModel is
        /// left null.
        /// </summary>
        [PreferredConstructor]
        public RemoteMpoModeFragment(RemoteMpoModeViewModel viewModel)
        {
            if (viewModel == null)
            {
                try
                {
                    viewModel = ServiceLocator.Current.GetInstance<RemoteMpoModeViewModel>();
                }
                catch (InvalidOperationException e)
                {
                    Android.Util.Log.Error("RemoteMpoModeFragment InvalidOperationException {0}", e.Message);
                }
            }
            ViewModel = viewModel;
            // Plays the result sound in OnTestFinished.
            _audioService = this.GetService<IAudioService>();
        }

        /// <summary>
        /// Only inflates and caches widgets; nothing is attached here. Both port buttons get width
        /// 0 and weight 0.5, which splits the row evenly once OnViewCreated sets the group's
        /// WeightSum to 1.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.remotempo_mode_layout, container, false);
            _fiberGroupView = view.FindViewById<RemoteMpoFiberCounterAndInstruction>(Resource.Id.fiber_group_remote_mpo);
            _mpoCardAndJumperContainer = view.FindViewById<MpoCardAndJumper>(Resource.Id.mpo_card);
            _mpoSpinnerPolarity = view.FindViewById<Spinner>(Resource.Id.polarity_spinner_remote_mpo);
            _finishButton = view.FindViewById<Button>(Resource.Id.remote_mpo_finish_button);
            _beginButton = view.FindViewById<Button>(Resource.Id.remote_mpo_begin_button);
            _cancelButton = view.FindViewById<Button>(Resource.Id.remote_mpo_cancel_button);
            _fiberGroupName = view.FindViewById<TextView>(Resource.Id.mpoFiberGroupName);
            _fiberRange = view.FindViewById<TextView>(Resource.Id.mpoFiberRange);
            _polarity = view.FindViewById<TextView>(Resource.Id.mpoPolarity);
            _engineSelected = view.FindViewById<RadioGroup>(Resource.Id.engineselected);
            leftPortRadiobutton = view.FindViewById<RadioButton>(Resource.Id.leftportbutton);
            rightPortRadiobutton = view.FindViewById<RadioButton>(Resource.Id.rightportbutton);
            leftPortRadiobutton.LayoutParameters = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 0.5f);
            rightPortRadiobutton.LayoutParameters = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 0.5f);
            return view;
        }

        /// <summary>
        /// async void, so the lifecycle does not wait for it. OnResume and user input can run
        /// during its awaits, which is why the View null check and the CheckedChange handling below
        /// exist.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // LoadEngineAsync shows progress through the view model, and the dialog service needs
            // the activity before that happens.
            ServiceLocator.Current.GetInstance<IProgressDialogService>().SetContext(Activity);

            await ViewModel.InitOLTSEngineAsync();
            // Leaving the screen during the await has destroyed the view; its handlers must not
            // be attached after OnDestroyView.
            if (View == null)
            {
                return;
            }

            // Created only after engine init; until this line, _mpoCardAndJumper is null for any
            // handler that uses it.
            _mpoCardAndJumper = new MpoOltsEngineGraphicView(Activity.BaseContext);
            _engineSelected.WeightSum = 1;
            _mpoCardAndJumperContainer.AddView(_mpoCardAndJumper);

            // Spinner items are CustomValues wrapped for display. UpdateControls and
            // OnSaveInstanceState unwrap the selected item back to a mapping.
            var adapter = new ArrayAdapter(Activity.BaseContext, Resource.Layout.spinner_item, SpinnerContentWrapper<MpoConnectionMapping>.Wrap(MpoConnectionMapping.CustomValues));
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _mpoSpinnerPolarity.Adapter = adapter;

            // Defaults to mapping A. A saved polarity id overrides it, and the spinner selection
            // is set from that mapping's index in CustomValues.
            _currentConnectionMapping = MpoConnectionMapping.A;
            if (savedInstanceState != null && savedInstanceState.ContainsKey(KEY_POLARITY))
            {
                _currentConnectionMapping = MpoConnectionMapping.ForId(savedInstanceState.GetString(KEY_POLARITY));
            }

            _mpoSpinnerPolarity.SetSelection(MpoConnectionMapping.CustomValues.IndexOf(_currentConnectionMapping));

            // Handlers are attached only once the view survived the await. OnDestroyView detaches
            // the same set.
            SetEventHandlers();

            var hasOLTSDeviceBothMMandSS = ViewModel.OLTSDeviceHasBothSMAndMMEngines();
            // A device with both single-mode and multimode engines starts on the right port. Any
            // other device starts on the left.
            var port = hasOLTSDeviceBothMMandSS ? PhysicalPorts.Right : PhysicalPorts.Left;
            
            await LoadEngineAsync(port);

            // On a dual-engine device the port decides the mode: left is multimode and right is
            // single-mode, so this start path gives SINGLEMODE. Otherwise the active engine's mode
            // is used, or SINGLEMODE when there is no active engine.
            FiberMode fiberMode;
            if (hasOLTSDeviceBothMMandSS)
            {
                fiberMode = (port == PhysicalPorts.Left) ? FiberMode.MULTIMODE : FiberMode.SINGLEMODE;
            }
            else
            {
                fiberMode = (ViewModel.ActiveOLTSEngine != null) ? FiberMode.FromEngineMode(ViewModel.ActiveOLTSEngine.ModeType) : FiberMode.SINGLEMODE;
            }
            _mpoCardAndJumper.ShowDrawables(HardwareFamily.Create(hasOLTSDeviceBothMMandSS, fiberMode, port));
            // Port buttons are relabelled from the engine list after the load, so the labels show
            // the engines found on each port.
            SetEngineLabel(ViewModel.OLTSEngines);

            // Keeps the radio group in step with the port loaded above. OnResume may have hooked
            // CheckedChange while this method awaited, so it is unhooked for this Check.
            if (port == PhysicalPorts.Right)
            {
                _engineSelected.CheckedChange -= OnEngineChanged;
                _engineSelected.Check(Resource.Id.rightportbutton);
                if (IsResumed) _engineSelected.CheckedChange += OnEngineChanged;
            }

            // The graphic shows its linked look only when the engine state is Linked; later
            // changes come through OnEngineStateChanged.
            _mpoCardAndJumper.Show(ViewModel.EngineState == OLTSStates.Linked);

            // The callback runs only on failure. It logs the exception and, if the fragment is
            // still attached, shows an error dialog on the UI thread; a failure to build the
            // dialog is logged.
            ViewModel.SetChannel(CHANNELTOSWITCHFORREMOTEMPO, exception =>
            {
                Logger.GetLogger().Log("[RemoteMpoModeFragment:OnViewCreated] Exception switching MPO start fiber to 12: {0}", exception);
                if (Activity != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        try
                        {
                            var builder = new AlertDialog.Builder(Activity);
                            builder.SetTitle(Resources.GetString(Resource.String.error_test_power));
                            builder.SetMessage(Resources.GetString(Resource.String.error_cannot_switch_channel));
                            builder.SetNegativeButton(Android.Resource.String.Ok, (a, b) => { });
                            builder.Create().Show();
                        }
                        catch (Exception e)
                        {
                            Logger.GetLogger().Log("[RemoteMpoModeFragment:OnPropertyChanged] Exception showing exception {0}", e);
                        }
                    });
                }
            });

            // Ends in the begin state: only the Begin button is visible.
            BeginState();
        }

        /// <summary>
        /// Raised by the view model, possibly off the UI thread, hence RunOnUiThread. It always
        /// plays the success sound, switches to the finish state and fills the progress bar to 100
        /// of 100.
        /// </summary>
        private void OnTestFinished(object sender, TestFinishedEventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                _audioService.PlaySuccessOrFail(true);

                FinishState();

                _fiberGroupView.FiberInstruction.Text = string.Format(Resources.GetString(Resource.String.FT_TEST_COMPLETE_INSTRUCTION));
                _fiberGroupView.ResultProgressBar.SetProgress(100, 0, 100);
            });
        }

        /// <summary>
        /// Clears the previous group display, then shows Cancel before awaiting BeginTest with the
        /// selected mapping's polarity. The waiting-for-counter text is set after the await.
        /// OnTestBegan later refills the name and range.
        /// </summary>
        async void OnBeginButtonClick(object sender, EventArgs e)
        {
            _fiberGroupView.EmptyState();

            _fiberGroupName.Text = string.Empty;
            _fiberRange.Text = string.Empty;

            InProgressState();
            await ViewModel.BeginTest(_currentConnectionMapping.mpoPolarity);
            _fiberGroupView.FiberInstruction.Text = Resources.GetString(Resource.String.FT_WAITING_COUNTER);
        }

        /// <summary>
        /// Resets the screen for another run: begin state, empty fiber group view, and cleared
        /// name, range and polarity labels.
        /// </summary>
        void OnFinishButtonClick(object sender, EventArgs e)
        {
            BeginState();
            _fiberGroupView.EmptyState();
            _fiberGroupName.Text = string.Empty;
            _fiberRange.Text = string.Empty;
            _polarity.Text = string.Empty;
        }

        /// <summary>
        /// The Checked guard skips events for a button that is not checked. The button's Tag holds
        /// the engine index; on a dual-engine device, index 1 means single-mode and any other index
        /// multimode.
        /// </summary>
        async void OnEngineChanged(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            var rbn = (RadioButton)(sender as RadioGroup).FindViewById(e.CheckedId);
            if (rbn.Checked)
            {
                var index = int.Parse(rbn.Tag.ToString());
                // The running test is cancelled before EngineIndex changes, and the drawables are
                // updated before the load so the graphic changes at once.
                BeginState();

                ViewModel.CancelMpoTest();
                ViewModel.EngineIndex = index;

                var hasBothSMAndMMEngines = ViewModel.OLTSDeviceHasBothSMAndMMEngines();
                FiberMode fiberMode;
                if (hasBothSMAndMMEngines)
                {
                    fiberMode = (index == 1) ? FiberMode.SINGLEMODE : FiberMode.MULTIMODE;
                }
                else
                {
                    fiberMode = (ViewModel.ActiveOLTSEngine != null) ? FiberMode.FromEngineMode(ViewModel.ActiveOLTSEngine.ModeType) : FiberMode.SINGLEMODE;
                }

                var hardwareFamily = HardwareFamily.Create(hasBothSMAndMMEngines, fiberMode, GeminiEngineUtility.GetEnginePort(index));
                _mpoCardAndJumper.ShowDrawables(hardwareFamily);

                await LoadEngineAsync(GeminiEngineUtility.GetEnginePort(index));
            }
        }

        /// <summary>
        /// Labels default to the plain left and right port strings. Each is replaced with the short
        /// mode string of the first engine on that port; a null or empty list keeps the defaults.
        /// </summary>
        private void SetEngineLabel(List<OLTSEngine> currentEngines)
        {
            var oltsDeviceHasBothEngines = ViewModel.OLTSDeviceHasBothSMAndMMEngines();
            leftPortRadiobutton.Text = GetString(Resource.String.leftport);
            rightPortRadiobutton.Text = GetString(Resource.String.rightport);

            if (currentEngines.IsNullOrEmpty())
                return;

            var engineBelow = currentEngines.FirstOrDefault(a => a.Port == PhysicalPorts.Left);
            if (engineBelow != null)
                leftPortRadiobutton.Text = engineBelow.ModeType.GetShortString(engineBelow.Port, oltsDeviceHasBothEngines);

            var engineAbove = currentEngines.FirstOrDefault(a => a.Port == PhysicalPorts.Right);
            if (engineAbove != null)
                rightPortRadiobutton.Text = engineAbove.ModeType.GetShortString(engineAbove.Port, oltsDeviceHasBothEngines);
        }

        /// <summary>
        /// Returns to the begin state and asks the view model to stop the MPO test.
        /// </summary>
        void OnCancelButtonClick(object sender, EventArgs e)
        {
            BeginState();
            ViewModel.CancelMpoTest();
        }

        /// <summary>
        /// The progress bar counts finished fibers. For example, FiberBeingTested 5 with EndFiber
        /// 12 shows "5 of 12" in the range text and 4 on a 0 to 12 bar. If either value is zero or
        /// negative, the range and bar keep their old values and the skip is logged.
        /// </summary>
        void OnTestInProgress(object sender, TestInProgressEventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                _fiberGroupView.FiberInstruction.Text = string.Format(Resources.GetString(Resource.String.FT_TESTING_INSTRUCTION), e.FiberBeingTested);
                if (e.FiberBeingTested > 0 && e.EndFiber > 0)
                {
                    _fiberGroupView.FiberRange.Text = string.Format(Resources.GetString(Resource.String.FT_TESTING_FIBER_RANGE), e.FiberBeingTested, e.EndFiber);
                    _fiberGroupView.ResultProgressBar.SetProgress(e.FiberBeingTested - 1, 0, e.EndFiber);
                }
                else
                {
                    Logger.GetLogger().Log("Skipping progress update. FiberBeingTested={0}, EndFiber={1}", e.FiberBeingTested, e.EndFiber);
                }
            });
        }

        /// <summary>
        /// The group name changes only when one is sent. The range reads like "1 - 12" when both
        /// ends are positive and is cleared otherwise. Switching to in-progress here also covers a
        /// test not started from the Begin button.
        /// </summary>
        void OnTestBegan(object sender, TestBeganEventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                if (e.FiberGroupName != null)
                {
                    _fiberGroupName.Text = e.FiberGroupName;
                }
                if (e.InitialFiber > 0 && e.EndFiber > 0)
                    _fiberRange.Text = $"{e.InitialFiber} - {e.EndFiber}";
                else
                    _fiberRange.Text = string.Empty;
                InProgressState();
            });
        }

        /// <summary>
        /// Engine state can change off the UI thread, so the graphic update is posted to it.
        /// </summary>
        private void OnEngineStateChanged(OLTSStates engineState)
        {
            Activity.RunOnUiThread(() => { _mpoCardAndJumper.Show(engineState == OLTSStates.Linked); });
        }

        public override void OnResume()
        {
            // CheckedChange is hooked only here, and OnViewCreated's initial Check is made with it
            // unhooked. Because of that, selecting the right port at startup does not trigger
            // OnEngineChanged and a second engine load.
            base.OnResume();
            UpdateControls();
            _engineSelected.CheckedChange += OnEngineChanged;
        }

        /// <summary>
        /// Detaching here means port changes made while paused do not reach OnEngineChanged;
        /// OnResume attaches the handler again.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            _engineSelected.CheckedChange -= OnEngineChanged;
        }

        /// <summary>
        /// Detaches the handlers added in SetEventHandlers, so view model events no longer reach
        /// this destroyed view.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            UnSetEventHandlers();
        }

        /// <summary>
        /// Reads the polarity from the spinner itself, so the stored id matches what is shown even
        /// if _currentConnectionMapping is stale.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // As in UpdateControls, nothing is selected before OnViewCreated sets the adapter.
            if (_mpoSpinnerPolarity.SelectedItem == null)
            {
                return;
            }
            _currentConnectionMapping = SpinnerContentWrapper<MpoConnectionMapping>.Unwrap(_mpoSpinnerPolarity.SelectedItem);
            outState.PutString(KEY_POLARITY, _currentConnectionMapping.mpoPolarity.Id);
        }

        /// <summary>
        /// Keeps _currentConnectionMapping in step with the spinner. Begin is enabled for any
        /// mapping other than NONE. It runs from OnResume and on each spinner selection.
        /// </summary>
        void UpdateControls()
        {
            if (_mpoSpinnerPolarity.SelectedItem == null)
            {
                return;
            }
            _currentConnectionMapping = SpinnerContentWrapper<MpoConnectionMapping>.Unwrap(_mpoSpinnerPolarity.SelectedItem);
            _beginButton.Enabled = _currentConnectionMapping != MpoConnectionMapping.NONE;
        }

        /// <summary>
        /// Each of the three state methods shows exactly one of Begin, Cancel and Finish and hides
        /// the other two.
        /// </summary>
        private void InProgressState()
        {
            _beginButton.Visibility = ViewStates.Gone;
            _cancelButton.Visibility = ViewStates.Visible;
            _finishButton.Visibility = ViewStates.Gone;
        }

        private void BeginState()
        {
            _beginButton.Visibility = ViewStates.Visible;
            _cancelButton.Visibility = ViewStates.Gone;
            _finishButton.Visibility = ViewStates.Gone;
        }

        private void FinishState()
        {
            _beginButton.Visibility = ViewStates.Gone;
            _cancelButton.Visibility = ViewStates.Gone;
            _finishButton.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Only EngineState and ExceptionOccurred are handled; other property names are ignored.
        /// </summary>
        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "EngineState":
                    OnEngineStateChanged(ViewModel.EngineState);
                    break;

                case "ExceptionOccurred":
                    {
                        // Cancellations are neither logged nor shown.
                        if (ViewModel.ExceptionOccurred is OperationCanceledException)
                        {
                            break;
                        }
                        Logger.GetLogger().Log("[RemoteMpoModeFragment:OnPropertyChanged] ExceptionOccurred {0}", ViewModel.ExceptionOccurred);
                        Activity.RunOnUiThread(() =>
                        {
                            try
                            {
                                // Built on the Activity, as the channel error dialog. A failure
                                // to show it is logged instead of thrown.
                                new AlertDialog.Builder(Activity)
                                   .SetTitle(Resources.GetString(Resource.String.error_alert_title))
                                   .SetMessage(ViewModel.ExceptionOccurred.Message)
                                   .SetNegativeButton(Android.Resource.String.Ok, (a, b) => { })
                                   .Create().Show();
                            }
                            catch (Exception ex)
                            {
                                Logger.GetLogger().Log("[RemoteMpoModeFragment:OnPropertyChanged] Exception showing exception {0}", ex);
                            }
                        });

                        break;
                    }
            }
        }

        /// <summary>
        /// A call made while another load is pending returns inside the try, so finally still sends
        /// the load-completed message. The wait on InitializeMpoDeviceAsync is capped at 10000 ms.
        /// After a timeout, the progress is dismissed and the flag cleared while that task keeps
        /// running.
        /// </summary>
        private async Task LoadEngineAsync(PhysicalPorts activatePort)
        {
            try
            {
                lock (_lock)
                {
                    if (_isLoadingEngine)
                    {
                        return;
                    }
                    _isLoadingEngine = true;
                }
                var message = GetString(Resource.String.FT_LOADING_ENGINE);
                ViewModel.ShowProgress(message);

                var loadEngineTask = ViewModel.InitializeMpoDeviceAsync(activatePort);
                // WhenAny only reports which task finished first. A fault in loadEngineTask is not
                // rethrown here, and so does not reach the catch below.
                await Task.WhenAny(loadEngineTask, Task.Delay(10000));

                if (!loadEngineTask.IsCompleted)
                {
                    Console.Error.WriteLine("[LoadEngineAsync] Task did not completed on time.");
                }

                ViewModel.DismissProgress();

                lock (_lock)
                {
                    _isLoadingEngine = false;
                }
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log("RemoteMpoModeFragment.LoadEngine() Error while loading Enging: {0}", e.Message);
            }
            finally
            {
                ViewModel.SendLoadEngineCompletedMessage();
            }
        }

        private void OnMpoSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// These eight subscriptions are mirrored one for one in UnSetEventHandlers; a handler
        /// added here must also be removed there.
        /// </summary>
        private void SetEventHandlers()
        {
            ViewModel.PropertyChanged += OnPropertyChanged;
            _mpoSpinnerPolarity.ItemSelected += OnMpoSpinnerItemSelected;
            _beginButton.Click += OnBeginButtonClick;
            _cancelButton.Click += OnCancelButtonClick;
            _finishButton.Click += OnFinishButtonClick;

            ViewModel.TestBeganEvent += OnTestBegan;
            ViewModel.TestInProgressEvent += OnTestInProgress;
            ViewModel.TestFinishedEvent += OnTestFinished;
        }

        /// <summary>
        /// Called from both OnDestroyView and Dispose, so the same handlers may be removed twice.
        /// </summary>
        private void UnSetEventHandlers()
        {

            ViewModel.PropertyChanged -= OnPropertyChanged;
            _mpoSpinnerPolarity.ItemSelected -= OnMpoSpinnerItemSelected;
            _beginButton.Click -= OnBeginButtonClick;
            _cancelButton.Click -= OnCancelButtonClick;
            _finishButton.Click -= OnFinishButtonClick;
            ViewModel.TestBeganEvent -= OnTestBegan;
            ViewModel.TestInProgressEvent -= OnTestInProgress;
            ViewModel.TestFinishedEvent -= OnTestFinished;
        }

        /// <summary>
        /// Forwards to the shared logger; used only by Dispose.
        /// </summary>
        private void LogDebug(string format, params object[] args)
        {
            Logger.GetLogger().Log(format, args);
        }

        /// <summary>
        /// The _isDisposed check makes repeated calls do nothing. When disposing, it detaches
        /// handlers, disposes the fiber group view and the graphic, and drops the view references.
        /// Errors are logged rather than thrown, so base.Dispose is still reached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            if (disposing)
            {
                try
                {
                    UnSetEventHandlers();

                    _fiberGroupView?.Dispose();
                    _mpoCardAndJumper?.Dispose();

                    _fiberGroupView = null;
                    _mpoCardAndJumper = null;
                    _mpoCardAndJumperContainer = null;
                    LogDebug("OltsTestFragment Successfully disposed");
                }
                catch (Exception e)
                {
                    LogDebug("Exception while disposing OLTSTestFragment {0}", e.Message);
                }
            }

            GC.SuppressFinalize(this);
            base.Dispose(disposing);
        }
    }
}
