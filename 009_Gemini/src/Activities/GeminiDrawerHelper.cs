/*
 * Builds and drives a navigation drawer for an Android activity. GeminiDrawerHelper finds the
 * drawer views in the activity's content, builds a fixed list of MenuOption entries from string
 * resources, and hands that list to a RemoteModeDrawerAdapter. It also wires an
 * ActionBarDrawerToggle and the account service's sign-in events to the drawer. The adapter keeps
 * every option plus a filtered list of the visible ones, and sign-in state switches the Login and
 * Logout entries between the two. A tapped row is mapped back to its MenuOption and routed by
 * resource id to a new activity or an account action, while the owning activity forwards toggle
 * calls and disposes the helper to drop its event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Gemini.Models.Constants;
using GalaSoft.MvvmLight.Views;
using Gemini.Services;
using Android.Content;
using Gemini.ViewModels;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Java.Interop;
using Android.Views;
using Android.Content.Res;


namespace Gemini.Activities
{
    /// <summary>
    /// Owns the drawer wiring for one activity, so one instance is expected per activity and must
    /// be disposed when that activity is finished with it.
    /// </summary>
    public class GeminiDrawerHelper : IDisposable
    {
        readonly IAccountService _accountService;
        readonly IVersionService _appVersionService;
        readonly INavigationService _navigationService;
        readonly ILoginViewModel _loginViewModel;

        /// <summary>
        /// Not readonly because Dispose(false) clears it; methods that start activities need it to
        /// still be set.
        /// </summary>
        Activity _activity;

        List<MenuOption> _menuOptions;

        ListView _drawerList;
        DrawerLayout _drawerLayout;
        RemoteModeDrawerAdapter _adapter;
        ActionBarDrawerToggle _drawerToggle;
        TextView _userName;
        TextView _appVersionText;

        public GeminiDrawerHelper(Activity activity, IAccountService accountService, INavigationService navigationService, ILoginViewModel loginViewModel, IVersionService appVersionService)
        {
            _activity = activity;
            _accountService = accountService;
            _appVersionService = appVersionService;
            _navigationService = navigationService;
            _loginViewModel = loginViewModel;

            // Order matters: the view lookups and the option list must exist before InitDrawer,
            // which binds the list to the adapter and shows or hides entries. The version text
            // needs _appVersionText from the first step.
            SetFieldReferences();
            PopulateMenuOptions();
            InitDrawer();
            SetAppVersionText();
        }

        void SetFieldReferences()
        {
            // Searches under the activity's content root, so the layout holding these ids must
            // already be set on the activity; otherwise the lookups return null and the later
            // steps that use those views throw.
            View androidResources = _activity.FindViewById(Android.Resource.Id.Content);
            _drawerLayout = androidResources.FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _drawerList = androidResources.FindViewById<ListView>(Resource.Id.left_drawer);
            _userName = androidResources.FindViewById<TextView>(Resource.Id.nav_header_text_title);
            _appVersionText = androidResources.FindViewById<TextView>(Resource.Id.app_version);
        }

        void PopulateMenuOptions()
        {
            // Routing in OnDrawerItemSelected compares ResourceId, not position or text, so
            // reordering these entries changes only the order shown in the drawer. Text is
            // resolved once here, so the labels won't follow a locale change made later in the
            // activity's life.
            _menuOptions = new List<MenuOption>
            {
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_QuickTest), ResourceId = Resource.String.Menu_QuickTest },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_CreateTest), ResourceId = Resource.String.Menu_CreateTest },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_ComponentTest), ResourceId = Resource.String.Menu_ComponentTest },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_ManualTest), ResourceId = Resource.String.Menu_ManualTest },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_TestSetups), ResourceId = Resource.String.Menu_TestSetups },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_LimitsList), ResourceId = Resource.String.Menu_LimitsList },
				new MenuOption { Text = GetStringFromResource(Resource.String.Menu_RemoteMode), ResourceId = Resource.String.Menu_RemoteMode },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_ReferenceChecker), ResourceId = Resource.String.Menu_ReferenceChecker },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_Login), ResourceId = Resource.String.Menu_Login },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_Sync), ResourceId = Resource.String.Menu_Sync },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_Updates), ResourceId = Resource.String.Menu_Updates },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_Preferences), ResourceId = Resource.String.Menu_Preferences},
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_Logout), ResourceId = Resource.String.Menu_Logout },
                new MenuOption { Text = GetStringFromResource(Resource.String.Menu_Pair), ResourceId = Resource.String.Menu_Pair, StringKey = ScreenNames.Pairing }
            };
        }

        void SetAppVersionText()
        {
            _appVersionText.Text = _appVersionService.GetVersion();
        }

        /// <summary>
        /// Forwards to the toggle so the drawer indicator matches the drawer's open or closed
        /// state, typically after the activity's state has been restored.
        /// </summary>
        public void SyncDrawerState()
        {
            _drawerToggle.SyncState();
        }

        public void OnConfigurationChanged(Configuration newConfig)
        {
            _drawerToggle.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Returns true when the toggle consumed the item (the home or up button that opens the
        /// drawer), telling the activity to stop its own menu handling.
        /// </summary>
        public bool HandleSelection(IMenuItem item)
        {
            return _drawerToggle.OnOptionsItemSelected(item);
        }

        void InitDrawer()
        {
            // The action bar's home button must be enabled, or the toggle has no button to react
            // to.
            _activity.ActionBar.SetDisplayHomeAsUpEnabled(true);
            _activity.ActionBar.SetHomeButtonEnabled(true);
            // The adapter starts with its filtered list empty; the OnSignedIn or OnSignedOut call
            // at the end of this method runs the first Hide and Show, which fills the list that
            // the drawer displays.
            _adapter = new RemoteModeDrawerAdapter(_activity.BaseContext, _menuOptions);
            _drawerList.Adapter = _adapter;

            // The toggle is also registered as the drawer listener below, so opening and closing
            // the drawer by swiping keeps the indicator in step.
            _drawerToggle = new ActionBarDrawerToggle(_activity, _drawerLayout, Resource.Drawable.ic_drawer_dark, Resource.String.drawerOpen, Resource.String.drawerClose);
            _drawerLayout.SetDrawerShadow(Resource.Drawable.shadow, (int)GravityFlags.Start);
            _drawerLayout.SetDrawerListener(_drawerToggle);
            _drawerList.ItemClick += DrawerListItemClick;

            // These handlers are removed in Dispose, after which the account service no longer
            // keeps a reference to this helper and to its views.
            _accountService.SignedIn += OnSignedIn;
            _accountService.SignedOut += OnSignedOut;

            // Applies the current account state once now, because the SignedIn and SignedOut
            // events only report later changes.
            if (string.IsNullOrEmpty(_accountService.AccountName))
            {
                OnSignedOut();
            }
            else
            {
                OnSignedIn();
            }
        }

        /// <summary>
        /// Clears and collapses the user-name header and swaps the Logout entry for Login.
        /// </summary>
        void OnSignedOut()
        {
            _userName.Text = string.Empty;
            _userName.Visibility = ViewStates.Gone;
            HideOptionById(Resource.String.Menu_Logout);
            ShowOptionById(Resource.String.Menu_Login);
        }

        /// <summary>
        /// Shows the current account name in the header and swaps the Login entry for Logout.
        /// </summary>
        void OnSignedIn()
        {
            _userName.Text = _accountService.AccountName;
            _userName.Visibility = ViewStates.Visible;
            HideOptionById(Resource.String.Menu_Login);
            ShowOptionById(Resource.String.Menu_Logout);
        }

        public void HideOptionById( int Id )
        {
            _adapter.HideOptionById(Id);
        }

        public void ShowOptionById( int Id )
        {
            _adapter.ShowOptionById(Id);
        }

        void DrawerListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The position indexes the adapter's filtered list, so the item is read from the
            // adapter rather than from _menuOptions, which also holds hidden entries. The cast
            // works because MenuOption derives from Java.Lang.Object, which GetItem returns.
            MenuOption item = (MenuOption)((ListView)sender).Adapter.GetItem(e.Position);
            OnDrawerItemSelected(item);
            // Closes the drawer after the selection has been routed, including for actions that
            // don't leave the activity, such as Sync.
            _drawerLayout.CloseDrawers();
        }

        public void Dispose()
        {
            _accountService.SignedIn -= OnSignedIn;
            _accountService.SignedOut -= OnSignedOut;
            // Calls Dispose(false), whose false branch sets the activity reference to null, so no
            // other member that uses _activity should run after this.
            Dispose(false);
        }

        string GetStringFromResource(int resourceId)
        {
            return _activity.Resources.GetString(resourceId);
        }

        /// <summary>
        /// Each branch compares the item's ResourceId with one menu string id. Some branches start
        /// an activity directly and others go through the StartRootActivity, StartProjectsActivity
        /// or StartReferencingActivity helpers, and the Login, Logout and Sync branches call
        /// services instead.
        /// </summary>
        public void OnDrawerItemSelected(MenuOption item)
        {
            if (item.ResourceId == Resource.String.Menu_ReferenceChecker)
            {
                // Passes the engine value -1 and TestMethod.NONE through to
                // StartReferencingActivity, which puts them into the intent as extras.
                StartReferencingActivity(-1, TestMethod.NONE);
            }
            else if (item.ResourceId == Resource.String.Menu_CreateTest)
            {
                StartProjectsActivity(Resource.Animation.slideLeftIn, Android.Resource.Animation.FadeOut, ActivityFlags.SingleTop);
            }
            else if (item.ResourceId == Resource.String.Menu_ManualTest)
            {
                _activity.StartActivity(typeof(ManualModeActivity));
            }
            else if (item.ResourceId == Resource.String.Menu_TestSetups)
            {
                _activity.StartActivity(typeof(TestSetupListActivity));
            }
            else if (item.ResourceId == Resource.String.Menu_LimitsList)
            {
                _activity.StartActivity(typeof(LimitListActivity));
            }
            else if (item.ResourceId == Resource.String.Menu_RemoteMode)
            {
                StartRootActivity(typeof(RemoteModeActivity), Resource.Animation.slideLeft, Resource.Animation.slideRightOut, ActivityFlags.SingleTop);
            }
            else if (item.ResourceId == Resource.String.Menu_Login)
            {
                _loginViewModel.ShowLoginPage(_activity);
            }
            else if (item.ResourceId == Resource.String.Menu_Logout)
            {
                _accountService.SignOut();
            }
            else if (item.ResourceId == Resource.String.Menu_Sync)
            {
                _accountService.Sync(false);
            }
            else if (item.ResourceId == Resource.String.Menu_Updates)
            {
                _activity.StartActivity(typeof(UpdateActivity));
            }
            else if (item.ResourceId == Resource.String.Menu_Preferences)
            {
                _activity.StartActivity(typeof(PreferenceActivity));
            }
            else if (item.ResourceId == Resource.String.Menu_Pair)
            {
                StartRootActivity(typeof(RogueSelectActivity), Resource.Animation.slideLeft, Resource.Animation.slideRightOut, ActivityFlags.SingleTop);
            }
            else if (item.ResourceId == Resource.String.Menu_QuickTest)
            {
                StartRootActivity(typeof(HomeActivity), Resource.Animation.slideLeft, Android.Resource.Animation.FadeOut, ActivityFlags.SingleTop);
            }
        }

        public void StartRootActivity(Type activityType, int inAnim = Resource.Animation.slideLeft, int outAnim = Resource.Animation.slideRightOut, ActivityFlags activityFlags = ActivityFlags.SingleTop)
        {
            // The intent is built and started on the UI thread, so this method may be called from
            // a background thread.
            _activity.RunOnUiThread(() =>
            {
                var intent = new Intent(_activity, activityType);
                intent.SetFlags(activityFlags);
                _activity.StartActivity(intent);
                // Android applies the transition to the activity launch that came just before, so
                // this call has to stay right after StartActivity.
                _activity.OverridePendingTransition(inAnim, outAnim);
            });
        }

        /// <summary>
        /// Works like StartRootActivity but always opens ProjectListActivity, and its flags default
        /// to None instead of SingleTop.
        /// </summary>
        void StartProjectsActivity(int inAnim, int outAnim, ActivityFlags activityFlags = ActivityFlags.None)
        {
            _activity.RunOnUiThread(() =>
            {
                var intent = new Intent(_activity, typeof(ProjectListActivity));
                intent.SetFlags(activityFlags);
                _activity.StartActivity(intent );
                _activity.OverridePendingTransition(inAnim, outAnim);
            });
            
        }

        void StartReferencingActivity(int engine, TestMethod desiredTestMethod)
        {
            var intent = new Intent(_activity, typeof(ReferencingActivity));
            intent.PutExtra(ReferencingActivity.PARAM_ENGINE, engine);

            // Adds the method id as an extra only when a TestMethod is given; the engine extra is
            // always added.
            if (desiredTestMethod != null)
            {
                intent.PutExtra(ReferencingActivity.PARAM_METHOD, desiredTestMethod.Id);
            }


            _activity.StartActivity(intent);
        }

        /// <summary>
        /// Only the false branch has any effect. It clears the activity reference and leaves the
        /// services and views untouched.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposing)
            {
                _activity = null;
            }
        }
    }

    /// <summary>
    /// Adapter for the drawer list that keeps every option in _allMenuOptions and shows only those
    /// in _filteredOptions. Count, GetItem and GetView all read the filtered list.
    /// </summary>
    public class RemoteModeDrawerAdapter : BaseAdapter
    {
        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag holds only Java objects; it caches the
        /// row's TextView so a recycled row skips FindViewById.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            public TextView TextToShow { get; set; }
        }

        Context _context;
        readonly List<MenuOption> _allMenuOptions;
        /// <summary>
        /// Rebuilt only by RecalculateHiddenItems, so it stays empty after construction and after
        /// AddAll until HideOptionById or ShowOptionById runs.
        /// </summary>
        List<MenuOption> _filteredOptions;

        public RemoteModeDrawerAdapter(Context context)
        {
            _context = context;
            _allMenuOptions = new List<MenuOption>();
            _filteredOptions = new List<MenuOption>();
        }

        public RemoteModeDrawerAdapter(Context context, List<MenuOption> options) : this(context)
        {
            // Items go into the full list only, so a new adapter built with options reports Count
            // 0 until a Hide or Show call recalculates the visible list.
            AddAll(options);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public void AddAll(List<MenuOption> Items)
        {
            if(Items != null && Items.Count > 0)
                _allMenuOptions.AddRange(Items);
            
            // Notifies the list even when nothing was added, for example with a null or empty
            // list.
            NotifyDataSetChanged();
        }

        public void HideOptionById( int Id )
        {
            // Find returns the first option with this ResourceId; if none matches it returns null
            // and setting isHidden throws. After the flag changes, the visible list is rebuilt and
            // the list view is told to redraw.
            _allMenuOptions.Find(m => m.ResourceId == Id).isHidden = true;
            RecalculateHiddenItems();
            NotifyDataSetChanged();
        }

        public void ShowOptionById( int Id )
        {
            _allMenuOptions.Find(m => m.ResourceId == Id).isHidden = false;
            RecalculateHiddenItems();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Keeps the order of _allMenuOptions, so hiding and showing an entry puts it back in its
        /// original place. For example, hiding Login out of 14 options leaves 13 in the same order.
        /// </summary>
        void RecalculateHiddenItems()
        {
            _filteredOptions = _allMenuOptions.Where(x => !x.isHidden).ToList();
        }

        public override int Count
        {
            get
            {
                return _filteredOptions.Count;
            }
        }

        /// <summary>
        /// Indexes the visible list, so position 0 is the first option that isn't hidden.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return _filteredOptions[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder = null;

            // A null convertView means no row can be recycled, so a new row is inflated and its
            // holder stored in Tag; otherwise the holder saved on the recycled row is reused.
            if (convertView == null)
            {
                // The layout must contain a TextView with the id android.R.id.text1, because the
                // holder reads that view and GetView sets its text.
                convertView = LayoutInflater.From(_context).Inflate(Resource.Layout.menu_row_item, null);
                holder = new ViewHolder()
                {
                    TextToShow = convertView.FindViewById<TextView>(Android.Resource.Id.Text1)
                };
                convertView.Tag = holder;
            }
            else
            {
                holder = convertView.Tag as ViewHolder;
            }

            var option = _filteredOptions[position];
            holder.TextToShow.Text = option.Text;

            return convertView;
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so the adapter can return it from GetItem and the click
    /// handler can cast it back.
    /// </summary>
    public class MenuOption : Java.Lang.Object
    {
        public int ResourceId { get; set; }
        public string Text { get; set; }
        public string StringKey { get; set; }
        /// <summary>
        /// Changed only through the adapter's Hide and Show methods, which rebuild the visible list
        /// after setting it.
        /// </summary>
        public bool isHidden { get; set; }
    }
}
