/*
 * MvvmLight message whose constructor requires the new state: true while syncing, false once
 * syncing stops.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.AppCore.Messages
{
    public class SyncStatusChangedMessage : MessageBase
    {
        public SyncStatusChangedMessage(bool syncing)
        {
            Syncing = syncing;
        }

        public bool Syncing { get; set; }
    }

}
