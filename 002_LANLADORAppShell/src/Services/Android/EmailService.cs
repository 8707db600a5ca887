/*
 * Sends mail through the Plugin.Messaging email messenger. Both SendEmail overloads first check
 * CanSendEmail, then build a message with subject, body and attachments and hand it to the
 * messenger; the emailId array feeds the details of the exceptions they throw. A messenger that
 * cannot send raises EmailNotConfiguredException, and any other failure is wrapped in
 * SendEmailException.
 */
using LANLADOR.AppShell.Services.Exceptions;
using LANLADOR.AppShell.Services.Interfaces;
using Plugin.Messaging;
using System;

namespace LANLADOR.AppShell.Services.Android
{
    /// <summary>
    /// Android Specific email service.
    /// </summary>
    public class EmailService : IEmailService
    {
        private ILogger _logger;
        private IDialogService _dialogService;

        public EmailService(ILogger logger, IDialogService dialogService)
        {
            this._logger = logger;
            this._dialogService = dialogService;
        }

        /// <summary>
        /// Read from CrossMessaging on each access rather than stored in the instance.
        /// </summary>
        public IEmailTask EmailConfiguration
        {
            get
            {
                return CrossMessaging.Current.EmailMessenger;
            }
        }

        public bool IsEmailClientSetup
        {
            get
            {
                return this.EmailConfiguration.CanSendEmail;
            }
        }

        public void SendEmail(string[] emailId, string subject, string body, EmailAttachment[] attachments)
        {
            try
            {
                if (this.EmailConfiguration.CanSendEmail)
                {
                    var emailBuilder = new EmailMessageBuilder()
                       .Subject(subject)
                       .Body(body);

                    // Attachments with a null or empty FilePath are skipped; a null attachments
                    // array fails in this loop and comes out as SendEmailException.
                    foreach (var attachment in attachments)
                    {
                        if (!string.IsNullOrEmpty(attachment.FilePath))
                            emailBuilder.WithAttachment(attachment.FilePath, attachment.MimeType);
                    }

                    IEmailMessage email = emailBuilder.Build();
                    this.EmailConfiguration.SendEmail(email);
                }
                else
                {
                    // The exception carries the first address, or an empty string when the array
                    // is empty, and the subject with null turned into an empty string.
                    throw new EmailNotConfiguredException(emailId.Length > 0 ? emailId[0] : string.Empty, subject ?? string.Empty);
                }
            }
            catch (EmailNotConfiguredException)
            {
                // Rethrown unchanged so that the general handler below does not wrap it in
                // SendEmailException.
                throw;
            }
            catch (Exception exception)
            {
                throw new SendEmailException(emailId.Length > 0 ? emailId[0] : string.Empty
                                             , subject ?? string.Empty
                                             , "Error caused SendEmail with attachments to fail.", exception);
            }
        }

        public void SendEmail(string[] emailId, string subject, string body,string logFilePath, string dbFilePath )
        {
            try
            {
                if (this.EmailConfiguration.CanSendEmail)
                {
                    var emailbuilder = new EmailMessageBuilder()
                       .Subject(subject)
                       .Body(body)
                       .WithAttachment(logFilePath, "/text");
                    // The log file is always attached, while the database file is added only when
                    // a non-empty path is given.
                    if (!string.IsNullOrEmpty(dbFilePath))
                    {
                        emailbuilder.WithAttachment(dbFilePath, "/text");
                    }
                    IEmailMessage email = emailbuilder.Build();           
                    this.EmailConfiguration.SendEmail(email);
                }
                else
                {
                    throw new EmailNotConfiguredException(emailId.Length > 0 ? emailId[0] : string.Empty, subject ?? string.Empty);
                }
            }
            catch(EmailNotConfiguredException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Any builder or messenger failure ends here, with the original exception kept as
                // the inner exception.
                throw new SendEmailException(emailId.Length > 0 ? emailId[0] : string.Empty
                                             , subject ?? string.Empty
                                             , "Error caused SendEmail to fail."
                                             , exception);
            }
        }
    }
}
