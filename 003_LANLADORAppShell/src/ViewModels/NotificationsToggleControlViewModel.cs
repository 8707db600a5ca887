/*
 * Backs an on/off switch that decides whether the app shell handles push notifications, keeping
 * the value in the Plugin.Settings store under one key. The constructor and Initialize read the
 * stored value, defaulting to false when nothing is saved. The property setter writes every real
 * change straight back to the store before notifying bindings.
 */
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace LANLADOR.AppShell.ViewModels
{
    public class NotificationsToggleControlViewModel : BaseViewModel, INotificationsToggleControlViewModel
    {
        private ISettings _settings;

        ILogger IBaseViewModel.Logger
        {
            get { return Logger; }
        }

        INavigationService IBaseViewModel.NavigationService
        {
            get { return NavigationService; }
        }

        private bool _appShellHandlesNotifications;
        public bool AppShellHandlesNotifications
        {
            get
            {
                return _appShellHandlesNotifications;
            }
            set
            {
                if (_appShellHandlesNotifications == value)
                {
                    return;
                }
                _appShellHandlesNotifications = value;
                // The value is stored before the change notification, so anything reacting to the
                // notification already finds the new value saved.
                _settings.AddOrUpdateValue(ApplicationConstants.LetAppShellHandlePushNotifications, value);

                OnPropertyChanged(nameof(AppShellHandlesNotifications));
            }
        }

        public NotificationsToggleControlViewModel(
            ILogger logger,
            INavigationService navigationService) : base(logger, navigationService)
        {
            this._settings = CrossSettings.Current;
            this._appShellHandlesNotifications = _settings.GetValueOrDefault(ApplicationConstants.LetAppShellHandlePushNotifications, false);
        }

        public Task Initialize()
        {
            // This assigns the field rather than the property, so the reload writes nothing back
            // to settings and raises no PropertyChanged for bindings.
            this._appShellHandlesNotifications = _settings.GetValueOrDefault(ApplicationConstants.LetAppShellHandlePushNotifications, false);
            return Extensions.CompletedTask;
        }

        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }
    }
}
