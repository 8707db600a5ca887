/*
 * Backs a XAML page that creates a fiber group for a project or edits an existing one. Each
 * constructor resolves the view model from the service locator, clears it, and then seeds it with
 * either the project or the fiber group. Pressing back clears the current fiber group before the
 * default back handling runs.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiberGroupCreatePage : BasePage<IFiberGroupCreateViewModel>, IModalPage
    {
        #region Variable Declarations

        private readonly IFiberGroupCreateViewModel _viewModel;

        #endregion

        #region Constructor

        public FiberGroupCreatePage(Project project)
        {
            InitializeComponent();

            // This must run before any ViewModel call, because ViewModel returns this field and
            // would otherwise be null.
            _viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IFiberGroupCreateViewModel>();
            // Clearing comes first so that it does not wipe the project assigned on the next line.
            ViewModel.Clear();
            ViewModel.CurrentProject = project;
        }

        public FiberGroupCreatePage(FiberGroup fiberGroup)
        {
            InitializeComponent();

            _viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IFiberGroupCreateViewModel>();
            ViewModel.Clear();

            // A null group leaves the view model in its cleared state, as it would be for a new
            // group.
            if (fiberGroup != null)
            {
                ViewModel.CurrentFiberGroup = fiberGroup;
            }
        }
        #endregion

        /// <summary>
        /// Stops List View (Test Setup subview) to hightlight
        /// an Item when tapped once.
        /// </summary>
        private void OnListViewItemTapped(object sender, System.EventArgs e)
        {
            if (sender is ListView listView)
                listView.SelectedItem = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // Dropping the current group before base handling means the view model no longer holds
            // it after leaving.
            ViewModel.CurrentFiberGroup = null;
            return base.OnBackButtonPressed();
        }

        #region Overrides of BasePage<IFiberGroupCreateViewModel>

        public override IFiberGroupCreateViewModel ViewModel => _viewModel;

        #endregion
    }
}
