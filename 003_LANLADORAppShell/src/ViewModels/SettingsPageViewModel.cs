/*
 * Backs a settings screen that lists server addresses, lets the user pick one or type their own,
 * and writes the chosen address into ApplicationConstants.MitetoBaseUrl. It signs the user out
 * whenever the base address actually changes. Initialize calls Refresh, which resets the hidden
 * tap counter, rebuilds the address list and re-selects the current base address. The
 * SelectedMiteToUrl setter and ChangeUrl call into each other: choosing the "Other" entry opens a
 * text popup, and a confirmed absolute address is appended to the list and selected. Other
 * commands toggle installer developer mode, open the licence page, go back, or email a zip of the
 * log folder plus a database copy behind a spinner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.DAL.MitetoClient;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using LANLADOR.AppShell.AppCore.Enums;
using GalaSoft.MvvmLight.Views;
using INavigationService = LANLADOR.AppShell.Services.Interfaces.INavigationService;
using IDialogService = LANLADOR.AppShell.Services.Interfaces.IDialogService;
using ICSharpCode.SharpZipLib.Zip;
using Extensions = LANLADOR.AppShell.Views.XamarinForms.Helpers.Extensions;
using Xamarin.Forms;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.Services.Exceptions;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Views.XamarinForms.Services;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// Bindable properties raise PropertyChanged only when the value changes; most string
    /// properties compare ignoring case, so a change of letter case alone is dropped.
    /// </summary>
    public class SettingsPageViewModel : BaseViewModel, ISettingsPageViewModel
    {
        #region private variables

        private readonly IAccountBusinessModel _accountBusinessModel;
        private readonly IDialogService _dialogService;
        private readonly IAppShell2DrawerPageViewModel _drawerMenuViewModel;
        private readonly IFileService _fileService;
        private readonly ILogReader _logReader;
        private readonly ISqlite _dbService;
        private readonly IInstallerService _installerService;
        private readonly IProgressDialogService _progressDialogService;
        private readonly IEmailService _emailService;
        private readonly IPopupDialogService _popupDialogService;
        /// <summary>
        /// Created on the first email send and reused by every later send from this instance.
        /// </summary>
        private FastZip _fastZip;
        private string _appName;
        private bool _enableUrlChange;
        private string _rogueCarrierName;
        private string _rogueCarrierNumber;
        private string _rogueModuleName;
        private string _rogueModuleNumber;
        private string _selectedMiteToUrl;
        private string _versionNumber;
        /// <summary>
        /// Counts taps of ChangeUrlCommand; Refresh sets it back to 0, so the hidden address
        /// editing has to be unlocked again each time the page is initialized.
        /// </summary>
        private int _counterForEnablingUrlChange;
        private bool _installerDevMode;
        private bool _showRogueStatus;
        private int _urlSelectedIndex;

        #endregion

        #region ctor
        /// <summary>
        /// Only wires the commands and services and seeds the developer-mode flag from the
        /// installer service; the address list and selection are filled later, when Initialize
        /// calls Refresh.
        /// </summary>
        public SettingsPageViewModel(INavigationService navigationService, IAppShell2DrawerPageViewModel drawerMenuViewModel,
                            IAccountBusinessModel accountBusinessModel, ILogReader logReader, IFileService fileService, IDialogService dailogService, ILogger logger, IEmailService emailService, 
                                                ISqlite dbService, IPopupDialogService popupDialogService, IInstallerService installerService, IProgressDialogService progressDialogService) : base(logger:logger,
                                                navigationService: navigationService)
        {
            ChangeUrlCommand = new Command(ChangeaeRosUrl);
            EmailLogCommand = new Command(OnSendEmailCommand);
            CancelCommand = new Command(Cancel);
            OpenSourceLicensesCommand = new Command(OpenSourceLicenses);
            ChangeInstallerDeveloperModeCommand = new Command(ChangeInstallerDeveloperMode);
            _dialogService = dailogService;
            _drawerMenuViewModel = drawerMenuViewModel;
            _accountBusinessModel = accountBusinessModel;
            _logReader = logReader;
            _fileService = fileService;
            _emailService = emailService;
            _dbService = dbService;
            _popupDialogService = popupDialogService;
            _installerService = installerService;
            _progressDialogService = progressDialogService;
            InstallerDeveloperModeEnabled = _installerService.DeveloperModeEnabled;
            EnableUrlChange = false;
            SelectedMiteToUrl = null;
            UrlChangeCommand = new Command(ChangeUrl);
          
        }

        #endregion

        /// <summary>
        /// Opens a text popup pre-filled with the current selection; all work happens in the
        /// callback. The try/catch only covers what Show itself throws; failures are logged and no
        /// dialog is shown.
        /// </summary>
        private async void ChangeUrl()
        {
            try
            {

                await _popupDialogService.Show(Translations.ViewModel_Settings_miteToAddress, _selectedMiteToUrl,
                   Translations.Text_Ok, Translations.Text_Cancel, (result, changedText) =>
                   {
                       if (result)
                       {
                           string data = changedText.Trim();
                           if (Uri.IsWellFormedUriString(data, UriKind.Absolute))
                           {
                               // The typed address is appended after the existing entries, so it
                               // lands after "Other". Nothing checks for duplicates: entering the
                               // same address twice lists it twice. Building a new collection
                               // makes the setter raise PropertyChanged for the list.
                               List<string> list = new List<string>();
                               list.AddRange(_mitetoEnvironmentSettings.ToList());
                               list.Add(data);
                               MitetoEnvironmentSettings = new ObservableCollection<string>(list);
                               // Setting SelectedMiteToUrl signs the user out if the address
                               // differs from the base address. Only then is the base address
                               // assigned here. The explicit assignment also covers the case where
                               // the setter returns early because the value matches the selection
                               // while ignoring case.
                               SelectedMiteToUrl = data;
                               ApplicationConstants.MitetoBaseUrl = data;
                           }
                           else
                           {
                               // Dismissing the error calls ChangeUrl again, so the popup keeps
                               // reappearing until the user enters a well-formed address or
                               // cancels.
                               _dialogService.ShowError(Translations.ViewModel_InvalidUrl, ApplicationConstants.ApplicationName, Translations.Text_Ok, () =>
                               {
                                   ChangeUrl();
                               });

                           }
                       }
                       else
                       {
                           // On cancel the selection goes back to the base address. If the field
                           // already holds that address, ignoring case, the setter returns without
                           // raising a notification.
                           SelectedMiteToUrl = ApplicationConstants.MitetoBaseUrl;
                       }

                   });
            }
            catch (Exception e)
            {
                Logger.Exception("Change Url exception", e, null, "ChangeUrl");
              
            }
        }

        #region Properties

        public bool EnableUrlChange
        {
            get { return _enableUrlChange; }
            set
            {
                if (_enableUrlChange != value)
                {
                    _enableUrlChange = value;
                    OnPropertyChanged(nameof(EnableUrlChange));
                }
            }
        }

        /// <summary>
        /// Flips the mode from the bound value, then reads DeveloperModeEnabled back from the
        /// service. The property therefore shows what the service reports, not an assumed toggle.
        /// </summary>
        void ChangeInstallerDeveloperMode()
        {
            if (InstallerDeveloperModeEnabled == true)
            {
                _installerService.DisableDeveloperMode();
            }
            else
            {
                _installerService.EnableDeveloperMode();
            }

            InstallerDeveloperModeEnabled = _installerService.DeveloperModeEnabled;
        }

        /// <summary>
        /// Filled by Refresh from the environment keys, the current base address when it is not a
        /// key, and "Other"; ChangeUrl appends typed addresses after these.
        /// </summary>
        private ObservableCollection<string> _mitetoEnvironmentSettings;

       
        public ObservableCollection<string> MitetoEnvironmentSettings
        {
            get { return _mitetoEnvironmentSettings; }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check; any
                // new instance, even one with the same items, is stored and notified.
                if (Equals(_mitetoEnvironmentSettings, value))
                {
                    return;
                }
                _mitetoEnvironmentSettings = value;
                OnPropertyChanged(nameof(MitetoEnvironmentSettings));
            }

        }

        /// <summary>
        /// Recipients passed unchanged to IEmailService.SendEmail. The setter compares arrays by
        /// reference, so a new array with identical contents still raises a notification.
        /// </summary>
        private string[] _emailId = { "" };

        public string[] EmailId
        {
            get
            {
                return _emailId;
            }
            set
            {
                if (Equals(_emailId, value))
                {
                    return;
                }
                _emailId = value;
                OnPropertyChanged(nameof(EmailId));
            }
        }
        /// <summary>
        /// Built once, when the field is initialized, from the application name at that moment.
        /// </summary>
        private string _subject = $"{ApplicationConstants.ApplicationName} Error Log";

        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                // The case-insensitive check means that setting "error log" over "Error Log"
                // leaves the old text in place and raises nothing; the other string properties
                // behave the same way.
                if (string.Equals(_subject, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _subject = value;
                OnPropertyChanged(nameof(Subject));
            }
        }

        private string _body = "";

        public string Body
        {
            get
            {
                return _body;
            }
            set
            {
                if (string.Equals(_body, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _body = value;
                OnPropertyChanged(nameof(Body));
            }
        }

        /// <summary>
        /// Set by Refresh to the inverse of ApplicationConstants.DisableRogue.
        /// </summary>
        public bool ShowRogueStatus
        {
            get { return _showRogueStatus; }
            set
            {
                if (_showRogueStatus == value)
                {
                    return;
                }

                _showRogueStatus = value;
                OnPropertyChanged(nameof(ShowRogueStatus));
            }
        }

        public int URLSelectedIndex
        {
            get
            {
                return _urlSelectedIndex;
            }
            set
            {
                if (_urlSelectedIndex == value)
                {
                    return;
                }
                _urlSelectedIndex = value;
                OnPropertyChanged(nameof(URLSelectedIndex));
            }
        }

        public ICommand UrlChangeCommand
        {
            get
            {
                return _urlChangeCommand;
            }
            set
            {
                if (Equals(_urlChangeCommand, value))
                {
                    return;
                }
                _urlChangeCommand = value;
                OnPropertyChanged(nameof(UrlChangeCommand));
            }
        }

        private ICommand _urlChangeCommand;

        /// <summary>
        /// The setter has three outcomes. A value equal to the current one ignoring case, or null,
        /// is ignored. The exact text "Other" opens the custom-address popup and is never stored,
        /// so the previously selected address stays in the field. Any other value is stored,
        /// notified and, if it differs from the base address, applied.
        /// </summary>
        public string SelectedMiteToUrl
        {
            get
            {
                return _selectedMiteToUrl;
            }
            set
            {
                if (string.Equals(_selectedMiteToUrl, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (value != null)
                {
                    // The match is case-sensitive: "other" is treated as an ordinary address and
                    // stored.
                    if (value.Equals("Other"))
                    {

                        ChangeUrl();
                    }
                    else
                    {
                        _selectedMiteToUrl = value;
                        OnPropertyChanged(nameof(SelectedMiteToUrl));
                        if(!string.IsNullOrEmpty(_selectedMiteToUrl) && _selectedMiteToUrl!= AppShell.AppCore.ApplicationConstants.MitetoBaseUrl)
                        {
                            // SignOutUser is async void and is not awaited. Its message is built
                            // before the base address is replaced, so it shows the selected address,
                            // the new one.
                            SignOutUser();
                            // Because the base address is updated here, the next Refresh finds it
                            // already selected and skips the sign-out.
                            ApplicationConstants.MitetoBaseUrl = _selectedMiteToUrl;
                        }
                     

                    }
                }
            }
        }

        public string VersionNumber
        {
            get
            {
                return _versionNumber;
            }
            set
            {
                if (string.Equals(_versionNumber, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _versionNumber = value;
                OnPropertyChanged(nameof(VersionNumber));
            }
        }

        /// <summary>
        /// Set by Refresh to the application name followed by the trademark text.
        /// </summary>
        public string AppName
        {
            get
            {
                return _appName;
            }
            set
            {
                if (string.Equals(_appName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _appName = value;
                OnPropertyChanged(nameof(AppName));
            }
        }

        /// <summary>
        /// RogueCarrierName and the three properties after it are plain bindable strings that use
        /// the same case-insensitive change check.
        /// </summary>
        public string RogueCarrierName
        {
            get
            {
                return _rogueCarrierName;
            }
            set
            {
                if (string.Equals(_rogueCarrierName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _rogueCarrierName = value;
                OnPropertyChanged(nameof(RogueCarrierName));
            }
        }

        public string RogueCarrierNumber
        {
            get
            {
                return _rogueCarrierNumber;
            }
            set
            {
                if (string.Equals(_rogueCarrierNumber, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _rogueCarrierNumber = value;
                OnPropertyChanged(nameof(RogueCarrierNumber));
            }
        }

        public string RogueModuleNumber
        {
            get
            {
                return _rogueModuleNumber;
            }
            set
            {
                if (string.Equals(_rogueModuleNumber, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _rogueModuleNumber = value;
                OnPropertyChanged(nameof(RogueModuleNumber));
            }
        }

        public string RogueModuleName
        {
            get
            {
                return _rogueModuleName;
            }
            set
            {
                if (string.Equals(_rogueModuleName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _rogueModuleName = value;
                OnPropertyChanged(nameof(RogueModuleName));
            }
        }

        /// <summary>
        /// Bound to Cancel, which only navigates back and does not restore any setting.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
            set
            {
                if (Equals(_cancelCommand, value))
                {
                    return;
                }
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        private ICommand _cancelCommand;

        public ICommand ChangeUrlCommand
        {
            get
            {
                return _changeUrlCommand;
            }
            set
            {
                if (Equals(_changeUrlCommand, value))
                {
                    return;
                }
                _changeUrlCommand = value;
                OnPropertyChanged(nameof(ChangeUrlCommand));
            }
        }

        private ICommand _changeUrlCommand;

        public ICommand EmailLogCommand
        {
            get
            {
                return _emailLogCommand;
            }
            set
            {
                if (Equals(_emailLogCommand, value))
                {
                    return;
                }
                _emailLogCommand = value;
                OnPropertyChanged(nameof(EmailLogCommand));
            }
        }

        private ICommand _emailLogCommand;

        public ICommand OpenSourceLicensesCommand
        {
            get
            {
                return _openSourceLicensesCommand;
            }
            set
            {
                if (Equals(_openSourceLicensesCommand, value))
                {
                    return;
                }
                _openSourceLicensesCommand = value;
                OnPropertyChanged(nameof(OpenSourceLicensesCommand));
            }
        }

        private ICommand _openSourceLicensesCommand;

        public ICommand ChangeInstallerDeveloperModeCommand
        {
            get
            {
                return _changeInstallerDeveloperModeCommand;
            }
            set
            {
                if (Equals(_changeInstallerDeveloperModeCommand, value))
                {
                    return;
                }
                _changeInstallerDeveloperModeCommand = value;
                OnPropertyChanged(nameof(ChangeInstallerDeveloperModeCommand));
            }
        }

        private ICommand _changeInstallerDeveloperModeCommand;

        /// <summary>
        /// Mirrors the installer service; it is written only in the constructor and after each
        /// toggle.
        /// </summary>
        public bool InstallerDeveloperModeEnabled
        {
            get { return _installerDevMode; }
            set
            {
                if (_installerDevMode == value) return;

                _installerDevMode = value;
                OnPropertyChanged(nameof(InstallerDeveloperModeEnabled));
            }
        }

        #endregion Properties

        #region Interface implementation

        /// <summary>
        /// Also runs on every Initialize. The steps are ordered so the list is published before the
        /// selection that must appear in it. Example: keys {A, B} and base C give [A, B, C, Other],
        /// and C is selected. The selection matches the base address, so no sign-out happens.
        /// </summary>
        public void Refresh()
        {
            AppName = $"{ApplicationConstants.ApplicationName}{Translations.Text_TM}";
            // Resetting the counter and EnableUrlChange together hides address editing again until
            // it is unlocked anew.
            _counterForEnablingUrlChange = 0;
            ShowRogueStatus = !ApplicationConstants.DisableRogue;
            EnableUrlChange = false;
            var urls = new List<string>(MitetoEnvironment._envSettings.Keys);
            if (!MitetoEnvironment._envSettings.Keys.Contains(ApplicationConstants.MitetoBaseUrl))
            {
                urls.Add(ApplicationConstants.MitetoBaseUrl);
            }
            urls.Add("Other");
            MitetoEnvironmentSettings = new ObservableCollection<string>(urls);
            SelectedMiteToUrl = AppShell.AppCore.ApplicationConstants.MitetoBaseUrl;
        }
        #endregion Interface implementation

        /// <summary>
        /// Taps 1 to 5 raise the counter from 0 to 5; the sixth tap enables address changes, and
        /// any later tap sets the same value again.
        /// </summary>
        private void ChangeaeRosUrl()
        {
            if (_counterForEnablingUrlChange < 5)
            {
                _counterForEnablingUrlChange += 1;
            }
            else if (_counterForEnablingUrlChange == 5)
            {
                EnableUrlChange = true;
            }
        }

        /// <summary>
        /// A navigation failure is logged and reported with a generic page-error message instead of
        /// being thrown.
        /// </summary>
        private void OpenSourceLicenses()
        {
            try
            {
                NavigationService.NavigateTo(PageKey.ExternalComponentListPageUrl);
            }
            catch (Exception e)
            {
                Logger.Exception("Navigation Error ", e, null, "OpenSourceLicenses");
                _dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
            }
        }

        private void Cancel()
        {
            NavigationService.GoBack();
     
           
        }

        /// <summary>
        /// Virtual, so a subclass can replace the send; SendEmailWithZip handles its own expected
        /// errors and closes the spinner itself.
        /// </summary>
        public virtual async void OnSendEmailCommand()
        {
            await SendEmailWithZip();
        }

        /// <summary>
        /// The steps run in a fixed order: show the spinner, check the email client, create
        /// FastZip, log environment details, copy the database into the log directory, build the
        /// attachment list, zip the log directory, then send. Each failing step is wrapped in a
        /// SendEmailException that the outer handler reports.
        /// </summary>
        private async Task SendEmailWithZip(EmailAttachment[] attachments = null)
        {

            // The progress service may be null; then the send runs without a spinner, and the null
            // checks below skip showing and closing it.
            IProgressDialogViewModel _progressVm = _progressDialogService?.GetProgressDialog(ProgressMeterType.Spinner);
            try
            {
                if (_progressVm != null)
                {
                    await _progressVm.ShowDialog(Translations.ZippingProgressTitle, Translations.ZippingProgressMessage);
                }

                // Checked before any file work, so nothing is copied or zipped when no mail client
                // is configured.
                if (!_emailService.IsEmailClientSetup)
                {
                    throw new EmailNotConfiguredException(Translations.SettingsPage_EmailClientTitle, Translations.SettingsPage_EmailClientNotConfiguredMsg);
                }

                try
                {
                    if (_fastZip == null)
                    {
                        _fastZip = new FastZip();
                    }
                }
                catch (Exception e)
                {
                    throw new SendEmailException(Translations.SettingsPage_EmailClientTitle, Translations.AppCore_Messaging_EmailFailureMessage, "Error trying to create instance of FastZip", e);
                }

                Logger.Information(_logReader.GetEnvironmentDetails());

                // Example: a DownloadPath of "/data/dl" gives "/data/dl/LANLADOR_ErrorLogs.zip";
                // the name is the same on every send.
                var zipPath = string.Format("{0}/LANLADOR_ErrorLogs.zip", _fileService.DownloadPath);
                // The database copy is written inside the log directory, so the recursive zip of
                // that directory below includes it.
                var dbFilePath = $"{_logReader.GetLogDir()}/{_dbService.GetDbFileName()}";
                var logpath = _logReader.GetLogDir();
                try
                {
                    // Create db copy for zipping
                    _dbService.CopyDatabaseFile(dbFilePath);
                }
                catch (Exception e)
                {
                    throw new SendEmailException(Translations.SettingsPage_EmailClientTitle, Translations.AppCore_Messaging_EmailFailureMessage, "Error extracting copy of app database file", e);
                }
                try
                {
                    // The zip is always the first attachment. Any caller-supplied attachments are
                    // copied into the email list as separate files; CreateZip packs only the log
                    // directory.
                    List<EmailAttachment> attachmentList = new List<EmailAttachment>();
                    attachmentList.Add(
                        new EmailAttachment()
                        {
                            FilePath = zipPath,
                            MimeType = "application/zip"
                        }
                        );

                    if (attachments != null && attachments.Length > 0)
                    {
                        foreach (EmailAttachment attachment in attachments)
                        {
                            attachmentList.Add(new EmailAttachment()
                            {
                                FilePath = attachment.FilePath,
                                MimeType = attachment.MimeType,
                                
                            });
                                Logger.Information($"Adding email attachment {attachment.FilePath} to zip");
                            
                        }
                    }
                  
                    // With recursion on and a null file filter, FastZip packs every file under the
                    // log directory, subfolders included, into the zip at zipPath.
                    _fastZip.CreateZip(zipPath, logpath, true, null);
                    _emailService.SendEmail(EmailId, Subject, Body, attachmentList.ToArray());
                }
                catch (Exception e)
                {
                    throw new SendEmailException(Translations.SettingsPage_EmailClientTitle, Translations.AppCore_Messaging_EmailFailureMessage, "Error sending email with zip attachment", e);
                }
            }
            catch (EmailNotConfiguredException)
            {
                // A missing mail client only shows a message and is not logged.
                await _dialogService.ShowMessage(Translations.SettingsPage_EmailClientNotConfiguredMsg, Translations.SettingsPage_EmailClientTitle);
                return;
            }
            catch (SendEmailException ex)
            {
                // The user sees the generic failure text, while the log records the step-specific
                // message carried in ExceptionMessage.
                await _dialogService.ShowMessage(Translations.AppCore_Messaging_EmailFailureMessage, Translations.SettingsPage_EmailClientTitle);
                Logger.Exception(ex.ExceptionMessage, ex, this.GetType());
                return;
            }
            finally
            {
                // Runs on every exit, including exceptions not caught above, so the spinner is
                // always dismissed.
                if (_progressVm != null)
                {
                    await _progressVm.Cancel();
                }
            }
        }

        /// <summary>
        /// Only signs out when a token is present. The caller does not await it, so the base
        /// address may already be updated while the dialog is still open.
        /// </summary>
        private async void SignOutUser()
        {
            if (!string.IsNullOrEmpty(ApplicationConstants.AuthenticationToken))
            {
                _accountBusinessModel.SignOut();
                await _dialogService.ShowMessage(Translations.SettingsPage_SwitchUrlMessage + _selectedMiteToUrl, Translations.SettingsPage_Title);
            }
         
          
        }

        /// <summary>
        /// UTF8Encoding.GetBytes returns the encoded bytes without a byte-order mark, and throws
        /// when str is null.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            var encoding = new UTF8Encoding();
            return encoding.GetBytes(str);
        }

        #region IViewModelInitialize implementation

        /// <summary>
        /// Refresh runs synchronously, so the returned task is already complete when the caller
        /// gets it.
        /// </summary>
        public Task Initialize()
        {
            Refresh();
            return Extensions.CompletedTask;
        }

        /// <summary>
        /// Nothing is torn down; state stays as it was until the next Initialize resets it.
        /// </summary>
        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }

        #endregion IViewModelInitialize implementation

        /// <summary>
        /// Explicit interface members that expose the base class Logger and NavigationService
        /// through IBaseViewModel.
        /// </summary>
        ILogger IBaseViewModel.Logger
        {
            get
            {
                return Logger;
            }
        }

        INavigationService IBaseViewModel.NavigationService
        {
            get
            {
                return NavigationService;
            }
        }
    }
}
