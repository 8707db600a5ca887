/*
 * Builds this modal page's XAML layout, then takes its list view model from the global service
 * locator and exposes it through the base page's ViewModel property.
 */
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static CommonServiceLocator.ServiceLocator;
using LANLADOR.AppShell.ViewModels.Interfaces;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LimitListPage : BasePage<ILimitListViewModel>, IModalPage
    {
        private readonly ILimitListViewModel _viewModel;

        public LimitListPage()
        {
            InitializeComponent();
            // Whether pages share one view model depends on how the locator registers this
            // interface.
            _viewModel = Current.GetInstance<ILimitListViewModel>();
        }

        public override ILimitListViewModel ViewModel => _viewModel;
    }
}
