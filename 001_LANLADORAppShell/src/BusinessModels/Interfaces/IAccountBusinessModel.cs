/*
 * Account operations for view models: authentication that returns a ReplyData, sync, sign-out, an
 * organization lookup, a check for items pending sync, and an IsSyncing flag that callers can read
 * and set.
 */
using LANLADOR.AppShell.DAL.DataStorage.Result;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface IAccountBusinessModel
    {
        Task<ReplyData> Authenticate(string username, string password);
        Task Sync();
        Task<bool> SignOut();
        Task<List<Organization>> GetOrganizations();
        Task<bool> CheckItemPendingForSync();
        bool IsSyncing { get; set; }
    }
}
