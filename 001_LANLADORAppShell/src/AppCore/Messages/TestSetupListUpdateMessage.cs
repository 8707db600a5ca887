/*
 * Payload-free MvvmLight message; its type alone signals that the test setup list changed.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.AppCore.Messages
{
    public class TestSetupListUpdateMessage : MessageBase
    {
        public TestSetupListUpdateMessage()
        {
        }
    }
}
