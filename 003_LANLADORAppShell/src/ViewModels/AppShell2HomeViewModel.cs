using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using Xamarin.Forms;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.AppCore;
using System.Threading.Tasks;
using MenuItem = LANLADOR.AppShell.DAL.DataStorage.MenuItem;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// View Model to AppShell2HomePage.
    /// </summary>
    public class AppShell2HomeViewModel : BaseViewModel, IAppShell2HomePageViewModel
    {
        private readonly IDialogService _dialogService;
        private ICommand _setupHomePage;

        /// <summary>
        /// Command that invokes upon every page load.
        /// </summary>
        public ICommand SetupHomePage
        {
            get
            {
                return _setupHomePage;
            }
            set
            {
                if (Equals(_setupHomePage, value))
                    return;
                _setupHomePage = value;
                OnPropertyChanged(nameof(SetupHomePage));
            }
        }

        private ICommand _menuClicked;

        /// <summary>
        /// MenuClicked command is executed whenever particular workflow is selected
        /// </summary>
        public ICommand MenuClickedCommand
        {
            get
            {
                return _menuClicked;
            }
            set
            {
                if (Equals(_menuClicked, value))
                    return;
                _menuClicked = value;
                OnPropertyChanged(nameof(MenuClickedCommand));
            }
        }

        private IHomeComponentViewModel _homeComponentVM;
        /// <summary>
        /// HomeComponent VM within AppShell2 HomeViewModel
        /// </summary>
        public IHomeComponentViewModel HomeComponentVM
        {
            get
            {
                return _homeComponentVM;
            }
            set
            {
                if (Equals(_homeComponentVM, value))
                    return;
                _homeComponentVM = value;
                OnPropertyChanged(nameof(HomeComponentVM));
            }
        }

        #region Constructor
        /// <summary>
        /// The parameterized constructor
        /// </summary>
        /// <param name="navigationService">An object implementing INavigationService</param>
        /// <param name="logger">An object implementing ILogger</param>
        /// <param name="dialogService">An object implementing IDialogService</param>
        public AppShell2HomeViewModel(INavigationService navigationService, ILogger logger, IDialogService dialogService)
            : base(logger, navigationService)
        {
            _dialogService = dialogService;

            // Created once per view model. The drawer reads its Quick Apps section to decide which
            // optional entries to show.
            HomeComponentVM = new HomeComponentViewModel();

            //Execute whenever view is visible
            SetupHomePage = new Command(appSpecificItems => SetupDefaultHomePage(appSpecificItems as ObservableCollection<MenuItem>));

            //Execute whenever menuItem is selected
            MenuClickedCommand = new Command<string>(async (string pageUrl) => //keep the return type as async void to catch exception.
            {
                // The async lambda becomes async void. NavigatePageWithUrl catches its own
                // failures, so no exception escapes the command.
                await NavigatePageWithUrl(pageUrl);
            });
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets up the default HomeComponent Sections and UI.
        /// </summary>
        /// <param name="appSpecificMenuItems">AppSpecific pages in HomeComponent</param>
        private void SetupDefaultHomePage(ObservableCollection<MenuItem> appSpecificMenuItems)
        {
            // Fresh collections are built on every page appearance and passed to AddSection again.
            // A parameter that is not an ObservableCollection of MenuItem arrives here as null.
            var commonItems = new ObservableCollection<MenuItem>();
            var utilityItems = new ObservableCollection<MenuItem>();

            //Projects tile
            commonItems.Add(new MenuItem
            {
                ImagePath = "project",
                Name = Translations.HomePage_Projects,
                AutomationId = "appshell/home/project-tile",
                Command = new Command(() => NavigatePageWithUrl(PageKey.ProjectListPageUrl))
            });

            //Test setups tile
            commonItems.Add(new MenuItem
            {
                ImagePath = "toolslimits",
                Name = Translations.HomePage_TestSetup,
                AutomationId = "appshell/home/test-setups-tile",
                Command = new Command(() => NavigatePageWithUrl(PageKey.TestSetupsListPageUrl))
            });

            // Uses the same flag as the drawer's Limits entry.
            if (!ApplicationConstants.DisableLimits) //Limits feature setting says Limits can be enabled.
            {
                //Limits tile
                commonItems.Add(new MenuItem
                {
                    ImagePath = "limits",
                    Name = Translations.HomePage_Limits,
                    AutomationId = "appshell/home/limits-tile",
                    Command = new Command(() => NavigatePageWithUrl(PageKey.LimitListPageUrl))
                });
            }

            //Settings tile
            utilityItems.Add(new MenuItem
            {
                ImagePath = "settings",
                Name = Translations.HomePage_Settings,
                AutomationId = "appshell/home/settings-tile",
                Command = new Command(() => NavigatePageWithUrl(PageKey.SettingsPageUrl))
            });

            // Sections appear in this order. The app specific section is titled Text_QuickApps,
            // the title the drawer uses to look it up.
            HomeComponentVM.AddSection("CommonItems", Translations.Text_WorkflowManagement, commonItems);
            HomeComponentVM.AddSection("AppSpecificItems", Translations.Text_QuickApps, appSpecificMenuItems);
            HomeComponentVM.AddSection("UtilityItems", Translations.Text_Support, utilityItems);
        }

        /// <summary>
        /// Navigates to the given page and shows an error message if navigation fails.
        /// </summary>
        /// <param name="PageUrl">Key of the page to navigate to</param>
        private async System.Threading.Tasks.Task NavigatePageWithUrl(string PageUrl)
        {
            try
            {
                // A null page key is ignored without any navigation or message.
                if (PageUrl != null)
                    await NavigationService.NavigateTo(PageUrl, true);
            }
            catch (Exception e)
            {
                // Logs with this view model's type, then shows the same generic error as the
                // drawer.
                Logger.Exception("Navigation Failure", e, GetType());
                await _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }
        #endregion
    }
}
