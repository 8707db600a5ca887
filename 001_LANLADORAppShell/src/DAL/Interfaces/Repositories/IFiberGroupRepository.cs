/*
 * Fiber group repository that adds an insert-or-update call, a name list query filtered by a
 * predicate, and an update overload whose flag says whether the group's test setups are included.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.DAL.Interfaces.Repositories
{
    public interface IFiberGroupRepository : IRepository<FiberGroup>
    {
        Task InsertOrUpdateAsync(FiberGroup fiberGroup);

        Task<List<FiberGroup>> GetFiberGroupNameList(Expression<Func<FiberGroup, bool>> predicate);

        Task<int> UpdateAsync(FiberGroup fiberGroup, bool includeFiberGroupTestsetup);

    }
}
