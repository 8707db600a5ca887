/*
 * Manages which miteTo server address the app talks to. Refresh builds the choice list from the
 * known environment keys, the current base URL if it is not among them, and a final "Other" entry,
 * then selects the current URL. Picking a listed address stores it in
 * ApplicationConstants.MitetoBaseUrl, signing out a logged-in user first; picking "Other" opens a
 * text prompt, and a well-formed absolute URL entered there is appended to the list and selected.
 * EnableUrlChange follows EnableUrlChangeMessage broadcasts and is reset to false on each Refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.MitetoClient;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Messages;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using INavigationService = LANLADOR.AppShell.Services.Interfaces.INavigationService;
using IDialogService = LANLADOR.AppShell.Services.Interfaces.IDialogService;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// ICD.  Holds the miteTo address settings for this app
    /// </summary>
    public class MitetoAddressViewModel : BaseViewModel, IMitetoAddressViewModel
    {

        #region  Member Variables

        private readonly IAccountBusinessModel _accountBusinessModel;
        private readonly IPopupDialogService _popupDialogService;
        private readonly IDialogService _dialogService;
        
        private readonly IMessenger _messenger;

        /// <summary>
        /// Starts empty, so the list is blank until Refresh runs.
        /// </summary>
        private ObservableCollection<string> _mitetoEnvironmentSettings = new ObservableCollection<string>();

        private bool _enableUrlChange;

        private string _selectedMiteToUrl;
       
        #endregion

        #region Constructor

        /// <summary>
        /// ICD.  Constructor for MitetoAddressViewModel
        /// </summary>
        /// <param name="logger">The app logger object</param>
        /// <param name="navigationService">The app navigation object</param>
        /// <param name="accountBusinessModel">AccountBusinessMode</param>
        /// <param name="popupDialogService">pop up dialog service</param>
        /// <param name="dialogService">The app dialog service</param>
        /// <param name="messenger">The app wide messenger object</param>
        public MitetoAddressViewModel(ILogger logger, INavigationService navigationService, IAccountBusinessModel accountBusinessModel, IPopupDialogService popupDialogService, IDialogService dialogService,IMessenger messenger) : base(logger, navigationService)
        {
            
            _accountBusinessModel = accountBusinessModel;
            _popupDialogService = popupDialogService;
            _dialogService = dialogService;
           
            _messenger = messenger;
           
            // Each message overwrites the flag, and a change is raised only when the value
            // differs.
            _messenger.Register<EnableUrlChangeMessage>(this, (obj) => { EnableUrlChange = obj.EnableUrlChange; });
            
        }

        #endregion

        #region Properties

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
        public ObservableCollection<string> MitetoEnvironmentSettings
        {
            get
            {
                return _mitetoEnvironmentSettings;
            }
            set
            {
                if (Equals(_mitetoEnvironmentSettings, value))
                {
                    return;
                }

                _mitetoEnvironmentSettings = value;
                OnPropertyChanged();
            }
        }

        public string SelectedMiteToUrl
        {
            get
            {
                return _selectedMiteToUrl;
            }
            set
            {
                // Re-selecting the current value is ignored, and a null value is ignored by the
                // check below.
                if (string.Equals(_selectedMiteToUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (value != null)
                {
                    switch (value)
                    {
                        // "Other" is never stored: the field keeps the previous address, which the
                        // prompt then shows as its starting text.
                        case "Other":
                            ChangeUrl();
                            break;
                        default:
                            {
                                _selectedMiteToUrl = value;
                                OnPropertyChanged();

                                // SignOutUser runs while ApplicationConstants.MitetoBaseUrl still
                                // holds the old address; its message shows the selected, new one.
                                // Empty values are stored but never trigger a sign-out.
                                if (string.IsNullOrEmpty(_selectedMiteToUrl)== false && _selectedMiteToUrl != ApplicationConstants.MitetoBaseUrl)
                                {
                                    Logger.Information("SettingsPageViewModel.SelectedaeRosUrl is about to log the user out");
                                    SignOutUser();
                                    ApplicationConstants.MitetoBaseUrl = _selectedMiteToUrl;
                                }
                            }
                            break;
                    }
                }

            }
        }
        #endregion
        #region Public Methods

        public void Refresh()
        {
            // Hides URL editing until an EnableUrlChangeMessage turns it back on.
            EnableUrlChange = false;
            var environments = new List<string>(MitetoEnvironment._envSettings.Keys);
            // Example: with keys A and B and a current base URL C, the list becomes A, B, C,
            // Other; if the base URL were B it would be A, B, Other.
            if (!MitetoEnvironment._envSettings.Keys.Contains(ApplicationConstants.MitetoBaseUrl))
            {
                environments.Add(ApplicationConstants.MitetoBaseUrl);
            }
            environments.Add("Other");

            MitetoEnvironmentSettings = new ObservableCollection<string>(environments);

            // This equals the stored base URL, so selecting it here never triggers a sign-out.
            SelectedMiteToUrl = ApplicationConstants.MitetoBaseUrl;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// async void: the caller does not wait, and an exception from showing the prompt is caught
        /// and logged here.
        /// </summary>
        private async void ChangeUrl()
        {
            try
            {
                // The callback receives whether OK was pressed and the edited text.
                await _popupDialogService.Show(Translations.ViewModel_Settings_miteToAddress, _selectedMiteToUrl, Translations.Text_Ok, Translations.Text_Cancel, (result, changedText) =>
                {
                    if (result)
                    {
                        // Surrounding whitespace is removed, and the trimmed text is what gets
                        // checked and stored.
                        var urlText = changedText.Trim();
                        // Only absolute URIs pass; text without a scheme fails and leads to the
                        // error dialog.
                        var isValidUrl = Uri.IsWellFormedUriString(urlText, UriKind.Absolute);
                        if (isValidUrl)
                        {
                            var environemnts = new List<string>();
                            environemnts.AddRange(_mitetoEnvironmentSettings.ToList());
                            // Appended after "Other", so entered addresses appear at the end of
                            // the list; entering the same address again adds a second copy.
                            environemnts.Add(urlText);

                            MitetoEnvironmentSettings = new ObservableCollection<string>(environemnts);
                            
                            // Goes through the setter, which signs out a logged-in user when the
                            // address differs from the current base URL and stores it as the base
                            // URL.
                            SelectedMiteToUrl = urlText;
                            ApplicationConstants.MitetoBaseUrl = urlText;
                        }
                        else
                        {
                            // Passes ChangeUrl as the dialog's callback so the prompt can come up
                            // again after the error.
                            _dialogService.ShowError(Translations.ViewModel_InvalidUrl, ApplicationConstants.ApplicationName, Translations.Text_Ok, ChangeUrl);
                        }
                    }
                    else
                    {
                        // Cancel reselects the current base URL.
                        SelectedMiteToUrl = ApplicationConstants.MitetoBaseUrl;
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Exception("Change Url exception", ex);
            }
                       
        }

        private void SignOutUser()
        {
            // Sign-out and the notice happen only when an authentication token is present.
            if (!string.IsNullOrEmpty(ApplicationConstants.AuthenticationToken))
            {
                _accountBusinessModel.SignOut();
                
                //message box should only be shown if there was a user logged in already when the user switches the url.
                _dialogService.ShowMessage($"{Translations.SettingsPage_SwitchUrlMessage}{_selectedMiteToUrl}", Translations.SettingsPage_Title);
            }
        }
        #endregion
    }
}
