/*
 * Sends email to several recipients with attachments, or with log and database file paths;
 * IsEmailClientSetup reports whether an email client is set up.
 */
namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IEmailService
    {
        bool IsEmailClientSetup { get; }

        void SendEmail(string[] emailId, string subject, string body, EmailAttachment[] attachements);
        void SendEmail(string[] emailId, string subject, string body, string logFilePath, string dbFilePath);
    }
}
