/*
 * Records EFI inspect results for one fiber at a time in the current fiber group. When the base
 * class reports a matched image pair, the measurement is stored on the main or remote side of that
 * fiber's result, depending on which end toggle is checked. It is then saved and cascaded through
 * the project manager. The fiber is moved with increment and decrement controls and always kept
 * within the group's range. The two end toggles act as a pair in which exactly one is meant to be
 * checked. A toast warns when the received rule differs from the one in the test setup.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.Models;
using Result = Gemini.Models.Result;
using Gemini.Utilities;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Views;
using Gemini.Views.TestResult;
using Gemini.Shared.Messages;
using LANLADOR.Foundation.Common;
using Constants = Gemini.Models.Constants;

namespace Gemini.Fragments.Test
{
    public class InspectTestFragment : BaseInspectTestFragment, IFiberGroupContainer
    {
        private ToggleButton _end1Button;
        private ToggleButton _end2Button;
        private TestControlsView _testControls;
        private EfiTestResultCardView _resultCard;
        
        // injected 
        private IAudioService _audioService;
        private IProjectManager _projectManager;
        private IResultRepository _resultRepository;
        
        /// <summary>
        /// Index of the fiber shown and written to; only SetCurrentFiber assigns it, after
        /// clamping.
        /// </summary>
        private long _fiber;

        private FiberGroup _fiberGroup;
        private TestSetup _testSetup;
        private Result _fiberResult;

        private TestActivity TestActivity
        {
            // Null when the fragment is not attached to a TestActivity.
            get { return Activity as TestActivity; }
        }

        protected internal override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();

            _projectManager = GetService<IProjectManager>();
            _resultRepository = GetService<IResultRepository>();
            _audioService = GetService<IAudioService>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.InspectView, container,false);

            _resultCard = view.FindViewById<EfiTestResultCardView>(Resource.Id.resultCard);
            _testControls = view.FindViewById<TestControlsView>(Resource.Id.testControls);

            _end1Button = view.FindViewById<ToggleButton>(Resource.Id.Inspect_ToggleButtonEnd1);
            _end2Button = view.FindViewById<ToggleButton>(Resource.Id.Inspect_ToggleButtonEnd2);

            // End 1 is checked here, before any handler is attached in OnResume, so this does not
            // trigger a redraw.
            _testControls.NotTesting(true);

            _end1Button.Checked = true;

            // Registers with the activity so it can call SetFiberGroup when the group changes.
            TestActivity.AddFiberGroupContainer(this);

            _testControls.HideRun();
            
            return view;
        }


        /// <summary>
        /// Attached in OnResume and detached in OnPause, so toggles and fiber controls have no
        /// effect while paused.
        /// </summary>
        void SetEventHandlers()
        {
            _testControls.FiberIncremented += OnFiberIncremented;
            _testControls.FiberDecremented += OnFiberDecremented;

            _end1Button.CheckedChange += OnEnd1Button_CheckedChange;
            _end2Button.CheckedChange += OnEnd2Button_CheckedChange;
        }

        void UnSetEventHandlers()
        {
            _testControls.FiberIncremented -= OnFiberIncremented;
            _testControls.FiberDecremented -= OnFiberDecremented;

            _end1Button.CheckedChange -= OnEnd1Button_CheckedChange;
            _end2Button.CheckedChange -= OnEnd2Button_CheckedChange;
        }

        /// <summary>
        /// Needs _testControls and the end buttons from OnCreateView; any exception is only logged.
        /// </summary>
        public void SetFiberGroup(FiberGroup fiberGroup)
        {
            try
            {
                TestActivity activity = this.Activity as TestActivity;

                // Keeps the current fiber only when the group Uid is unchanged; a first call or a
                // different group starts at the activity's InitialFiber.
                long fiber = _fiberGroup == null || fiberGroup.Uid != _fiberGroup.Uid ? activity.InitialFiber : _fiber;

                _fiberGroup = fiberGroup;
                _testSetup = fiberGroup.GetTestSetup(Constants.TestType.EFI);

                SetCurrentFiber(fiber);

                // Button labels are set on the UI thread because this method may be called from
                // another thread.
                Activity.RunOnUiThread(() =>
                {
                    _end1Button.Text = _fiberGroup.End1Name;
                    _end1Button.TextOn = _fiberGroup.End1Name;
                    _end1Button.TextOff = _fiberGroup.End1Name;

                    _end2Button.Text = _fiberGroup.End2Name;
                    _end2Button.TextOn = _fiberGroup.End2Name;
                    _end2Button.TextOff = _fiberGroup.End2Name;
                });
                

            }
            catch (Exception e)
            {
                if (e != null)
                    Android.Util.Log.Info("RogueApp", String.Format("InspectTestFragment.SetFiberGroup Trapped exception  {0} ", e));
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            UnSetEventHandlers();
        }

        public override void OnResume()
        {
            base.OnResume();
            SetEventHandlers();
        }

        /// <summary>
        /// Requires _fiberGroup from SetFiberGroup; the card is redrawn for the checked end.
        /// </summary>
        public void SetCurrentFiber(long fiber)
        {
            _fiber = _fiberGroup.ClampFiberToRange(fiber);
            _fiberResult = GetOrCreateResult(_fiber);

            _resultCard.Show(_testSetup, _fiberResult, _end1Button.Checked);
        }

        /// <summary>
        /// Stores a new measurement for the current fiber on the checked end, replacing any earlier
        /// one on that side.
        /// </summary>
        protected override void EfiResultReceived(string mainImageFile, string overlayImageFile, Constants.EfiStandard rule, char passOrFail)
        {
            Result result = GetOrCreateResult(_fiber);

            EfiMeasurement measurement = new EfiMeasurement(mainImageFile,overlayImageFile,passOrFail, rule.Id);
            
            if (_end1Button.Checked)
            {
                result.Data.MainEfiMeasurement = measurement;
            }
            else
            {
                result.Data.RemoteEfiMeasurement = measurement;
            }

            // Plays the success sound unless the measurement reports a failure.
            _audioService.PlaySuccessOrFail(!measurement.HasFailed());
            _resultCard.Show(_testSetup, result, _end1Button.Checked);

            // The result is saved before changes are cascaded to the fiber group.
            _resultRepository.Save(result, true);

            _projectManager.SaveAndCascadeResultChanges(_fiberGroup, false);

            // The result is still stored when the rule differs; the user only gets a warning.
            if (_testSetup != null && _testSetup.EfiRule != rule)
            {
                Activity.RunOnUiThread(() => Toast.MakeText(Activity, Resources.GetString(Resource.String.MessageDifEfiRule), ToastLength.Long).Show() );                
            }

        }


        Result GetOrCreateResult(long fiber)
        {
            // Looks up the result for this group and fiber, creating one if none exists.
            return _resultRepository.FindByFiberGroupAndFiberOrCreate(_fiberGroup, fiber);
        }

        void InitEmulatorUI(View view)
        {
            view.FindViewById(Resource.Id.Inspect_TableEmulate).Visibility = !GeminiEnvironment.EmulationMode ? ViewStates.Gone : ViewStates.Visible;


            view.FindViewById<Button>(Resource.Id.Inspect_ButtonPass).Click += (object a, EventArgs b) =>
            {
                JasperEmulator.Pass(Activity);
            };

            view.FindViewById<Button>(Resource.Id.Inspect_ButtonFail).Click += (object a, EventArgs b) =>
            {
                JasperEmulator.Fail(Activity);
            };

            view.FindViewById<Button>(Resource.Id.Inspect_ButtonNone).Click += (object a, EventArgs b) =>
            {
                JasperEmulator.None(Activity);
            };
        }

        void OnFiberIncremented()
        {
            // The clamp in SetCurrentFiber keeps the index in range; for example, incrementing
            // past the last fiber leaves the index at the last one.
            SetCurrentFiber(_fiber + 1);
        }

        void OnFiberDecremented()
        {
            SetCurrentFiber(_fiber - 1);
        }

        /// <summary>
        /// Forces End 2 to the opposite state and redraws the card for the newly selected end.
        /// </summary>
        void OnEnd1Button_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            _end2Button.Checked = !_end1Button.Checked;

            SetCurrentFiber(_fiber);
        }

        /// <summary>
        /// Forces End 1 to the opposite state, and that change fires the End 1 handler, which
        /// redraws the card.
        /// </summary>
        void OnEnd2Button_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            _end1Button.Checked = !_end2Button.Checked;
        }

    }
}
