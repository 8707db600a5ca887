/*
 * Backs a page that both creates and renames projects. A null CurrentProject means create mode and
 * a non-null one means edit mode; Refresh derives the title and the editable name from that
 * choice. The save command checks the entered name against the project list, then calls the
 * business model's create or update method, clears CurrentProject and goes back one page.
 * Initialize calls Refresh, so CurrentProject must be assigned before Initialize runs for edit
 * mode to appear.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    public class ProjectCreateEditViewModel : BaseViewModel, IProjectCreateEditViewModel
    {
        private readonly IToastNotificationService _notificationService;
        private readonly IProjectCreateEditBusinessModel _projectCreateEditBusinessModel;
        private readonly IProjectListBusinessModel _projectListBusinessModel;

        public ProjectCreateEditViewModel(INavigationService navigationService,
            IProjectListBusinessModel projectListBusinessModel, IToastNotificationService notificationService,
            IProjectCreateEditBusinessModel projectCreateEditBusinessModel, ILogger logger) : base(logger, navigationService)
        {
            _notificationService = notificationService;
            _projectCreateEditBusinessModel = projectCreateEditBusinessModel;
            _projectListBusinessModel = projectListBusinessModel;
            CancelCommand = new Command(GoBackToProjectList);
            CreateEditCommand = new Command(CreatEditProject);
        }

        private string _projectName;

        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                if (string.Equals(_projectName, value, StringComparison.Ordinal)) return;
                _projectName = value;
                OnPropertyChanged(nameof(ProjectName));
            }
        }

        private Project _currentProject;

        public Project CurrentProject //Name gets set only on save
        {
            get { return _currentProject; }
            set
            {
                if (Equals(_currentProject, value)) return;
                _currentProject = value;
                OnPropertyChanged(nameof(CurrentProject));
            }
        }

        /// <summary>
        ///     Sets the view data bindings
        /// </summary>
        public void Refresh()
        {
            if (CurrentProject == null)
            {
                Title = Translations.ProjectCreateEdit_TitleCreate;
                ProjectName = "";
            }
            else
            {
                // Editing a project named Alpha, for example, gives the edit title followed by " -
                // Alpha" and prefills the name box with Alpha.
                Title = Translations.ProjectCreateEdit_TitleEdit + " - " + CurrentProject.Name;
                ProjectName = CurrentProject.Name;
            }
        }

        /// <summary>
        ///     Clears the view data bindings
        /// </summary>
        public void Clear()
        {
            ProjectName = "";
            CurrentProject = null;
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        private ICommand _createEditCommand;

        public ICommand CreateEditCommand
        {
            get { return _createEditCommand; }
            set
            {
                if (Equals(_createEditCommand, value)) return;
                _createEditCommand = value;
                OnPropertyChanged(nameof(CreateEditCommand));
            }
        }

        /// <summary>
        /// Runs as async void from CreateEditCommand. Errors are logged only: no toast is shown and
        /// the page stays open.
        /// </summary>
        private async void CreatEditProject()
        {
            try
            {
                // Only null or empty is rejected; a name made of spaces passes.
                if (string.IsNullOrEmpty(ProjectName))
                {
                    _notificationService.Notify(Translations.ProjectCreateEdit_ToastMessageName);
                    return;
                }

                var projectList = await _projectListBusinessModel?.GetProjectList();
                // Names are compared with ==, so matching is case-sensitive: Alpha and alpha count
                // as different projects.
                var projectExists = projectList != null && projectList.Any(p => p.Name == ProjectName);

                if (CurrentProject == null) //New project
                {
                    //Check if a project with the same name already exists
                    if (projectExists)
                    {
                        _notificationService.Notify(Translations.ProjectCreateEdit_ToastDuplicateName);
                        return;
                    }

                    var newProject = new Project {Name = ProjectName};
                    await _projectCreateEditBusinessModel.CreateProject(newProject);
                }
                else //Project Edit
                {
                    // Keeping the current name is allowed even though it matches itself in the
                    // list. Renaming Alpha to Beta is refused when Beta exists, while saving Alpha
                    // unchanged goes on to UpdateProject.
                    if (projectExists && CurrentProject.Name != ProjectName)
                    {
                        _notificationService.Notify(Translations.ProjectCreateEdit_ToastDuplicateName);
                        return;
                    }

                    // The existing object is changed in place and then passed to UpdateProject.
                    CurrentProject.Name = ProjectName;
                    await _projectCreateEditBusinessModel.UpdateProject(CurrentProject);
                }

                // Returns the view model to create mode, so the next Refresh shows a blank create
                // form unless CurrentProject is set again.
                CurrentProject = null; //Reset
                await NavigationService.GoBack(true);
            }
            catch (Exception ex)
            {
                Logger.Exception($"{nameof(ProjectCreateEditViewModel)}: Create and Edit project Failure ", ex);
            }
        }

        /// <summary>
        ///     Navigates back to the project list page
        /// </summary>
        private void GoBackToProjectList()
        {
            // Leaves without saving or clearing anything, so CurrentProject and ProjectName keep
            // their values.
            NavigationService.GoBack();
        }

        public Task Initialize()
        {
            Refresh();
            return Extensions.CompletedTask;
        }

        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }

        ILogger IBaseViewModel.Logger => Logger;

        INavigationService IBaseViewModel.NavigationService => NavigationService;
    }
}
