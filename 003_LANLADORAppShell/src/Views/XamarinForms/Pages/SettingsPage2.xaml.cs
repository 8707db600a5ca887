/*
 * Settings page that resolves its view model from the service locator on construction and, when a
 * list row is tapped, clears the row's selection and runs that row's navigation command.
 */
using LANLADOR.AppShell.Kernel;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using LANLADOR.AppShell.ViewModels;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage2 : BasePage<SettingsPageViewModel2>, IModalPage
    {
        private readonly SettingsPageViewModel2 _viewModel;

        public SettingsPage2()
        {
            InitializeComponent();

            // Resolve the view model
            _viewModel = ServiceLocator.Current.GetInstance<SettingsPageViewModel2>();
        }

        /// <summary>
        /// Returns the instance resolved in the constructor instead of resolving again.
        /// </summary>
        public override SettingsPageViewModel2 ViewModel => _viewModel;

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            SettingItemViewModel2 setting = e.Item as SettingItemViewModel2;
            ListView list = (ListView)sender;
            // Clearing the selection keeps the tapped row from staying highlighted after
            // navigation.
            list.SelectedItem = null;

            // Items of other types are ignored, though their selection is still cleared.
            if (setting != null)
            {
                setting.NavigateToSettingPageCommand.Execute(null);
            }
        }
    }
}
