/*
 * Messenger payload for a network state transition, holding the previous and current states. Only
 * the two-argument constructor sets them; the parameterless one leaves both at the enum default.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class NetworkConnectionStateChangedMessage : MessageBase
    {
        public NetworkConnectionStateChangedMessage()
        {

        }

        public NetworkConnectionStateChangedMessage(NetworkStateEnum changedFrom, NetworkStateEnum changedTo)
        {
            PreviousState = changedFrom;
            CurrentState = changedTo;
        }

        public NetworkStateEnum PreviousState { get; private set; }
        public NetworkStateEnum CurrentState { get; private set; }
    }
}
