// Stands in for the support library's Android.Support.V4.App.ActionBarDrawerToggle: the action bar's home button
// opens and closes the drawer.
using Android.App;
using Android.Content.Res;
using Android.Support.V4.Widget;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        private readonly Android.App.Activity _activity;
        private readonly DrawerLayout _drawerLayout;

        /// <summary>
        /// This stub ignores the image and description ids, and SyncState and
        /// OnConfigurationChanged do nothing. The support library draws the drawer indicator and
        /// its accessibility text from them.
        /// </summary>
        public ActionBarDrawerToggle(Android.App.Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            _activity = activity;
            _drawerLayout = drawerLayout;
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        public void SyncState()
        {
        }

        public void OnConfigurationChanged(Configuration newConfig)
        {
        }

        /// <summary>The home item toggles the drawer; true when it was the home item.</summary>
        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item == null || item.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled)
                return false;
            if (_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
                _drawerLayout.CloseDrawer((int)GravityFlags.Start);
            else
                _drawerLayout.OpenDrawer((int)GravityFlags.Start);
            return true;
        }

        public virtual void OnDrawerClosed(View drawerView)
        {
            _activity.InvalidateOptionsMenu();
        }

        public virtual void OnDrawerOpened(View drawerView)
        {
            _activity.InvalidateOptionsMenu();
        }

        public virtual void OnDrawerSlide(View drawerView, float slideOffset)
        {
        }

        public virtual void OnDrawerStateChanged(int newState)
        {
        }
    }
}
