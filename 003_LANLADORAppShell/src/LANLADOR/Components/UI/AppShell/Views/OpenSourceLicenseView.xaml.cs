/*
 * Code-behind that resolves its view model from the global service locator and binds the page to
 * it, with no refresh step.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    public partial class OpenSourceLicenseView
    {
        private readonly IOpenSourceLicenseViewModel _opensourceLicenseViewModel;

        public OpenSourceLicenseView()
        {
            InitializeComponent();

			// Each construction asks the locator again, so whether this is a shared or a new
			// instance depends on how the interface is registered.
			_opensourceLicenseViewModel =ServiceLocator.Current.GetInstance<IOpenSourceLicenseViewModel>();

            BindingContext = _opensourceLicenseViewModel;
        }
    }
}
