/*
 * Signals that email is not configured, keeping the addressee and subject with an empty message.
 */
namespace LANLADOR.AppShell.Services.Exceptions
{
    public class EmailNotConfiguredException : SendEmailException
    {
        public EmailNotConfiguredException (string addressee = "", string subject = "")
            : base(addressee, subject, "", null)
        { }
    }
}
