/*
 * Lists saved test setups for a page. Initialize marks the page active and loads the list through
 * the business model behind a spinner, and a TestSetupListUpdateMessage reloads the list while the
 * page is active and idle. The list property filters by the search text each time it is read, so
 * searching only raises a change notification. Picking an item opens its detail page and clears
 * the selection; delete asks for confirmation, deletes through the business model and reloads; add
 * opens the first create page. Errors are logged, and navigation errors also show a message box.
 */
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.Kernel.AppCore.Resources;

namespace LANLADOR.AppShell.ViewModels
{
    public class TestSetupsListViewModel : BaseViewModel, ITestSetupsListViewModel
    {        
        private readonly ITestSetupsListBusinessModel _testSetupsListBusinessModel;
        private readonly IProgressDialogService _progressDialog;
        private readonly IDialogService _dialogService;
        private string _searchText;
        private TestSetupBase _selectedTestSetup;
        private ObservableCollection<TestSetupBase> _testSetups;
        private ICommand _searchCommand;
        private ICommand _deleteCommand;
        private ICommand _addCommand;

        public TestSetupsListViewModel(INavigationService navigationService, ITestSetupsListBusinessModel testSetupsListBusinessModel,
            ILogger logger, IProgressDialogService progressDialogService,
            IDialogService dailogService,
            IMessenger messenger) 
            : base(logger, navigationService)
        {            
            _dialogService = dailogService;
            _testSetupsListBusinessModel = testSetupsListBusinessModel;
            _progressDialog = progressDialogService;

            AddCommand = new Command(AddTestsSetup);
            DeleteCommand = new Command<TestSetupBase>(Delete);
            SearchCommand = new Command(Search);

            // Registered once here; the handler itself checks IsPageActive, so updates received
            // while the page is inactive are dropped there.
            messenger.Register<TestSetupListUpdateMessage>(this, OnTestSetupUpdate);
        }

        /// <summary>
        /// This is async void, so nothing awaits it. An update that arrives while a load runs
        /// (IsBusy) or while the page is inactive is skipped, and the next Initialize reloads the
        /// list anyway.
        /// </summary>
        private async void OnTestSetupUpdate(TestSetupListUpdateMessage obj)
        {
            if (IsBusy || !IsPageActive)
            {
                return;
            }

            await RefreshInternal();
        }

        public TestSetupBase SelectedTestSetup
        {
            get { return _selectedTestSetup; }
            set
            {
                if (Equals(_selectedTestSetup, value))
                {
                    return;
                }

                _selectedTestSetup = value;
                OnPropertyChanged(nameof(SelectedTestSetup));

                // Handling the selection navigates and then sets this property back to null, which
                // re-enters the setter. The null pass does nothing, and clearing the selection
                // lets the same item be picked again.
                OnTestSetupSelected(_selectedTestSetup);
            }
        }

        private bool _isPageactive;
        public bool IsPageActive
        {
            get { return _isPageactive; }
            set
            {
                if (_isPageactive == value)
                {
                    return;
                }

                _isPageactive = value;
                OnPropertyChanged(nameof(IsPageActive));
            }
        }

        public async Task Refresh()
        {
            // The dialog service is optional: without one, the list still loads, only with no
            // spinner.
            var progressDialog = this._progressDialog?.GetProgressDialog(ProgressMeterType.Spinner);

            try
            {
                if (progressDialog != null)
                {
                    await progressDialog.ShowDialog((LANLADOR.AppShell.Kernel.AppCore.Resources.Translations.Text_PleaseWait), string.Empty);
                }

                await RefreshInternal();
            }
            catch (Exception ex)
            {
                Logger.Exception($"TestSetupsListViewModel: Refresh Failure ", ex);
            }
            finally
            {
                // Closed in finally, so a failed load does not leave the spinner showing.
                if (progressDialog != null)
                {
                    await progressDialog.Cancel();
                }
            }
        }

