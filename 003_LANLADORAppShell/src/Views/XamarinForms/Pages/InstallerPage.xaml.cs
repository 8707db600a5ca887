/*
 * Connects a Xamarin.Forms page to an installer view model taken from the service locator. Each
 * time the page appears, it shows the settings control only if the view model's shortcut flag is
 * set. Button clicks and list taps go to the view model's commands, and only run when the command
 * exists and allows it.
 */
namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    using LANLADOR.AppShell.ViewModels.Interfaces;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class InstallerPage : BasePage<IInstallerViewModel>
    {
        private readonly IInstallerViewModel _viewModel;

        public InstallerPage()
            : base()
        {
            this.InitializeComponent();

            this._viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IInstallerViewModel>();
        }

        public override IInstallerViewModel ViewModel
        {
            get { return this._viewModel; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Because this runs on every appearance, a flag changed while the page was hidden
            // takes effect when the page comes back.
            this.settings.IsVisible = this.ViewModel.IsSettingsShortcutActive;
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
            if (this.ViewModel.SettingsClickedCommand != null && this.ViewModel.SettingsClickedCommand.CanExecute(null))
            {
                this.ViewModel.SettingsClickedCommand.Execute(null);
            }
        }

        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is the argument for both the CanExecute check and Execute, so the
            // command can accept or refuse each item on its own.
            if (this.ViewModel.ItemClickedCommand != null && this.ViewModel.ItemClickedCommand.CanExecute(e.Item))
            {
                this.ViewModel.ItemClickedCommand.Execute(e.Item);
            }
        }
    }
}
