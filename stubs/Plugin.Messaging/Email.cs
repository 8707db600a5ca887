// Stands in for Xam.Plugins.Messaging's e-mail task on Android: the composed e-mail (recipients, subject, body,
// attachments) goes to the mail app as an ACTION_SEND (ACTION_SEND_MULTIPLE with several attachments) intent,
// which leaves the app; the Android host prints it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;

namespace Plugin.Messaging
{
    public interface IEmailAttachment
    {
        string FilePath { get; }
        string FileName { get; }
        string ContentType { get; }
    }

    public interface IEmailMessage
    {
        List<string> Recipients { get; }
        List<string> RecipientsCc { get; }
        List<string> RecipientsBcc { get; }
        string Subject { get; }
        string Message { get; }
        bool IsHtml { get; }
        List<IEmailAttachment> Attachments { get; }
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        bool CanSendEmailAttachments { get; }
        void SendEmail(IEmailMessage email);
        void SendEmail(string to, string subject, string message);
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new Messaging();
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
    }

    internal sealed class Messaging : IMessaging
    {
        public IEmailTask EmailMessenger { get; } = new EmailTask();
    }

    internal sealed class EmailAttachment : IEmailAttachment
    {
        public EmailAttachment(string filePath, string contentType)
        {
            FilePath = filePath;
            ContentType = contentType;
        }

        public string FilePath { get; }
        public string FileName { get { return Path.GetFileName(FilePath); } }
        public string ContentType { get; }
    }

    internal sealed class EmailMessage : IEmailMessage
    {
        public List<string> Recipients { get; } = new List<string>();
        public List<string> RecipientsCc { get; } = new List<string>();
        public List<string> RecipientsBcc { get; } = new List<string>();
        public string Subject { get; set; }
        public string Message { get; set; }
        public bool IsHtml { get; set; }
        public List<IEmailAttachment> Attachments { get; } = new List<IEmailAttachment>();
    }

    public class EmailMessageBuilder
    {
        private readonly EmailMessage _email = new EmailMessage();

        public EmailMessageBuilder To(string to) { _email.Recipients.Add(to); return this; }
        public EmailMessageBuilder Cc(string cc) { _email.RecipientsCc.Add(cc); return this; }
        public EmailMessageBuilder Bcc(string bcc) { _email.RecipientsBcc.Add(bcc); return this; }
        public EmailMessageBuilder Subject(string subject) { _email.Subject = subject; return this; }
        public EmailMessageBuilder Body(string body) { _email.Message = body; return this; }
        public EmailMessageBuilder BodyAsHtml(string body) { _email.Message = body; _email.IsHtml = true; return this; }
        public EmailMessageBuilder WithAttachment(string filePath, string contentType) { _email.Attachments.Add(new EmailAttachment(filePath, contentType)); return this; }
        public IEmailMessage Build() { return _email; }
    }

    internal sealed class EmailTask : IEmailTask
    {
        /// <summary>A mail app is there when the app runs (on the host).</summary>
        public bool CanSendEmail
        {
            get { return Application.Context != null; }
        }

        public bool CanSendEmailAttachments
        {
            get { return CanSendEmail; }
        }

        public void SendEmail(string to, string subject, string message)
        {
            SendEmail(new EmailMessageBuilder().To(to).Subject(subject).Body(message).Build());
        }

        public void SendEmail(IEmailMessage email)
        {
            var intent = new Intent(email.Attachments.Count > 1 ? Intent.ActionSendMultiple : Intent.ActionSend);
            intent.SetType(email.IsHtml ? "text/html" : "message/rfc822");
            intent.PutExtra(Intent.ExtraEmail, email.Recipients.ToArray());
            if (email.RecipientsCc.Count > 0)
                intent.PutExtra("android.intent.extra.CC", email.RecipientsCc.ToArray());
            if (email.RecipientsBcc.Count > 0)
                intent.PutExtra("android.intent.extra.BCC", email.RecipientsBcc.ToArray());
            intent.PutExtra(Intent.ExtraSubject, email.Subject ?? string.Empty);
            intent.PutExtra(Intent.ExtraText, email.Message ?? string.Empty);
            if (email.Attachments.Count > 0)
                intent.PutExtra(Intent.ExtraStream, email.Attachments.Select(a => a.FilePath + " (" + a.ContentType + ", " + (File.Exists(a.FilePath) ? new FileInfo(a.FilePath).Length + " bytes" : "missing") + ")").ToArray());
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
