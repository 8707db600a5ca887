using System;
using System.Linq;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.ViewModels.Types;
using Menu = LANLADOR.AppShell.ViewModels.Types.Menu;
using LANLADOR.AppShell.Services.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Kernel.AppCore.Messages;
using Xamarin.Forms;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Views.XamarinForms.Messages;
using LANLADOR.AppShell.Views.XamarinForms.Styles;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// View Model to AppShell2 Drawer page.
    /// </summary>
    public class AppShell2DrawerPageViewModel : BaseViewModel, IAppShell2DrawerPageViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IAppShell2HomePageViewModel _appShell2HomePageViewModel;
        private readonly IMessenger _messenger;
        private string _currentUserName = ApplicationConstants.UserName;
        private string _currentOrgName = ApplicationConstants.SelectedOrganizationName;

        #region Properties
        /// <summary>
        /// Current logged in user name
        /// </summary>
        public string CurrentUserName
        {
            get { return _currentUserName; }
            set
            {
                if (string.Equals(_currentUserName, value, StringComparison.Ordinal))
                    return;
                _currentUserName = value;
                OnPropertyChanged(nameof(CurrentUserName));
            }
        }

        /// <summary>
        /// Current Organization Name
        /// </summary>
        public string CurrentOrgName
        {
            get { return _currentOrgName; }
            set
            {
                if (string.Equals(_currentOrgName, value, StringComparison.Ordinal))
                    return;
                _currentOrgName = value;
                OnPropertyChanged(nameof(CurrentOrgName));
            }
        }

        private Action _menuCreateAction;

        /// <summary>
        /// Menu Create command for navigation menu page
        /// </summary>
        public Action MenuCreateAction
        {
            get
            {
                return _menuCreateAction;
            }
            set
            {
                if (Equals(_menuCreateAction, value))
                    return;
                _menuCreateAction = value;
                OnPropertyChanged(nameof(MenuCreateAction));
            }
        }

        private Action _syncAction;

        /// <summary>
        /// Sync action for side drawer sync event
        /// </summary>
        public Action SyncAction
        {
            get
            {
                return _syncAction;
            }
            set
            {
                if (Equals(_syncAction, value))
                    return;
                _syncAction = value;
                OnPropertyChanged(nameof(SyncAction));
            }
        }

        private Action _logoutAction;

        /// <summary>
        /// LogOut action for side drawer logout event
        /// </summary>
        public Action LogoutAction
        {
            get
            {
                return _logoutAction;
            }
            set
            {
                if (Equals(_logoutAction, value))
                    return;
                _logoutAction = value;
                OnPropertyChanged(nameof(LogoutAction));
            }
        }

        private IDrawerComponentViewModel _drawerVM;

        /// <summary>
        /// DrawerComponent VM within AppShell2 DrawerPageViewModel
        /// </summary>
        public IDrawerComponentViewModel DrawerComponentVM
        {
            get
            {
                return _drawerVM;
            }
            set
            {
                if (Equals(_drawerVM, value))
                    return;
                _drawerVM = value;
                OnPropertyChanged(nameof(DrawerComponentVM));
            }
        }

        #endregion

        #region ParameterizedConstructor
        /// <summary>
        /// The Constructor
        /// </summary>
        /// <param name="navigationService">An object implmenting INavigationService</param>
        /// <param name="appShell2HomePageViewModel">An object implmenting IAppShell2HomePageViewModel</param>
        /// <param name="drawerVm">An object implmenting IDrawerComponentViewModel</param>
        /// <param name="dailogService">An object implmenting IDialogService</param>
        /// <param name="logger">An object implmenting ILogger</param>
        /// <param name="messenger">An object implmenting IMessenger</param>
        public AppShell2DrawerPageViewModel(INavigationService navigationService,
                                            IAppShell2HomePageViewModel appShell2HomePageViewModel,
                                            IDrawerComponentViewModel drawerVm,
                                            IDialogService dailogService,
                                            ILogger logger,
                                            IMessenger messenger)
            : base(logger, navigationService)
        {
            _appShell2HomePageViewModel = appShell2HomePageViewModel;
            _dialogService = dailogService;
            _messenger = messenger;
            DrawerComponentVM = drawerVm;
            MenuCreateAction = SetupDefaultDrawerMenu;
            SyncAction = DefaultSync;
            LogoutAction = DefaultLogout;
            // Must run after MenuCreateAction is assigned, or the first drawer build would invoke
            // nothing. Uses the stored user and organization names, so the drawer is filled before
            // any sign-in message arrives.
            HandleUserAccountInfoReceived(CurrentOrgName, CurrentUserName);

            //Notifies whenever user signIn or signOut to the miteto server
            _messenger.Register<UserAccountInfoReceivedMessage>(this, obj =>
            {
                // Forwards the login state before the UI update is queued. It is sent
                // synchronously on whatever thread delivered the account message.
                _messenger.Send(new MitetoConnectivityMessage(isLoggedIn: obj.IsLoggedIn));

                //Update organiztion name to new one after successfull signin, on the main thread
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Property changes and drawer rebuilds touch bound UI, so they are marshalled
                    // to the main thread. The account message may arrive from a background sync or
                    // sign-in task.
                    HandleUserAccountInfoReceived(obj.OrgName, obj.UserName);
                });
            });

        }
        #endregion

        #region Methods

        /// <summary>
        /// Handles sign in / sign out
        /// </summary>
        /// <param name="orgName"></param>
        /// <param name="userName"></param>
        public void HandleUserAccountInfoReceived(string orgName, string userName)
        {
            // Both names are set before the menu is rebuilt, so the header shows the new pair,
            // never a mix of old and new.
            CurrentOrgName = orgName;
            CurrentUserName = userName;
            InvokeMenuCreate();
        }

        /// <summary>
        /// Creates and updates the items in the side drawer menus
        /// </summary>
        public void InvokeMenuCreate()
        {
            // Clears every drawer entry first, so MenuCreateAction must re-add the complete menu.
            // Without the clear, each sign-in or sign-out would duplicate every entry.
            DisplayUserAndOrg();
            MenuCreateAction?.Invoke();
        }

        /// <summary>
        /// Sets up the default Side Drawer Menu.Menu Icons and Menu Names are loaded with corresponding
        /// Command that shall be invoked when a drawer menu is clicked
        /// </summary>
        private void SetupDefaultDrawerMenu()
        {
            //Gets the app specific menu items from homepage component instance
            var sectionData = _appShell2HomePageViewModel.HomeComponentVM.GetSection(Translations.Text_QuickApps)?.Items;

            //Add Home to the Menu
            DrawerComponentVM.AddMenu(Menu.Home.ToString(), Translations.DrawerMenu_Home, "drawerhome",
                () =>
                {
                    // Each closure captures a fixed Menu tag, and OnMenuSelectionChanged
                    // dispatches on that string. Entries appear in the order the AddMenu calls are
                    // made.
                    OnMenuSelectionChanged(Menu.Home.ToString());
                }, section: "Section1");

            //Add Projects to the Menu
            DrawerComponentVM.AddMenu(Menu.Projects.ToString(), Translations.DrawerMenu_Projects, "drawerproject",
                () =>
                {
                    OnMenuSelectionChanged(Menu.Projects.ToString());
                }, section: "Section1");

            //Add Toolssetup to the Menu
            DrawerComponentVM.AddMenu(Menu.TestSetups.ToString(), Translations.DrawerMenu_TestSetups, "drawertools",
                () =>
                {
                    OnMenuSelectionChanged(Menu.TestSetups.ToString());
                }, section: "Section1");

            // Same flag as the Limits tile on the home page, so the drawer and the tiles stay
            // consistent. sectionData is null if the home page has no Quick Apps section yet;
            // every Quick Apps based entry below is then skipped.
            if (!ApplicationConstants.DisableLimits) //Limits feature setting says Limits can be enabled.
            {
                //Add Limits to the Menu
                DrawerComponentVM.AddMenu(Menu.Limits.ToString(), Translations.DrawerMenu_Limits, "drawerlimits",
                    () =>
                    {
                        OnMenuSelectionChanged(Menu.Limits.ToString());
                    }, section: "Section1");
            }

            //Add ManualMode to the Menu
            if (sectionData != null &&
                sectionData.Any((x) => { return x.Name == Translations.DrawerMenu_ManualMode; }))
            {
                //Checks Manual Mode in Quick Apps section then add menu item.
                DrawerComponentVM.AddMenu(Menu.ManualMode.ToString(), Translations.DrawerMenu_ManualMode, "drawermanualmode",
                () =>
                {
                    OnMenuSelectionChanged(Menu.ManualMode.ToString());
                }, section: "Section1");
            }

            //Add RemoteMode to the Menu
            if (sectionData != null && sectionData.Any((x) => { return x.Name == Translations.DrawerMenu_RemoteMode; }))
            {
                //Checks Remote Mode in Quick Apps section then add menu item.
                DrawerComponentVM.AddMenu(Menu.RemoteMode.ToString(), Translations.DrawerMenu_RemoteMode, "drawerremotemode",
                () =>
                {
                    OnMenuSelectionChanged(Menu.RemoteMode.ToString());
                }, section: "Section1");
            }

            //Add Referencing to the Menu
            if (sectionData != null && sectionData.Any((x) => { return x.Name == Translations.DrawerMenu_Referencing; }))
            {
                //Checks Referencing in Quick Apps section then add menu item.
                DrawerComponentVM.AddMenu(Menu.Referencing.ToString(), Translations.DrawerMenu_Referencing, "drawerreferencing",
                () =>
                {
                    OnMenuSelectionChanged(Menu.Referencing.ToString());
                }, section: "Section1");
            }

            // Only checks that a token string exists, so this entry still shows after the access
            // token has expired.
            if (!string.IsNullOrEmpty(ApplicationConstants.AuthenticationToken)) //Aceeptable while access token is expired
            {
                //Add Change Org to the Menu
                DrawerComponentVM.AddMenu(Menu.ChangeOrganization.ToString(), Translations.OrganizationPage_Done, "drawerorganization",
                () =>
                {
                    OnMenuSelectionChanged(Menu.ChangeOrganization.ToString());
                }, section: "Section1");
            }

            //Add Settings to the Menu
            DrawerComponentVM.AddMenu(Menu.Settings.ToString(), Translations.DrawerMenu_Settings, "drawersettings",
                () =>
                {
                    OnMenuSelectionChanged(Menu.Settings.ToString());
                }, section: "Section1");

            //Add CheckUpdates to the Menu
            if (sectionData != null && sectionData.Any((x) => { return x.Name == Translations.DrawerMenu_CheckUpdates; }))
            {
                //Checks CheckUpdates in Quick Apps section then add menu item.
                DrawerComponentVM.AddMenu(Menu.Updates.ToString(), Translations.DrawerMenu_CheckUpdates, "drawercheckupdate",
                () =>
                {
                    OnMenuSelectionChanged(Menu.Updates.ToString());
                }, section: "Section1");
            }

            //Add Signin or Signout to the Menu
            if (string.IsNullOrEmpty(ApplicationConstants.AuthenticationToken))
            {
                //Signin to miteto
                DrawerComponentVM.AddMenu(Menu.Signin.ToString(), Translations.DrawerMenu_SigninaeROS, "drawersigninaeros",
                () =>
                {
                    // Sign-in and sign-out are mutually exclusive, and both are chosen by the same
                    // token check as Change Organization and Sync.
                    OnMenuSelectionChanged(Menu.Signin.ToString());
                }, section: "Section1");
            }
            else
            {
                //SignOut from miteto
                DrawerComponentVM.AddMenu(Menu.SignOut.ToString(), Translations.DrawerMenu_SignOutaeROS, "drawersignoutaeros",
                () =>
                {
                    OnMenuSelectionChanged(Menu.SignOut.ToString());
                }, section: "Section1");
            }

            // Hidden entirely when the DisableRogue setting is on.
            if (!ApplicationConstants.DisableRogue) //Connect Rogue feature setting says we can enable Send msg to Rogue menu option.
            {
                //Connect to Rogue
                DrawerComponentVM.AddMenu(Menu.ConnectRogue.ToString(), Translations.DrawerMenu_ConnectRogue, "drawerconnect",
                () =>
                {
                    OnMenuSelectionChanged(Menu.ConnectRogue.ToString());
                }, section: "Section1");
            }

            //Add SwitchEngineMode to the Menu
            if (sectionData != null && sectionData.Any((x) => { return x.Name == Translations.DrawerMenu_SwitchEngineMode; }))
            {
                // Quick Apps entries are matched by their translated display name. A tile whose
                // name differs from the drawer translation will not produce a drawer entry.
                DrawerComponentVM.AddMenu(Menu.SwitchEngineMode.ToString(), Translations.DrawerMenu_SwitchEngineMode, "drawerenginemode",
                () =>
                {
                    OnMenuSelectionChanged(Menu.SwitchEngineMode.ToString());
                }, section: "Section1");
            }

            // Same token-presence rule as Change Organization. An expired token still offers Sync.
            if (!string.IsNullOrEmpty(ApplicationConstants.AuthenticationToken)) //Aceeptable while access token is expired
            {
                //Add Sync to the Menu
                DrawerComponentVM.AddMenu(Menu.Sync.ToString(), Translations.DrawerMenu_Synchronize, "drawersync",
                () =>
                {
                    OnMenuSelectionChanged(Menu.Sync.ToString());
                }, section: "Section1");
            }
        }


        /// <summary>
        /// On selection change perform the meay specific action.
        /// </summary>
        /// <param name="tag"></param>
        private async void OnMenuSelectionChanged(System.String tag)
        {
            // async void, so no caller can observe exceptions. Everything is caught here, and a
            // navigation failure shows the error dialog instead of crashing.
            try
            {
                //Closes the drawer
                await CloseDrawer();

                //Home
                if (tag == Menu.Home.ToString())
                {
                    // Reached only after the drawer has been closed and the 250 ms delay has
                    // elapsed.
                    await NavigationService.NavigateTo(PageKey.AppShell2HomePage, true);
                    return;
                }

                //Projects
                if (tag == Menu.Projects.ToString())
                {
                    await NavigationService.NavigateTo(PageKey.ProjectListPageUrl, true);
                    return;
                }

                //Limits
                if (tag == Menu.Limits.ToString())
                {
                    await NavigationService.NavigateTo(PageKey.LimitListPageUrl, true);
                    return;
                }

                //Tools Setup
                if (tag == Menu.TestSetups.ToString())
                {
                    await NavigationService.NavigateTo(PageKey.TestSetupsListPageUrl, true);
                    return;
                }

                //Signin
                if (tag == Menu.Signin.ToString())
                {
                    await NavigationService.NavigateTo(PageKey.LoginPageUrl, true);
                    return;
                }

                //Connect Rogue
                if (tag == Menu.ConnectRogue.ToString())
                {
                    await NavigationService.NavigateTo(PageKey.ConnectPageUrl, true);
                    return;
                }

                //Signout
                if (tag == Menu.SignOut.ToString())
                {
                    // Sign-out failures are only logged, with no dialog, unlike navigation
                    // failures.
                    try
                    {
                        LogoutAction?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Logger.Exception("Failure in Sign out", e);
                    }
                    return;
                }

                //Sync
                if (tag == Menu.Sync.ToString())
                {
                    // SyncAction can be replaced; by default it only sends a sync request message,
                    // so no navigation happens here.
                    SyncAction?.Invoke();
                    return;
                }

                //Settings
                if (tag == Menu.Settings.ToString())
                {
                    await NavigationService.NavigateTo(PageKey.SettingsPageUrl, true);
                    return;
                }

                //Change Org
                if (tag == Menu.ChangeOrganization.ToString())
                {
                    await NavigationService.NavigateTo(PageKey.OrganizationPageUrl, true);
                    return;
                }

                //Manual Mode
                if (tag == Menu.ManualMode.ToString())
                {
                    await NavigationService.NavigateTo(PageKey.ManualModePage, true);
                    return;
                }

                //Check for updates
                if (tag == Menu.Updates.ToString())
                {
                    await NavigationService.NavigateTo(PageKey.InstallerPageURL, true);
                    return;
                }

                //Remote Mode, Referencing, Switch Engine Mode: the Quick Apps entry the drawer entry
                //was added for runs its own command, as a tap on its tile does.
                var quickApp = tag == Menu.RemoteMode.ToString() ? Translations.DrawerMenu_RemoteMode :
                               tag == Menu.Referencing.ToString() ? Translations.DrawerMenu_Referencing :
                               tag == Menu.SwitchEngineMode.ToString() ? Translations.DrawerMenu_SwitchEngineMode : null;
                if (quickApp != null)
                {
                    _appShell2HomePageViewModel.HomeComponentVM.GetSection(Translations.Text_QuickApps)?.Items?.FirstOrDefault(x => x.Name == quickApp)?.Command?.Execute(null);
                }
            }
            catch (Exception ex)
            {
                // Covers CloseDrawer and every NavigateTo above. The user sees the generic page
                // error with the application name as title.
                Logger.Exception("Navigation failure", ex);
                await _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }

        /// <summary>
        /// Sends the message to perfrom Sync.
        /// </summary>
        private void DefaultSync()
        {
            // Handled by whichever component listens for AccountMessage; this view model does no
            // sync work itself.
            _messenger.Send(new AccountMessage(sync: true, logout: false));
        }

        /// <summary>
        /// Sends the message to perfrom logout.
        /// </summary>
        private void DefaultLogout()
        {
            // The logout itself is done by the AccountMessage listener; the drawer is rebuilt when
            // the resulting account info message arrives.
            _messenger.Send(new AccountMessage(sync: false, logout: true));
        }

        /// <summary>
        /// To Close Side drawer
        /// </summary>
        public Task CloseDrawer()
        {
            // Closes the drawer, then returns a 250 ms delay that callers await before navigating,
            // so navigation does not start during the closing animation.
            NavigationService.ChangeDrawerState(false);
            //  The side drawer transitions slowly so we of to wait before attempting any navigation.
            return Task.Delay(250);
        }

        /// <summary>
        /// Displays the logged in UserName and OrganizationName
        /// </summary>
        public void DisplayUserAndOrg()
        {
            // Removes menus as well as the header, so this is the reset step for every rebuild.
            DrawerComponentVM.RemoveAll();
            // With no user name, the "Section1" header is not added, yet the menus are still added
            // under that section name. Example header: "user \n (org) \n" puts the organization in
            // brackets on its own line.
            if (!string.IsNullOrEmpty(CurrentUserName))
            {
                //Create a text which shows the logged in UserName and Orgquit name
                string userNameOrgName = string.Format("{0} \n ({1}) \n", CurrentUserName, CurrentOrgName);
                //Add the section to side drawer.
                DrawerComponentVM.AddSection("Section1", userNameOrgName, FontAttributes.None, FontResources.SmallHeaderSize);
            }
        }
        #endregion

    }
}
