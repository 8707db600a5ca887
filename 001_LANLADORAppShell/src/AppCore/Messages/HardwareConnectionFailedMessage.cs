/*
 * Payload-free MvvmLight message; its type alone signals a failed hardware connection.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.AppCore.Messages
{
    public class HardwareConnectionFailedMessage : MessageBase
    {
    }
}
