/*
 * Contract for listing a project's fiber groups, either in full or as a name list, loading one
 * group's details by id, and deleting a group with a boolean result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface IFiberGroupsListBusinessModel
    {
        Task<List<FiberGroup>> GetFiberGroupList(Project project);
        Task<List<FiberGroup>> GetFiberGroupNameList(Project project);
        Task<FiberGroup> GetFiberGroupDetails(string fiberGroupId);
        Task<bool> DeleteFiberGroup(FiberGroup fiberGroup);
    }
}
