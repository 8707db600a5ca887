/*
 * Wires the manual mode screen to its view model and to the shared subview navigation service.
 * OnCreate binds each button's click to a view model command and registers every function's
 * fragment, plus one activity type, with the navigation service under a tag. Each resume makes
 * this activity the navigation's master view and the marshal's UI thread target, binds each
 * button's enabled state to the view model, and only then resumes the view model; pause undoes
 * this in reverse. TransitionToView, the IMasterView callback, is where a registered tag's view is
 * finally shown, either swapped into one container or launched as its own activity.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Helpers;
using Gemini.Fragments.Test;
using Gemini.ManualMode;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Test;
using Gemini.ViewModels;

namespace Gemini.Activities
{
    /// <summary>
    /// Manual mode: buttons choose the light source, power meter, loss test, return loss or
    /// endface inspection, and this screen, the master view of the manual mode navigation, shows
    /// the chosen function's fragment. A screen named by its activity type is started instead.
    /// </summary>
    [Activity(Label = "Manual Mode", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ManualModeActivity : BaseFragmentActivity, IMasterView
    {
        /// <summary>
        /// Event name that MVVM Light's SetCommand hooks on each button, so a tap executes the
        /// matching view model command.
        /// </summary>
        private const string MVVM_LITE_CLICK_COMMAND = "Click";

        private Button _olsButton;
        private Button _opmButton;
        private Button _oltsButton;
        private Button _orlButton;
        private Button _inspectButton;
        /// <summary>
        /// Created on every resume and detached on every pause; null until the first OnResume.
        /// </summary>
        private List<Binding> _bindings;
        private ISubviewNavigationService _navigation;
        private IMarshalService _marshalService;

        public ManualModeViewModel ViewModel { get; private set; }

        /// <summary>
        /// ViewModel must be set before OnCreate binds the buttons' commands to it.
        /// </summary>
        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            ViewModel = ServiceLocator.Current.GetInstance<ManualModeViewModel>();
            _navigation = ServiceLocator.Current.GetInstance<ISubviewNavigationService>();
            _marshalService = ServiceLocator.Current.GetInstance<IMarshalService>();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be set before the FindViewById calls below, which would otherwise
            // return null.
            SetContentView(Resource.Layout.activity_manual_mode);
            _titleText.Text = Resources.GetString(Resource.String.Menu_ManualTest);

            _olsButton = FindViewById<Button>(Resource.Id.manual_mode_ols_button);
            _opmButton = FindViewById<Button>(Resource.Id.manual_mode_opm_button);
            _oltsButton = FindViewById<Button>(Resource.Id.manual_mode_olts_button);
            _orlButton = FindViewById<Button>(Resource.Id.manual_mode_orl_button);
            _inspectButton = FindViewById<Button>(Resource.Id.manual_mode_inspect_button);

            _olsButton.SetCommand(MVVM_LITE_CLICK_COMMAND, ViewModel.OlsClicked);
            _opmButton.SetCommand(MVVM_LITE_CLICK_COMMAND, ViewModel.OpmClicked);
            _oltsButton.SetCommand(MVVM_LITE_CLICK_COMMAND, ViewModel.OltsClicked);
            _orlButton.SetCommand(MVVM_LITE_CLICK_COMMAND, ViewModel.OrlClicked);
            _inspectButton.SetCommand(MVVM_LITE_CLICK_COMMAND, ViewModel.InspectClicked);

            // Fragments are resolved once here and reused each time their tag is shown; the ORL
            // reference tag is registered as an activity Type, which TransitionToView starts
            // rather than embeds.
            _navigation.AddView(ManualModeViews.OLS_VIEW, ServiceLocator.Current.GetInstance<ManualOlsFragment>());
            _navigation.AddView(ManualModeViews.OPM_VIEW, ServiceLocator.Current.GetInstance<ManualOpmFragment>());
            _navigation.AddView(ManualModeViews.OLTS_VIEW, ServiceLocator.Current.GetInstance<ManualOltsTestFragment>());
            _navigation.AddView(ManualModeViews.ORL_VIEW, ServiceLocator.Current.GetInstance<ManualOrlFragment>());
            _navigation.AddView(ManualModeViews.INSPECTION_VIEW, ServiceLocator.Current.GetInstance<ManualEndfaceInspectionTestFragment>());
            _navigation.AddView(ManualModeViews.ORL_REFERENCE_VIEW, typeof(ReferencingActivity));
        }

        /// <summary>
        /// The view model reopens the function chosen last, so this screen must be the master
        /// view and the UI thread marshal first.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            _navigation.SetMasterView(this);
            _marshalService.SetThreadMarshal(this);

            // Bindings are rebuilt on each resume because OnPause detaches them; each keeps a
            // button's Enabled in step with the matching view model flag.
            _bindings = new List<Binding>
            {
                this.SetBinding(() => ViewModel.OlsButtonEnabled, () => _olsButton.Enabled),
                this.SetBinding(() => ViewModel.OpmButtonEnabled, () => _opmButton.Enabled),
                this.SetBinding(() => ViewModel.OltsButtonEnabled, () => _oltsButton.Enabled),
                this.SetBinding(() => ViewModel.OrlButtonEnabled, () => _orlButton.Enabled),
                this.SetBinding(() => ViewModel.InspectButtonEnabled, () => _inspectButton.Enabled)
            };

            ViewModel.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // The view model pauses while the bindings are still attached, so any flag it changes
            // while pausing still reaches the buttons.
            ViewModel.OnPause();
            _bindings.ForEach(binding => binding.Detach());
        }

        public void TransitionToView(string tag, object view)
        {
            // The navigation call may arrive on a worker thread, so the switch is posted to the UI
            // thread.
            RunOnUiThread(() =>
            {
                // A Type value means an activity to launch; any other value must be a support
                // fragment, or the cast below throws.
                var activityType = view as Type;
                if (activityType != null)
                {
                    StartActivity(activityType);
                }
                else
                {
                    // Replace removes whatever fragment is in the container and tags the new one;
                    // nothing is added to the back stack, so Back leaves the screen rather than
                    // returning to the previous function.
                    SupportFragmentManager.BeginTransaction().Replace(Resource.Id.manual_mode_container, (Android.Support.V4.App.Fragment)view, tag).Commit();
                }
            });
        }
    }
}
