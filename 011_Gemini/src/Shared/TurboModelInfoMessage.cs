/*
 * Messenger payload carrying Turbo module information.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class TurboModelInfoMessage : MessageBase
    {
        public TurboModelInfoMessage()
        {
        }

        public TurboModelInfoMessage(TurboModule tm)
        {
            // Stores a TurboModule.Clone copy, so later edits to the caller's module do not reach
            // handlers. The parameterless form leaves TheDevice null.
            this.TheDevice = TurboModule.Clone(tm);
        }

        public TurboModule TheDevice
        {
            get;
            private set;
        }
    }
}
