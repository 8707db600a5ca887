/*
 * Code-behind that resolves its view model from the global service locator, refreshes it, and then
 * makes it the page's binding context.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    public partial class MitetoAddressView
    {
        private readonly IMitetoAddressViewModel _mitetoAddressViewModel;

        public MitetoAddressView()
        {
            InitializeComponent();

			_mitetoAddressViewModel = ServiceLocator.Current.GetInstance<IMitetoAddressViewModel>();
		    // Runs on every construction of the view, before the binding context is set.
		    _mitetoAddressViewModel.Refresh();


            BindingContext = _mitetoAddressViewModel;
        }
    }
}
