/*
 * Xamarin.Forms page that lists external components, resolves its view model from the service
 * locator, and opens a tapped component's license address through the device.
 */
using System;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.ViewModels.Types;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    public partial class ExternalComponentListPage : BasePage<IExternalComponentsListViewModel>, Interfaces.IModalPage
    {
        private readonly IExternalComponentsListViewModel _viewModel;

        public ExternalComponentListPage()
        {
            InitializeComponent();
            // Resolved once per page instance; the ViewModel property returns this same object.
            _viewModel = ServiceLocator.Current.GetInstance<IExternalComponentsListViewModel>();
        }


        public override IExternalComponentsListViewModel ViewModel
        {
            get { return _viewModel;}
        }

        public void OpenSourceLicenseSelected(object sender, ItemTappedEventArgs args)
        {
            // Tapped items must be ExternalComponent with an absolute URL in EULAUrl, or the cast
            // or Uri constructor throws.
            Device.OpenUri(new Uri(((ExternalComponent)args.Item).EULAUrl));
            var listView = sender as ListView;
            if (listView != null)
            {
                // Clearing the selection removes the row highlight after the tap.
                listView.SelectedItem = null;
            }
        }
    }
}
