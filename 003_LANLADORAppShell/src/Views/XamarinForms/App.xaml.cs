using Xamarin.Forms;

using LANLADOR.AppShell.Views.XamarinForms.Pages;


namespace LANLADOR.AppShell.Views.XamarinForms
{
	public partial class App : Application
	{
		public App()
		{
			// Runs first so the App.xaml styles and converters exist before pages look them up by
			// key.
			InitializeComponent();

            // Side menu stays beside the detail page in portrait too.
            MainPage = new AppShell2MasterDetail
            {
                MasterBehavior = MasterBehavior.SplitOnPortrait
            };
		}

		protected override void OnStart()
		{
            // Handle when your app starts
		}

		protected override void OnSleep() 
		{
			// Handle when your app sleeps
		}

		protected override void OnResume() {
			// Handle when your app resumes
		}
	}
}
