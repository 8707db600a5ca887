using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.DAL.Interfaces.SyncOperations
{
    /// <summary>
    /// Syncs the local limits with the Miteto cloud.
    /// </summary>
    public interface ILimitSyncOperation : ISyncOperation<Limit>
    {
    }
}
