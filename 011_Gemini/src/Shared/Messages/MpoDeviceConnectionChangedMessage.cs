/*
 * Messenger payload reporting whether the MPO device is now connected. The flag is set only by the
 * constructor.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared.Messages
{
    public class MpoDeviceConnectionChangedMessage : MessageBase
    {
        public bool IsConnected
        {
            get; private set;
        }

        public MpoDeviceConnectionChangedMessage(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }
}
