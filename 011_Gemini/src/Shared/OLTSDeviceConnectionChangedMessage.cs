/*
 * Messenger payload carrying a connection state that is fixed at construction.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class OLTSDeviceConnectionChangedMessage : MessageBase
    {
        public OLTSDeviceConnectionChangedMessage(bool connected)
        {
            Connected = connected;
        }


        public bool Connected { get; private set; }
    }
}
