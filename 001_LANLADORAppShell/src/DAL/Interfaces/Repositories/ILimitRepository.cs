using LANLADOR.AppShell.DAL.DataStorage;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.DAL.Interfaces.Repositories
{
    /// <summary>
    /// The GetWithLossThresholdAsync overloads mirror the three base GetAsync overloads and add the
    /// loss thresholds.
    /// </summary>
    public interface ILimitRepository : IRepository<Limit>
    {
        /// <summary>
        /// Returns an int, unlike the project and fiber group InsertOrUpdateAsync methods, which
        /// return a plain Task.
        /// </summary>
        Task<int> InsertOrUpdateAsync(Limit entity);

        /// <summary>
        /// Gets a list of all <see cref="Limit"/> limits and includes the loss thresholds in a single query transaction<see cref="LossThreshold"/>
        /// </summary>
        /// <returns>List of <see cref="Limit"/></returns>
        Task<List<Limit>> GetWithLossThresholdAsync();

        /// <summary>
        /// Gets a <see cref="Limit"/> object with the specified "id" value and includes the loss thresholds in a single query transaction<see cref="LossThreshold"/>
        /// </summary>
        /// <param name="id"></param>
        /// <returns><see cref="Limit"/></returns>
        Task<Limit> GetWithLossThresholdAsync(string id);

        /// <summary>
        /// Gets a list of <see cref="Limit"/> records that meets the filters and includes the loss thresholds in a single query transaction <see cref="LossThreshold"/>
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        Task<List<Limit>> GetWithLossThresholdAsync(Expression<Func<Limit, bool>> predicate);
    }
}
