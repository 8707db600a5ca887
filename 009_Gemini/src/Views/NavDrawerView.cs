/*
 * Builds the navigation drawer: a list of menu labels loaded from the menu_options string array,
 * plus user, organization and app-version text. The nested adapter keeps every label with a hidden
 * flag and shows only the unhidden ones. Its item ids are positions in the full list, so ItemClick
 * maps a tapped row back to its label in _menuOptions. Cloud connection, cloud sync and network
 * messages all rerun one method, which recomputes which of six entries to hide and applies that on
 * the UI thread. SetFeatureService must be called before ChangeFeatureVisibility, because that
 * method reads the feature service.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Util;
using Android.OS;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Gemini.Shared;
using Gemini.Services;

namespace Gemini.Views
{
    public class NavDrawerView : RelativeLayout
    {
        ListView _drawerList;
        TextView _userText;
        TextView _organizationText;
        TextView _appVersionText;
        protected NavDrawerListAdapter _drawerListAdapter;
        /// <summary>
        /// Labels in resource order. The click handler indexes this array with the adapter's item
        /// ids, so it must stay in step with the adapter's full list.
        /// </summary>
        protected string[] _menuOptions;

        CloudConnectionStateService _cloudConnectionState;
        ILogger _logger;

        /// <summary>
        /// Raised with the label of the tapped entry, not its position.
        /// </summary>
        public event EventHandler<string> ItemClick;

        IFeatureService _featureService;
   
        public NavDrawerView(Context context) : base(context)
        {
            Initialize(context);
        }

        public NavDrawerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public NavDrawerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            // Inflate the layout...
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.navdrawer_layout, this, true);

            // Get the views from the layout...
            _drawerList = view.FindViewById<ListView>(Resource.Id.drawerlist);
            _userText = view.FindViewById<TextView>(Resource.Id.UserText);
            _appVersionText = view.FindViewById<TextView>(Resource.Id.AppVersion);
            _organizationText = view.FindViewById<TextView>(Resource.Id.OrganizationText);

            // Load the menu options...
            _menuOptions = Resources.GetStringArray(Resource.Array.menu_options);

            // Create the adapter and bind it...
            _drawerListAdapter = new NavDrawerListAdapter(context, this, _menuOptions);
            _drawerList.Adapter = _drawerListAdapter;

            // e.Id comes from the adapter's GetItemId, which is the index among all labels, not
            // the visible row. For example, with the second label hidden, tapping the second
            // visible row gives id 2 and so the third label.
            _drawerList.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                string value = _menuOptions[e.Id];
                ItemClick(sender, value);
            };

            // Use CommonServiceLocator pattern to get singletons...
            IServiceLocator locator = ServiceLocator.Current;
            // Connection, sync and network state are read from this shared service each time the
            // drawer recomputes visibility.
            _cloudConnectionState = locator.GetInstance<CloudConnectionStateService>();

            IMessenger messenger = locator.GetInstance<IMessenger>();
            _logger = locator.GetInstance<ILogger>();
            IVersionService versionService = locator.GetInstance<IVersionService>();

            _appVersionText.Text = versionService.GetVersion();

            // This will kind of obfuscate for now, but it gets the initial button visibilities correct...
            _drawerListAdapter.Visibility(Resources.GetString(Resource.String.PauseTesting), true);
            _drawerListAdapter.Visibility(Resources.GetString(Resource.String.ResumeTesting), true);

            // Register for messennger changes...
            // We'll look at the settings bundle and connectivity, and sync states to see what buttons we should show or hide and enable/disable
            messenger.Register<CloudConnectStateChangedMessage>(this, (msg) => {
                HandleConnectionAndSyncStateChange();
            });
            messenger.Register<CloudSyncStateChangedMessage>(this, (msg) => {
                HandleConnectionAndSyncStateChange();
            });
            messenger.Register<NetworkConnectionStateChangedMessage>(this, (msg) => {
                HandleConnectionAndSyncStateChange();
            });

            // Applies the current state once now, because the handlers registered above run only
            // on later changes.
            HandleConnectionAndSyncStateChange();
        }

        /// <summary>
        /// Reloads the labels into _menuOptions and hands the same array back. After a refresh, the
        /// adapter's labels and the click handler's labels then match.
        /// </summary>
        private void RefreshMenuOptions(out string[] newMenu)
        {
            _menuOptions = Resources.GetStringArray(Resource.Array.menu_options);
            newMenu = _menuOptions;
        }

        /// <summary>
        /// Stores the service and at once hides every feature it reports as disabled.
        /// </summary>
        public void SetFeatureService(IFeatureService service) 
        {
			_featureService = service;
			HideDisabledFeatures();
		}

        /// <summary>
        /// The user and organization lines appear only when online, but their text is set either
        /// way.
        /// </summary>
        public void ShowLoggedInState(bool online, string username, string organization)
        {
            _userText.Text = username;
            _userText.Visibility = online ? ViewStates.Visible : ViewStates.Gone;
            _organizationText.Text = organization;
            _organizationText.Visibility = online ? ViewStates.Visible : ViewStates.Gone;
            // Invalidation makes the ListView rebuild its rows.
            _drawerListAdapter.NotifyDataSetInvalidated();
        }

        /// <summary>
        /// Each flag starts false, which means shown, and each branch below sets only the flags it
        /// needs. For example, Offline with SyncingWithBacklog changes nothing, so all six entries
        /// show.
        /// </summary>
        void HandleConnectionAndSyncStateChange()
        {
            bool hideSignIn = false;
            bool hideSignOut = false;
            bool hidePause = false;
            bool hideResume = false;
            bool hideSync = false;
            bool hideCheckForUpdates = false;

            // With a network, the connection state picks the flags, and any state without a case
            // below leaves all six entries shown. Check For Updates is hidden only when there is
            // no network.
            if (_cloudConnectionState.NetworkState == NetworkStateEnum.NetworkAvailable)
            {
                // Show CheckForUpdates if we've got network
                hideCheckForUpdates = false;

                // Determine the settings feedback\
                switch (_cloudConnectionState.ConnectionState)
                {
                    // Offline: only Syncing changes the flags. It shows Sign In and hides Pause,
                    // Sign Out, Resume and Sync.
                    case CloudConnectionStateEnum.Offline:

                        switch (_cloudConnectionState.SyncState)
                        {
                            case CloudSyncStateEnum.Syncing:
                                hidePause = true;

                                hideSignIn = false;
                                hideSignOut = true;

                                hideResume = true;
                                hideSync = true;
                                break;
                            case CloudSyncStateEnum.SyncingWithBacklog:
                                break;
                            case CloudSyncStateEnum.NotSyncing:
                                break;
                        }

                        break;
                    // Paused: while syncing, with or without a backlog, Pause, Sign Out and Sync
                    // show, and Resume and Sign In are hidden.
                    case CloudConnectionStateEnum.Paused:

                        switch (_cloudConnectionState.SyncState)
                        {
                            case CloudSyncStateEnum.Syncing:
                                hidePause = false;
                                hideResume = true;

                                hideSignIn = true;
                                hideSignOut = false;

                                hideSync = false;
                                break;
                            case CloudSyncStateEnum.SyncingWithBacklog:
                                hidePause = false;
                                hideResume = true;

                                hideSignIn = true;
                                hideSignOut = false;

                                hideSync = false;
                                break;
                            case CloudSyncStateEnum.NotSyncing:
                                // user is paused, so they don't have a Sync button available
                                hideSync = true;

                                hidePause = true;
                                hideResume = false;

                                hideSignIn = true;
                                hideSignOut = false;
                                break;
                        }

                        break;
                    // Online hides everything except Resume and Check For Updates, whatever the
                    // sync state.
                    case CloudConnectionStateEnum.Online:

                        // user is connected, so they don't have a Sync button available
                        hideSync = true;

                        hidePause = true;
                        hideResume = false;

                        hideSignIn = true;
                        hideSignOut = true;
                        break;
                    case CloudConnectionStateEnum.LoggingOut:
                        // Not connected.  Do not show anything
                        hideSync = true;
                        hidePause = true;
                        hideResume = true;

                        hideSignIn = true;
                        hideSignOut = true;

                        break;
                }
            }
            else
            {
                // No network.  Hide Pause, Resume, Sync, SignIn, SignOut and CheckForUpdates.
                hideSync = true;
                hidePause = true;
                hideResume = true;

                hideSignIn = true;
                hideSignOut = true;

                hideCheckForUpdates = true;
            }

            // Do it.
            (base.Context as Activity).RunOnUiThread(() =>
            {
                // These calls run inside RunOnUiThread, which needs this view's Context to be an
                // Activity. The adapter changes and the redraw then happen on the UI thread,
                // whichever thread sent the message. Each entry is found by its current resource
                // string.
                _drawerListAdapter.Visibility(Resources.GetString(Resource.String.SignIn), hideSignIn);
                _drawerListAdapter.Visibility(Resources.GetString(Resource.String.SignOut), hideSignOut);
                _drawerListAdapter.Visibility(Resources.GetString(Resource.String.PauseTesting), hidePause);
                _drawerListAdapter.Visibility(Resources.GetString(Resource.String.ResumeTesting), hideResume);
                _drawerListAdapter.Visibility(Resources.GetString(Resource.String.Sync), hideSync);
                _drawerListAdapter.Visibility(Resources.GetString(Resource.String.CheckForUpdates), hideCheckForUpdates);
                // Visibility only updates the adapter's lists; this call makes the ListView
                // redraw.
                _drawerListAdapter.NotifyDataSetInvalidated();
            });
        }

        /// <summary>
        /// Passing true unhides the Fiber Groups entry, and passing false hides it.
        /// </summary>
        public void ShowFiberGroupsOption(bool show)
        {
            // If disabled by feature, hide the fiber groups list option 
            _drawerListAdapter.Visibility(Resources.GetString(Resource.String.FiberGroupList), !show);
            _drawerListAdapter.NotifyDataSetInvalidated();
        }

        public void ChangeFeatureVisibility(Feature feature, bool visible)
        {
            // A feature with no drawer entry returns null and is ignored. This method does not
            // invalidate the list itself.
            var resourceId = _featureService.GetNavDrawerResourceForFeature(feature);
            if (resourceId == null)
                return;
            _drawerListAdapter.Visibility(Resources.GetString(resourceId.Value), !visible);
        }


        void HideDisabledFeatures()
        {
            // Only hides entries. An entry hidden earlier is not shown again here.
            _featureService.DisabledFeatures.ForEach(feature => ChangeFeatureVisibility(feature, false));
        }

        /// <summary>
        /// Preserve keeps every member from being removed by the linker, since Android reaches
        /// these overrides through the Java binding.
        /// </summary>
        [Preserve(AllMembers = true)]
        public class NavDrawerListAdapter : BaseAdapter
        {
            Context context;
            List<string> navDrawerItems;
            List<string> visibleNavDrawerItems;
            /// <summary>
            /// Hidden flags, parallel by index to navDrawerItems; true means the label is left out
            /// of visibleNavDrawerItems.
            /// </summary>
            List<Boolean> hidden;
            NavDrawerView _parent;

            /// <summary>
            /// Every label starts visible, so Count equals the number of labels until Visibility
            /// hides some.
            /// </summary>
            public NavDrawerListAdapter(Context context, NavDrawerView parent, string[] items)
            {
                this.context = context;
                _parent = parent;
                navDrawerItems = new List<string>(items);
                visibleNavDrawerItems = new List<string>(navDrawerItems.Count);
                hidden = new List<bool>(navDrawerItems.Count);
                // By default, all of his items are visible
                navDrawerItems.ForEach(value =>
                {
                    hidden.Add(false);
                    visibleNavDrawerItems.Add(value);
                });
            }

            public void Visibility(string item, bool hidden)
            {
                // The match is on exact label text, so a label string that has changed is not
                // found and triggers the reload below.
                var index = navDrawerItems.IndexOf(item);
                if (index < 0)
                {
                    // Sometimes the labels on the nav drawer don't match for whatever reason.  This happens during sign-in sometimes.
                    // Refresh the drawer items from the resources and try again.
                    navDrawerItems.Clear();

                    string[] temp;
                    _parent.RefreshMenuOptions(out temp);
                    foreach (var item2 in temp)
                    {
                        navDrawerItems.Add(item2);
                    }
                    // The reload replaces the labels but keeps the hidden flags by position, so
                    // each flag stays tied to its index rather than to a label.
                    index = navDrawerItems.IndexOf(item);
                }
                this.hidden[index] = hidden;

                // The visible list is rebuilt from scratch on each call. Each label's flag is
                // found with IndexOf, so a label listed twice uses the flag of its first copy for
                // both.
                visibleNavDrawerItems = navDrawerItems.FindAll(value =>
                {
                    var idx = navDrawerItems.IndexOf(value);
                    return !this.hidden[idx];
                });
            }
            
            /// <summary>
            /// Count, GetItem and GetView all work on the visible list, so every position the
            /// ListView passes in is a visible position.
            /// </summary>
            public override int Count
            {
                get { return visibleNavDrawerItems.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return visibleNavDrawerItems[position];
            }

            public override long GetItemId(int position)
            {
                // This doesn't really get us what we need in order to delegate, so we need to get the ID of the visible
                // item from the arrary of ALL items, not just the visible ones
                var visibleItem = visibleNavDrawerItems[position];
                // Example: with labels A, B, C and B hidden, visible position 1 is C, whose id
                // here is 2.
                var realId = navDrawerItems.IndexOf(visibleItem);
                return realId;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Get view for row item
                if (convertView == null)
                {
                    // Needs the context to be an Activity with an ActionBar. Rows use the
                    // platform's single-text list item layout.
                    LayoutInflater mInflater = (LayoutInflater)(context as Activity).ActionBar.ThemedContext.GetSystemService(Context.LayoutInflaterService);
                    convertView = mInflater.Inflate(Android.Resource.Layout.SimpleListItem1, null);
                }

                // A recycled row is reused as it is, and only its text is replaced.
                var text = convertView.FindViewById<TextView>(Android.Resource.Id.Text1);
                text.Text = visibleNavDrawerItems[position];

                return convertView;
            }

        }
    }
}
