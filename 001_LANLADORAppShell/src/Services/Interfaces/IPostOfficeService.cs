/*
 * Contract for reacting to failure messages, with one handler per message type: network
 * connectivity, hardware connection, sync, and a generic ErrorMessage.
 */
using LANLADOR.AppShell.AppCore.Messages;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IPostOfficeService
    {
        void HandleNetworkError(NetworkConnectivityFailedMessage message);

        void HandleHardwareConnectionFailedMessage(HardwareConnectionFailedMessage message);

        void HandleSyncError(SyncFailedMessage message);
        void HandleGenericErrorMessage(ErrorMessage message);
    }
}
