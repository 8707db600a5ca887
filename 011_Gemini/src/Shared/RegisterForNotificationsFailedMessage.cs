/*
 * Messenger payload carrying an optional failure text.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class RegisterForNotificationsFailedMessage : MessageBase
    {
        /// <summary>
        /// Leaves Message null, so handlers must not assume text is present.
        /// </summary>
        public RegisterForNotificationsFailedMessage() { }

        public RegisterForNotificationsFailedMessage(string msg)
        {
            Message = msg;
        }

        public string Message
        {
            get;
            private set;
        }
    }
}
