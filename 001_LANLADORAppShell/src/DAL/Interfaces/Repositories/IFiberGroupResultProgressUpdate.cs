/*
 * Updates progress asynchronously for the fiber group that has the given uid.
 */
using System.Threading.Tasks;

namespace LANLADOR.AppShell.DAL.Interfaces.Repositories
{
    public interface IFiberGroupResultProgressUpdate
    {
        Task UpdateProgress(string fiberGroupUid);
    }
}
