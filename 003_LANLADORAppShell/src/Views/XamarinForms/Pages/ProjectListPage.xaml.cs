/*
 * Page code that resolves its project-list view model from the service locator and clears that
 * view model each time the page is built.
 */
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectListPage : BasePage<IProjectListViewModel>, IModalPage
    {        
        private readonly IProjectListViewModel _viewModel;

        public ProjectListPage()
        {
            InitializeComponent();
            // This must run before the Clear call, because the ViewModel property reads this field
            // and would otherwise return null.
            _viewModel = ServiceLocator.Current.GetInstance<IProjectListViewModel>();
            ViewModel.Clear();
        }

        public override IProjectListViewModel ViewModel
        {
            get
            {
                // Returns the instance resolved in the constructor instead of creating a new one.
                return _viewModel;
            }
        }
    }
}
