/*
 * MVVM Light message that pairs a previous and a new notification token. Both default to empty
 * strings, so a receiver of a message built with the parameterless constructor sees empty tokens
 * rather than null.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.Kernel.AppCore.Messages
{
    public class RemoteNotificationTokenReceivedMessage : MessageBase
    {
        public string PreviousToken { get; set; } = string.Empty;
        public string NewToken { get; set; } = string.Empty;

        public RemoteNotificationTokenReceivedMessage() { }

        public RemoteNotificationTokenReceivedMessage(string previousToken, string newToken)
        {
            PreviousToken = previousToken;
            NewToken = newToken;
        }

    }
}
