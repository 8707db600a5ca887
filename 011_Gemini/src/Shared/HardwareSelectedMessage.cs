/*
 * Messenger payload holding the selected device reference, fixed at construction and stored
 * without copying.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class HardwareSelectedMessage : MessageBase
    {
        public HardwareSelectedMessage(RogueDevice device)
        {
            Device = device;
        }

        public RogueDevice Device { get; private set; }
    }
}
