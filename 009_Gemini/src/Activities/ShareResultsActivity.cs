/*
 * Drives the share results screen through ShareResultsViewModel. The spinner lists the view
 * model's project names, and choosing one sets SelectedProject; the share and help buttons pass
 * this activity to the view model's report and help actions. Each resume points the progress
 * dialog service at this screen, attaches bindings and handlers and then activates the view model;
 * pause deactivates the view model before detaching them. The bindings copy changes into the
 * spinner's adapter, the progress bar and toasts.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Helpers;
using Gemini.ViewModels;

namespace Gemini.Activities
{
    /// <summary>
    /// Exports the results of one project, or of all of them, as .atd reports and shares the file;
    /// help explains the export.
    /// </summary>
    [Activity(Label = "Share Results", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ShareResultsActivity : BaseFragmentActivity
    {
        private Spinner _projects;
        private Button _shareButton;
        private Button _helpButton;
        private ProgressBar _progress;
        /// <summary>
        /// Filled by SetBindings on each resume and detached on each pause.
        /// </summary>
        private List<Binding> _bindings;

        public ShareResultsViewModel ViewModel { get; private set; }

        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            ViewModel = ServiceLocator.Current.GetInstance<ShareResultsViewModel>();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_share_results);
            _titleText.Text = Resources.GetString(Resource.String.nav_drawer_results);

            _projects = FindViewById<Spinner>(Resource.Id.share_results_projects);
            _shareButton = FindViewById<Button>(Resource.Id.share_results_share_button);
            _helpButton = FindViewById<Button>(Resource.Id.share_results_help_button);
            _progress = FindViewById<ProgressBar>(Resource.Id.share_results_progress);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The export shows its progress over this screen.
            ServiceLocator.Current.GetInstance<Services.IProgressDialogService>().SetContext(this);
            SetBindings();
            _projects.ItemSelected += OnProjectSelected;
            _shareButton.Click += OnShareClicked;
            _helpButton.Click += OnHelpClicked;
            // Activated last, so the project list and loading flag it publishes already find the
            // bindings and handlers attached.
            ViewModel.OnActivated();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.OnDeActivated();
            _projects.ItemSelected -= OnProjectSelected;
            _shareButton.Click -= OnShareClicked;
            _helpButton.Click -= OnHelpClicked;
            _bindings.ForEach(binding => binding.Detach());
        }

        /// <summary>
        /// The view model changes its values on worker threads, so the views are updated on the UI
        /// thread.
        /// </summary>
        void SetBindings()
        {
            _bindings = new List<Binding>
            {
                this.SetBinding(() => ViewModel.Projects).WhenSourceChanges(() =>
                {
                    // Read on the notifying thread and captured, so the UI thread shows the value
                    // that raised this change.
                    var projects = ViewModel.Projects;
                    // A new adapter is built over the list each time, so spinner positions equal
                    // indices into ViewModel.Projects, which OnProjectSelected relies on.
                    RunOnUiThread(() => _projects.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, projects));
                }),
                this.SetBinding(() => ViewModel.Loading).WhenSourceChanges(() =>
                {
                    var loading = ViewModel.Loading;
                    RunOnUiThread(() => _progress.Visibility = loading ? ViewStates.Visible : ViewStates.Gone);
                }),
                this.SetBinding(() => ViewModel.Toast).WhenSourceChanges(() =>
                {
                    var message = ViewModel.Toast;
                    // A null or empty message is ignored, so clearing Toast shows nothing.
                    if (!string.IsNullOrEmpty(message))
                    {
                        RunOnUiThread(() => Toast.MakeText(this, message, ToastLength.Long).Show());
                    }
                })
            };
        }

        void OnProjectSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The position indexes the view model's list directly; position 0 selects the first
            // project name.
            ViewModel.SelectedProject = ViewModel.Projects[e.Position];
        }

        void OnShareClicked(object sender, EventArgs e)
        {
            ViewModel.GenerateReport(this);
        }

        void OnHelpClicked(object sender, EventArgs e)
        {
            ViewModel.HelpClickedCommand.Execute(this);
        }
    }
}
