/*
 * Contract for fetching the limit list and deleting one limit, with DeleteLimit returning a
 * boolean.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface ILimitListBusinessModel
    {
        Task<List<Limit>> GetLimitList();
        Task<bool> DeleteLimit(Limit limit);
    }
}
