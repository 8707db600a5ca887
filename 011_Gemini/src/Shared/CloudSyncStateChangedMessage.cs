/*
 * Messenger payload for a cloud sync state transition, holding the previous and current states,
 * which only the constructor sets.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class CloudSyncStateChangedMessage : MessageBase
    {
        /// <summary>
        /// Leaves both states at the enum's default value.
        /// </summary>
        public CloudSyncStateChangedMessage()
        {
        }

        public CloudSyncStateChangedMessage(CloudSyncStateEnum changedFrom, CloudSyncStateEnum changedTo)
        {
            PreviousState = changedFrom;
            CurrentState = changedTo;
        }

        public CloudSyncStateEnum PreviousState { get; private set; }
        public CloudSyncStateEnum CurrentState { get; private set; }
    }
}
