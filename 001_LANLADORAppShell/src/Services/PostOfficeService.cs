/*
 * Turns failure messages from the messenger into user feedback. The constructor subscribes this
 * instance to network, sync, hardware and generic error messages. Hardware failures are only
 * logged; the other three show a translated toast, and generic errors are also logged with their
 * exception. The toast calls run inside a lock on one static object, so notifications from all
 * instances are serialized.
 */
using System;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.Services.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.Foundation.Common;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services
{
    public class PostOfficeService : LANLADOR.AppShell.Services.Interfaces.IPostOfficeService
    {
        private readonly LANLADOR.AppShell.Services.Interfaces.ILogger _logger;
        private readonly LANLADOR.AppShell.Services.Interfaces.IToastNotificationService _toastNotificationService;
		private static readonly object Object = new object();

        public PostOfficeService(IMessenger messenger, 
            LANLADOR.AppShell.Services.Interfaces.ILogger logger,
            LANLADOR.AppShell.Services.Interfaces.IToastNotificationService toastNotificationService)
        {
            _logger = logger;
            _toastNotificationService = toastNotificationService;

            messenger.Register<NetworkConnectivityFailedMessage>(this, HandleNetworkError);
            messenger.Register<SyncFailedMessage>(this, HandleSyncError);
            messenger.Register<HardwareConnectionFailedMessage>(this, HandleHardwareConnectionFailedMessage);
            // We also need a catch all for un handled exceptions that bubble up to the app shell
            messenger.Register<ErrorMessage>(this, HandleGenericErrorMessage);
        }

        public void HandleNetworkError(NetworkConnectivityFailedMessage message)
        {
			lock (Object)
			{
				_toastNotificationService.Notify(Translations.MitetoClient_CheckConnectivity_Message);
				Task.Delay(TimeSpan.FromSeconds(30));
			}
        }

        public void HandleHardwareConnectionFailedMessage(HardwareConnectionFailedMessage message)
        {
            _logger.Error("The Post Office detected a hardware connection failure", GetType());
        }

        public void HandleSyncError(SyncFailedMessage message)
        {
            // The translated template receives the operation name as {0} and the item name or
            // count as {1}.
            var content = string.Format(Translations.AppCore_Messaging_SyncFailedMessage, message.OperationName, message.ItemNameOrCount);
			lock (Object)
			{
				_toastNotificationService.Notify(content);
				Task.Delay(TimeSpan.FromMinutes(1));
			}
        }

        public void HandleGenericErrorMessage(ErrorMessage message)
        {
            // The log text formats the message object itself, so it shows whatever ErrorMessage's
            // ToString returns; the exception is passed separately.
            _logger.Exception(string.Format("PostOfficeService detected a generic ErrorMessage: {0}", message), message.Exception, message.GetType());

			lock (Object)
			{
				_toastNotificationService.Notify(Translations.PageErrorMessage);
				Task.Delay(TimeSpan.FromMinutes(1));
			}
        }
    }
}
