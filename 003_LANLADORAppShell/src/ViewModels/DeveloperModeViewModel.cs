/*
 * Backs the developer mode settings page: a command toggles the installer's developer mode and a
 * flag reports the resulting state, while an EnableUrlChange flag follows EnableUrlChangeMessage
 * broadcasts from elsewhere in the app. The installer service holds the real state; the view model
 * only mirrors it after each toggle.
 */
using System.Windows.Input;

using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Messages;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// ICD.  Holds developer mode settings for this app
    /// </summary>
    public class DeveloperModeViewModel : BaseViewModel, IDeveloperModeViewModel
    {

        #region  Member Variables

        private readonly IInstallerService _installerService;
        private readonly IMessenger _messenger;

        private ICommand _changeInstallerDeveloperModeCommand;

        /// <summary>
        /// Starts false and is refreshed from the installer service only after the command runs.
        /// </summary>
        private bool _installerDeveloperModeEnabled;

        private bool _enableUrlChange;

        #endregion

        #region Constructor

        /// <summary>
        /// ICD.  Constructor for DeveloperModeViewModel
        /// </summary>
        /// <param name="logger">The app logger object</param>
        /// <param name="navigationService">The app navigation object</param>
        /// <param name="installerService">The installer service</param>
        /// <param name="messenger">The app wide messenger object</param>
        public DeveloperModeViewModel(ILogger logger, INavigationService navigationService, IInstallerService installerService,  IMessenger messenger) : base(logger, navigationService)
        {
            _installerService = installerService;
            _messenger = messenger;
            // Wire up the commands
            ChangeInstallerDeveloperModeCommand = new Command(ChangeInstallerDeveloperMode);

            // Each message overwrites the flag, and a change is raised only when the value
            // differs.
            _messenger.Register<EnableUrlChangeMessage>(this, (obj) => { EnableUrlChange = obj.EnableUrlChange; });
        }

        #endregion

        #region Properties

        public ICommand ChangeInstallerDeveloperModeCommand
        {
            get { return _changeInstallerDeveloperModeCommand; }

            set
            {
                if (Equals(_changeInstallerDeveloperModeCommand, value)) return;

                _changeInstallerDeveloperModeCommand = value;
                OnPropertyChanged();
            }
        }

        public bool InstallerDeveloperModeEnabled
        {
            get
            {
                return _installerDeveloperModeEnabled;
            }
            set
            {
                if (_installerDeveloperModeEnabled == value)
                {
                    return;
                }

                _installerDeveloperModeEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool EnableUrlChange
        {
            get
            {
                return _enableUrlChange;
            }
            set
            {
                if (_enableUrlChange == value)
                {
                    return;
                }

                _enableUrlChange = value;
                OnPropertyChanged();
            }
        }

        #endregion
        #region Private Methods

        private void ChangeInstallerDeveloperMode()
        {
            // Chooses the action from the flag as the view last saw it: true disables, false
            // enables.
            if (InstallerDeveloperModeEnabled)
            {
                _installerService.DisableDeveloperMode();
            }
            else
            {
                _installerService.EnableDeveloperMode();
            }

            // Reads the state back from the service instead of negating the flag, so the view
            // shows what the service reports even if the call did not change it.
            InstallerDeveloperModeEnabled = _installerService.DeveloperModeEnabled;
            // Notifies even when the setter returned early on an unchanged value, so the bound
            // control resyncs.
            OnPropertyChanged(nameof(InstallerDeveloperModeEnabled));
        }
        #endregion
    }
}
