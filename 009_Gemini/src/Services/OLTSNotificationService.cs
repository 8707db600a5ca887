using Gemini.Shared;
using Gemini.Shared.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Services
{
    /// <summary>
    /// Turns the Foundation notifications of the OLTS module appearing and disappearing into the
    /// app's module and hardware messages.
    /// </summary>
    public class OLTSNotificationService
    {
        private readonly IMessenger _messenger;

        public OLTSNotificationService(IMessenger messenger)
        {
            _messenger = messenger;
        }

        /// <summary>
        /// A module that is already known is announced at once.
        /// </summary>
        public void Init()
        {
            GeminiHardwareFactory.GetFactory().AddOnInterfaceNotificationListener(GeminiDevices.IOLTS, OnOltsNotification);
        }

        private void OnOltsNotification(string id, string address, int port, bool created)
        {
            if (created)
            {
                _messenger.Send(new TurboModuleConnectedMessage());
                _messenger.Send(new HardwareConnectedMessage());
            }
            else
            {
                _messenger.Send(new TurboModuleDisconnectedMessage());
                _messenger.Send(new HardwareDisconnectedMessage());
            }
        }
    }
}
