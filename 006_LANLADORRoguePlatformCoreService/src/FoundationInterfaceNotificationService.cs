using GalaSoft.MvvmLight.Messaging;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Passes the interface service's notifications on as messenger messages.
    /// </summary>
    public class FoundationInterfaceNotificationService : IInterfaceServiceNotification
    {
        private readonly IMessenger _messenger;

        public FoundationInterfaceNotificationService(IMessenger messenger)
        {
            _messenger = messenger;
        }

        public void NewInterfaceAvailable(string interfaceId)
        {
            _messenger.Send(new InterfaceAvailableMessage(interfaceId));
        }

        public void InterfaceRemoved(string interfaceId)
        {
            _messenger.Send(new InterfaceRemovedMessage(interfaceId));
        }
    }
}
