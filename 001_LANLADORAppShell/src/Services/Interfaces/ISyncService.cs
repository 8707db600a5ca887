/*
 * Contract for syncing: set up with a username and password, request a sync, turn automatic sync
 * on or off, and remove it.
 */
namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface ISyncService
    {
        void InitiateSyncService(string username, string password);
        void RequestSync();
        void EnableAutoSync();
        void DisableAutoSync();
        void RemoveSync();
    }
}
