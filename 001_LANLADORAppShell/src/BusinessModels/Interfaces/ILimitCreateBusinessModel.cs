using LANLADOR.AppShell.DAL.DataStorage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    /// <summary>
    /// Business Model that takes on the business logic for creating a limit in the <see cref="Limit"/> class
    /// </summary>
    public interface ILimitCreateBusinessModel
    {
        /// <summary>
        /// Create and Update return the stored Limit, so callers should continue with the returned
        /// instance.
        /// </summary>
        Task<Limit> CreateLimit(Limit limit);
        Task<Limit> UpdateLimit(Limit limit);
        Task<List<FiberType>> GetFiberTypes();
    }
}
