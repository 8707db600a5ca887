/*
 * Collects the first-page fields of a new test setup (name, description, fiber mode and test
 * type), checks them and passes the setup on to the second creation page. Initialize calls
 * Refresh, which clears every field and loads fiber modes and test types from the business model,
 * preselecting the first of each. NextCommand requires a name and both selections, and rejects a
 * name that an existing setup already has. It then writes the values into the TestSetupBase given
 * to the constructor and navigates with that same object. CancelCommand goes back without touching
 * the setup.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// View model for the first page of the test setup creation.
    /// </summary>
    public class TestSetupsCreateFirstViewModel : BaseViewModel, ITestSetupsCreateFirstViewModel
    {
        #region Private members
        
        private readonly IDialogService _dialogService;
        private readonly IToastNotificationService _notificationService;
        private readonly ITestSetupCreateFirstBusinessModel _testSetupCreateBusinessModel;
        private readonly ITestSetupsListBusinessModel _testSetupsListBusinessModel;
        private string _description;
        private ObservableCollection<FiberMode> _fiberModes;
        private FiberMode _selectedFiberMode;
        private ITestType _selectedTestType;
        /// <summary>
        /// The setup being built; NavigateToNextTestSetups fills it in and hands this same instance
        /// to the second page.
        /// </summary>
        private readonly TestSetupBase _testSetup;
        private string _testSetupName;
        private ObservableCollection<ITestType> _testTypes;
        private ICommand _cancelCommand;
        private ICommand _nextCommand;

        #endregion
        
        #region Constructor

        /// <summary>
        /// Instantiation constructor
        /// </summary>
        /// <param name="testSetup"></param>
        /// <param name="navigationService"></param>
        /// <param name="notificationService"></param>
        /// <param name="testSetupCreateFirstBusinessModel"></param>
        /// <param name="testSetupsListBusinessModel"></param>
        /// <param name="dailogService"></param>
        /// <param name="logger"></param>
        public TestSetupsCreateFirstViewModel(TestSetupBase testSetup,INavigationService navigationService,
            IToastNotificationService notificationService, ITestSetupCreateFirstBusinessModel testSetupCreateFirstBusinessModel,
            ITestSetupsListBusinessModel testSetupsListBusinessModel,
            IDialogService dailogService,  ILogger logger): base(logger, navigationService)
        {
            _testSetup = testSetup;
            _dialogService = dailogService;
            _notificationService = notificationService;
            _testSetupCreateBusinessModel = testSetupCreateFirstBusinessModel;
            _testSetupsListBusinessModel = testSetupsListBusinessModel;
            // Wrapped in an async lambda because Command takes a plain action;
            // NavigateToNextTestSetups catches and reports its own errors.
            NextCommand = new Command(async () => await NavigateToNextTestSetups());
            CancelCommand = new Command(Cancel);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Cancel command for next page
        /// </summary>
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Next command for next page
        /// </summary>
        public ICommand NextCommand
        {
            get { return _nextCommand; }
            set
            {
                if (Equals(_nextCommand, value)) return;
                _nextCommand = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Test setup name
        /// </summary>
        public string TestSetupName
        {
            get { return _testSetupName; }
            set
            {
                // Ordinal comparison: a change in letter case alone counts as a new value and
                // raises a notification.
                if (string.Equals(_testSetupName, value, StringComparison.Ordinal)) return;
                _testSetupName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selected fiber mode
        /// </summary>
        public FiberMode SelectedFiberMode
        {
            get { return _selectedFiberMode; }
            set
            {
                if (Equals(_selectedFiberMode, value)) return;
                _selectedFiberMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Test type collection
        /// </summary>
        public ObservableCollection<ITestType> TestTypes
        {
            get { return _testTypes; }
            set
            {
                if (Equals(_testTypes, value)) return;
                _testTypes = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Selected test type
        /// </summary>
        public ITestType SelectedTestType
        {
            get { return _selectedTestType; }
            set
            {
                if (Equals(_selectedTestType, value)) return;
                _selectedTestType = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fiber mode list
        /// </summary>
        public ObservableCollection<FiberMode> FiberModes
        {
            get { return _fiberModes; }
            set
            {
                if (Equals(_fiberModes, value)) return;
                _fiberModes = value;
                OnPropertyChanged();
            }
        }
        #endregion
        
        #region Command handling methods
        /// <summary>
        /// Resets the entries and loads the fiber modes and test types.
        /// </summary>
        /// <returns>
        /// Return is <see cref="Task" />.
        /// </returns>
        public async Task Refresh()
        {
            try
            {
                // Fields are cleared first, so a failed load below leaves an empty form rather
                // than values from a previous visit.
                TestSetupName = string.Empty;
                Description = string.Empty;
                SelectedFiberMode = null;
                SelectedTestType = null;
                // The lists are nulled so that, if a load throws, no stale items from an earlier
                // visit stay bound.
                FiberModes = null;
                TestTypes = null;

                // get the fiber mode list
                var fiberModeList = await _testSetupCreateBusinessModel.GetFiberModes();
                FiberModes = new ObservableCollection<FiberMode>(fiberModeList);
                // FirstOrDefault gives null for an empty list, which leaves no selection;
                // NextCommand will then refuse to continue.
                SelectedFiberMode = FiberModes.FirstOrDefault();
                
                // get the test type list
                var testTypeList = await _testSetupCreateBusinessModel.GetTestTypes();
                // Test types load only after the fiber modes succeed, so an exception in either
                // load leaves the test type list null.
                TestTypes = new ObservableCollection<ITestType>(testTypeList);
                SelectedTestType = TestTypes.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the task returned by Initialize completes
                // normally even when loading fails.
                Logger.Exception("TestSetupsCreateFirstViewModel: Refresh Error ", ex, null, "Refresh");
            }
        }

        /// <summary>
        /// Cancels test setup creation.
        /// </summary>
        private void Cancel()
        {
            NavigationService.GoBack(true);
        }

        /// <summary>
        /// Navigates to the next test setup creation page.
        /// </summary>
        /// <returns>
        /// Return is <see cref="Task" />.
        /// </returns>
        private async Task NavigateToNextTestSetups()
        {
            try
            {
                // A null, empty or whitespace-only name (for example three spaces) or a missing
                // selection shows the toast and stops here.
                if (string.IsNullOrEmpty(TestSetupName) || string.IsNullOrWhiteSpace(TestSetupName)
                    || SelectedFiberMode == null  || SelectedTestType == null)
                {
                    _notificationService.Notify(Translations.TestSetupsCreateFirstPage_ToastMessageName);
                    return;
                }

                // Without a list business model the duplicate check is skipped and any name that
                // passes the check above is accepted.
                var testSetups = _testSetupsListBusinessModel == null
                    ? null
                    : await _testSetupsListBusinessModel.GetTestSetupList();
                // Names match by exact ordinal equality, so "Setup A" and "setup a" count as
                // different setups, and so do names that differ only by surrounding spaces.
                if (testSetups != null && testSetups.Where(n => n.Name == TestSetupName).ToList().Any())
                {
                    _notificationService.Notify(Translations.TestSetupsCreateFirstPage_ToastMessageAlreadyExist);
                    return;
                }

                // The shared setup object is changed only after both checks pass, so a rejected
                // attempt leaves it untouched.
                _testSetup.Name = TestSetupName;
                _testSetup.Description = Description;
                _testSetup.TestType = SelectedTestType;
                // Ids are copied alongside the objects; both selections are non-null here because
                // of the first check.
                _testSetup.TestTypeId = SelectedTestType.Id;
                _testSetup.FiberMode = SelectedFiberMode;
                _testSetup.FiberModeId = SelectedFiberMode.Id;
                // The same _testSetup instance is passed on, so the second page works with the
                // values set just above.
                await NavigationService.NavigateTo(PageKey.TestSetupsCreateSecondPageUrl, new object[] { _testSetup }, true, false);
            }
            catch (Exception ex)
            {
                // Any failure while loading the list, filling the setup or navigating is logged
                // and reported with a generic message box.
                Logger.Exception("Navigation Error ", ex, null, "NavigateToNextTestSetups");
                await _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }
        #endregion

        #region IBase methods
        /// <summary>
        /// Initialize this instance.
        /// </summary>
        /// <returns>
        /// Return is <see cref="Task" />.
        /// </returns>
        public Task Initialize()
        {
            // Each Initialize clears the form and reloads both lists through Refresh.
            return this.Refresh();
        }

        /// <summary>
        /// Uninitialize this instance.
        /// </summary>
        /// <returns>
        /// Return is <see cref="Task" />.
        /// </returns>
        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }

        /// <summary>
        /// The explicit implementations expose the base class Logger and NavigationService through
        /// IBaseViewModel.
        /// </summary>
        ILogger IBaseViewModel.Logger
        {
            get { return Logger; }
        }

        INavigationService IBaseViewModel.NavigationService
        {
            get { return NavigationService; }
        }
        #endregion
    }
}
