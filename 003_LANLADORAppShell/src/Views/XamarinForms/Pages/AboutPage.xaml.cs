/*
 * Code-behind for a modal about page: loads its XAML layout, then fetches the view model once from
 * the service locator and returns it through the base page's ViewModel property.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{    
    public partial class AboutPage : BasePage<IAboutPageViewModel>, IModalPage
    {
        private readonly IAboutPageViewModel _viewModel;

        public AboutPage()
        {
            InitializeComponent();

            // Stored in a readonly field, so every ViewModel read on this page gets this same
            // instance.
            _viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAboutPageViewModel>();
        }

        public override IAboutPageViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }
    }
}
