/*
 * MvvmLight message describing a failed sync: the operation, the affected item name or count, and
 * whether it is recoverable.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.AppCore.Messages
{
    public class SyncFailedMessage : MessageBase
    {
        public string OperationName { get; set; }
        public string ItemNameOrCount { get; set; }
        public bool IsRecoverable { get; set; }
    }

}
