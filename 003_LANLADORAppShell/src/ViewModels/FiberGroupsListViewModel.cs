/*
 * Shows the fiber groups of one project, filtered live by search text, and sends add, edit, delete
 * and open actions to other pages. Initialize marks the page active and calls Refresh. Refresh
 * shows a spinner and calls RefreshInternal, which loads the groups through the business model
 * into the unfiltered list and also writes them onto CurrentProject. The FiberGroups getter builds
 * the filtered view from that list each time it is read. IsBusy and IsPageActive decide whether a
 * FiberGroupListUpdateMessage triggers a reload. CurrentProject must be set before Initialize, or
 * nothing is loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.Views.XamarinForms.Pages;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.ViewModels.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    public class FiberGroupsListViewModel : BaseViewModel, IFiberGroupsListViewModel
    {
        /// <summary>
        /// Project whose groups are listed; RefreshInternal reads its name and writes the loaded
        /// list back into its FiberGroups.
        /// </summary>
        private Project _currentProject;
        /// <summary>
        /// Unfiltered list as loaded; only the FiberGroups getter applies the search filter to it.
        /// </summary>
        private ObservableCollection<FiberGroup> _fiberGroups;
        private string _ProjectName;
        private readonly IDialogService _dialogService;
        private readonly IProgressDialogService _progressDialogService;
        private readonly IFiberGroupsListBusinessModel _fiberGroupsListBusinessModel;

        private ICommand _selectedCommand;
        public ICommand SelectedCommand
        {
            get => _selectedCommand;
            set
            {
                if (Equals(_selectedCommand, value))
                    return;
                _selectedCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _searchCommand;
        public ICommand SearchCommand
        {
            get => _searchCommand;
            set
            {
                if (Equals(_searchCommand, value))
                    return;
                _searchCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _addCommand;
        public ICommand AddCommand
        {
            get => _addCommand;
            set
            {
                if (Equals(_addCommand, value))
                    return;
                _addCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            set
            {
                if (Equals(_deleteCommand, value))
                    return;
                _deleteCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _editCommand;
        public ICommand EditCommand
        {
            get => _editCommand;
            set
            {
                if (Equals(_editCommand, value))
                    return;
                _editCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _resultCommand;
        public ICommand ResultCommand
        {
            get => _resultCommand;
            set
            {
                if (Equals(_resultCommand, value))
                    return;
                _resultCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts empty so the FiberGroups getter returns the unfiltered list until text is
        /// entered.
        /// </summary>
        private string _searchText = string.Empty;

        #region "Constructor"
        /// <summary>
		/// FiberGroupsListViewModel
		/// </summary>
        public FiberGroupsListViewModel(INavigationService navigationService, IFiberGroupsListBusinessModel fiberGroupsListBusinessModel, ILogger logger, IProgressDialogService progressDialogService, IDialogService dailogService, IMessenger messenger)
           : base(logger, navigationService)
        {
            _dialogService = dailogService;
            _fiberGroupsListBusinessModel = fiberGroupsListBusinessModel;
            _progressDialogService = progressDialogService;
            // SelectedCommand receives a group id string, while ResultCommand, DeleteCommand and
            // EditCommand receive the bound FiberGroup item; SearchCommand and AddCommand take no
            // parameter.
            SelectedCommand = new Command<string>(NavigateToTestPage);
            ResultCommand = new Command<FiberGroup>(NavigateToFiberResult);
            SearchCommand = new Command(Search);
            AddCommand = new Command(Add);
            DeleteCommand = new Command<FiberGroup>(Delete);
            EditCommand = new Command<FiberGroup>(Edit);

            // Lets changes made on other pages reload this list; the handler filters which
            // messages count.
            messenger.Register<FiberGroupListUpdateMessage>(this, OnFiberGroupListUpdate);
        }
        #endregion

        private async void OnFiberGroupListUpdate(FiberGroupListUpdateMessage fiberGroupListUpdateMessage)
        {
            // Ignores the message while a load is running, while the page is hidden (Uninitialize
            // cleared IsPageActive), or when it is about another project; this reload shows no
            // spinner, unlike Refresh.
            if (IsBusy || !IsPageActive || CurrentProject.Id != fiberGroupListUpdateMessage.ProjectId)
                return;
            await RefreshInternal();
        }

        private bool _isPageActive;
        public bool IsPageActive
        {
            get => _isPageActive;
            set
            {
                if (_isPageActive == value)
                    return;
                _isPageActive = value;
                OnPropertyChanged();
            }
        }

        public Project CurrentProject
        {
            get => _currentProject;
            set
            {
                if (Equals(_currentProject, value))
                    return;
                _currentProject = value;
                OnPropertyChanged();
            }
        }

        public string ProjectName
        {
            get => _ProjectName;
            set
            {
                if (string.Equals(_ProjectName, value, StringComparison.Ordinal))
                    return;
                _ProjectName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// To go to the test page
        /// </summary>
        /// <param name="fiberGroupId"></param>
        private async void NavigateToTestPage(string fiberGroupId)
        {
            try
            {
                // Fetches the group by id and attaches the current project so the test page
                // receives both in one object.
                var fiberGroup = await _fiberGroupsListBusinessModel.GetFiberGroupDetails(fiberGroupId);
                fiberGroup.Project = CurrentProject;
                await NavigationService.NavigateTo(PageKey.TestPageUrl, new object[] { fiberGroup });
            }
            catch (Exception ex)
            {
                // Errors are logged with the id and shown as a generic message box; nothing is
                // rethrown, since the command that calls this async void method cannot observe the
                // exception.
                Logger.Exception($"FiberGroupsListViewModel: NavigateToTestPage Failure for fiberGroupId: {fiberGroupId} ", ex);
                await _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }

        /// <summary>
        /// Setting null makes the getter return null whatever the search text, because the filter
        /// branch needs a non-null list.
        /// </summary>
        public void Clear()
        {
            FiberGroups = null;
        }

        public ObservableCollection<FiberGroup> FiberGroups
        {
            get
            {
                // Example: groups "North A" and "South B" with search "NOR" compare lowercased,
                // giving a new collection with "North A" only; a search matching nothing returns
                // an empty collection, not the full list.
                var fiberGroups = new ObservableCollection<FiberGroup>();
                if (_fiberGroups != null && !String.IsNullOrEmpty(_searchText))
                {
                    var filteredFiberGroups = _fiberGroups.Where(fiberGroup => fiberGroup.Name.ToLower().Contains(_searchText.ToLower())).ToList();
                    if (filteredFiberGroups.Any())
                        fiberGroups = new ObservableCollection<FiberGroup>(filteredFiberGroups);
                    return fiberGroups;
                }
                // With no search text, the stored collection instance itself is returned.
                return _fiberGroups;
            }
            set
            {
                // ObservableCollection compares by reference, so only assigning a different
                // instance raises a change.
                if (Equals(_fiberGroups, value))
                {
                    return;
                }
                _fiberGroups = value;
                OnPropertyChanged();
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    // Raising FiberGroups makes bindings re-read the filtered getter; the
                    // SearchCommand that follows raises the same notification again through
                    // Search.
                    OnPropertyChanged(() => FiberGroups);
                    OnPropertyChanged();
                    if (SearchCommand.CanExecute(null))
						SearchCommand.Execute(null);
					
                }
            }
        }

        /// <summary>
        /// Returns at once when a load is in progress, so a Refresh requested by Delete at that
        /// moment is skipped.
        /// </summary>
        public async Task Refresh()
        {
            if (IsBusy)
                return;

            // The progress service may be null; the dialog is then skipped and the load still
            // runs.
            var progressDialog = _progressDialogService?.GetProgressDialog(ProgressMeterType.Spinner);
            try
            {
                if (progressDialog != null)
                    await progressDialog.ShowDialog(Translations.Text_PleaseWait, string.Empty, false, null);
                await RefreshInternal();
            }
            catch (Exception ex)
            {
                // RefreshInternal catches its own load errors, so this mainly sees failures from
                // showing the dialog.
                Logger.Exception("FiberGroupsListViewModel: Refresh Failure ", ex);
            }
            finally
            {
              
                 // Runs even when loading fails, so the spinner is always dismissed.
                 if (progressDialog != null)
                    await progressDialog.Cancel();
            }

        }
        public async Task RefreshInternal()
        {
            try
            {
                // Set before the load and cleared in finally, so the IsBusy guards in Refresh and
                // OnFiberGroupListUpdate skip overlapping loads; with no CurrentProject, the list
                // is left unchanged.
                IsBusy = true;
                if (CurrentProject != null)
                {
                    ProjectName = CurrentProject.Name;
                    var fiberGroupListResult = await _fiberGroupsListBusinessModel.GetFiberGroupNameList(CurrentProject);
                    // A new collection instance makes the setter raise a change; the same result
                    // also goes on the project so later readers of CurrentProject.FiberGroups see
                    // it.
                    FiberGroups = new ObservableCollection<FiberGroup>(fiberGroupListResult);
                    CurrentProject.FiberGroups = fiberGroupListResult;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("FiberGroupsListViewModel: Refresh Failure ", ex);
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// To go fiber results
        /// </summary>
        /// <param name="fibergroup"></param>
        private async void NavigateToFiberResult(FiberGroup fibergroup)
        {
            try
            {
                // Reloads the group by the item's id instead of passing the list item to the
                // result page.
                var fiberGroup = await _fiberGroupsListBusinessModel.GetFiberGroupDetails(fibergroup.Id);
                await NavigationService.NavigateTo(PageKey.FiberGroupsResultPageUrl, new object[] { fiberGroup });
            }
            catch (Exception ex)
            {
                Logger.Exception("FiberGroupsListViewModel: NavigateToFiberResult Failure ", ex);
                await _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }

        private async void Edit(FiberGroup fiberGroup)
        {
            try
            {
                // Builds the page directly with the group and hands the project to its view model
                // before navigating, unlike Add, which passes the project through a page key.
                var page = new FiberGroupCreatePage(fiberGroup);
                page.ViewModel.CurrentProject = CurrentProject;
                await NavigationService.NavigateTo(page);
            }
            catch (Exception ex)
            {
                Logger.Exception("FiberGroupsListViewModel: Edit Failure ", ex);
                await _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }

        /// <summary>
        /// To delete fiber groups
        /// </summary>
        /// <param name="fiberGroup">FiberGroup</param>
        private async void Delete(FiberGroup fiberGroup)
        {
            try
            {
                // A successful delete is followed by a full Refresh with spinner; if the delete
                // throws, the refresh is skipped and the error is only logged, with no dialog.
                await _fiberGroupsListBusinessModel.DeleteFiberGroup(fiberGroup);
                await Refresh();
            }
            catch (Exception exception)
            {
                Logger.Exception("FiberGroupsListViewModel: Delete Error ", exception);
            }

        }

        /// <summary>
        /// To search the fiber group
        /// </summary>
        private void Search()
        {
            // Filtering happens in the FiberGroups getter, so raising its change notification is
            // all a search needs.
            OnPropertyChanged(() => FiberGroups);
        }


        /// <summary>
        /// To add fiber groups
        /// </summary>
        private void Add()
        {
            try
            {
                // The project is passed as the navigation argument so the create page knows where
                // the new group belongs.
                NavigationService.NavigateTo(PageKey.FiberGroupCreatePageUrl, new object[] { CurrentProject });
            }
            catch (Exception ex)
            {
                Logger.Exception("FiberGroupsListViewModel: Add Failure ", ex);
                _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }

        /// <summary>
        /// Marks the page active before loading so update messages are accepted from now on.
        /// </summary>
        public Task Initialize()
        {
            IsPageActive = true;
            return Refresh();
        }

        public Task Uninitialize()
        {
            // Update messages are ignored while inactive; the loaded list is kept for when the
            // page returns.
            IsPageActive = false;
            return Extensions.CompletedTask;
        }
    }
}
