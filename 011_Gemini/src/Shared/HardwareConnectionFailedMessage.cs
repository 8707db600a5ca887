/*
 * Messenger payload naming the device whose connection failed. The reference is stored as given,
 * and the parameterless form leaves it null.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class HardwareConnectionFailedMessage : MessageBase
    {
        public HardwareConnectionFailedMessage() { }
        public HardwareConnectionFailedMessage(RogueDevice device)
        {
            TheDevice = device;
        }

        public RogueDevice TheDevice { get; private set; }
    }
}
