// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts a Forms
// Application. LoadApplication keeps the Application (Application.Current) and its MainPage; the activity's
// lifecycle runs the Application's OnStart, OnSleep and OnResume; the back key pops the Forms navigation.
// As the platform does when it shows a page, the page the user sees (CurrentPage) gets its Appearing and the
// one it replaces its Disappearing. Nothing is drawn: the host shows and drives the pages (AndroidHost's FormsScreen).
using System.Linq;
using System.Threading;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private bool _started;
        private Page _shown;
        private Timer _watch;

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
            ShowCurrentPage();
            _watch = _watch ?? new Timer(_ => RunOnUiThread(ShowCurrentPage), null, 100, 100);
        }

        /// <summary>The page the user sees: the top modal page, else the main page, down through its detail, navigation and tab pages.</summary>
        public Page CurrentPage
        {
            get { return Shown(true); }
        }

        /// <summary>The shown page; an open drawer (a master page shown over its detail) counts only when asked.</summary>
        private Page Shown(bool withDrawer)
        {
            {
                Page main = FormsApplication?.MainPage;
                if (main == null)
                    return null;
                Page page = main.Navigation.ModalStack.LastOrDefault() ?? main;
                while (true)
                {
                    if (page is MasterDetailPage shell)
                        page = shell.IsPresented && withDrawer ? shell.Master : shell.Detail;
                    else if (page is NavigationPage navigation)
                        page = navigation.CurrentPage;
                    else if (page is TabbedPage tabs)
                        page = tabs.CurrentPage;
                    else
                        return page;
                }
            }
        }

        /// <summary>Sends Appearing to the page now shown, and Disappearing to the one shown before, when they differ.</summary>
        public void ShowCurrentPage()
        {
            if (IsDestroyed)
                return;
            Page page = Shown(false);
            if (page == _shown)
                return;
            _shown?.SendDisappearing();
            _shown = page;
            page?.SendAppearing();
        }

        protected override void OnDestroy()
        {
            _watch?.Dispose();
            base.OnDestroy();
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
