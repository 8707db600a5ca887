/*
 * MvvmLight sync message whose FullSync flag tells a full sync from a partial one.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.AppCore.Messages
{
    public class SyncMessage : MessageBase
    {
        public bool FullSync { get; set; }
    }
}
