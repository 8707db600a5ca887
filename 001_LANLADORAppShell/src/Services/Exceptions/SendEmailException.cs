/*
 * Exception for a failed email send that keeps the addressee, subject and message and builds a
 * multi-line text from them.
 */
using System;

namespace LANLADOR.AppShell.Services.Exceptions
{
    public class SendEmailException : Exception
    {
        /// <summary>
        /// For message "failed", addressee "ops" and subject "Hi", the text is "failed", then " for
        /// email To: ops", then "Subject: Hi", each followed by a line break.
        /// </summary>
        public SendEmailException(string addressee = "", string subject = "", string exceptionMessage = "",  Exception innerException = null)
            : base(string.Format("{0}{1} for email To: {2}{3}Subject: {4}{5}", exceptionMessage, Environment.NewLine, addressee, Environment.NewLine, subject, Environment.NewLine), innerException)
        {
            this.Addresee = addressee;
            this.Subject = subject;
            this.ExceptionMessage = exceptionMessage;
        }

        public string Addresee { get; private set; }
        public string Subject { get; private set; }

        public string ExceptionMessage { get; private set; }
    }
}
