// Stands in for the view side of Mono.Android's Android.App.Activity: its window and content views, the layout and
// menu inflaters, the options menu (built after the activity first shows, rebuilt on InvalidateOptionsMenu), the
// action bar, the focused view and the framework FragmentManager.
using System.Collections.Generic;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        private Window _window;
        private ActionBar _actionBar;
        private Menu _optionsMenu;
        private bool _menuPosted;
        private FragmentManager _fragmentManager;

        /// <summary>The fragment managers of this activity (framework and support): they take part in the options menu and back.</summary>
        internal List<FragmentEngine> FragmentEngines { get; } = new List<FragmentEngine>();

        public virtual Window Window
        {
            get { return _window ?? (_window = new Window(this)); }
        }

        public virtual LayoutInflater LayoutInflater
        {
            get { return LayoutInflater.From(this); }
        }

        public virtual MenuInflater MenuInflater
        {
            get { return new MenuInflater(this); }
        }

        public virtual ActionBar ActionBar
        {
            get { return _actionBar ?? (_actionBar = new ActionBar(this)); }
        }

        public virtual FragmentManager FragmentManager
        {
            get { return _fragmentManager ?? (_fragmentManager = new FragmentManager(this)); }
        }

        public View CurrentFocus
        {
            get { return Window.CurrentFocus; }
        }

        public virtual void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
            PostOptionsMenu();
        }

        public virtual void SetContentView(View view)
        {
            Window.SetContentView(view);
            PostOptionsMenu();
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            view.LayoutParameters = @params;
            SetContentView(view);
        }

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            Window.AddContentView(view, @params);
        }

        public virtual View FindViewById(int id)
        {
            return Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return Window.RequestFeature(featureId);
        }

        // The options menu.

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnOptionsMenuClosed(IMenu menu)
        {
        }

        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (OnOptionsItemSelected(item))
                return true;
            foreach (FragmentEngine engine in FragmentEngines.ToArray())
            {
                if (engine.OptionsItemSelected(item))
                    return true;
            }
            return false;
        }

        /// <summary>The menu is built again (OnCreateOptionsMenu, then OnPrepareOptionsMenu) on the main looper.</summary>
        public virtual void InvalidateOptionsMenu()
        {
            _optionsMenu = null;
            PostOptionsMenu();
        }

        public void OpenOptionsMenu()
        {
            OnPrepareOptionsMenu(OptionsMenu);
        }

        public void CloseOptionsMenu()
        {
        }

        /// <summary>For the host: the options menu as the activity (and its fragments) built it.</summary>
        public Menu OptionsMenu
        {
            get
            {
                if (_optionsMenu == null)
                {
                    var menu = new Menu(this);
                    _optionsMenu = menu;
                    bool show = OnCreateOptionsMenu(menu);
                    foreach (FragmentEngine engine in FragmentEngines.ToArray())
                        engine.CreateOptionsMenu(menu, MenuInflater);
                    if (!show)
                        menu.Clear();
                    OnPrepareOptionsMenu(menu);
                    foreach (FragmentEngine engine in FragmentEngines.ToArray())
                        engine.PrepareOptionsMenu(menu);
                }
                return _optionsMenu;
            }
        }

        /// <summary>For the host: picks an options menu item (or the action bar's home, Android.Resource.Id.Home): its click listener, else OnMenuItemSelected.</summary>
        public bool PerformOptionsItemSelected(IMenuItem item)
        {
            var menuItem = item as MenuItem;
            if (menuItem != null && menuItem.InvokeListener())
                return true;
            return OnMenuItemSelected(0, item);
        }

        /// <summary>For the host: the action bar's home (up) button as an item.</summary>
        public IMenuItem HomeItem
        {
            get { return new Menu(this).Add(0, Android.Resource.Id.Home, 0, "Home"); }
        }

        private void PostOptionsMenu()
        {
            if (_menuPosted)
                return;
            _menuPosted = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                _menuPosted = false;
                if (!IsDestroyed)
                    _ = OptionsMenu;
            });
        }

        /// <summary>For the host: pops the top fragment back stack entry; false when every back stack is empty.</summary>
        public bool PopFragmentBackStack()
        {
            foreach (FragmentEngine engine in FragmentEngines.ToArray())
            {
                if (engine.PopBackStack())
                    return true;
            }
            return false;
        }
    }
}
