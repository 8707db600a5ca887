/*
 * Hosts the remote single-fiber test screen: it inflates the layout, binds view-model properties
 * to widgets and forwards view-model events to the custom view, always on the UI thread. OnResume
 * and HandleHardwareConnectionChanged both pass through LoadEngine and ResumeView, which attach
 * bindings and handlers, while ReleaseResources detaches them again. Shared state includes the
 * binding list, the sleep flag set in OnPause and read in OnResume, and a lock-guarded flag that
 * lets only one referencing change run at a time. Hardware connect and disconnect messages arrive
 * through the messenger and rebuild or clear the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Framework.Converters;
using Gemini.Fragments;
using Gemini.Models.Constants;
using Gemini.Services;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Olts;
using Gemini.Shared;
using Gemini.Views.Playground;
using Gemini.Views;
using Result = Android.App.Result;

namespace Gemini.Playground
{
    public class RemoteSingleFiberModeFragment : BaseFragment
    {
        /// <summary>
        /// Messenger taken from the service locator; the fragment registers for device connection
        /// messages in OnResume and unregisters in OnPause.
        /// </summary>
        readonly IMessenger _messenger;
        private const int DEFAULT_DISPLAY_TIME = 1000;
        private const int DEFAULT_DELAY_AFTER_HARDWARE_CHANGED = 500;
        /// <summary>
        /// True while a referencing change from the checkbox is in progress; read and written only
        /// under _lock, so a second click during the change returns at once.
        /// </summary>
        private bool _isChangingReference;
        /// <summary>
        /// Set in OnPause when the screen is no longer interactive, and read by the next OnResume
        /// to choose between a full engine load and only rebinding.
        /// </summary>
        private bool _deviceWentToSleep;
        private object _lock = new object();
        private TextView _fiberGroupName;
        private Button _onFiberSwitchButton;
        private Button _engine0Simulator;
        private Button _engine1Simulator;
        private CheckBox _referencingCheckBox;
        private ResultProgressBar _oltsPassFailProgress;
        private RemoteModeRogueView _remoteModeRogueView;
        /// <summary>
        /// Bindings made by SetBindings; null before the first call and again after UnSetBindings,
        /// which is how a repeated release returns early.
        /// </summary>
        private List<Binding> _bindingList;
        private Button _commandBoundButton;
        private const string MVVM_CLICK_COMMAND = "Click";

        /// <summary>
        /// Passing null makes the main constructor resolve the view model from the service locator.
        /// </summary>
        public RemoteSingleFiberModeFragment() : this(null) { }

        [PreferredConstructor]
        public RemoteSingleFiberModeFragment(RemoteSingleFiberModeViewModel singleFiberViewModel)
        {
            // When resolution fails, the error is logged and ViewModel is assigned the still-null
            // value.
            if (singleFiberViewModel == null)
            {
                try
                {
                    singleFiberViewModel = ServiceLocator.Current.GetInstance<RemoteSingleFiberModeViewModel>();
                }
                catch (InvalidOperationException ex)
                {
                    Android.Util.Log.Error(
                        "RemoteSingleFiberModeFragment InvalidOperationException {0}", ex.Message);
                }
            }

            ViewModel = singleFiberViewModel;
            ViewModel.Activity = this.Activity;
            _messenger = ServiceLocator.Current.GetInstance<IMessenger>();
        }

        public RemoteSingleFiberModeViewModel ViewModel { get; private set; }

        /// <summary>
        /// Callback function whenever new fiber switch request received
        /// </summary>
        public void OnFiberSwitchRequested(object sender, FiberSwitchRequestedEventArgs e)
        {
            // Events from the view model may arrive on a background thread, so the view update is
            // posted to the UI thread.
            Activity.RunOnUiThread(() =>
            {
                _remoteModeRogueView.UpdateInstruction(e.EngineIndex, e.Instruction);
            });
        }

        /// <summary>
        /// Setting up single fiber progress view when callback called
        /// </summary>
        public void OnTestProgress(object sender, SingleFiberTestProgressEventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                _remoteModeRogueView.UpdateInstruction(e.EngineIndex, e.Instruction);
                // Passing null resets the pass/fail chart to its neutral data while a test is in
                // progress.
                AnimateTestResultProgresssBar(null);
            });
        }

        /// <summary>
        /// Callback for engine connection changed, simulator status not handle here
        /// </summary>
        public void OnEngineConnectionChanged(object sender, EngineConnectionChangedEventArgs e)
        {
            // The fragment may be detached or its view not yet created when the event fires; both
            // cases are logged and skipped rather than posted to the UI thread.
            if (Activity == null)
            {
                Logger.GetLogger().Log("RemoteSingleFiberModeFragment.OnEngineConnectedChange Activity is null.");
                return;
            }

            if (_remoteModeRogueView == null)
            {
                Logger.GetLogger().Log("RemoteSingleFiberModeFragment.OnEngineConnectedChange View is null.");
                return;
            }
            Console.WriteLine("OnEngineConnectionChanged() Engine {0} is connected {1}", e.EngineIndex, e.IsConnected);
            Activity.RunOnUiThread(() =>
            {
                _remoteModeRogueView.ChangeEngineState(e.EngineIndex, e.IsConnected);
            });
        }

        public override View OnCreateView(
            LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with attachToRoot false because the fragment manager adds the returned view
            // to the container itself.
            View view = inflater.Inflate(Resource.Layout.FragmentSingleFiberMode, container, false);

            var progressDialog = ServiceLocator.Current.GetInstance<IProgressDialogService>();
            progressDialog.SetContext(Activity);

            //Button to switch fiber between the SM and MM
            _onFiberSwitchButton = view.FindViewById<Button>(Resource.Id.fiberSwitchButton);

            //Buttons for engine simulator
            _engine0Simulator = view.FindViewById<Button>(Resource.Id.engine1Simulator);
            _engine1Simulator = view.FindViewById<Button>(Resource.Id.engine2Simulator);
            // The simulator and fiber-switch buttons start hidden; once SetBindings runs, their
            // visibility follows IsEmulationMode, shown when true and gone when false.
            _engine1Simulator.Visibility = ViewStates.Gone;
            _engine0Simulator.Visibility = ViewStates.Gone;
            _onFiberSwitchButton.Visibility = ViewStates.Gone;

            _referencingCheckBox = view.FindViewById<CheckBox>(Resource.Id.single_fiber_checkbox);
            _referencingCheckBox.Checked = false;
            _referencingCheckBox.Text = GetString(Resource.String.cb_single_rs_title);

            _remoteModeRogueView = view.FindViewById<RemoteModeRogueView>(Resource.Id.remote_single_mode_arrow_container);
            _fiberGroupName = view.FindViewById<TextView>(Resource.Id.fiber_group_line_instruction);
            _oltsPassFailProgress = view.FindViewById<ResultProgressBar>(Resource.Id.passFailAnimatedChart);
            // A freshly created view has not slept yet, so the next OnResume takes the full load
            // path.
            _deviceWentToSleep = false;
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Made visible before animating because AnimateTestResultProgresssBar does nothing
            // while the chart is not visible.
            _oltsPassFailProgress.Visibility = ViewStates.Visible;
            AnimateTestResultProgresssBar(null);
            Console.WriteLine("RemoteSingleFiberModeFragment.OnViewCreated() Fragment loaded");
        }

        public override async void OnResume()
        {
            base.OnResume();

            _remoteModeRogueView.ToggleLeftEngine += OnToggleLeftEngine;
            _remoteModeRogueView.ToggleRightEngine += OnToggleRightEngine;

            // Registered before the readiness checks so that, even when the method returns early
            // with no hardware, a later connection message still reaches
            // HandleHardwareConnectionChanged, which loads the engine and resumes the view.
            _messenger.Register<OLTSDeviceConnectionChangedMessage>(this, HandleHardwareConnectionChanged);
            if (!ViewModel.IsOltsDeviceReady)
            {
                ShowNoHardwareState();
                return;
            }

            // Without the module connected the method stops here, so no bindings or handlers are
            // attached on this resume.
            if (!ViewModel.IsTurboModuleConnected)
            {
                return;
            }

            // After a normal pause the view model is resumed and the engines reloaded; after a
            // screen timeout OnPause kept everything attached, so it is only released here and
            // reattached by ResumeView below, without reloading the engines.
            if (!_deviceWentToSleep)
            {
                ViewModel.OnResume();
                await LoadEngine();
            }
            else
            {
                ReleaseResources();
            }

            ViewModel.Activity = this.Activity;
            await ResumeView();
        }

        public override void OnPause()
        {
            base.OnPause();

            // Checked before detaching so a screen-off pause can keep bindings, handlers and
            // view-model state alive.
            _deviceWentToSleep = DidScreenTimeout();
            Console.WriteLine("RemoteSingleFiberModeFragment.OnResume() Fragment Going on Pause");
            _remoteModeRogueView.ToggleLeftEngine -= OnToggleLeftEngine;
            _remoteModeRogueView.ToggleRightEngine -= OnToggleRightEngine;

            _messenger.Unregister<OLTSDeviceConnectionChangedMessage>(this);

            // When the screen timed out, resources and the view model are left running; OnResume
            // releases and rebinds them.
            if (_deviceWentToSleep) return;

            ReleaseResources();

            ViewModel.OnPause();
        }

        private async Task ResumeView()
        {
            // Bindings and fragment handlers are attached before RestoreState so that property
            // changes and events raised while the state is restored already reach the view.
            SetBindings();
            SetEventHandlers();
            await ViewModel.RestoreState();
            ViewModel.RefreshDeviceState();

            ViewModel.RegisterMessages();
            ViewModel.SetEventHandlers();
        }

        /// <summary>
        /// Mirror of ResumeView: fragment bindings and handlers first, then the view model's
        /// messages and handlers.
        /// </summary>
        private void ReleaseResources()
        {
            UnSetBindings();
            UnSetEventHandlers();
            ViewModel.UnRegisterMessages();
            ViewModel.UnSetEventHandlers();
        }
        /// <summary>
        /// Setting ViewModel binding to View
        /// </summary>
        public void SetBindings()
        {
            // A new list is made on each call, so UnSetBindings must run between two calls or the
            // older bindings stay attached without being tracked.
            _bindingList = new List<Binding>();
            _bindingList.Add(this.SetBinding(() => ViewModel.IsEmulationMode, _engine0Simulator, () => _engine0Simulator.Visibility, BindingMode.OneWay).ConvertSourceToTarget(Framework.Converters.BoolToVisibilityGoneValueConverter.Convert));
            _bindingList.Add(this.SetBinding(() => ViewModel.IsEmulationMode, _engine1Simulator, () => _engine1Simulator.Visibility, BindingMode.OneWay).ConvertSourceToTarget(Framework.Converters.BoolToVisibilityGoneValueConverter.Convert));
            _bindingList.Add(this.SetBinding(() => ViewModel.IsEmulationMode, _onFiberSwitchButton, () => _onFiberSwitchButton.Visibility, BindingMode.OneWay).ConvertSourceToTarget(Framework.Converters.BoolToVisibilityGoneValueConverter.Convert));
            _bindingList.Add(this.SetBinding(() => ViewModel.IsDeviceConnected, _referencingCheckBox, () => _referencingCheckBox.Visibility, BindingMode.OneWay).ConvertSourceToTarget(Framework.Converters.BoolToVisibilityGoneValueConverter.Convert));
            // These three bindings have no target control; WhenSourceChanges runs the given method
            // each time the property changes.
            _bindingList.Add(this.SetBinding(() => ViewModel.FiberGroup, BindingMode.OneWay).WhenSourceChanges((UpdateFiberGroup)));
            _bindingList.Add(this.SetBinding(() => ViewModel.ActiveOLTSEngines, BindingMode.OneWay).WhenSourceChanges((OnActiveOLTSEnginesChanged)));
            _bindingList.Add(this.SetBinding(() => ViewModel.Engines, BindingMode.OneWay).WhenSourceChanges(RefreshAvailableEngines));
            // The commands stay attached to the buttons across pause and resume, so they are set
            // once per button instance.
            if (_commandBoundButton != _onFiberSwitchButton)
            {
                _onFiberSwitchButton.SetCommand(MVVM_CLICK_COMMAND, ViewModel.FiberSwitchCommand);
                _engine0Simulator.SetCommand(MVVM_CLICK_COMMAND, ViewModel.Engine0SimulatorCommand);
                _engine1Simulator.SetCommand(MVVM_CLICK_COMMAND, ViewModel.Engine1SimulatorCommand);
                _commandBoundButton = _onFiberSwitchButton;
            }
            // Refreshed here because the Activity available in the constructor can differ from the
            // one the fragment is attached to now.
            ViewModel.Activity = Activity;
        }

        public void SetEventHandlers()
        {
            ViewModel.FiberSwitchRequested += OnFiberSwitchRequested;
            ViewModel.EngineConnectionChanged += OnEngineConnectionChanged;
            ViewModel.TestProgress += OnTestProgress;
            ViewModel.TestStarted += OnTestStarted;
            ViewModel.TestEnded += OnTestEnded;
            // OnInitializationComplete removes itself after its first call, so this subscription
            // is made again on every ResumeView.
            ViewModel.InitializationComplete += OnInitializationComplete;
            _referencingCheckBox.Click += OnReferencingChecked;
        }

        public void UnSetEventHandlers()
        {
            ViewModel.FiberSwitchRequested -= OnFiberSwitchRequested;
            ViewModel.EngineConnectionChanged -= OnEngineConnectionChanged;
            ViewModel.TestProgress -= OnTestProgress;
            ViewModel.TestStarted -= OnTestStarted;
            ViewModel.TestEnded -= OnTestEnded;
            _referencingCheckBox.Click -= OnReferencingChecked;
        }

        public void UnSetBindings()
        {
            // A second release, for example from HandleHardwareConnectionChanged after OnPause,
            // finds the list null and returns.
            if (_bindingList == null)
            {
                return;
            }
            _bindingList.ForEach(bind =>
            {
                bind.Detach();
            });
            _bindingList = null;
        }

        /// <summary>
        /// Engine toggling is blocked in the view for the length of a test and unblocked in
        /// OnTestEnded.
        /// </summary>
        private void OnTestStarted(object sender, EventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                _remoteModeRogueView.DisableEngineToggleSwitch();
            });
        }

        private void OnTestEnded(object sender, TestCompletedEventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                _remoteModeRogueView.EnableEngineToggleSwitch();
                // With null event arguments, DidPass becomes null and the chart shows the neutral
                // state; true and false pick the pass and fail data.
                AnimateTestResultProgresssBar(e?.DidPass);
            });
        }

        private async void OnReferencingChecked(object sender, EventArgs e)
        {
            // Check and set happen under one lock so two quick clicks cannot both start a change.
            lock (_lock)
            {
                if (_isChangingReference)
                {
                    return;
                }
                _isChangingReference = true;
            }

            Activity.RunOnUiThread(() =>
            {
                ViewModel.ShowProgress(GetString(Resource.String.changeMode));
            });

            // The new checked state is read after Android has already toggled the box for this
            // click.
            bool isChecked = (sender as CheckBox).Checked;
            if (isChecked)
            {
                try
                {
                    await ViewModel.SetReferencingMode();
                    // Keeps the progress dialog on screen for DEFAULT_DISPLAY_TIME, one second,
                    // before it is dismissed.
                    await Task.Delay(DEFAULT_DISPLAY_TIME);
                }
                catch (Exception exc)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        Toast.MakeText(Activity, $"Error: {exc.Message}", ToastLength.Short).Show();
                    });
                }

                // The comparison matches only when exactly both engine flags are active.
                // OnDeviceEngineChanged then unchecks the box and switches its text to the dual
                // title, and the next line checks it again, so the box ends checked with the dual
                // text.
                if (ViewModel.CurrentActiveEngines == (Engine.LeftEngine | Engine.RightEngine))
                {
                    OnDeviceEngineChanged(ViewModel.CurrentActiveEngines, true);
                    _referencingCheckBox.Checked = true;
                }
            }
            else
            {
                try
                {
                    // Unchecking returns the device to the saved state rather than to a separate
                    // mode.
                    await ViewModel.RestoreState();
                    await Task.Delay(DEFAULT_DISPLAY_TIME);
                }
                catch (Exception exc)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        Toast.MakeText(Activity, $"Error: {exc.Message}", ToastLength.Short).Show();
                    });
                }
            }

            // The flag is cleared only after the dialog is dismissed.
            Activity.RunOnUiThread(ViewModel.DismissProgress);
            lock (_lock)
            {
                _isChangingReference = false;
            }
        }

        /// <summary>
        /// Runs once per subscription: it refreshes the device state and then unsubscribes itself.
        /// </summary>
        public void OnInitializationComplete(object sender, EventArgs e)
        {
            ViewModel.RefreshDeviceState();
            ViewModel.InitializationComplete -= OnInitializationComplete;
            ViewModel.Activity = Activity;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            Console.WriteLine("RemoteSingleFiberModeFragment.OnDestroyView() Fragment unloaded");
        }

        /// <summary>
        /// Loads the engines of the connected device
        /// </summary>
        public async Task LoadEngine()
        {
            try
            {
                string message = Resources.GetString(Resource.String.turbo_loading_setting);
                ViewModel.Activity = Activity;
                ViewModel.ShowProgress(message); //display progress dialog
                // The task is started without being awaited so that it can be raced against a
                // timeout.
                var loadEngineTask = ViewModel.InitializeDeviceAsync();

                //This task will prevent initialization from dead lock
                await Task.WhenAny(loadEngineTask, Task.Delay(6000));

                // A late task is only logged and left running; its result and any exception are
                // not observed here.
                if (!loadEngineTask.IsCompleted)
                {
                    Console.Error.WriteLine($"[{nameof(LoadEngine)}] Task did not completed on time.");
                }
                else
                {
                    // Awaiting the finished task rethrows its exception, if any, into the catch
                    // block below.
                    await loadEngineTask;
                }
                ViewModel.DismissProgress();
                AnimateTestResultProgresssBar(null);
                _referencingCheckBox.Visibility = ViewStates.Visible;
            }
            catch (Exception ex)
            {
                // The progress dialog is dismissed on both paths so a failed load does not leave
                // it on screen.
                ViewModel.DismissProgress();
                Logger.GetLogger().Log("RemoteSingleFiberModeFragment.LoadEngine() {0}: {1}", Resources.GetString(Resource.String.error_title), ex.Message);
                Toast.MakeText(Activity, Resource.String.error_loading_turbo, ToastLength.Long).Show();
            }
            finally
            {
                // Sent in every case, whether the load succeeded, timed out or threw.
                ViewModel.SendLoadEngineCompletedMessage();
            }
        }

        private void OnToggleLeftEngine(object sender, EventArgs e)
        {
            OnToggleEngine(Engine.LeftEngine);
        }

        private void OnToggleRightEngine(object sender, EventArgs e)
        {
            OnToggleEngine(Engine.RightEngine);
        }

        public async void OnToggleEngine(Engine engine)
        {
            // The chart is reset even when the checks below stop the toggle.
            AnimateTestResultProgresssBar(null);

            // The device check comes first, so with no device the user sees that message rather
            // than the module message.
            if (!ViewModel.IsDeviceConnected)
            {
                string message = GetString(Resource.String.error_no_device);
                Toast.MakeText(Activity, message, ToastLength.Short).Show();
                return;
            }

            if (!ViewModel.IsTurboModuleConnected)
            {
                Toast.MakeText(Activity, Resource.String.turbo_not_connected_title, ToastLength.Short).Show();
                return;
            }

            await ViewModel.SwitchEngines(engine);
        }

        /// <summary>
        /// Showing current engine being used by the IOLTSDevice
        /// </summary>
        /// <param name="engine"> Current active engine(LEFT/RIGHT)</param>
        public void OnDeviceEngineChanged(Shared.Engine engine, bool mutuallyExclusive = false)
        {
            // The mode type is read before the readiness check, and the fiber mode derived from it
            // is passed to the view.
            Gemini.Olts.EngineModeType modeType = this.ViewModel.GetEngineModeType();
            FiberMode fiberMode = FiberMode.FromEngineMode(modeType);
            // When the device is not ready, only the no-hardware state is shown and the checkbox
            // is left as it is.
            if (!ViewModel.IsOltsDeviceReady)
            {
                _remoteModeRogueView.ShowNoHardwareState();
                return;
            }
            Activity.RunOnUiThread(() =>
            {
                // Every engine change clears and re-enables the checkbox; mutuallyExclusive only
                // chooses between the dual and single titles.
                _referencingCheckBox.Checked = false;
                _referencingCheckBox.Enabled = true;

                _referencingCheckBox.Text = mutuallyExclusive ?
                    GetString(Resource.String.cb_dual_rs_title) : GetString(Resource.String.cb_single_rs_title);

                _remoteModeRogueView.SetActiveEngines(engine, fiberMode);
            });

        }

        /// <summary>
        /// Responds when available engine for a device is changed
        /// </summary>
        /// <param name="engines"> List of available engines for the device</param>
        private void OnAvailableEnginesChanged(IList<OLTSEngine> engines)
        {
            _remoteModeRogueView.ShowAvailableEngines(engines);
        }

        /// <summary>
        /// Message handler whenever hardware connected/disconnected
        /// </summary>
        /// <param name="message">
        /// Connected(bool) default false
        /// DeviceAttached(DeviceInfo) Device Info when connected false
        /// </param>
        private void HandleHardwareConnectionChanged(OLTSDeviceConnectionChangedMessage message)
        {
            // The whole sequence runs on the UI thread; the async lambda lets it wait without
            // blocking that thread.
            Activity.RunOnUiThread(async () =>
            {
                // Released first so that ResumeView below does not attach a second set of bindings
                // and handlers.
                ReleaseResources();
                if (message.Connected)
                {
                    // Waits DEFAULT_DELAY_AFTER_HARDWARE_CHANGED, 500 ms, before loading, then
                    // loads the engines and rebinds the view.
                    await Task.Delay(DEFAULT_DELAY_AFTER_HARDWARE_CHANGED);
                    await LoadEngine();
                    await ResumeView();
                }
                else
                {
                    string disconnectedMessage = GetString(Resource.String.msg_hardware_disconnected);
                    // The disconnected message stays in the progress dialog for 500 ms before the
                    // state is cleared and the dialog dismissed.
                    ViewModel.ShowProgress(disconnectedMessage);
                    await Task.Delay(DEFAULT_DELAY_AFTER_HARDWARE_CHANGED);
                    ViewModel.ClearState();
                    ShowNoHardwareState();
                    ViewModel.DismissProgress();
                }
                Console.WriteLine("SetViewState() Finished");
            });
        }

        /// <summary>
        /// Display no hardware present state in view
        /// </summary>
        private void ShowNoHardwareState()
        {
            // The checkbox is hidden directly here; LoadEngine makes it visible again after a
            // load.
            _remoteModeRogueView.ShowNoHardwareState();
            _referencingCheckBox.Visibility = ViewStates.Gone;
        }
        private bool DidScreenTimeout()
        {
            // Without an Activity there is no power service to ask, so the pause is treated as a
            // normal one.
            if (Activity == null)
            {
                return false;
            }
            var powerManager = (PowerManager)Activity.GetSystemService(Android.Content.Context.PowerService);
            bool isInteractive;
            // IsInteractive exists from API 20, KitkatWatch; older versions fall back to
            // IsScreenOn.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.KitkatWatch)
            {
                isInteractive = powerManager.IsInteractive;
            }
            else
            {
#pragma warning disable CS0618 // deprecated method should not be used
                isInteractive = powerManager.IsScreenOn;
#pragma warning restore CS0618
            }
            // Returns true when the device is not interactive, which OnPause records as the device
            // going to sleep.
            return !isInteractive;
        }

        /// <summary>
        /// Animate test result progress bar
        /// </summary>
        /// <param name="passed">
        /// true when test pass, otherwise false
        /// leave null if not passed or failed
        /// </param>
        private void AnimateTestResultProgresssBar(bool? passed)
        {
            // Calls made while the chart is hidden change nothing.
            if (_oltsPassFailProgress.Visibility != ViewStates.Visible) return;
            // Null leaves (0, 0, 1); true picks (1, 0, 1) and false picks (0, 1, 1).
            var data = new Tuple<int, int, int>(0, 0, 1);
            if (passed != null)
            {
                data = passed == true ?
                    new Tuple<int, int, int>(1, 0, 1) :
                    new Tuple<int, int, int>(0, 1, 1);
            }
            _oltsPassFailProgress.AnimateProgress(data);
        }

        private void UpdateFiberGroup()
        {
            // Called from a binding, which may fire off the UI thread, so the text update is
            // posted.
            Activity.RunOnUiThread(() =>
            {
                _fiberGroupName.Text = ViewModel.FiberGroup;
            });
        }

        private void OnActiveOLTSEnginesChanged()
        {
            // BothSmMmExist is passed as mutuallyExclusive, which picks the dual or single
            // checkbox title.
            OnDeviceEngineChanged(ViewModel.CurrentActiveEngines, ViewModel.BothSmMmExist);
        }

        private void RefreshAvailableEngines()
        {
            // Forwards the current engine list to the view each time the Engines property changes.
            OnAvailableEnginesChanged(ViewModel.Engines);
        }
    }
}
