/*
 * Messenger payload for a cloud connection state transition, carrying the states before and after.
 * Only the constructor sets them.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class CloudConnectStateChangedMessage : MessageBase
    {
        public CloudConnectionStateEnum PreviousState
        {
            get; private set;
        }
        public CloudConnectionStateEnum CurrentState
        {
            get; private set;
        }

        /// <summary>
        /// Leaves both states at the enum's default value.
        /// </summary>
        public CloudConnectStateChangedMessage()
        {

        }

        public CloudConnectStateChangedMessage(CloudConnectionStateEnum changedFrom, CloudConnectionStateEnum changedTo)
        {
            PreviousState = changedFrom;
            CurrentState = changedTo;
        }
    }
}
