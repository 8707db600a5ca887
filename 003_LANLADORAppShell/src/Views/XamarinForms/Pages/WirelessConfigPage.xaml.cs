/*
 * Code-behind for a Xamarin.Forms page that gets its wireless-config view model from the service
 * locator and passes picker selection changes on to it.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WirelessConfigPage : BasePage<IWirelessConfigViewModel>
    {
        readonly IWirelessConfigViewModel _viewModel;

        public WirelessConfigPage()
        {
            InitializeComponent();

            // Resolved once per page instance; the ViewModel override returns this same object.
            _viewModel = ServiceLocator.Current.GetInstance<IWirelessConfigViewModel>();
        }

        public override IWirelessConfigViewModel ViewModel
        {
            get { return _viewModel; }
        }

        void Handle_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Sends the picker's new index, which is -1 when nothing is selected.
            ViewModel.SelectedIndexChanged((sender as Picker).SelectedIndex);
        }
    }
}
