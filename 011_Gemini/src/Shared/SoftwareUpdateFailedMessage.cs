/*
 * Messenger payload carrying an optional failure text. The parameterless constructor leaves
 * Message null.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class SoftwareUpdateFailedMessage : MessageBase
    {
        public SoftwareUpdateFailedMessage() { }

        public SoftwareUpdateFailedMessage(string msg) 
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
