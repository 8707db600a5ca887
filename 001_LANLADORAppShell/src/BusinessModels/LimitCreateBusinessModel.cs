/*
 * Creates and edits custom test limits and loads fiber types, all through the data-access manager.
 * Every method catches any exception, logs it and returns null instead of throwing, so callers
 * must treat null as failure, not as an empty result. Create and update both set Local and refresh
 * LastUpdated on the caller's object before writing it.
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
    public class LimitCreateBusinessModel : ILimitCreateBusinessModel
    {
        private readonly IDalManager _dalManager;    
        private readonly ILogger _logger;

        public LimitCreateBusinessModel(IDalManager dalManager, ILogger logger)
        {
            _dalManager = dalManager;
            _logger = logger;
        }

        public async Task<Limit> CreateLimit(Limit limit)
        {
            try
            {
                // A new GUID string replaces any Id the caller set. If the insert later fails, the
                // caller's object keeps these changed fields even though null is returned.
                limit.Id = Guid.NewGuid().ToString();   
                limit.Local = true;
                limit.IsCustomTestLimit = true;
                limit.LastUpdated = Timestamp.CurrentTimestamp();
                // The owner is the currently selected organization. LimitListBusinessModel filters
                // on that same value, so a new limit appears in the list for that organization.
                limit.OrganizationId = ApplicationConstants.SelectedOrganizationId;
                // FiberTypeId is copied only when a FiberType object is attached. Otherwise it
                // keeps whatever the caller set.
                if (limit.FiberType != null)
                {
                    limit.FiberTypeId = limit.FiberType.Id;
                }
                await _dalManager.InsertAsync<Limit>(limit);
                // Returns the same instance that was passed in, now carrying its new id and
                // stamps.
                return limit;
            }
            catch (Exception e)
            {
                _logger.Exception("LimitCreateBusinessModel: Create Limit Failure", e);
                return null;
            }
        }
        
        public async Task<Limit> UpdateLimit(Limit limit)
        {
            try
            {
                // Update leaves Id, OrganizationId and FiberTypeId as they are, so a caller
                // changing FiberType must set FiberTypeId itself.
                limit.Local = true;
                limit.LastUpdated = Timestamp.CurrentTimestamp();
                await _dalManager.UpdateAsync<Limit>(limit);
                return limit;
            }
            catch (Exception e)
            {
                _logger.Exception("LimitCreateBusinessModel: Update Limit Failure", e, this.GetType());
                return null;
            }
        }
       
        public async Task<List<FiberType>> GetFiberTypes()
        {
            try
            {
                var fiberTypes = await _dalManager.GetAsync<FiberType>();
                return fiberTypes;
            }
            catch (Exception e)
            {
                _logger.Exception("LimitCreateBusinessModel: Get Fiber Types Failure", e);
                return null;
            }
        }
    }
}
