/*
 * Messenger payload describing a connected device.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class HardwareConnectedMessage : MessageBase
    {
        public HardwareConnectedMessage()
        {
        }

        public HardwareConnectedMessage(RogueDevice rd)
        {
            // Stores what RogueDevice.Clone returns rather than the caller's reference. The
            // parameterless constructor leaves TheDevice null.
            this.TheDevice = RogueDevice.Clone(rd);
        }

        public RogueDevice TheDevice
        {
            get;
            private set;
        }
    }
}
