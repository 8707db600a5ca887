/*
 * Code-behind for a modal page whose view model is resolved from the global service locator
 * instead of being passed in, and is exposed through the base page's ViewModel override.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Pages;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms
{
    public partial class AlreadyPairedPage : BasePage<IAlreadyPairedViewModel>, IModalPage
    {
        private readonly IAlreadyPairedViewModel _viewModel;

        public AlreadyPairedPage()
        {
            InitializeComponent();
            // Resolved after InitializeComponent, so the XAML tree is built first.
            _viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAlreadyPairedViewModel>();
        }
        public override IAlreadyPairedViewModel ViewModel => _viewModel;

    }
}
