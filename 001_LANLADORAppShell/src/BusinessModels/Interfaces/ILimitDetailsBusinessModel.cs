/*
 * Contract for a limit's detail view: the loss thresholds that belong to a limit id, and a fiber
 * type looked up by its id.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface ILimitDetailsBusinessModel
    {
        Task<List<LossThreshold>> GetLossThresholds(string limitId);
        Task<FiberType> GetFiberType(string fiberTypeId);
    }
}
