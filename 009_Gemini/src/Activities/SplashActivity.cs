using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using CommonServiceLocator;
using Gemini.ViewModels;

namespace Gemini.Activities
{
    /// <summary>
    /// The launcher. It shows the app's version while the full startup runs (the application
    /// leaves that to this screen), then opens Home and closes itself.
    /// </summary>
    [Activity(Label = "Gemini", MainLauncher = true, Theme = "@style/Gemini", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : Activity
    {
        private TextView _versionText;

        public SplashViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _versionText = new TextView(this);
            SetContentView(_versionText);

            ViewModel = ServiceLocator.Current.GetInstance<SplashViewModel>();
            ViewModel.FinishedProcessEvent += OnFinishedProcess;
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.Init();
        }

        protected override void OnDestroy()
        {
            ViewModel.FinishedProcessEvent -= OnFinishedProcess;
            base.OnDestroy();
        }

        /// <summary>
        /// The startup is posted, so the version is on screen while it runs. The limits are seeded
        /// once the startup has filled the repositories.
        /// </summary>
        private void OnFinishedProcess(object sender, System.EventArgs e)
        {
            _versionText.Text = ViewModel.Version;

            new Handler(Looper.MainLooper).Post(() =>
            {
                new Bootstrapper().Run();
                var application = GeminiApplication.Instance;

                StartActivity(typeof(HomeActivity));
                Finish();
            });
        }
    }
}
