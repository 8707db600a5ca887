using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;

namespace LANLADOR.AppShell.DAL.Repositories
{
    /// <summary>
    /// Adds loss-threshold and fiber-type handling on top of the plain base repository for limits;
    /// thresholds are stored as separate rows keyed by LimitId.
    /// </summary>
    public class LimitRepository : BaseRepository<Limit>, ILimitRepository
    {
        private readonly IFiberTypeRepository _fiberTypeRepository;
        private readonly IRepository<LossThreshold> _lossThresholdRepository;

        public LimitRepository(SqliteDb sqliteDb, IFiberTypeRepository fiberTypeRepository,
            IRepository<LossThreshold> lossThresholdRepository)
            : base(sqliteDb)
        {
            _fiberTypeRepository = fiberTypeRepository;
            _lossThresholdRepository = lossThresholdRepository;
        }

        /// <summary>
        /// Method gets all limits with their loss threshold tables
        /// </summary>
        /// <returns></returns>
        public async Task<List<Limit>> GetWithLossThresholdAsync()
        {
            var limitList = new List<Limit>();
            var limits = await GetAsync();

            // Each limit costs two further queries in SetProperties, so the list is built one
            // awaited lookup at a time.
            foreach (var limit in limits)
            {
                var extendedLimit = await SetProperties(limit);
                limitList.Add(extendedLimit);
            }

            return limitList;
        }

        /// <summary>
        /// Method gets the selected limit with its loss threshold tables
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<Limit> GetWithLossThresholdAsync(string id)
        {
            var limit = await GetAsync(id);

            // A missing id returns null rather than throwing, and no extra lookups are made.
            if (limit != null)
            {
                limit = await SetProperties(limit);
                return limit;
            }

            return null;
        }

        /// <summary>
        /// Method gets multiple limits with their loss threshold tables specified by a given predicate
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public async Task<List<Limit>> GetWithLossThresholdAsync(Expression<Func<Limit, bool>> predicate)
        {
            var limitList = new List<Limit>();
            var limits = await GetAsync(predicate);

            foreach (var limit in limits)
            {
                var extendedLimit = await SetProperties(limit);
                limitList.Add(extendedLimit);
            }

            return limitList;
        }

        /// <summary>
        /// Method overrides the insert async method in order to insert limits and their loss threshold tables
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public async Task<int> InsertAsync(Limit limit)
        {
            // The limit row is inserted first so limit.Id is settled before the thresholds point
            // at it.
            var rowsAffected = await base.InsertAsync(limit);

            foreach (var lossThreshold in limit.LossThresholds)
            {
                // Thresholds with a null or empty Key are skipped and never stored.
                if (!string.IsNullOrEmpty(lossThreshold.Key))
                {
                    lossThreshold.LimitId = limit.Id;
                    await _lossThresholdRepository.InsertAsync(lossThreshold);
                }
            }

            return rowsAffected;
        }


        /// <summary>
        /// Method overrides the limit repository helper to insert limits and their loss threshold tables or update existing limits
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public async Task<int> InsertOrUpdateAsync(Limit limit)
        {
            int rowsAffected;
            // The decision between update and insert rests only on whether a row with this Id
            // exists locally.
            var localLimit = await GetAsync(limit.Id);

            if (localLimit != null)
            {
                localLimit.Name = limit.Name;
                localLimit.Description = limit.Description;
                localLimit.FiberTypeId = limit.FiberTypeId;
                localLimit.MaxLength = limit.MaxLength;
                localLimit.LossThresholdType = limit.LossThresholdType;
                // Only the listed fields are copied, so other fields on the local row, such as the
                // sync timestamps, keep their stored values.
                localLimit.LossThresholds = limit.LossThresholds;
                localLimit.LossPerSplice = limit.LossPerSplice;
                localLimit.LossPerConnector = limit.LossPerConnector;
                localLimit.Archived = limit.Archived;
                localLimit.IsCustomTestLimit = limit.IsCustomTestLimit;
                rowsAffected = await UpdateAsync(localLimit);
            }
            else
            {
                // The insert path already writes the thresholds with non-empty keys, so the loop
                // below finds those rows and updates them rather than adding them again.
                rowsAffected = await InsertAsync(limit);
            }

            foreach (var lossThreshold in limit.LossThresholds)
            {
                // The match uses the Id of the limit being saved, so stored thresholds are found
                // even when the incoming threshold does not yet carry a LimitId.
                var localLossThreshold =
                    await _lossThresholdRepository.GetAsync(e => e.LimitId == limit.Id && e.Key == lossThreshold.Key);

                // Only the first matching row gets the new Value; any further duplicates stay
                // unchanged.
                if (localLossThreshold != null && localLossThreshold.Any())
                {
                    localLossThreshold.FirstOrDefault().Value = lossThreshold.Value;
                    await _lossThresholdRepository.UpdateAsync(localLossThreshold.FirstOrDefault());
                }
                else
                {
                    // Unlike InsertAsync, this path does not skip empty keys.
                    lossThreshold.LimitId = limit.Id;
                    await _lossThresholdRepository.InsertAsync(lossThreshold);
                }
            }

            return rowsAffected;
        }

        /// <summary>
        /// Method overrides the base delete async method in order to remove the loss threshold tables associated with the limit
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<int> DeleteAsync(Limit entity)
        {
            // The thresholds removed are those on the passed entity, so an entity loaded without
            // SetProperties leaves its threshold rows behind.
            var rowsAffected = await base.DeleteAsync(entity);

            foreach (var lossThreshold in entity.LossThresholds)
            {
                await _lossThresholdRepository.DeleteAsync(lossThreshold);
            }

            return rowsAffected;
        }

        /// <summary>
        /// Method sets the optional limit properties
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        private async Task<Limit> SetProperties(Limit limit)
        {
            // All fiber types are read and filtered in memory; a FiberTypeId with no match leaves
            // FiberType null.
            var fiberType = await _fiberTypeRepository.GetAsync();
            limit.FiberType = fiberType.FirstOrDefault(e => e.Id == limit.FiberTypeId);

            var localLimit = limit;

            // Replaces whatever LossThresholds the limit held with the stored rows.
            localLimit.LossThresholds = await _lossThresholdRepository.GetAsync(e => e.LimitId == localLimit.Id);

            return limit;
        }

    }
}
