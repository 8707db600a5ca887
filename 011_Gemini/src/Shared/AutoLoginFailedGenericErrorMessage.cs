/*
 * Messenger payload carrying an optional error text, which only the constructor can set.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class AutoLoginFailedGenericErrorMessage : MessageBase
    {
        /// <summary>
        /// The parameterless form leaves Message null.
        /// </summary>
        public AutoLoginFailedGenericErrorMessage() { }

        public AutoLoginFailedGenericErrorMessage(string msg)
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
