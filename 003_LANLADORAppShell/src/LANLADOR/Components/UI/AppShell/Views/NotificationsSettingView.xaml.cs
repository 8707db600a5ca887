/*
 * Resolves a notifications toggle view model from the service locator, makes it the binding
 * context, and copies each switch toggle into its AppShellHandlesNotifications flag.
 */
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    public partial class NotificationsSettingView : StackLayout
    {
        private readonly INotificationsToggleControlViewModel _viewModel;

        public NotificationsSettingView()
        {
            InitializeComponent();
            this._viewModel = ServiceLocator.Current.GetInstance<INotificationsToggleControlViewModel>();
            this.BindingContext = this._viewModel;

        }

        private void Handle_RemoteNotification_Toggled(object sender, ToggledEventArgs e)
        {
            // The write is skipped once BindingContext is cleared, but it targets the field
            // resolved in the constructor, not the current context.
            if (this.BindingContext != null)
            {
                this._viewModel.AppShellHandlesNotifications = e.Value;
            }



        }


    }
}
