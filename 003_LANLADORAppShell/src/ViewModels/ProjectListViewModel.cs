/*
 * Backs a project list page by loading projects from the business model, filtering them by search
 * text whenever the list is read, and turning selection, add, edit and delete into navigation or
 * business-model calls. Initialize marks the page active and refreshes under a progress dialog.
 * Uninitialize clears that flag, so ProjectListUpdateMessage broadcasts, which otherwise trigger a
 * silent reload, are ignored while the page is hidden. Broadcasts are also ignored while a load is
 * running. Navigation failures are logged and shown in a message box, while load and delete
 * failures are only logged.
 */
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    public class ProjectListViewModel : BaseViewModel, IProjectListViewModel
    {
        private readonly IProjectListBusinessModel _projectListBusinessModel;
        private readonly IDialogService _dialogService;
        private readonly IProgressDialogService _progressDialog;
        private ObservableCollection<Project> _projects;
        private Project _projectselected;
        private ICommand _searchCommand;
        private ICommand _addCommand;
        private ICommand _deleteCommand;
        private ICommand _editCommand;

        public ProjectListViewModel(INavigationService navigationService, IProjectListBusinessModel projectListBusinessModel, ILogger logger, IProgressDialogService progressDialog, IDialogService dailogService, IMessenger messenger) : base(logger, navigationService)
        {
            _dialogService = dailogService;
            _projectListBusinessModel = projectListBusinessModel;
            _progressDialog = progressDialog;
            AddCommand = new Command(Add);
            SearchCommand = new Command(Search);
            DeleteCommand = new Command<Project>(Delete);
            EditCommand = new Command<Project>(Edit);
            // The messenger keeps this instance as a recipient, and each update message is routed
            // to OnProjectUpdate.
            messenger.Register<ProjectListUpdateMessage>(this, OnProjectUpdate);
        }

        /// <summary>
        /// Runs as async void because it is a messenger callback. IsBusy being true means a load is
        /// already under way, so overlapping reloads are skipped. RefreshInternal catches its own
        /// exceptions, so nothing escapes this handler.
        /// </summary>
        private async void OnProjectUpdate(ProjectListUpdateMessage message)
        {
            if (!IsBusy && IsPageActive)
            {
                await RefreshInternal();
            }
        }

        public Project ProjectSelected
        {
            get => _projectselected;
            set
            {
                // Re-assigning the project that is already selected returns here, so it neither
                // raises a change nor navigates a second time.
                if (Equals(_projectselected, value))
                    return;
                _projectselected = value;
                OnPropertyChanged("ProjectSelected");
                // Assigning null still raises the change, but NavigateToFiberGroupList only
                // navigates for a non-null project.
                NavigateToFiberGroupList();
            }
        }

        private void NavigateToFiberGroupList()
        {
            try
            {
                if (_projectselected != null)
                {
                    // The selected project is passed as the single navigation parameter for the
                    // fiber group list page.
                    NavigationService.NavigateTo(PageKey.FiberGroupsListPageUrl, new object[] { _projectselected });
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Navigation Error ", ex);
                _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }

        private string _searchText = string.Empty;

        public ICommand SearchCommand
        {
            get => _searchCommand;
            set
            {
                if (Equals(_searchCommand, value))
                    return;
                _searchCommand = value;
                OnPropertyChanged("SearchCommand");
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText == value)
                    return;
                _searchText = value;
                // Projects is raised before SearchText, so a bound list re-reads the filtered
                // result at once. The Search command that follows raises Projects a second time.
                OnPropertyChanged("Projects");
                OnPropertyChanged("SearchText");
                if (SearchCommand.CanExecute(null))
                    SearchCommand.Execute(null);
            }
        }

        public ICommand AddCommand
        {
            get => _addCommand;
            set
            {
                if (Equals(_addCommand, value))
                    return;
                _addCommand = value;
                OnPropertyChanged("AddCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            set
            {
                if (Equals(_deleteCommand, value))
                    return;
                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }

        public ICommand EditCommand
        {
            get => _editCommand;
            set
            {
                if (Equals(_editCommand, value))
                    return;
                _editCommand = value;
                OnPropertyChanged("EditCommand");
            }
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
                OnPropertyChanged("IsPageActive");
            }
        }

        public ObservableCollection<Project> Projects
        {
            get
            {
                // With search text present, each read builds a new collection of the projects
                // whose lower-cased Name contains the lower-cased text. For example, "fib" matches
                // "Fiber North". Items added to that returned copy do not reach _projects. No
                // match gives an empty collection, not null. Without search text, the stored
                // collection itself, possibly null, is returned.
                if (_projects != null && !string.IsNullOrEmpty(_searchText))
                {
                    var filteredProjectData = _projects.Where(e => e.Name.ToLower().Contains(_searchText.ToLower())).ToList();
                    ObservableCollection<Project> filteredProject = new ObservableCollection<Project>();
                    if (filteredProjectData != null && filteredProjectData.Any())
                    {
                        filteredProject = new ObservableCollection<Project>(filteredProjectData);
                    }
                    return filteredProject;
                }
                return _projects;
            }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                // Every refresh assigns a new instance and therefore always raises the change.
                if (Equals(_projects, value))
                    return;
                _projects = value;
                OnPropertyChanged("Projects");
            }
        }

        public async Task Refresh()
        {
            // If the service is absent or hands back no dialog, the refresh still runs, just
            // without visible progress.
            var progressDialog = _progressDialog?.GetProgressDialog(ProgressMeterType.Thermometer);
            try
            {
                if (progressDialog != null)
                {
                    await progressDialog.ShowDialog(Translations.Text_PleaseWait, string.Empty);
                }

                await RefreshInternal();
            }
            catch (Exception ex)
            {
                Logger.Exception("ProjectListViewModel: Refresh Project List Failure ", ex);
            }
            finally
            {
                // Closing the dialog sits in finally, so the dialog closes whether the load
                // succeeded, failed or threw.
                if (progressDialog != null)
                {
                    await progressDialog.Cancel();
                }
            }
        }

        public async Task RefreshInternal()
        {
            try
            {
                // IsBusy stays true for the whole fetch, which is what makes OnProjectUpdate skip
                // messages arriving meanwhile.
                IsBusy = true;
                Projects = new ObservableCollection<Project>(await _projectListBusinessModel.GetProjectList());
            }
            catch (Exception ex)
            {
                // On failure the previously loaded Projects stay in place, and the user is not
                // shown an error.
                Logger.Exception("ProjectListViewModel: Refresh Project List Failure ", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Clear()
        {
            // After Clear, Projects reads as null regardless of the search text.
            Projects = null;
        }

        private void Edit(Project project)
        {
            try
            {
                NavigationService.NavigateTo(PageKey.ProjectCreateEditPageUrl, new object[] { project });
            }
            catch (Exception ex)
            {
                Logger.Exception("Navigation Error", ex);
                _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }

        private void Search()
        {
            OnPropertyChanged("Projects");
        }

        private async void Delete(Project project)
        {
            try
            {
                // The dialog title is the delete title text followed by the project's name.
                // Declining the dialog does nothing further.
                var confirmation = await _dialogService.ShowMessage(Translations.ProjectListPage_DeleteMsg, Translations.Text_DeleteTitle + project.Name, Translations.Text_Yes, Translations.Text_Cancel, null);
                if (confirmation)
                {
                    await _projectListBusinessModel.DeleteProject(project);
                    // After a confirmed delete, the full Refresh runs, with its progress dialog,
                    // so the list reflects the removal.
                    await Refresh();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("ProjectListViewModel: Delete Failure ", ex);
            }
        }

        private void Add()
        {
            try
            {
                // Opens the same create/edit page as Edit, but with no project parameter.
                NavigationService.NavigateTo(PageKey.ProjectCreateEditPageUrl);
            }
            catch (Exception ex)
            {
                Logger.Exception("Navigation Error ", ex);
                _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }

        public Task Initialize()
        {
            // The flag is set before loading, so update messages that arrive after this load
            // finishes trigger reloads.
            IsPageActive = true;
            return Refresh();
        }

        public Task Uninitialize()
        {
            IsPageActive = false;
            // Returns an already completed task, since only the flag changes here.
            return Extensions.CompletedTask;
        }

        #region Explicit Interfaces

        /// <summary>
        /// These explicit interface members hand back the base class's logger and navigation
        /// service.
        /// </summary>
        ILogger IBaseViewModel.Logger => Logger;

        INavigationService IBaseViewModel.NavigationService => NavigationService;

        #endregion
    }
}
