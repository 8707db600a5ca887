/*
 * Backs the open source license page, exposing one command that navigates to the external
 * component list page. A navigation failure is logged and reported to the user in a message box
 * instead of propagating.
 */
using System;
using System.Windows.Input;

using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;

using GalaSoft.MvvmLight.Views;
using INavigationService = LANLADOR.AppShell.Services.Interfaces.INavigationService;
using IDialogService = LANLADOR.AppShell.Services.Interfaces.IDialogService;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// ICD.  View model for the open source license page
    /// </summary>
    public class OpenSourceLicenseViewModel : BaseViewModel, IOpenSourceLicenseViewModel
    {
        #region Member Variables

        private readonly IDialogService _dialogService;

        private ICommand _openSourceLicensesCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// ICD.  Constructor for OpenSourceLicenseViewModel
        /// </summary>
        /// <param name="logger">The app logger object</param>
        /// <param name="navigationService">The navigation service</param>
        /// <param name="dialogService">The app dialog service</param>
        public OpenSourceLicenseViewModel(ILogger logger, INavigationService navigationService, IDialogService dialogService) : base(logger, navigationService)
        {
            _dialogService = dialogService;

            // The command wraps the private method so the view can bind a button to it.
            OpenSourceLicensesCommand = new Command(OpenSourceLicenses);
        }
        #endregion

        #region Properties
        public ICommand OpenSourceLicensesCommand
        {
            get { return _openSourceLicensesCommand; }

            set
            {
                // The command is assigned once in the constructor; the equality check only skips
                // reassigning the same instance.
                if (Equals(_openSourceLicensesCommand, value)) return;

                _openSourceLicensesCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Navigation

        private void OpenSourceLicenses()
        {
            try
            {
                NavigationService.NavigateTo(PageKey.ExternalComponentListPageUrl, true);

            }
            catch (Exception ex)
            {
                // Catching here keeps a failed navigation from escaping the command handler; the
                // user sees the generic page error message under the app name.
                Logger.Exception("Navigation Error ", ex);
                _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }
        #endregion
    }
}
