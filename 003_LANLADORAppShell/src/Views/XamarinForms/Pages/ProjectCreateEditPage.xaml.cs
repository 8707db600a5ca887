/*
 * Backs a modal page that resolves its view model from the service locator, clears it, and, when
 * given a project, hands that project over for editing.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using CommonServiceLocator;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    public partial class ProjectCreateEditPage : BasePage<IProjectCreateEditViewModel>, IModalPage
    {
        private readonly IProjectCreateEditViewModel _viewModel;

        public ProjectCreateEditPage()
        {
            InitializeComponent();
            // Set before ViewModel is read, since that property returns this field.
            _viewModel = ServiceLocator.Current.GetInstance<IProjectCreateEditViewModel>();
            ViewModel.Clear();
        }

        public ProjectCreateEditPage(Project project)
        {
            InitializeComponent();
            _viewModel = ServiceLocator.Current.GetInstance<IProjectCreateEditViewModel>();
            ViewModel.Clear();
            // Assigned after Clear, so the reset happens first.
            ViewModel.CurrentProject = project;
        }

        public override IProjectCreateEditViewModel ViewModel
        {
            get { return _viewModel; }
        }
    }
}
