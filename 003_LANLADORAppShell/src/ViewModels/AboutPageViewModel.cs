/*
 * Drives the about page: it fills a collection of display views, turns on URL editing after
 * repeated taps, and emails the app's logs as a zip. The view's commands are bound to private
 * handlers in the constructor. Initialize resets the tap counter and the URL flag, then rebuilds
 * the views through SetupViewsCommand. Emailing copies the database file into the log directory,
 * zips that directory into the download path and hands the zip plus any extra files to the email
 * service; a spinner shows meanwhile, and a dialog reports a failure. Each change of the URL flag
 * is also broadcast through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Exceptions;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.Views.XamarinForms.Messages;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.Components.UI.AppShell.Views;
using GalaSoft.MvvmLight.Messaging;
using ICSharpCode.SharpZipLib.Zip;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// View model for the about page.
    /// </summary>
    public class AboutPageViewModel : BaseViewModel, IAboutPageViewModel
    {
        #region Private members
        private readonly IFileService _fileService;
        private readonly IDialogService _dialogService;
        private readonly IEmailService _emailService;
        private readonly ILogReader _logReader;
        private readonly ISqlite _dbService;
        private readonly IPopupDialogService _popupDialogService;
        private readonly IProgressDialogService _progressDialogService;
        private readonly IMessenger _messenger;

        /// <summary>
        /// Counts taps on the URL command since the last Initialize; it climbs to 5 and then stays
        /// there (see ChangeaeRosUrl).
        /// </summary>
        private int _counterForEnablingUrlChange;
        private ICommand _emailLogCommand;
        private ICommand _changeUrlCommand;
        private ICommand _setupViewsCommand;
        private bool _enableUrlChange;
        /// <summary>
        /// Reused for every email, so each send rebuilds the zip at the same path in the download
        /// folder.
        /// </summary>
        private readonly FastZip _fastZip = new FastZip();
        /// <summary>
        /// Starts empty; SetupDefaultViews replaces the whole collection rather than adding to it,
        /// so bindings see a Views property change.
        /// </summary>
        private ObservableCollection<View> _views = new ObservableCollection<View>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AboutPageViewModel(ILogger logger, INavigationService navigationService, IFileService fileService, 
            IDialogService dailogService, IEmailService emailService, 
            ILogReader logReader, ISqlite dbService, IPopupDialogService popupDialogService,
            IProgressDialogService progressDialogService, IMessenger messenger):base(logger, navigationService)
        {
            _fileService = fileService;
            _dialogService = dailogService;
            _emailService = emailService;
            _logReader = logReader;
            _dbService = dbService;
            _popupDialogService = popupDialogService;
            _progressDialogService = progressDialogService;
            _messenger = messenger;

            // Commands are assigned through their setters, so each one raises a property change
            // during construction.
            EmailLogCommand = new Command(SendEmail);
            ChangeUrlCommand = new Command(ChangeaeRosUrl);
            SetupViewsCommand = new Command(SetupDefaultViews);
        }
        #endregion
        

        #region Properties

        /// <summary>
        /// Command to email log
        /// </summary>
        public ICommand EmailLogCommand
        {
            get { return _emailLogCommand; }
            set
            {
                // Each property setter returns early on an equal value, so bindings are only
                // notified on a real change.
                if (Equals(_emailLogCommand, value)) return;
                _emailLogCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to change the Miteto URL
        /// </summary>
        public ICommand ChangeUrlCommand
        {
            get { return _changeUrlCommand; }
            set
            {
                if (Equals(_changeUrlCommand, value)) return;
                _changeUrlCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to setup views such as company information to display
        /// </summary>
        public ICommand SetupViewsCommand
        {
            get { return _setupViewsCommand; }
            set
            {
                if (Equals(_setupViewsCommand, value)) return;
                _setupViewsCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enabled or disables URL change
        /// </summary>
        public bool EnableUrlChange
        {
            get { return _enableUrlChange; }
            set
            {
                // The early return means the message below goes out only when the flag actually
                // flips, so taps after the sixth send nothing more.
                if (_enableUrlChange == value) return;
                _enableUrlChange = value;

                //send a message to enable the url field for change
                _messenger.Send(new EnableUrlChangeMessage(value));

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Collection of display views
        /// </summary>
        public ObservableCollection<View> Views
        {
            get { return _views; }
            set
            {
                if (Equals(_views, value)) return;
                _views = value;
                OnPropertyChanged();
            }
        }


        #endregion

        #region Command methods

        /// <summary>
        /// Send email
        /// </summary>
        private void SendEmail()
        {
            // The returned task is not awaited, so the command returns at once while zipping and
            // sending continue; SendEmailWithZip reports its own handled failures.
            SendEmailWithZip();
        }

        /// <summary>
        /// Send email with zip file attached
        /// </summary>
        /// <param name="attachments"></param>
        /// <returns></returns>
        private async Task SendEmailWithZip(EmailAttachment[] attachments = null)
        {

            // The progress service is optional; when it is absent or returns no dialog, the send
            // runs without a spinner.
            var _progressVm = _progressDialogService?.GetProgressDialog(ProgressMeterType.Spinner);
            try
            {
                // The spinner is shown before the email-client check, so it appears even on the
                // not-configured path; the finally block dismisses it on every path handled here.
                if (_progressVm != null)
                    await _progressVm.ShowDialog(LANLADOR.AppShell.Kernel.AppCore.Resources.Translations.ZippingProgressTitle,
                        LANLADOR.AppShell.Kernel.AppCore.Resources.Translations.ZippingProgressMessage, false);

                // Thrown rather than returned so the outer catch shows the not-configured message
                // and the finally block still closes the spinner.
                if (!_emailService.IsEmailClientSetup)
                    throw new EmailNotConfiguredException(Translations.SettingsPage_EmailClientTitle,
                                Translations.SettingsPage_EmailClientNotConfiguredMsg);

                Logger.Information(_logReader.GetEnvironmentDetails(), null, "SendEmailWithZip");
                var zipFilePath = $"{_fileService.DownloadPath}/LANLADOR_ErrorLogs.zip";
                
                // The database copy is written into the log directory so that zipping that
                // directory below picks it up.
                var dbFilePath = $"{_logReader.GetLogDir()}/{_dbService.GetDbFileName()}";
                var logDirectory = _logReader.GetLogDir();

                try
                {
                    // Must run before CreateZip; any failure is wrapped as SendEmailException and
                    // nothing is zipped or sent.
                    _dbService.CopyDatabaseFile(dbFilePath);
                }
                catch (Exception ex)
                {
                    throw new SendEmailException(Translations.SettingsPage_EmailClientTitle,
                        Translations.AppCore_Messaging_EmailFailureMessage, "Error extracting copy of app database file",
                        ex);
                }

                try
                {
                    var emailAttachments = new List<EmailAttachment>()
                    {
                        new EmailAttachment() {FilePath = zipFilePath, MimeType = "application/zip"}
                    };

                    // Extra attachments go on the email next to the zip; they are not put inside
                    // the zip.
                    if (attachments != null && attachments.Length > 0)
                    {
                        foreach (var attach in attachments)
                        {
                            emailAttachments.Add(new EmailAttachment()
                            {
                                FilePath = attach.FilePath, MimeType = attach.MimeType
                            });
                            Logger.Information($"Adding email attachment {attach.FilePath} to zip", null, "SendEmailWithZip");
                        }
                    }

                    // Recurses through the whole log directory with no file filter, so every file
                    // and subfolder, including the database copy, goes into the zip.
                    _fastZip.CreateZip(zipFilePath, logDirectory, true, null);
                    _emailService.SendEmail(new[] { string.Empty },
                        $"{ApplicationConstants.ApplicationName} Error Log", string.Empty,
                        emailAttachments.ToArray());
                }
                catch (Exception ex)
                {
                    // Any failure while building the attachment list, zipping or sending is
                    // wrapped here, so the outer handler treats it like a database copy failure.
                    throw new SendEmailException(Translations.SettingsPage_EmailClientTitle,
                        Translations.AppCore_Messaging_EmailFailureMessage, "Error sending email with zip attachment", ex);
                }
            }
            catch (EmailNotConfiguredException)
            {
                // A missing email client is only shown to the user, not logged.
                await _dialogService.ShowMessage(Translations.SettingsPage_EmailClientNotConfiguredMsg,
                    Translations.SettingsPage_EmailClientTitle);
            }
            catch (SendEmailException ex)
            {
                await _dialogService.ShowMessage(Translations.AppCore_Messaging_EmailFailureMessage,
                    Translations.SettingsPage_EmailClientTitle);
                // Send failures are both shown and logged; the log entry carries the exception's
                // ExceptionMessage and the wrapped inner exception.
                Logger.Exception(ex.ExceptionMessage, ex, this.GetType(), "SendEmailWithZip");
            }
            finally
            {
                if (_progressVm != null)
                    await _progressVm.Cancel();
            }
            
}

        /// <summary>
        /// Enables changing the Miteto url once the button has been clicked repeatedly
        /// </summary>
        private void ChangeaeRosUrl()
        {
            // Worked example: after Initialize the counter is 0; taps one to five raise it to 5
            // and return, and the sixth tap sets EnableUrlChange. Later taps leave the counter at
            // 5 and set the flag again, which the setter ignores.
            if (_counterForEnablingUrlChange < 5)
            {
                _counterForEnablingUrlChange++;
                return;
            }

            if (_counterForEnablingUrlChange == 5)
            {
                EnableUrlChange = true;
            }

        }

        /// <summary>
        /// Setup the initial views such as the company info view and license view
        /// </summary>
        private void SetupDefaultViews()
        {
            // New view instances are built on each call, so every Initialize shows fresh views in
            // this fixed order.
            var collection = new ObservableCollection<View>
            {
                new MitetoAddressView(),
                new CompanyInfoView(),
                new OpenSourceLicenseView()
            };

            Views = collection;
        }

        #endregion



        #region IBase methods
        /// <summary>
        /// Initialize this instance.
        /// </summary>
        /// <returns>
        /// Return is <see cref="Task"/>.
        /// </returns>
        public Task Initialize()
        {
            //Reset counter each time 
            EnableUrlChange = false;
            // With the flag reset above, each visit needs six fresh taps; clearing the flag also
            // messages listeners to lock the URL field if it had been enabled.
            _counterForEnablingUrlChange = 0;

            //Setup the display collection
            SetupViewsCommand?.Execute(null);
            // Initialize does no asynchronous work, so it returns an already completed task.
            return Extensions.CompletedTask;
        }

        /// <summary>
        /// Uninitialize this instance.
        /// </summary>
        /// <returns>
        /// Return is <see cref="Task"/>.
        /// </returns>
        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }

        /// <summary>
        /// The explicit implementations expose the base class Logger and NavigationService through
        /// IBaseViewModel.
        /// </summary>
        ILogger IBaseViewModel.Logger
        {
            get { return Logger; }
        }

        INavigationService IBaseViewModel.NavigationService
        {
            get { return NavigationService; }
        }
        #endregion
    }
}
