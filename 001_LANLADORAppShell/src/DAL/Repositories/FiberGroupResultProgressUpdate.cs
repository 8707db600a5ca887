using System.Linq;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;

namespace LANLADOR.AppShell.DAL.Repositories
{
    /// <summary>
    /// Keeps the progress counters in step after a fiber group changes: the group expects one
    /// result per fiber (ProgressTotal is its fiber count), and its project's counters are the sums
    /// over the project's fiber groups that are not deleted.
    /// </summary>
    public class FiberGroupResultProgressUpdate : IFiberGroupResultProgressUpdate
    {
        private readonly IDalManager _dalManager;

        public FiberGroupResultProgressUpdate(IDalManager dalManager)
        {
            _dalManager = dalManager;
        }

        public async Task UpdateProgress(string fiberGroupUid)
        {
            var fiberGroup = await _dalManager.GetAsync<FiberGroup>(fiberGroupUid);
            if (fiberGroup == null)
                return;

            fiberGroup.ProgressTotal = fiberGroup.FiberCount ?? 0;
            await _dalManager.UpdateAsync(fiberGroup);

            var project = await _dalManager.GetAsync<Project>(fiberGroup.ProjectUid);
            if (project == null)
                return;

            var groups = await _dalManager.GetAsync<FiberGroup>(e => e.ProjectUid == project.Id && !e.Deleted);
            project.ProgressPass = groups.Sum(e => e.ProgressPass);
            project.ProgressFail = groups.Sum(e => e.ProgressFail);
            project.ProgressTotal = groups.Sum(e => e.ProgressTotal);
            await _dalManager.UpdateAsync(project);
        }
    }
}
