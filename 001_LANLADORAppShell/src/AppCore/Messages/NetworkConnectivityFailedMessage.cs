/*
 * MvvmLight message about failed network connectivity, with optional text in Message.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.AppCore.Messages
{
    public class NetworkConnectivityFailedMessage : MessageBase
    {
        public string Message { get; set; }
    }

}
