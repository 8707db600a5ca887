/*
 * Remote account calls: authenticate with a username and password, fetch organizations, and
 * register or unregister a device token. Register and unregister each have an overload that also
 * takes an IRemoteNotificationContext carrying the platform, handler and tool registration.
 * SendPasswordReset takes a cancellation token that defaults to none.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.DAL.Interfaces.SyncOperations
{
    public interface IAccountOperation
    {
        Task<bool> Authenticate(string username, string password);
        Task<List<Organization>> GetOrganizations();

        Task<bool> RegisterDevice(string token);
        Task<bool> RegisterDevice(string token, IRemoteNotificationContext notificationContext);

        Task<bool> UnRegisterDevice(string token);
        Task<bool> UnRegisterDevice(string token, IRemoteNotificationContext notificationContext);

        Task<bool> SendPasswordReset(string email, System.Threading.CancellationToken token = default);
    }
}