        /// <summary>
        /// Loads with no spinner. IsBusy stays true for the whole fetch, which is what makes update
        /// messages skip while it runs. On failure the old list stays and the error is only logged.
        /// </summary>
        public async Task RefreshInternal()
        {
            try
            {
                IsBusy = true;
                var tests = await _testSetupsListBusinessModel.GetTestSetupList();
                // A new collection replaces the old one, so the setter's reference check passes
                // and bindings reload.
                TestSetups = new ObservableCollection<TestSetupBase>(tests);
            }
            catch (Exception ex)
            {
                Logger.Exception($"TestSetupsListViewModel: Refresh Failure ", ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public string SearchText
        {
            get
            {   return _searchText;  }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    // Raising TestSetups makes bindings read the getter again, which applies the
                    // new filter; the search command then raises it once more.
                    OnPropertyChanged(nameof(TestSetups));
                    OnPropertyChanged(nameof(SearchText));
                    if (SearchCommand.CanExecute(null))
                        SearchCommand.Execute(null);
                }
            }
        }
        public ICommand SearchCommand
        {
            get { return _searchCommand; }
            set
            {
                if(Equals(_searchCommand, value))
                {
                    return;
                }
                _searchCommand = value;
                OnPropertyChanged(nameof(SearchCommand));
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (Equals(_deleteCommand, value))
                {
                    return;
                }

                _deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        public ObservableCollection<TestSetupBase> TestSetups
        {
            get
            {
                // With a non-empty search, this returns a new collection of the setups whose names
                // contain the text, ignoring case through ToLower; for example, "pump" matches
                // "Main PUMP Test". No match gives an empty collection. With an empty search it
                // returns the stored collection itself, which is null before the first load.
                var obsTestSetups = new ObservableCollection<TestSetupBase>();
                if (_testSetups != null && !string.IsNullOrEmpty(_searchText))
                {
                    var filteredList = _testSetups.Where(e => e.Name.ToLower().Contains(_searchText.ToLower())).ToList();
                    if (filteredList.Any())
                    {
                        obsTestSetups = new ObservableCollection<TestSetupBase>(filteredList);
                    }
                    return obsTestSetups;
                }
                return _testSetups;
            }
            set
            {
                // Compared by reference, so only a different collection instance is stored and
                // announced.
                if (Equals(_testSetups, value))
                {
                    return;
                }

                _testSetups = value;
                OnPropertyChanged(nameof(TestSetups));
            }
        }

        public ICommand AddCommand
        {
            get { return _addCommand; }
            set
            {
                if (Equals(_addCommand, value))
                {
                    return;
                }

                _addCommand = value;
                OnPropertyChanged(nameof(AddCommand));
            }
        }

        private void Search()
        {
            //No need to call refresh, in OnPropertyChanged, it automatically run a binding on ItemSource i.e TestSetups and apply filter on that list
            OnPropertyChanged(nameof(TestSetups));
        }

        private void OnTestSetupSelected(TestSetupBase selectedTestSetup)
        {
            try
            {
                if (selectedTestSetup != null)
                {
                    NavigationService.NavigateTo(PageKey.TestSetupsDetailPageUrl, new object[] { selectedTestSetup });
                    SelectedTestSetup = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception($"Navigation Error ", ex);

                _dialogService.ShowMessageBox(Translations.PageErrorMessage,
                    ApplicationConstants.ApplicationName);
            }
        }

        /// <summary>
        /// The confirmation title is the delete title followed by the setup name. Only a yes answer
        /// deletes, and then the full Refresh with spinner runs. Any exception, including one from
        /// a null argument, is logged and no refresh follows.
        /// </summary>
        private async void Delete(TestSetupBase testSetup)
        {
            try
            {
                var answer = await _dialogService.ShowMessage(Translations.TestSetupPage_DeleteMsg,
                        Translations.Text_DeleteTitle + testSetup.Name,
                        Translations.Text_Yes, Translations.Text_Cancel, null);

                if (answer)
                {
                    await _testSetupsListBusinessModel.DeleteTestSetup(testSetup);
                    await Refresh();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception($"TestSetupsListViewModel: Delete Failure ", ex);
            }
        }

        private void AddTestsSetup()
        {
            try
            {
                // A navigation failure is logged and reported in a message box titled with the
                // application name.
                NavigationService.NavigateTo(PageKey.TestSetupsCreateFirstPageUrl);
            }
            catch (Exception ex)
            {
                Logger.Exception($"Navigation Error ", ex);

                _dialogService.ShowMessageBox(Translations.PageErrorMessage,
                    ApplicationConstants.ApplicationName);
            }
        }

        public Task Initialize()
        {
            // The page is marked active first, so once this load finishes, update messages reload
            // the list.
            IsPageActive = true;
            return Refresh();
        }

        public Task Uninitialize()
        {
            // Inactive pages ignore update messages; the next Initialize reloads the list instead.
            IsPageActive = false;
            return Extensions.CompletedTask;
        }

        ILogger IBaseViewModel.Logger
        {
            get { return Logger; }
        }

        INavigationService IBaseViewModel.NavigationService
        {
            get { return NavigationService; }
        }
    }
}
