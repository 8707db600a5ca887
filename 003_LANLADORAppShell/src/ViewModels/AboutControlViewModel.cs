/*
 * Exposes the application name and version from ApplicationConstants for display, plus a command
 * that navigates to the installer page. The values are set once in the constructor, and the
 * setters raise PropertyChanged only when a value actually differs.
 */
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// The About section: application name and version, and the way to the installer page to
    /// check for updates while the Rogue is in use.
    /// </summary>
    public class AboutControlViewModel : BaseViewModel, IAboutControlViewModel
    {
        private string _applicationName;
        private string _applicationVersion;
        private ICommand _checkForUpdatesCommand;

        public AboutControlViewModel(ILogger logger, INavigationService navigationService) : base(logger, navigationService)
        {
            ApplicationName = ApplicationConstants.ApplicationName;
            ApplicationVersion = ApplicationConstants.VersionNumber;
            // Command takes an Action, so the async lambda becomes async void and Execute returns
            // before navigation finishes.
            CheckForUpdatesCommand = new Command(async () => await NavigationService.NavigateTo(PageKey.InstallerPageURL));
        }

        public string ApplicationName
        {
            get { return _applicationName; }
            set
            {
                if (_applicationName == value) return;
                _applicationName = value;
                OnPropertyChanged();
            }
        }

        public string ApplicationVersion
        {
            get { return _applicationVersion; }
            set
            {
                if (_applicationVersion == value) return;
                _applicationVersion = value;
                OnPropertyChanged();
            }
        }

        public ICommand CheckForUpdatesCommand
        {
            get { return _checkForUpdatesCommand; }
            set
            {
                // Compared with Equals, so reassigning the same command instance raises nothing.
                if (Equals(_checkForUpdatesCommand, value)) return;
                _checkForUpdatesCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed from ApplicationConstants.DisableRogue on each read and raises no
        /// PropertyChanged, so bindings see whatever value it has when they read it.
        /// </summary>
        public bool RogueEnabled => !ApplicationConstants.DisableRogue;
    }
}
