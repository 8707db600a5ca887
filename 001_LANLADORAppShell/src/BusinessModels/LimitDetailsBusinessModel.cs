/*
 * Read-only lookups for a limit's detail view. One returns the loss thresholds belonging to a
 * limit and the other returns a single fiber type by key. Both read through the data-access
 * manager and, on any exception, log it and return null.
 */
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.BusinessModels
{
    public class LimitDetailsBusinessModel : ILimitDetailsBusinessModel
    {
        private IDalManager _dalManager;
        private ILogger _logger;

        public LimitDetailsBusinessModel(IDalManager dalManager, ILogger logger)
        {
            _dalManager = dalManager;
            _logger = logger;
        }

        /// <summary>
        /// limitId is matched against LossThreshold.LimitId, which links to the GUID string that
        /// CreateLimit assigns as a Limit's Id.
        /// </summary>
        public async Task<List<LossThreshold>> GetLossThresholds(string limitId)
        {
            try
            {
                var lossThresholds = await _dalManager.GetAsync<LossThreshold>(e => e.LimitId == limitId);
                return lossThresholds;
            }
            catch (Exception e)
            {
                _logger.Exception("LimitDetailsBusinessModel: Get Loss Threshold Failure", e);
                return null;
            }
        }

        /// <summary>
        /// A fiberTypeId is the value CreateLimit copies from the attached FiberType into
        /// Limit.FiberTypeId.
        /// </summary>
        public async Task<FiberType> GetFiberType(string fiberTypeId)
        {
            try
            {
                var fiberTypes = await _dalManager.GetAsync<FiberType>(fiberTypeId);
                return fiberTypes;
            }
            catch (Exception e)
            {
                _logger.Exception("LimitDetailsBusinessModel: Get Fiber Type Failure", e);
                return null;
            }
        }
    }
}
