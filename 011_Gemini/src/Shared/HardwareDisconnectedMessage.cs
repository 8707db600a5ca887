/*
 * Messenger payload naming a disconnected device. The reference is stored uncopied and is null
 * with the parameterless constructor.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class HardwareDisconnectedMessage : MessageBase
    {
        public HardwareDisconnectedMessage() { }
        public HardwareDisconnectedMessage(RogueDevice device)
        {
            TheDevice = device;
        }

        public RogueDevice TheDevice { get; private set; }
    }
}
