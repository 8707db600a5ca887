using System;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Services;
using Gemini.ViewModels;

namespace Gemini.Activities
{
    /// <summary>
    /// Offers the user guide and the quick reference. A tapped manual is fetched (downloaded when
    /// online, else taken from the bundled copy) and opened in an app that can show it.
    /// </summary>
    [Activity(Label = "Help", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class HelpActivity : BaseFragmentActivity
    {
        private Button _userGuideButton;
        private Button _quickReferenceButton;

        public HelpViewModel ViewModel { get; private set; }

        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            ViewModel = ServiceLocator.Current.GetInstance<HelpViewModel>();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_help);
            _titleText.Text = Resources.GetString(Resource.String.nav_drawer_help);

            _userGuideButton = FindViewById<Button>(Resource.Id.help_user_guide_button);
            _quickReferenceButton = FindViewById<Button>(Resource.Id.help_quick_reference_button);
        }

        protected override void OnResume()
        {
            base.OnResume();
            _userGuideButton.Click += OnUserGuideClicked;
            _quickReferenceButton.Click += OnQuickReferenceClicked;
            ViewModel.TurboUserGuideDownloadable.PropertyChanged += OnDownloadableChanged;
            ViewModel.RogueQuickRefDownloadable.PropertyChanged += OnDownloadableChanged;
        }

        protected override void OnPause()
        {
            base.OnPause();
            _userGuideButton.Click -= OnUserGuideClicked;
            _quickReferenceButton.Click -= OnQuickReferenceClicked;
            ViewModel.TurboUserGuideDownloadable.PropertyChanged -= OnDownloadableChanged;
            ViewModel.RogueQuickRefDownloadable.PropertyChanged -= OnDownloadableChanged;
        }

        void OnUserGuideClicked(object sender, EventArgs e)
        {
            LoadHelpFile(ViewModel.TurboUserGuideDownloadable);
        }

        void OnQuickReferenceClicked(object sender, EventArgs e)
        {
            LoadHelpFile(ViewModel.RogueQuickRefDownloadable);
        }

        /// <summary>
        /// The outcome is cleared first, so each tap reports its own load.
        /// </summary>
        void LoadHelpFile(DownloadableFileViewModel downloadable)
        {
            downloadable.FileLoadSucceeded = null;
            ViewModel.LoadHelpFile(downloadable);
        }

        /// <summary>
        /// A download ends off the UI thread.
        /// </summary>
        void OnDownloadableChanged(object sender, PropertyChangedEventArgs e)
        {
            var downloadable = (DownloadableFileViewModel)sender;
            if (e.PropertyName != nameof(DownloadableFileViewModel.FileLoadSucceeded) || downloadable.FileLoadSucceeded == null)
            {
                return;
            }

            RunOnUiThread(() =>
            {
                if (downloadable.FileLoadSucceeded == true)
                {
                    var uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, PackageName + ".provider", new Java.IO.File(downloadable.FullFilePathLocal));
                    var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                    intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    StartActivity(intent);
                }
                else
                {
                    Toast.MakeText(this, downloadable.FileNameLocal, ToastLength.Long).Show();
                }
            });
        }
    }
}
