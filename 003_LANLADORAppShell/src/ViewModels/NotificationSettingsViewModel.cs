/*
 * Supplies the notification settings page with the views it shows. The bindable collection is
 * replaced by Initialize with a new one holding a single NotificationsSettingView. The explicit
 * interface members hand out the base class's logger and navigation service.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.Components.UI.AppShell.Views;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    public class NotificationSettingsViewModel : BaseViewModel, INotificationSettingsViewModel
    {
        ILogger IBaseViewModel.Logger
        {
            get { return Logger; }
        }

        INavigationService IBaseViewModel.NavigationService
        {
            get { return NavigationService; }
        }

        public ObservableCollection<View> Views
        {
            get { return _views; }
            set
            {
                if (Equals(_views, value))
                {
                    return;
                }

                _views = value;
                OnPropertyChanged(nameof(Views));
            }
        }

        private ObservableCollection<View> _views = new ObservableCollection<View>();

        public NotificationSettingsViewModel(

            ILogger logger,
            INavigationService navigationService) : base(logger, navigationService)
        {
        }

        public Task Initialize()
        {
            // A new collection instance is made each time, so the setter's reference check never
            // matches the old one and bindings are always told to reload; the previous views are
            // dropped.
            Views = new ObservableCollection<View>
            {                
                new NotificationsSettingView() 
            };

            return Extensions.CompletedTask;
        }

        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }
    }
}
