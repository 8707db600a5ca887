/*
 * Guides the user through referencing the engines of a connected OLTS or MPO device, one screen at
 * a time. OnCreate reads the engine, test methods, fiber and cord length from the Intent. OnResume
 * binds to the view model, registers for connection messages and then shows the engine picker or
 * the type selector. StartReferencingSteps records the chosen method and starts the step video.
 * Each later NextStep call goes to the runner for that method, which drives the device and then
 * either moves to the next step through ProceedToNextStep or stores reference data and calls
 * ShowFinal. Show keeps exactly one subview visible, and the connection handlers switch to the
 * no-device or no-turbo-module view when a device drops out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using CommonServiceLocator;
using Foundation.Utils.Logging;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Devices;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Shared;
using Gemini.Shared.Messages;
using Gemini.Services;
using Gemini.ViewModels;
using Gemini.Views.Referencing;
using static Gemini.Olts.GeminiEngineUtility;
using Logger = LANLADOR.Foundation.Common.Logger;
using DeviceNotFoundException = LANLADOR.Foundation.Common.DeviceNotFoundException;

namespace Gemini.Activities
{
    // Other references:
    // http://stackoverflow.com/questions/2341315/how-to-open-a-new-android-page-programmatically
    // http://stackoverflow.com/questions/9222925/how-to-transfer-extras-via-intent-in-android
    //http://stackoverflow.com/questions/15313598/once-for-all-how-to-correctly-save-instance-state-of-fragments-in-back-stack
    //http://stackoverflow.com/questions/20487278/black-screen-in-portrait-mode-while-opening-app
    //http://stackoverflow.com/questions/18036719/java-lang-indexoutofboundsexception-exception-on-android-4-3 (ignorable)
    //http://stackoverflow.com/questions/14131456/android-activity-lifecycle-during-confguration-changes

    [Activity(Label = "Referencing", Theme = "@style/Gemini", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ReferencingActivity : BaseFragmentActivity
    {
        /// <summary>
        /// Intent extra keys read in OnCreate; whoever starts this activity must put values under
        /// these exact names. A missing PARAM_ENGINE gives -1, which makes ResumeView show the
        /// engine picker instead of the type selector.
        /// </summary>
        public static string PARAM_ENGINE = "param_engine";
        public static string PARAM_METHOD = "param_method";
        public static string PARAM_TEST_METHOD_SET = "param_test_method_set";
        public static string PARAM_FIBER = "param_fiber_id";
        public static string PARAM_CAL_CORD_LENGTH = "cal_cord_length";

        /// <summary>
        /// Time in milliseconds that ShowEnginesView keeps the loading dialog up before it reads
        /// the stored reference data.
        /// </summary>
        private const int REFERENCING_DATA_LOADING_DELAY = 2000;
        /// <summary>
        /// A step number at or above one of these counts as final. The APC value also sets the
        /// final step for the one-jumper runners, and the UPC value is used only in
        /// IsFinalOrlReferencingStep.
        /// </summary>
        private const int STEPS_IN_ORL_APC_REFERENCING = 3;
        private const int STEPS_IN_ORL_UPC_REFERENCING = 3;

        private IAFLFoundationLoggingService _lanladorLogger;

        /// <summary>
        /// Added to every length result in RunSelfReferencingStep before the reference data is
        /// stored.
        /// </summary>
        private const int SELF_REFERENCE_LENGTH_OFFSET = 20; // This offset is needed because of the way we set up the tests.
        public ReferencingActivityViewModel ViewModel { get; private set; }

        /// <summary>
        /// Link delay in milliseconds for each engine, passed as a list to the MPO device's
        /// SetOltsMode.
        /// </summary>
        private const int OLTS_DEFAULT_LINK_DELAY = 1000;

        /// <summary>
        /// The seven full-screen subviews. Show makes one of them visible and hides the rest
        /// through _allSubViews.
        /// </summary>
        private ReferencingEnginesView _picsOfTheEngines;
        private ReferencingTypeView _referencingTypeSelector;
        private ReferencingStepView _stepMovieAndTextShower;
        private ReferencingFinalView _finalMovieAndTextShower;
        private ReferencingRemoteView _remoteView;
        private ReferencingNoRogueView _referencingNoRogueView;
        private ReferencingNoTurboModuleView _referencingNoTurboModuleView;
        /// <summary>
        /// The list Show walks to hide the other screens; a new subview that is not added here
        /// stays visible when another screen is shown.
        /// </summary>
        private List<View> _allSubViews;
        /// <summary>
        /// A single VideoView created once in OnCreate; LoadVideoAndPlay moves it into whichever
        /// placeholder asks for it.
        /// </summary>
        private VideoView _videoView;
        /// <summary>
        /// -1 until an engine is chosen. Set from the Intent, then by ReferenceEngine;
        /// StartReferencingSteps replaces it with the Left port index for ONE_JUMPER_MODIFIED.
        /// </summary>
        private int _engineIndex;
        /// <summary>
        /// Raw results of steps one to three of the single- and dual-engine one-jumper runs. They
        /// are kept across separate NextStep calls until the final step combines all three.
        /// </summary>
        private IList<object> oneJumperStepOneResults;
        private IList<object> oneJumperStepTwoResults;
        private IList<object> oneJumperStepThreeResults;

        /// <summary>
        /// Set by the MPO runners. The cancel callback of their progress dialog reads it, so a
        /// cancel before the device is fetched does nothing.
        /// </summary>
        private MPODevice _mpoDevice;
        /// <summary>
        /// The device most recently used for referencing or remote mode; each runner assigns it
        /// once it has a non-null device.
        /// </summary>
        private IReferencedDevice _referencedDevice;
        protected internal FiberType FiberTypeInCurrentUse { get; set; }
        /// <summary>
        /// Fiber type id from the Intent, handed to the type selector as its default.
        /// </summary>
        private string _fiberTypeIdPreSelected;
        protected internal ReferencingMethod ReferencingMethodInCurrentOperation { get; set; }
        protected internal TestMethod TestMethodBeingReferencedFor { get; set; }
        protected internal IList<TestMethod> TestMethodsForTestSetup { get; set; }
        /// <summary>
        /// Starts as the Intent value. StartReferencingSteps overwrites it with its own argument,
        /// which is 0 when omitted, and the three-jumper and MPO runs use it.
        /// </summary>
        private double _calCordLength;
        /// <summary>
        /// Direction used by the two-jumper, three-jumper and self-referencing runs. It starts as
        /// Bidirectional and is not changed in this class.
        /// </summary>
        private TestDirections _testDirection = TestDirections.Bidirectional;
        /// <summary>
        /// Defaults to A. Only the polarity overload of StartReferencingSteps replaces it, and its
        /// FoundationPolarity goes to the MPO runs.
        /// </summary>
        private MpoPolarity _polarity = MpoPolarity.A;
        /// <summary>
        /// Per-engine results for the ORL runs. It is rebuilt empty at step 1, filled by the device
        /// during the max and min steps, and read for the threshold check and final storage.
        /// </summary>
        private IDictionary<int, OltsReferenceData> CachedMultiStepReferenceDictionary { get; set; }
        /// <summary>
        /// Data from the last completed step, set by ProceedToNextStep. The modified one-jumper run
        /// passes it into its step two and step three measurements.
        /// </summary>
        private OltsReferenceData CachedMultiStepReferenceData { get; set; }

        private IMessenger _messenger;
        private IProgressDialogService _progressDialogService;
        /// <summary>
        /// True when the device has both a SINGLEMODE and a MULTIMODE engine. It is recomputed in
        /// ResumeView and in the final one-jumper steps, and it selects the engine and video
        /// variants.
        /// </summary>
        private bool _isDCQ;
        private bool _hasSM;
        private bool _hasMM;
        private ITimezoneService _timezoneService;
        /// <summary>
        /// Null while the activity is paused; rebuilt on every resume.
        /// </summary>
        private List<Binding> _bindings;

        public int EngineIndex => _engineIndex;
        /// <summary>
        /// Starts as "GMT" and is replaced by the local timezone when remote mode starts and on
        /// every NextStep.
        /// </summary>
        public string Timezone { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _lanladorLogger = ServiceLocator.Current.GetInstance<IAFLFoundationLoggingService>();
            _messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            _progressDialogService = ServiceLocator.Current.GetInstance<IProgressDialogService>();
            // The progress dialog service is given this activity as its context, so its loading
            // dialog appears over this screen.
            _progressDialogService.SetContext(this);

            _timezoneService = ServiceLocator.Current.GetInstance<ITimezoneService>();
            Timezone = "GMT";

            // The layout must be inflated before SetViewReferences looks up the subviews by id.
            SetContentView(Resource.Layout.activity_base_referencing);

            // Add references to views for initial state
            _engineIndex = Intent.GetIntExtra(PARAM_ENGINE, -1);
            string methodId = Intent.GetStringExtra(PARAM_METHOD);
            TestMethodBeingReferencedFor = TestMethod.ForId(methodId);

            // The encoded set of test methods is decoded into a list; when it is non-null,
            // GetReferenceDataForEngine builds reference data for those tests.
            String testMethodKey = Intent.GetStringExtra(PARAM_TEST_METHOD_SET);
            TestMethodsForTestSetup = TestMethod.DecodeMethodSetKey(testMethodKey);
            _fiberTypeIdPreSelected = Intent.GetStringExtra(PARAM_FIBER);
            // Defaults to 0 when the extra is absent.
            _calCordLength = Intent.GetDoubleExtra(PARAM_CAL_CORD_LENGTH, 0);

            _titleText.Text = GetString(Resource.String.title_referencing);

            // This must run before _allSubViews is built; otherwise the list would hold the
            // still-null fields and Show would fail on them.
            SetViewReferences();
            _allSubViews = new List<View>
            {
                _picsOfTheEngines,
                _referencingTypeSelector,
                _stepMovieAndTextShower,
                _finalMovieAndTextShower,
                _remoteView,
                _referencingNoRogueView,
                _referencingNoTurboModuleView
            };

            // One VideoView serves every screen; touching it replays the current video.
            _videoView = new VideoView(this);
            _videoView.Touch += OnVideoViewTouch;
        }

        /// <summary>
        /// Logs the replay and rewinds the shared video to position 0 before starting it again.
        /// </summary>
        private void OnVideoViewTouch(object sender, View.TouchEventArgs e)
        {
            _lanladorLogger.LogEntry(GetString(Resource.String.replay_referencing_video), LANLADORLoggingLevel.PRODUCTION_INFO);
            this._videoView.SeekTo(0);
            this._videoView.Start();
        }

        /// <summary>
        /// ViewModel is resolved here rather than in OnCreate. The lifecycle and step methods all
        /// read ViewModel, so this must have run before them.
        /// </summary>
        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            ViewModel = ServiceLocator.Current.GetInstance<ReferencingActivityViewModel>();
        }

        /// <summary>
        /// Mirrors OnResume: it unregisters both messages and detaches the bindings, so a paused
        /// activity gets no connection callbacks.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.OnPause();
            _messenger.Unregister<OLTSDeviceConnectionChangedMessage>(this);
            _messenger.Unregister<TurboModuleDisconnectedMessage>(this);
            UnBindViewModel();
        }

        /// <summary>
        /// Detaches each binding and drops the list; a second call with no resume in between
        /// returns at once on the null check.
        /// </summary>
        private void UnBindViewModel()
        {
            if (_bindings == null) return;
            foreach (Binding binding in _bindings)
            {
                binding.Detach();
            }

            _bindings = null;
        }

        /// <summary>
        /// The order matters. Bindings and device info come first, then message registration, then
        /// the view model resume and ResumeView, and last the connection check so that its view
        /// overrides whatever ResumeView showed.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            Window.SetSoftInputMode(SoftInput.StateHidden);
            BindToViewModel();
            await ViewModel.GetFoundationDeviceInfo();
            _messenger.Register<OLTSDeviceConnectionChangedMessage>(this, OnOLTSDeviceConnectionChanges);
            _messenger.Register<TurboModuleDisconnectedMessage>(this, OnTurboModuleDisconnectedMessage);
            ViewModel.OnResume();
            await ResumeView();
            // Runs after ResumeView so that a missing device or turbo module replaces the engine
            // or type screen just shown.
            ConnectionToRogueChanged();
            Logger.GetLogger().Log($"ReferencingActivity.OnResume() Activity finished resuming..");
        }

        /// <summary>
        /// One one-way binding on FoundationDevice; every change reruns ConnectionToRogueChanged on
        /// the UI thread.
        /// </summary>
        private void BindToViewModel()
        {
            _bindings = new List<Binding>();
            _bindings.Add(this.SetBinding(() => ViewModel.FoundationDevice, BindingMode.OneWay).WhenSourceChanges(() => { RunOnUiThread(() => { ConnectionToRogueChanged(); }); }));
        }

        /// <summary>
        /// The device check comes first, so the turbo-module view appears only when a device is
        /// connected. When both are connected, the current view is left unchanged.
        /// </summary>
        private void ConnectionToRogueChanged()
        {
            if (!ViewModel.IsDeviceConnected)
            {
                Show(_referencingNoRogueView);
                return;
            }

            if (!ViewModel.IsTurboModuleConnected)
            {
                Show(_referencingNoTurboModuleView);
            }
        }

        /// <summary>
        /// Recomputes the engine mode flags from the device and then opens the right first screen.
        /// Any exception is logged and swallowed, leaving the current view in place.
        /// </summary>
        private async Task ResumeView()
        {
            try
            {
                // The flags are reset before scanning so that values from an earlier device do not
                // survive. For example, engines of SINGLEMODE and MULTIMODE give true and true, so
                // _isDCQ becomes true.
                _hasSM = false;
                _hasMM = false;
                OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();
                if (oltsDevice == null) return;

                foreach (OLTSEngine engine in oltsDevice.Engines)
                {
                    _hasSM = _hasSM || engine.ModeType == EngineModeType.SINGLEMODE;
                    _hasMM = _hasMM || engine.ModeType == EngineModeType.MULTIMODE;
                }

                _isDCQ = _hasMM && _hasSM;
                // Both video screens get the flag so they can choose the dcq file variants.
                _stepMovieAndTextShower.IsDCQ = _isDCQ;
                _finalMovieAndTextShower.IsDCQ = _isDCQ;

                // An engine supplied in the Intent skips the picker and goes straight to the type
                // selector.
                if (_engineIndex > -1)
                {
                    await this.ReferenceEngine(_engineIndex);
                }
                else
                {
                    await this.ShowEnginesView();
                }
            }
            catch (Exception exception)
            {
                Logger.GetLogger().Log("Error resuming ReferencingActivity={0}", exception);
            }
        }

        /// <summary>
        /// Looks up each subview by its layout id; every one must exist in
        /// activity_base_referencing.
        /// </summary>
        private void SetViewReferences()
        {
            _picsOfTheEngines = FindViewById<ReferencingEnginesView>(Resource.Id.view_referencing_engines);
            _referencingTypeSelector = FindViewById<ReferencingTypeView>(Resource.Id.view_referencing_type);
            _stepMovieAndTextShower = FindViewById<ReferencingStepView>(Resource.Id.movie_and_text_shower);
            _finalMovieAndTextShower = FindViewById<ReferencingFinalView>(Resource.Id.view_referencing_final);
            _remoteView = FindViewById<ReferencingRemoteView>(Resource.Id.view_referencing_remote);
            _referencingNoRogueView = FindViewById<ReferencingNoRogueView>(Resource.Id.view_referencing_no_rogue);
            _referencingNoTurboModuleView = FindViewById<ReferencingNoTurboModuleView>(Resource.Id.view_referencing_no_turbomodule);
        }

        /// <summary>
        /// Finishes with a fade-out and slide-right transition.
        /// </summary>
        public void Close()
        {
            this.Finish();
            this.OverridePendingTransition(Resource.Animation.abc_fade_out, Resource.Animation.slide_right_out);
        }

        /// <summary>
        /// Fades out the previous view, reloads the engine screen (including its fixed loading
        /// delay) and fades the engine screen in.
        /// </summary>
        public async Task Restart(View prevView)
        {
            prevView.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.fade_to_gone)); //ANIMATION
            await this.ShowEnginesView();
            _picsOfTheEngines.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.abc_fade_in));
        }

        /// <summary>
        /// Sets the local timezone, enables remote mode on the device and puts only the selected
        /// engine into AutoTest. A null device returns before any view changes.
        /// </summary>
        public async Task RemoteMode()
        {
            Timezone = _timezoneService.GetLocalTimezone();
            OLTSDevice oltsDevice = await this.ViewModel.GetOltsDevice();

            if (oltsDevice == null)
            {
                return;
            }

            _referencedDevice = oltsDevice;
            await oltsDevice.EnableRemoteMode();
            await oltsDevice.SetOltsMode(new Dictionary<int, GeminiModes>{ {_engineIndex, GeminiModes.AutoTest} });
            // The view changes are wrapped in RunOnUiThread so they run on the UI thread whichever
            // thread the awaits resume on.
            RunOnUiThread(() =>
            {
                _picsOfTheEngines.StartAnimation(AnimationUtils.LoadAnimation(this,
                    Resource.Animation.fade_to_gone)); //ANIMATION
                Show(_remoteView);
                _remoteView.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.abc_fade_in));
            });
        }

        /// <summary>
        /// Sends the current step to the runner for ReferencingMethodInCurrentOperation. Only the
        /// one-jumper and ORL runners use the step number; the others run their whole procedure in
        /// one call. A method that matches no branch does nothing.
        /// </summary>
        public async Task NextStep(int step)
        {
            Timezone = _timezoneService.GetLocalTimezone();

            if (ReferencingMethodInCurrentOperation == ReferencingMethod.ONE_JUMPER)
            {
                await Run1JumperReferencingStep(step);
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_ORL_UPC)
            {
                // UPC and APC ORL share one runner, which picks its final step from the method.
                await RunOrlReferencingStep(step);
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_ORL_APC)
            {
                await RunOrlReferencingStep(step);
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.ONE_JUMPER_MODIFIED)
            {
                await RunModified1JumperReferencingStep(step);
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.TWO_JUMPER)
            {
                await Run2JumperReferencingStep();
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.THREE_JUMPER)
            {
                await Run3JumperReferencingStep();
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.THREE_JUMPER_MPO)
            {
                await Run3JumperReferencingMPOStep();
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_SM_ONE_JUMPER)
            {
                await RunSingleEngineSM1JumperReferencingStep(step);
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_MM_ONE_JUMPER)
            {
                await RunSingleEngineMM1JumperReferencingStep(step);
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.DUAL_ENGINE_SM_ONE_JUMPER)
            {
                // The dual-engine variants reuse the single-engine runners but pass EngineIndex in
                // place of the default 0.
                await RunSingleEngineSM1JumperReferencingStep(step, EngineIndex);
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.DUAL_ENGINE_MM_ONE_JUMPER)
            {
                await RunSingleEngineMM1JumperReferencingStep(step, EngineIndex);
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.ONE_JUMPER_MPO_DCQ
                     || ReferencingMethodInCurrentOperation == ReferencingMethod.ONE_JUMPER_MPO_DMM
                     || ReferencingMethodInCurrentOperation == ReferencingMethod.ONE_JUMPER_MPO_DSM)
            {
                // The three MPO one-jumper methods share one runner, and the method is passed
                // through to the device.
                await Run1JumperReferencingMPOStep(ReferencingMethodInCurrentOperation);
            }
            else if (ReferencingMethodInCurrentOperation == ReferencingMethod.SELF_REFERENCE)
            {
                await RunSelfReferencingStep();
            }
        }

        /// <summary>
        /// Runs on the UI thread. It caches the completed step's data and advances the step screen;
        /// a null argument, as several runners pass, clears the cached data.
        /// </summary>
        protected internal virtual void ProceedToNextStep(OltsReferenceData completedStepData)
        {
            RunOnUiThread(() =>
            {
                this.CachedMultiStepReferenceData = completedStepData;
                this._stepMovieAndTextShower.NextStep();
            });
        }

        /// <summary>
        /// Chooses the engine and video number for the final screen and shows it. Example:
        /// THREE_JUMPER on a device with only MULTIMODE engines gives _isDCQ false and _hasMM true,
        /// so the DUAL_ENGINE_MM_THREE_JUMPER video number is used.
        /// </summary>
        protected internal virtual void ShowFinal()
        {
            RunOnUiThread(() =>
            {
                int engineIndex = this._engineIndex;
                // The single-engine one-jumper methods always show the engine 0 final video,
                // whatever engine was chosen.
                if (this.ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_SM_ONE_JUMPER || this.ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_MM_ONE_JUMPER)
                    engineIndex = 0;
                int videoNumber = ReferencingMethod.VideoNumberDictionary[this.ReferencingMethodInCurrentOperation];
                // For THREE_JUMPER_MPO the choice is DCQ first, then the SINGLEMODE variant if any
                // SINGLEMODE engine exists; otherwise it falls back to the MULTIMODE variant.
                if (this.ReferencingMethodInCurrentOperation == ReferencingMethod.THREE_JUMPER_MPO)
                {
                    if (this._isDCQ)
                    {
                        videoNumber = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.THREE_JUMPER_MPO_DCQ];
                    }
                    else if (this._hasSM)
                    {
                        videoNumber = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.THREE_JUMPER_MPO_DSM];
                    }
                    else
                    {
                        videoNumber = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.THREE_JUMPER_MPO_DMM];
                    }
                }
                // Two- and three-jumper on a device that is not DCQ choose the dual-engine
                // MULTIMODE or SINGLEMODE video; with DCQ the default number stays.
                if (this.ReferencingMethodInCurrentOperation == ReferencingMethod.THREE_JUMPER && !this._isDCQ)
                {
                    if (this._hasMM)
                    {
                        videoNumber = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.DUAL_ENGINE_MM_THREE_JUMPER];
                    }
                    else
                    {
                        videoNumber = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.DUAL_ENGINE_SM_THREE_JUMPER];
                    }
                }
                else if (this.ReferencingMethodInCurrentOperation == ReferencingMethod.TWO_JUMPER && !this._isDCQ)
                {
                    if (this._hasMM)
                    {
                        videoNumber = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.DUAL_ENGINE_MM_TWO_JUMPER];
                    }
                    else
                    {
                        videoNumber = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.DUAL_ENGINE_SM_TWO_JUMPER];
                    }
                }

                // The final view is made visible before it is told which engine and video to play.
                this.Show(this._finalMovieAndTextShower);
                this._finalMovieAndTextShower.Show(engineIndex, videoNumber);
            });
        }

        /// <summary>
        /// Shows the given view and sets every other member of _allSubViews to Gone. A view outside
        /// the list is shown, and all seven listed views are hidden.
        /// </summary>
        private void Show(View view)
        {
            view.Visibility = ViewStates.Visible; //ANIMATION
            IEnumerable<View> viewsToRemove = _allSubViews.Except(new List<View>() {view});

            foreach (View viewToRemove in viewsToRemove)
            {
                viewToRemove.Visibility = ViewStates.Gone; //ANIMATION
            }
        }

        /// <summary>
        /// With no device, only the no-device view appears. Otherwise a loading dialog shows for
        /// the fixed delay, then stored reference data is collected for each engine, keyed by the
        /// index of its port, with an empty list where the device has none.
        /// </summary>
        public async Task ShowEnginesView()
        {
            OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();

            if (oltsDevice == null)
            {
                Show(_referencingNoRogueView);
                return;
            }
            _progressDialogService.ShowLoading(GetString(Resource.String.referencing_getting_data));
            await Task.Delay(REFERENCING_DATA_LOADING_DELAY);
            _progressDialogService.Dismiss();
            _referencedDevice = oltsDevice;
            List<OLTSEngine> oltsDeviceEngines = this.ViewModel.OLTSEngines;
            Dictionary<int, List<OltsReferenceData>> data = new Dictionary<int, List<OltsReferenceData>>();
            foreach (OLTSEngine engine in oltsDeviceEngines)
            {
                int engineIndex = GetEngineIndex(engine.Port);
                IList<OltsReferenceData> referenceData = oltsDevice.GetReferenceData(engineIndex) ?? new List<OltsReferenceData>();

                // Dictionary.Add throws if two engines map to the same index.
                data.Add(engineIndex, referenceData.ToList());
            }
            // The second argument is true only while ONE_JUMPER_MODIFIED is the current method.
            RunOnUiThread(() => _picsOfTheEngines.SetOltsReferenceData(data, ReferencingMethodInCurrentOperation ==ReferencingMethod.ONE_JUMPER_MODIFIED));
            Show(_picsOfTheEngines);
        }

        /// <summary>
        /// Returns an empty OltsReferenceData for a null device. Otherwise it takes the most recent
        /// stored entry, unless TestMethodsForTestSetup is non-null; in that case data built for
        /// those tests replaces it.
        /// </summary>
        public OltsReferenceData GetReferenceDataForEngine(OLTSDevice oltsDevice, int engine)
        {
            OltsReferenceData oltsRefData = new OltsReferenceData();
            if (oltsDevice == null)
            {
                return oltsRefData;
            }

            IList<OltsReferenceData> oltsReferenceDataList = oltsDevice.GetReferenceData(engine) ?? new List<OltsReferenceData>();
            oltsRefData = oltsReferenceDataList.GetMostRecent();

            if (TestMethodsForTestSetup != null)
            {
                oltsRefData = oltsReferenceDataList.BuildReferenceDataForTests((IList<TestMethod>)TestMethodsForTestSetup);
            }

            return oltsRefData;
        }

        /// <summary>
        /// Checks the view model's connection flag and then the device itself before recording the
        /// engine and opening the type selector. A disconnected device only shows a toast and
        /// leaves the current view.
        /// </summary>
        public async Task ReferenceEngine(int engine)
        {
            if (!ViewModel.IsDeviceConnected)
            {
                Toast.MakeText(this, Resource.String.device_not_connected_message, ToastLength.Long).Show();
                return;
            }

            if (await ViewModel.GetOltsDevice() == null)
            {
                Show(_referencingNoRogueView);
                return;
            }

            _engineIndex = engine;

            _referencingTypeSelector.SetDefaultValues(_fiberTypeIdPreSelected, TestMethodBeingReferencedFor);
            Show(_referencingTypeSelector);
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions. It records the method,
        /// fiber and cord length, tells the view model the mode, then picks the step video and
        /// starts the step screen. A null device shows the no-device view instead.
        /// </summary>
        public async void StartReferencingSteps(ReferencingMethod referencingMethod, FiberType fiberType, double calCordLength = 0)
        {
            FiberTypeInCurrentUse = fiberType;
            ReferencingMethodInCurrentOperation = referencingMethod;
            _calCordLength = calCordLength;
            ViewModel.SetReferencingMode(ReferencingMethodInCurrentOperation);

            // A missing device shows the missing-device view instead of starting the steps.
            OLTSDevice oltsDevice = await this.ViewModel.GetOltsDevice();
            if (oltsDevice == null)
            {
                Show(_referencingNoRogueView);
                return;
            }
            // The engine list is used only for the THREE_JUMPER_MPO video choice below.
            List<OLTSEngine> engines = oltsDevice.Engines.ToList();

            // The default video number comes straight from the method; a method missing from
            // VideoNumberDictionary makes this lookup throw.
            int videoResource = ReferencingMethod.VideoNumberDictionary[ReferencingMethodInCurrentOperation];

            if (referencingMethod == ReferencingMethod.ONE_JUMPER_MODIFIED)
            {
                // ONE_JUMPER_MODIFIED always runs on the Left port engine, replacing any engine
                // chosen earlier.
                _engineIndex = GetEngineIndex(Olts.PhysicalPorts.Left);
            }

            if (this.ReferencingMethodInCurrentOperation == ReferencingMethod.THREE_JUMPER_MPO)
            {
                // Here the mode flags are computed fresh from the device. The two- and
                // three-jumper branches below rely instead on _isDCQ and _hasMM from the last
                // ResumeView.
                bool hasSM = engines.Exists((s => s.ModeType == EngineModeType.SINGLEMODE));
                bool hasMM = engines.Exists((m => m.ModeType == EngineModeType.MULTIMODE));


                if (hasSM && hasMM) //DCQ
                {
                    videoResource = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.THREE_JUMPER_MPO_DCQ];
                }
                else if (hasSM)
                {
                    videoResource = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.THREE_JUMPER_MPO_DSM];
                }
                else
                {
                    videoResource = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.THREE_JUMPER_MPO_DMM];
                }
            }

            if (this.ReferencingMethodInCurrentOperation == ReferencingMethod.THREE_JUMPER && !_isDCQ)
            {
                if (this._hasMM)
                {
                    videoResource = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.DUAL_ENGINE_MM_THREE_JUMPER];
                }
                else
                {
                    videoResource = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.DUAL_ENGINE_SM_THREE_JUMPER];
                }
            }
            else if (this.ReferencingMethodInCurrentOperation == ReferencingMethod.TWO_JUMPER && !_isDCQ)
            {
                if (this._hasMM)
                {
                    videoResource = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.DUAL_ENGINE_MM_TWO_JUMPER];
                }
                else
                {
                    videoResource = ReferencingMethod.VideoNumberDictionary[ReferencingMethod.DUAL_ENGINE_SM_TWO_JUMPER];
                }
            }

            // The step screen receives the engine and video before it is made visible.
            _stepMovieAndTextShower.Start(_engineIndex, videoResource);
            Show(_stepMovieAndTextShower);
        }

        public void StartReferencingSteps(ReferencingMethod referencingMethod, FiberType fiberType,
            MpoPolarity polarity, double calCordLength = 0)
        {
            // A null polarity falls back to A before the main overload runs.
            this._polarity = polarity ?? MpoPolarity.A;
            StartReferencingSteps(referencingMethod, fiberType, calCordLength);
        }

        /// <summary>
        /// Only in emulation mode, this tells the device that the engine's link came up;
        /// DisconnectIfEmulating undoes it after the measurement.
        /// </summary>
        private static void ConnectIfEmulating(int engine, OLTSDevice oltsDevice)
        {
            if (GeminiEnvironment.EmulationMode)
            {
                oltsDevice.EmulateStateChange(true, engine);
            }
        }

        private static void DisconnectIfEmulating(int engine, OLTSDevice oltsDevice)
        {
            if (GeminiEnvironment.EmulationMode)
            {
                oltsDevice.EmulateStateChange(false, engine);
            }
        }

        /// <summary>
        /// Logs "title: message" and then shows an alert on the UI thread whose single button only
        /// closes it.
        /// </summary>
        private void ShowError(string title, string message)
        {
            string logMessage = string.Format("{0}: {1}", title, message);
            _lanladorLogger.LogEntry(logMessage, LANLADORLoggingLevel.PRODUCTION_INFO);

            AlertDialog.Builder dlgBuilder = new AlertDialog.Builder(this);
            dlgBuilder.SetTitle(title)
                .SetMessage(message)
                .SetNegativeButton(Resource.String.error_dialog_ok_action_text, (sender, e) => { })
                .Create();
            RunOnUiThread(() => { dlgBuilder.Show(); });
        }

        /// <summary>
        /// Resolves a raw resource by name. GetIdentifier returns 0 when the name is not found, and
        /// the blank default video is used then. The result is an android.resource URI built from
        /// the package name and resource id.
        /// </summary>
        public VideoView LoadVideoAndPlay(FrameLayout videoPlaceholder, string videoResourceName)
        {
            int resId = Resources.GetIdentifier(videoResourceName, "raw", PackageName);

            if (resId < 1)
                resId = Resource.Raw.referencingDefaultBlankVideo;

            // https://stackoverflow.com/questions/4559226/how-to-correctly-start-android-video-player
            string mediaPath = $"android.resource://{PackageName}/{resId}";

            string message = string.Format("Showing video {0} for videoResource {1}", mediaPath, videoResourceName);
            _lanladorLogger.LogEntry(message, LANLADORLoggingLevel.PRODUCTION_INFO);

            // Stops any current playback before the shared view is moved.
            _videoView.StopPlayback();

            // An Android view can have only one parent, so the shared view is detached from its
            // previous placeholder before it is added to the new one.
            ViewGroup currentParent = _videoView.Parent as ViewGroup;
            currentParent?.RemoveView(_videoView);
            videoPlaceholder.AddView(_videoView);

            _videoView.SetVideoPath(mediaPath);
            _videoView.Start();

            return _videoView;
        }

        /// <summary>
        /// Create the video name or the text file to use for narrating the steps being followed
        /// </summary>
        /// <returns>A string that is the name of the narrative words</returns>
        public static string CreateVideoOrNarrativeFileNameForReferencingType(int referencingMethodIndex, int engineNumber, int stepNumber, bool isDCQ)
        {
            // Example: index 5, engine 2, step 1 with isDCQ true, where 5 is neither the self nor
            // an ORL index, gives "referencing_jumper_5_engine_2_step_1". A step of -1 gives the
            // "_final" name instead.
            string DCQModifier = ((isDCQ && HasDCQVideos(referencingMethodIndex))? "_dcq" : string.Empty);
            // For ORL on a DCQ device the engine number is forced to 1, so both engines share one
            // video name.
            if (isDCQ && IsOrlReferencing(referencingMethodIndex))
                engineNumber = 1;
            return stepNumber != -1
                ? $"referencing_jumper_{referencingMethodIndex}_engine_{engineNumber}{DCQModifier}_step_{stepNumber}"
                : $"referencing_jumper_{referencingMethodIndex}_engine_{engineNumber}{DCQModifier}_final";
        }

        /// <summary>
        /// Connected reruns ResumeView, which may reopen the engine picker or the type selector;
        /// disconnected shows the no-device view.
        /// </summary>
        private async Task SetViewState(bool connected, int time = 0)
        {
            if (connected)
            {
                await this.ResumeView();
            }
            else
            {
                this.Show(this._referencingNoRogueView);
            }
        }

        private void OnOLTSDeviceConnectionChanges(OLTSDeviceConnectionChangedMessage msg)
        {
            // Messenger callbacks are posted to the UI thread before any view changes.
            RunOnUiThread(async () => { await this.SetViewState(msg.Connected); });
        }

        private void OnTurboModuleDisconnectedMessage(TurboModuleDisconnectedMessage obj)
        {
            RunOnUiThread(() =>
            {
                // A turbo module disconnect replaces whatever screen is showing.
                this.Show(this._referencingNoTurboModuleView);
            });
        }

        /// <summary>
        /// Plain ONE_JUMPER runs exactly the steps of the modified one-jumper runner.
        /// </summary>
        private async Task Run1JumperReferencingStep(int step)
        {
            await RunModified1JumperReferencingStep(step);
        }

        /// <summary>
        /// Steps 1 to 3 each store raw device results in a field; other step numbers measure
        /// nothing. At step 3 or above, all three are combined and stored.
        /// </summary>
        private async Task RunSingleEngineMM1JumperReferencingStep(int step, int engineIndex = 0)
        {
            bool isFinalStep = step >= STEPS_IN_ORL_APC_REFERENCING;
            var dialog = CancelableProgressDialog.Show(this, GetString(Resource.String.title_referencing),
                GetString(Resource.String.progressDialog_message));

            try
            {
                OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();
                if (oltsDevice == null) return;
                _referencedDevice = oltsDevice;
                // The device calls this back, and the dialog then switches to the expected-time
                // text.
                IsMeasuringListener isMeasuringListener = new IsMeasuringListener(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.expected_time));
                });

                switch (step)
                {
                    case 1:
                        oneJumperStepOneResults = await oltsDevice.SingleEngineMM1JumperReferencingStep1(isMeasuringListener, engineIndex);
                        break;
                    case 2:
                        oneJumperStepTwoResults = await oltsDevice.SingleEngineMM1JumperReferencingStep2(isMeasuringListener, engineIndex);
                        break;
                    case 3:
                        oneJumperStepThreeResults = await oltsDevice.SingleEngineMMJumperReferencingStep3(isMeasuringListener, engineIndex);
                        break;
                }

                // The final step recomputes the mode flags from the device, because they select
                // which engine receives the data.
                if (isFinalStep)
                {
                    // Find out if our selected engine is MM or SM, and which engine is not a dummy
                    _hasSM = false;
                    _hasMM = false;
                    foreach (OLTSEngine engine in oltsDevice.Engines)
                    {
                        _hasSM = _hasSM || engine.ModeType == EngineModeType.SINGLEMODE;
                        _hasMM = _hasMM || engine.ModeType == EngineModeType.MULTIMODE;
                    }

                    _isDCQ = _hasMM && _hasSM;
                    // On a DCQ device this runner always uses the Left port engine. Otherwise it
                    // uses Left when engineIndex is 0 or below, and Right when it is above 0.
                    var activeEngine = _isDCQ ? oltsDevice.Engines.FirstOrDefault(engine=>engine.Port == Olts.PhysicalPorts.Left) : oltsDevice.Engines.FirstOrDefault(engine => engine.Port == (engineIndex <= 0 ? Olts.PhysicalPorts.Left : Olts.PhysicalPorts.Right));
                    if (_isDCQ)
                    {
                        engineIndex = GetEngineIndex(Olts.PhysicalPorts.Left);
                    }

                    OltsReferenceData refData = GetReferenceDataFromOneJumperReferencingSteps(oneJumperStepOneResults, oneJumperStepTwoResults, oneJumperStepThreeResults, activeEngine);
                    // In DCQ the data is stored under the Left port index, matching the engine
                    // chosen above.
                    oltsDevice.SetReferenceData(refData, engineIndex);
                    ShowFinal();
                }
                else
                {
                    // Intermediate steps advance the screen with no data, which clears
                    // CachedMultiStepReferenceData.
                    ProceedToNextStep(null);
                }

                // Only the success path dismisses the dialog; the catch only logs.
                dialog.Dismiss();
            }
            catch (Exception ex)
            {
                _lanladorLogger.LogEntry("Error", LANLADORLoggingLevel.Exception, ex);
            }
        }

        /// <summary>
        /// Same flow as the MULTIMODE runner, but on a DCQ device the Right port engine and index
        /// are used.
        /// </summary>
        private async Task RunSingleEngineSM1JumperReferencingStep(int step, int engineIndex = 0)
        {
            bool isFinalStep = step >= STEPS_IN_ORL_APC_REFERENCING;
            var dialog = CancelableProgressDialog.Show(this, GetString(Resource.String.title_referencing),
                GetString(Resource.String.progressDialog_message));

            try
            {
                OLTSDevice device = await ViewModel.GetOltsDevice();
                if (device == null) return;
                _referencedDevice = device;
                IsMeasuringListener isMeasuringListener = new IsMeasuringListener(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.expected_time));
                });

                switch (step)
                {
                    case 1:
                        oneJumperStepOneResults = await device.SingleEngineSM1JumperReferencingStep1(isMeasuringListener, engineIndex);
                        break;
                    case 2:
                        oneJumperStepTwoResults = await device.SingleEngineSM1JumperReferencingStep2(isMeasuringListener, engineIndex);
                        break;
                    case 3:
                        oneJumperStepThreeResults = await device.SingleEngineSM1JumperReferencingStep3(isMeasuringListener, engineIndex);
                        break;
                }

                if (isFinalStep)
                {
                    // Find out if our selected engine is MM or SM, and which engine is not a dummy
                    _hasSM = false;
                    _hasMM = false;
                    foreach (OLTSEngine engine in device.Engines)
                    {
                        _hasSM = _hasSM || engine.ModeType == EngineModeType.SINGLEMODE;
                        _hasMM = _hasMM || engine.ModeType == EngineModeType.MULTIMODE;
                    }

                    _isDCQ = _hasMM && _hasSM;
                    // DCQ picks the Right port engine here, where the MULTIMODE runner picks Left.
                    var activeEngine = _isDCQ ? device.Engines.FirstOrDefault(engine => engine.Port == Olts.PhysicalPorts.Right) : device.Engines.FirstOrDefault(engine => engine.Port == (engineIndex <= 0 ? Olts.PhysicalPorts.Left : Olts.PhysicalPorts.Right));
                    if (_isDCQ)
                    {
                        engineIndex = GetEngineIndex(Olts.PhysicalPorts.Right);
                    }

                    OltsReferenceData refData = GetReferenceDataFromOneJumperReferencingSteps(oneJumperStepOneResults, oneJumperStepTwoResults, oneJumperStepThreeResults, activeEngine);
                    device.SetReferenceData(refData, engineIndex);
                    ShowFinal();
                }
                else
                {
                    ProceedToNextStep(null);
                }

                dialog.Dismiss();
            }
            catch (Exception ex)
            {
                _lanladorLogger.LogEntry("Error", LANLADORLoggingLevel.Exception, ex);
            }
        }

        /// <summary>
        /// Builds one record per wavelength found in step one, fills each record's three step
        /// readings for both directions and takes the first length reading from step three. A step
        /// two or three reading whose wavelength step one did not have throws on the dictionary
        /// lookup.
        /// </summary>
        private OltsReferenceData GetReferenceDataFromOneJumperReferencingSteps(IList<object> stepOneResults, IList<object> stepTwoResults, IList<object> stepThreeResults, OLTSEngine engine)
        {
            List<int> resultWavelengths = WavelengthsInResults(stepOneResults);

            Dictionary<int, SingleEngineOneJumperReferencing> wavelengthToReferenceData = new Dictionary<int, SingleEngineOneJumperReferencing>();
            foreach (int wavelength in resultWavelengths)
            {
                wavelengthToReferenceData.Add(wavelength, new SingleEngineOneJumperReferencing{ Wavelength = wavelength });
            }

            foreach (object reading in stepOneResults)
            {
                // Readings that are not PowerTestData, such as length readings, are skipped here.
                PowerTestData lossReading = reading as PowerTestData;
                if (lossReading != null)
                {
                    int wavelength = (int)lossReading.Wavelength;
                    // Any direction other than MainToRemote fills the RemoteToMain slot.
                    if (lossReading.TestDirection == TestDirections.MainToRemote)
                    {
                        wavelengthToReferenceData[wavelength].StepOneMainToRemote = lossReading.PowerMeasurement;
                    }
                    else
                    {
                        wavelengthToReferenceData[wavelength].StepOneRemoteToMain = lossReading.PowerMeasurement;
                    }
                }
            }

            foreach (object reading in stepTwoResults)
            {
                PowerTestData lossReading = reading as PowerTestData;
                if (lossReading != null)
                {
                    int wavelength = (int)lossReading.Wavelength;
                    if (lossReading.TestDirection == TestDirections.MainToRemote)
                    {
                        wavelengthToReferenceData[wavelength].StepTwoMainToRemote = lossReading.PowerMeasurement;
                    }
                    else
                    {
                        wavelengthToReferenceData[wavelength].StepTwoRemoteToMain = lossReading.PowerMeasurement;
                    }
                }
            }

            foreach (object reading in stepThreeResults)
            {
                PowerTestData lossReading = reading as PowerTestData;
                if (lossReading != null)
                {
                    int wavelength = (int)lossReading.Wavelength;
                    if (lossReading.TestDirection == TestDirections.MainToRemote)
                    {
                        wavelengthToReferenceData[wavelength].StepThreeMainToRemote = lossReading.PowerMeasurement;
                    }
                    else
                    {
                        wavelengthToReferenceData[wavelength].StepThreeRemoteToMain = lossReading.PowerMeasurement;
                    }
                }
            }

            // Find the length reading.
            var lengthForEngine = new Dictionary<string, LengthTestData>();
            // Only step three is searched, and only its first LengthTestData is kept, under the
            // engine's length key.
            foreach (object reading in stepThreeResults)
            {
                LengthTestData lengthReading = reading as LengthTestData;
                if (lengthReading != null)
                {
                    lengthForEngine.Add(GeminiReferenceUtility.MakeLengthRefKey(engine), lengthReading);
                    break; // Found the length reading, nothing to do.
                }
            }

            return CalculateSingleEngineOneJumper(wavelengthToReferenceData, engine, lengthForEngine);
        }

        /// <summary>
        /// For each wavelength and direction the reference is step three plus the difference of
        /// step one minus step two. Example: step one -3.0, step two -3.5 and step three -4.0 give
        /// -4.0 + 0.5 = -3.5. Each result is keyed by Coupled, direction and wavelength.
        /// </summary>
        public OltsReferenceData CalculateSingleEngineOneJumper(Dictionary<int, SingleEngineOneJumperReferencing> results, OLTSEngine engine, Dictionary<string, LengthTestData> lengthReferences)
        {
            var lossReferenceDataForEngine = new Dictionary<string, PowerTestData>();
            foreach (SingleEngineOneJumperReferencing refValues in results.Values)
            {
                PowerTestData powerTestDataMainToRemote = new PowerTestData()
                {
                    Wavelength = refValues.Wavelength,
                    PowerMeasurement = refValues.StepThreeMainToRemote + ((refValues.StepOneMainToRemote - refValues.StepTwoMainToRemote)),
                    TestDirection = TestDirections.MainToRemote,
                    OpmType = OPMType.Coupled,
                    TimeStamp = DateTime.Now
                };

                PowerTestData powerTestDataRemoteToMain = new PowerTestData()
                {
                    Wavelength = refValues.Wavelength,
                    PowerMeasurement = refValues.StepThreeRemoteToMain + ((refValues.StepOneRemoteToMain - refValues.StepTwoRemoteToMain)),
                    TestDirection = TestDirections.RemoteToMain,
                    OpmType = OPMType.Coupled,
                    TimeStamp = DateTime.Now
                };

                lossReferenceDataForEngine.Add(engine.MakeOltsRefKey(OPMType.Coupled, TestDirections.MainToRemote, refValues.Wavelength), powerTestDataMainToRemote);
                lossReferenceDataForEngine.Add(engine.MakeOltsRefKey(OPMType.Coupled, TestDirections.RemoteToMain, refValues.Wavelength), powerTestDataRemoteToMain);
            }

            // The result is labelled ONE_JUMPER and indexed by the engine's port, whichever runner
            // asked for it.
            return new OltsReferenceData
            {
                ReferencingMethod = ReferencingMethod.ONE_JUMPER,
                EngineIndex = GetEngineIndex(engine.Port),
                Loss = lossReferenceDataForEngine,
                Length = lengthReferences
            };
        }

        /// <summary>
        /// Collects the distinct integer wavelengths of the power readings in the list. The int
        /// cast drops any fraction, so two readings that differ only in the fraction count once.
        /// </summary>
        private static List<int> WavelengthsInResults(IList<object> results)
        {
            Dictionary<int, int> wavelengthDictionary = new Dictionary<int, int>();

            foreach (object reading in results)
            {
                PowerTestData lossReading = reading as PowerTestData;
                if (lossReading != null)
                {
                    int wavelength = (int)lossReading.Wavelength;
                    if (!wavelengthDictionary.ContainsKey(wavelength))
                    {
                        wavelengthDictionary.Add(wavelength, wavelength);
                    }
                }
            }

            return wavelengthDictionary.Values.ToList();
        }

        /// <summary>
        /// Enables main mode, puts this step's engines into AutoTest and waits for their links,
        /// then runs the measurement for the step. Steps 1 and 2 return single data that is cached
        /// for the next step; the last step returns per-engine data and stores the entry for
        /// _engineIndex.
        /// </summary>
        private async Task RunModified1JumperReferencingStep(int step)
        {
            // Final at step 3 or above.
            bool isFinalStep = step >= STEPS_IN_ORL_APC_REFERENCING;
            var dialog = CancelableProgressDialog.Show(this, GetString(Resource.String.title_referencing),
                GetString(Resource.String.progressDialog_message));

            try
            {
                OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();
                if (oltsDevice == null) return;
                _referencedDevice = oltsDevice;

                await oltsDevice.EnableMainMode();

                List<int> engineIndices = new List<int>();
                Dictionary<int, GeminiModes> oltsModeDictionary = new Dictionary<int, GeminiModes>();

                // Only steps 1 and 2 use the LeftCenter engine; any other step number, including
                // 0, uses Left and Right together.
                if (step == 1 || step == 2)
                {
                    engineIndices.Add(GetEngineIndex(Olts.PhysicalPorts.LeftCenter));
                }
                else
                {
                    engineIndices.Add(GetEngineIndex(Olts.PhysicalPorts.Left));
                    engineIndices.Add(GetEngineIndex(Olts.PhysicalPorts.Right));
                }

                foreach (int engineIndex in engineIndices)
                {
                    oltsModeDictionary.Add(engineIndex, GeminiModes.AutoTest);
                }

                // All engines are switched to AutoTest in one call before the per-engine link
                // waits.
                await oltsDevice.SetOltsMode(oltsModeDictionary);

                foreach (int engineIndex in engineIndices)
                {
                    ConnectIfEmulating(engineIndex, oltsDevice);
                    await oltsDevice.WaitForLink(engineIndex);
                }
                dialog.SetMessage(GetString(Resource.String.expected_time));
                OltsReferenceData referenceData = null;
                Dictionary<int, OltsReferenceData> referenceDictionary = null;
                // A cancel before measuring skips the measurement and the step change, but the
                // emulation disconnect and the dismiss below still run.
                if (!dialog.IsCancelled)
                {
                    switch (step)
                    {
                        case 1:
                            referenceData = await oltsDevice.RunModifiedOneJumperReferencingStepOne(FiberTypeInCurrentUse, TestDirections.Bidirectional);
                            break;
                        case 2:
                            referenceData = await oltsDevice.RunModifiedOneJumperReferencingStepTwo(FiberTypeInCurrentUse, TestDirections.Bidirectional, CachedMultiStepReferenceData);
                            break;
                        default:
                            referenceDictionary = await oltsDevice.RunModifiedOneJumperReferencingStepThree(FiberTypeInCurrentUse, TestDirections.Bidirectional, CachedMultiStepReferenceData);
                            break;
                    }
                }

                // Logged through the view model; on the last step referenceData stays null because
                // the results go into referenceDictionary.
                LogError($"Step {step} reference data: {referenceData}");

                if (!dialog.IsCancelled)
                {
                    // If the final dictionary lacks _engineIndex, the else branch runs with null
                    // data, so the screen advances and nothing is stored.
                    if (isFinalStep && referenceDictionary != null && referenceDictionary.ContainsKey(this._engineIndex))
                    {
                        oltsDevice.SetReferenceData(referenceDictionary[this._engineIndex], this._engineIndex);
                        ShowFinal();
                    }
                    else
                    {
                        ProceedToNextStep(referenceData);
                    }
                }

                foreach (int engineIndex in engineIndices)
                {
                    DisconnectIfEmulating(engineIndex, oltsDevice);
                }

                dialog.Dismiss();
            }
            catch (DeviceNotFoundException dnfe)
            {
                this.LogError($"[ReferencingActivity::RunModified1JumperReferencingStep] failed to run one jumper referencing - step {_stepMovieAndTextShower.Step}: {dnfe}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.olts_device_not_found_message));
                });
            }
            catch (Exception exc)
            {
                this.LogError($"[ReferencingActivity::RunModified1JumperReferencingStep] failed to run one jumper referencing - step {_stepMovieAndTextShower.Step}: {exc}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(exc.Message);
                });
            }
        }

        /// <summary>
        /// UPC uses its own count and every other method uses the APC count. Both are 3, so step 3
        /// is final for either.
        /// </summary>
        private static bool IsFinalOrlReferencingStep(ReferencingMethod method, int step)
        {
            int upperLimit = method == ReferencingMethod.SINGLE_ENGINE_ORL_UPC
                ? STEPS_IN_ORL_UPC_REFERENCING
                : STEPS_IN_ORL_APC_REFERENCING;
            return step >= upperLimit;
        }

        /// <summary>
        /// Step 1 resets the cache and step 2 and step 3 run the max and min measurements into it;
        /// steps 1 and 4 measure nothing. After each step the cached result is checked against the
        /// thresholds, and the final step stores it and shows the final screen.
        /// </summary>
        private async Task RunOrlReferencingStep(int step)
        {
            bool isFinalStep = IsFinalOrlReferencingStep(this.ReferencingMethodInCurrentOperation, step);
            var dialog = CancelableProgressDialog.Show(this, GetString(Resource.String.title_referencing),
                GetString(Resource.String.orl_measurement));

            try
            {
                OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();
                if (oltsDevice == null) return;
                _referencedDevice = oltsDevice;

                // Indexing Engines by _engineIndex throws for an index outside the list, and the
                // catch below turns that into a dialog message.
                OLTSEngine transmitEngine = oltsDevice.Engines[_engineIndex];
                dialog.SetMessage(GetString(Resource.String.expected_time));

                if (step == 1)
                {
                    // Step 1 starts a fresh cache, so results from an earlier run do not leak into
                    // this one.
                    CachedMultiStepReferenceDictionary = new Dictionary<int, OltsReferenceData>();
                }

                // A cancel dismisses the dialog, clears the referencing mode and returns without
                // advancing.
                if (dialog.IsCancelled)
                {
                    dialog.Dismiss();
                    this.ViewModel.ClearReferencingMode(ReferencingMethod.SINGLE_ENGINE_ORL_UPC);
                    return;
                }

                switch (step)
                {
                    case 1:
                        break;
                    case 2:
                        await oltsDevice.RunOrlMaxReferencingStep(this._engineIndex, FiberTypeInCurrentUse, TestDirections.Bidirectional, CachedMultiStepReferenceDictionary, ReferencingMethodInCurrentOperation);
                        break;
                    case 3:
                        await oltsDevice.RunOrlMinReferencingStep(this._engineIndex, FiberTypeInCurrentUse, TestDirections.Bidirectional, CachedMultiStepReferenceDictionary, ReferencingMethodInCurrentOperation);
                        break;
                    case 4:
                        break;
                }

                // A cancel during the measurement is handled the same way, discarding the step.
                if (dialog.IsCancelled)
                {
                    dialog.Dismiss();
                    this.ViewModel.ClearReferencingMode(ReferencingMethod.SINGLE_ENGINE_ORL_UPC);
                    return;
                }

                // The jumpers didnt report results which were in the right area. Warn the user... again.
                if (this.ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_ORL_APC
                    || this.ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_ORL_UPC)
                {
                    // The alert is not awaited, so the code below still runs and a final step
                    // still stores data. "Again" finishes and restarts this activity with the same
                    // Intent, so the flow begins again with the original extras; "no" only closes
                    // the alert.
                    if (CachedMultiStepReferenceDictionary.ContainsKey(this._engineIndex)
                        && !IsOrlRefWithinParameters(CachedMultiStepReferenceDictionary[this._engineIndex]))
                    {
                        dialog.Dismiss();
                        AlertDialog.Builder alertDialog = new AlertDialog.Builder(this);
                        alertDialog.SetTitle(GetString(Resource.String.title_referencing));
                        alertDialog.SetMessage(GetString(Resource.String.orl_results_bad));
                        alertDialog.SetPositiveButton(GetString(Resource.String.referencing_again), delegate (object senderAlert, DialogClickEventArgs EventArgs)
                        {
                            RunOnUiThread(() =>
                            {
                                Finish();
                                StartActivity(Intent);
                            });
                        });
                        alertDialog.SetNegativeButton(GetString(Resource.String.no), delegate (object senderAlert, DialogClickEventArgs EventArgs)
                        {
                        });
                        alertDialog.Show();
                    }
                }

                if (isFinalStep)
                {
                    // Data is stored only if the device filled an entry for _engineIndex, but the
                    // final screen shows either way.
                    if (CachedMultiStepReferenceDictionary.ContainsKey(this._engineIndex))
                    {
                        oltsDevice.SetReferenceData(CachedMultiStepReferenceDictionary[this._engineIndex], this._engineIndex);
                    }
                    ShowFinal();
                    this.ViewModel.ClearReferencingMode(ReferencingMethod.SINGLE_ENGINE_ORL_UPC);
                }
                else
                {
                    ProceedToNextStep(null);
                }

                dialog.Dismiss();
            }
            catch (DeviceNotFoundException dnfe)
            {
                this.LogError(
                    $"[ReferencingActivity::RunUpcOrlReferencingStep] failed to run ORL referencing - step {this._stepMovieAndTextShower.Step}: {dnfe}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_device_message));
                });
            }
            catch (EngineNotInManualMode enmmex)
            {
                this.LogError(
                    $"[ReferencingActivity::RunUpcOrlReferencingStep] failed to run ORL referencing - step {this._stepMovieAndTextShower.Step}: {enmmex}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_device_message));
                });
            }
            catch (Exception exc)
            {
                this.LogError(
                    $"[ReferencingActivity::RunUpcOrlReferencingStep] failed to run ORL referencing - step {this._stepMovieAndTextShower.Step}: {exc}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_device_message));
                });
            }
        }

        /// <summary>
        /// Runs the whole two-jumper reference in one call: main mode, AutoTest on the selected
        /// engine, emulated link, link wait and then the measurement.
        /// </summary>
        private async Task Run2JumperReferencingStep()
        {
            var dialog = CancelableProgressDialog.Show(this, GetString(Resource.String.title_referencing),
                GetString(Resource.String.progressDialog_message));

            try
            {
                OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();
                if (oltsDevice == null) return;
                _referencedDevice = oltsDevice;

                await oltsDevice.EnableMainMode();
                await oltsDevice.SetOltsMode(new Dictionary<int, GeminiModes> { {_engineIndex, GeminiModes.AutoTest} });
                ConnectIfEmulating(this._engineIndex, oltsDevice);
                await oltsDevice.WaitForLink(this._engineIndex);
                dialog.SetMessage(GetString(Resource.String.expected_time));
                if (!dialog.IsCancelled)
                {
                    OltsReferenceData referenceData =
                        await oltsDevice.RunTwoJumperReferencing(this._engineIndex, this.FiberTypeInCurrentUse, _testDirection);
                    // A second cancel check throws away a result that arrived after the user
                    // cancelled.
                    if (!dialog.IsCancelled)
                    {
                        oltsDevice.SetReferenceData(referenceData, this._engineIndex);
                        ShowFinal();
                    }
                }

                DisconnectIfEmulating(this._engineIndex, oltsDevice);
                dialog.Dismiss();
            }
            catch (DeviceNotFoundException dnfe)
            {
                this.LogError($"[ReferencingActivity::Run2JumperReferencingStep] failed to run: {dnfe}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.olts_device_not_found_message));
                });
            }
            catch (InvalidLengthTestException ilte)
            {
                this.LogError($"[ReferencingActivity::Run2JumperReferencingStep] failed to run:D {ilte}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_test_message));
                });
            }
            catch (Exception exc)
            {
                this.LogError($"[ReferencingActivity::Run2JumperReferencingStep] failed to run: {exc}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_device_message));
                });
            }
        }

        /// <summary>
        /// Same flow as the two-jumper run, adding the cal cord length to the measurement.
        /// </summary>
        private async Task Run3JumperReferencingStep()
        {
            var dialog = CancelableProgressDialog.Show(this, GetString(Resource.String.title_referencing),
                GetString(Resource.String.progressDialog_message));

            try
            {
                OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();
                if (oltsDevice == null) return;
                _referencedDevice = oltsDevice;

                await oltsDevice.EnableMainMode();
                await oltsDevice.SetOltsMode(new Dictionary<int, GeminiModes> { { _engineIndex, GeminiModes.AutoTest } });
                ConnectIfEmulating(this._engineIndex, oltsDevice);
                await oltsDevice.WaitForLink(this._engineIndex);
                dialog.SetMessage(GetString(Resource.String.expected_time));
                if (!dialog.IsCancelled)
                {
                    OltsReferenceData referenceData =
                        await oltsDevice.RunThreeJumperReferencing(this._engineIndex, this.FiberTypeInCurrentUse, this._testDirection, this._calCordLength);
                    if (!dialog.IsCancelled)
                    {
                        oltsDevice.SetReferenceData(referenceData, this._engineIndex);
                        ShowFinal();
                    }
                }

                DisconnectIfEmulating(this._engineIndex, oltsDevice);
                dialog.Dismiss();
            }
            catch (DeviceNotFoundException dnfe)
            {
                this.LogError($"[ReferencingActivity::Run3JumperReferencingStep] failed to run: {dnfe}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.olts_device_not_found_message));
                });
            }
            catch (InvalidLengthTestException ilte)
            {
                this.LogError($"[ReferencingActivity::Run3JumperReferencingStep] failed to run:D {ilte}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_test_message));
                });
            }
            catch (Exception exc)
            {
                this.LogError($"[ReferencingActivity::Run3JumperReferencingStep] failed to run: {exc}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_device_message));
                });
            }
        }

        /// <summary>
        /// Runs the MPO three-jumper reference in one call. The dialog's cancel callback cancels
        /// the test on the current MPO device, and the null-conditional makes it do nothing before
        /// the device is known.
        /// </summary>
        private async Task Run3JumperReferencingMPOStep()
        {
            var dialog = CancelableProgressDialog.Show(this, GetString(Resource.String.title_referencing),
                GetString(Resource.String.progressDialog_message), (a, b) => { this._mpoDevice?.CancelTest(); });

            try
            {
                this._mpoDevice = await this.ViewModel.GetMpoDevice();

                // With no MPO device, the progress dialog is replaced by an error alert.
                if (_mpoDevice == null)
                {
                    RunOnUiThread(() =>
                    {
                        dialog.Dismiss();
                        ShowError(GetString(Resource.String.no_rogue_mpo_title)
                            , GetString(Resource.String.no_rogue_mpo_message));
                    });

                    return;
                }
                _referencedDevice = this._mpoDevice;

                await _mpoDevice.EnableMainMode();
                Dictionary<int, GeminiModes> oltsMode = new Dictionary<int, GeminiModes>{{_engineIndex, GeminiModes.AutoTest}};
                // One delay per mode entry; with one engine, Repeat(1000, 1) gives [1000].
                List<int> oltsLinkDelays = Enumerable.Repeat(OLTS_DEFAULT_LINK_DELAY, oltsMode.Count).ToList();
                await this._mpoDevice.SetOltsMode(oltsMode, oltsLinkDelays);
                dialog.SetMessage(this.GetString(Resource.String.expected_time));
                // The screen is kept on while the dialog is up during the measurement.
                dialog.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                OltsReferenceData referenceData =
                    await this._mpoDevice.RunSingleStepReferencing(ReferencingMethod.THREE_JUMPER_MPO,
                        this._engineIndex, this._polarity.FoundationPolarity, this.FiberTypeInCurrentUse,
                        TestDirections.Bidirectional, this._calCordLength);
                // A null result is neither stored nor shown as final; the dialog is still
                // dismissed.
                if (referenceData != null)
                {
                    this._mpoDevice.SetReferenceData(referenceData, this._engineIndex);
                    this.ShowFinal();
                }

                dialog.Dismiss();
            }
            catch (DeviceNotFoundException dnfe)
            {
                this.LogError($"ReferencingActivity.Run3JumperReferencingMPOStep failed to run: {dnfe}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.olts_device_not_found_message));
                });
            }
            catch (InvalidLengthTestException ilte)
            {
                this.LogError($"[ReferencingActivity::Run3JumperReferencingMPOStep] failed to run:D {ilte}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_test_message));
                });
            }
            catch (Exception exc)
            {
                this.LogError($"ReferencingActivity.Run3JumperReferencingMPOStep failed to run: {exc}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_device_message));
                });
            }
        }

        /// <summary>
        /// Same flow as the MPO three-jumper run, but the caller's method (DCQ, DMM or DSM
        /// one-jumper) is passed to the device.
        /// </summary>
        private async Task Run1JumperReferencingMPOStep(ReferencingMethod referencingMethod)
        {
            var dialog = CancelableProgressDialog.Show(this, GetString(Resource.String.title_referencing),
                GetString(Resource.String.progressDialog_message), (a, b) => { this._mpoDevice?.CancelTest(); });

            try
            {
                this._mpoDevice = await this.ViewModel.GetMpoDevice();

                if (_mpoDevice == null)
                {
                    RunOnUiThread(() =>
                    {
                        dialog.Dismiss();
                        ShowError(GetString(Resource.String.no_rogue_mpo_title)
                            , GetString(Resource.String.no_rogue_mpo_message));
                    });

                    return;
                }
                _referencedDevice = this._mpoDevice;

                await _mpoDevice.EnableMainMode();
                Dictionary<int, GeminiModes> oltsMode = new Dictionary<int, GeminiModes> { { _engineIndex, GeminiModes.AutoTest } };
                List<int> oltsLinkDelays = Enumerable.Repeat(OLTS_DEFAULT_LINK_DELAY, oltsMode.Count).ToList();
                await this._mpoDevice.SetOltsMode(oltsMode, oltsLinkDelays);
                dialog.SetMessage(this.GetString(Resource.String.expected_time));
                dialog.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                OltsReferenceData referenceData =
                    await this._mpoDevice.RunSingleStepReferencing(referencingMethod,
                        this._engineIndex, this._polarity.FoundationPolarity, this.FiberTypeInCurrentUse,
                        TestDirections.Bidirectional, this._calCordLength);
                if (referenceData != null)
                {
                    this._mpoDevice.SetReferenceData(referenceData, this._engineIndex);
                    this.ShowFinal();
                }

                dialog.Dismiss();
            }
            catch (DeviceNotFoundException dnfe)
            {
                this.LogError($"ReferencingActivity.Run3JumperReferencingMPOStep failed to run: {dnfe}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.olts_device_not_found_message));
                });
            }
            catch (InvalidLengthTestException ilte)
            {
                this.LogError($"[ReferencingActivity::Run3JumperReferencingMPOStep] failed to run:D {ilte}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_test_message));
                });
            }
            catch (Exception exc)
            {
                this.LogError($"ReferencingActivity.Run3JumperReferencingMPOStep failed to run: {exc}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_device_message));
                });
            }
        }

        /// <summary>
        /// Runs self referencing in one call on the centre engine chosen below, applies the length
        /// offset and stores the result under _engineIndex.
        /// </summary>
        private async Task RunSelfReferencingStep()
        {
            var dialog = CancelableProgressDialog.Show(this, GetString(Resource.String.title_referencing),
                GetString(Resource.String.progressDialog_message));

            try
            {
                OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();
                if (oltsDevice == null) return;
                _referencedDevice = oltsDevice;

                await oltsDevice.EnableMainMode();
                // The loss test runs on the centre engine: LeftCenter when the chosen engine is
                // Left, otherwise RightCenter, but the result is stored under _engineIndex.
                var centerEngine = GetEnginePort(_engineIndex) == Olts.PhysicalPorts.Left ? GetEngineIndex(Olts.PhysicalPorts.LeftCenter) : GetEngineIndex(Olts.PhysicalPorts.RightCenter);
                await oltsDevice.SetOltsMode(new Dictionary<int, GeminiModes> { { centerEngine, GeminiModes.AutoTest } });
                // The emulated link change targets _engineIndex, while the link wait and the
                // measurement use the centre engine.
                ConnectIfEmulating(this._engineIndex, oltsDevice);
                await oltsDevice.WaitForLink(centerEngine);
                dialog.SetMessage(GetString(Resource.String.expected_time));
                if (!dialog.IsCancelled)
                {
                    OltsReferenceData referenceData =
                        await oltsDevice.RunSelfReferencingAsync(centerEngine, this.FiberTypeInCurrentUse,
                            this._testDirection);
                    if (!dialog.IsCancelled)
                    {
                        // A null Length skips the offset, and the loss data is stored unchanged.
                        if (referenceData.Length != null)
                        {
                            foreach (LengthTestData lengthTestData in referenceData.Length.Values)
                            {
                                // Each stored length grows by SELF_REFERENCE_LENGTH_OFFSET before
                                // saving, for example a measured 2.0 becomes 22.0.
                                lengthTestData.Length += SELF_REFERENCE_LENGTH_OFFSET;
                            }
                        }

                        oltsDevice.SetReferenceData(referenceData, this._engineIndex);
                        ShowFinal();
                    }
                }

                DisconnectIfEmulating(this._engineIndex, oltsDevice);
                dialog.Dismiss();
            }
            catch (DeviceNotFoundException dnfe)
            {
                this.LogError($"[ReferencingActivity::RunSelfReferencingStep] failed to run: {dnfe}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.olts_device_not_found_message));
                });
            }
            catch (InvalidLengthTestException ilte)
            {
                this.LogError($"[ReferencingActivity::RunSelfReferencingStep] failed to run:D {ilte}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_test_message));
                });
            }
            catch (Exception exc)
            {
                this.LogError($"[ReferencingActivity::RunSelfReferencingStep] failed to run: {exc}");
                RunOnUiThread(() =>
                {
                    dialog.SetMessage(GetString(Resource.String.no_olts_device_message));
                });
            }
        }

        /// <summary>
        /// Fails if any max ORL reference is below the max threshold or any min reference is above
        /// the min threshold; both must pass for every entry.
        /// </summary>
        private static bool IsOrlRefWithinParameters(OltsReferenceData oltsReferenceData)
        {
            if (oltsReferenceData.MaxOrlLoss == null || oltsReferenceData.MinOrlLoss == null) return true; // If we dont have data we cannot know, assume its ok
            foreach (ORLTestData maxOrlData in oltsReferenceData.GetMaxORLLosses())
            {
                if (maxOrlData.MaxOrlReference < Miscellaneous.ORLREFMAXTHRESHOLDVALUE)
                    return false;
            }
            foreach (ORLTestData minOrlData in oltsReferenceData.GetMinORLLosses())
            {
                if (minOrlData.MinOrlReference > Miscellaneous.ORLREFMINTHRESHOLDVALUE)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Errors go to the view model's logger rather than the one this activity holds.
        /// </summary>
        private void LogError(string msg)
        {
            this.ViewModel.LogError(msg);
        }

        /// <summary>
        /// Only the self-reference index and the two ORL indices have dcq video variants; any other
        /// index gets no suffix.
        /// </summary>
        private static bool HasDCQVideos(int referencingMethodIndex)
        {
            return (referencingMethodIndex == ReferencingMethod.VideoNumberDictionary[ReferencingMethod.SELF_REFERENCE]
                    || IsOrlReferencing(referencingMethodIndex));
        }

        /// <summary>
        /// Compares the index with the video numbers of both ORL methods, so any method that shares
        /// one of those numbers also counts as ORL.
        /// </summary>
        private static bool IsOrlReferencing(int referencingMethodIndex)
        {
            return referencingMethodIndex == ReferencingMethod.VideoNumberDictionary[ReferencingMethod.SINGLE_ENGINE_ORL_APC]
                   || referencingMethodIndex == ReferencingMethod.VideoNumberDictionary[ReferencingMethod.SINGLE_ENGINE_ORL_UPC];
        }
    }
}
