// Stands in for Mindscape.Raygun4Net's RaygunClient: instead of sending crash reports to the Raygun
// service, it writes them through NLog (logger "Raygun"), so they land where the app's log writer writes.
using System;
using System.Threading.Tasks;
using Mindscape.Raygun4Net.Messages;

namespace Mindscape.Raygun4Net
{
    public class RaygunSendingMessageEventArgs : EventArgs
    {
        public RaygunSendingMessageEventArgs(RaygunMessage message)
        {
            Message = message;
        }

        public RaygunMessage Message { get; private set; }
        public bool Cancel { get; set; }
    }

    public class RaygunClient
    {
        static readonly NLog.Logger log = NLog.LogManager.GetLogger("Raygun");

        public RaygunClient(string apiKey)
        {
            ApiKey = apiKey;
        }

        public static RaygunClient Current { get; private set; }

        public static void Attach(string apiKey)
        {
            // Only sets Current here; the library's Attach also hooks unhandled exceptions so that
            // they get reported.
            Current = new RaygunClient(apiKey);
        }

        public static void Detach()
        {
            Current = null;
        }

        public string ApiKey { get; private set; }

        public string User { get; set; }

        public event EventHandler<RaygunSendingMessageEventArgs> SendingMessage;

        public void Send(Exception exception)
        {
            // Only the time, user and error are filled; the library's message also carries
            // machine, environment and client details.
            var message = new RaygunMessage
            {
                Details = new RaygunMessageDetails { OccurredOn = DateTime.UtcNow, User = User, Error = new RaygunErrorMessage(exception) }
            };
            var args = new RaygunSendingMessageEventArgs(message);
            SendingMessage?.Invoke(this, args);
            if (args.Cancel)
                return;
            log.Error(exception, "Crash report{0}: {1}", User == null ? "" : " (user " + User + ")", message.Details.Error.Message);
        }

        public void SendInBackground(Exception exception)
        {
            Task.Run(() => Send(exception));
        }
    }
}
