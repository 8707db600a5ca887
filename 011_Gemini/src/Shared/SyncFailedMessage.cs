/*
 * Messenger payload with an optional failure text. Message stays null when no text is given.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
	public class SyncFailedMessage : MessageBase
    {
        public SyncFailedMessage() { }

        public SyncFailedMessage(string msg)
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
