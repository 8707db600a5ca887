/*
 * Message broadcast through the MVVM Light messenger, carrying a snapshot of connection type,
 * module presence and carrier serial number.
 */
using GalaSoft.MvvmLight.Messaging;

using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.Enums;

namespace LANLADOR.AppShell.Kernel.Services.RogueConnectivity.Messages
{
    public class RogueStatusChangeMessage : MessageBase
    {
        public RogueConnectionType ConnectionType;
        public RogueConnectivityStatus ConnectionStatus;
        public string CarrierSerialNumber;
    }
}
