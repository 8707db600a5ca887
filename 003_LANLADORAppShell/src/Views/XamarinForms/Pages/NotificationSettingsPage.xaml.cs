/*
 * Settings page, marked modal through IModalPage, that takes its notification-settings view model
 * from the global service locator when constructed and exposes it through the base page's
 * ViewModel property.
 */
#region Using Directives

#region Global Using Directives

using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.MarkupExtensions;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

#region Local Using Directives

using LANLADOR.AppShell.Views.XamarinForms.Interfaces;

#endregion

#endregion

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    public partial class NotificationSettingsPage :
        BasePage<INotificationSettingsViewModel>,
        IModalPage
    {
        private readonly INotificationSettingsViewModel _viewModel;

        public NotificationSettingsPage()
        {
            // Resolved before InitializeComponent, so ViewModel already returns an instance while
            // the XAML loads.
            _viewModel = ServiceLocator.Current.GetInstance<INotificationSettingsViewModel>();

            InitializeComponent();
        }

        #region Public Overrides Properties

        /// <summary>
        /// Each call returns the single instance resolved in the constructor.
        /// </summary>
        public override INotificationSettingsViewModel ViewModel {
            get { return _viewModel; }
        }

        #endregion
    }
}
