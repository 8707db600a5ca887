/*
 * Contract for building and saving a fiber group: get an instance either for a given id or with no
 * id, create or update it, and load the polarity type and fiber type lists to choose from.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface IFiberGroupCreateBusinessModel
    {
        Task<FiberGroup> GetFiberGroupInstance(string fiberGroupId);
        Task<FiberGroup> GetFiberGroupInstance();
        Task<FiberGroup> CreateFiberGroup(FiberGroup fiberGroup);
        Task<List<PolarityType>> GetPolarityTypes();
        Task<FiberGroup> UpdateFiberGroup(FiberGroup fiberGroup);
        Task<List<FiberType>> GetFiberTypes();
    }
}
