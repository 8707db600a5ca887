// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts a Forms
// Application. LoadApplication keeps the Application (Application.Current) and its MainPage; the activity's
// lifecycle runs the Application's OnStart, OnSleep and OnResume; the back key pops the Forms navigation.
// Nothing is drawn: the host shows and drives the pages (AndroidHost's FormsScreen).
using System.Linq;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private bool _started;

        /// <summary>The layouts of the tab bar and the toolbar, set before OnCreate.</summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The Application this activity shows.</summary>
        public Xamarin.Forms.Application FormsApplication { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            Xamarin.Forms.Application.Current = application;
            FormsApplication = application;
            if (_started)
                application.SendStart();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (FormsApplication != null && !_started)
                FormsApplication.SendStart();
            _started = true;
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            FormsApplication?.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            FormsApplication?.SendSleep();
        }

        /// <summary>Pops the top modal page, else the current navigation page's top page; else the activity finishes.</summary>
        public override void OnBackPressed()
        {
            Page main = FormsApplication?.MainPage;
            if (main != null && main.Navigation.ModalStack.Count > 0)
            {
                main.Navigation.PopModalAsync();
                return;
            }
            NavigationPage navigation = CurrentNavigationPage(main);
            if (navigation != null && navigation.Navigation.NavigationStack.Count > 1)
            {
                navigation.PopAsync();
                return;
            }
            if (main is MasterDetailPage shell && shell.IsPresented)
            {
                shell.IsPresented = false;
                return;
            }
            base.OnBackPressed();
        }

        private static NavigationPage CurrentNavigationPage(Page page)
        {
            while (page != null)
            {
                if (page is NavigationPage navigation)
                    return navigation;
                if (page is MasterDetailPage shell)
                    page = shell.Detail;
                else if (page is TabbedPage tabs)
                    page = tabs.CurrentPage;
                else
                    return null;
            }
            return null;
        }
    }
}
