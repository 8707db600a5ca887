/*
 * Lists the selected organization's limits and deletes them by archiving rather than removing
 * rows. Deletion writes the limit back with Archived set, which excludes it from later list calls.
 * Failures are logged, and the methods return null or false.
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
    public class LimitListBusinessModel : ILimitListBusinessModel
    {
        private readonly IDalManager _dalManager;
        private readonly ILogger _logger;
        
        public LimitListBusinessModel(IDalManager dalManager, ILogger logger)
        {
            _dalManager = dalManager;
            _logger = logger;
        }              
        
        public async Task<List<Limit>> GetLimitList()
        {
            try
            {
                // SelectedOrganizationId is read on each call, so switching organization changes
                // the next result. Archived limits stay in storage but are filtered out here.
                var limits = await _dalManager.GetAsync<Limit>(e => !e.Archived &&
                                                                    e.OrganizationId == ApplicationConstants.SelectedOrganizationId);
                return limits;
            }
            catch (Exception e)
            {
                _logger.Exception("LimitListBusinessModel: Get Limit List Failure", e);
                return null;
            }
        }
        
        public async Task<bool> DeleteLimit(Limit limit)
        {
            try
            {
                // The flags are set on the caller's object before the write. If UpdateAsync
                // throws, that object is still marked Archived even though false is returned.
                limit.Archived = true;
                limit.Local = true;
                limit.LastUpdated = Timestamp.CurrentTimestamp();
                await _dalManager.UpdateAsync<Limit>(limit);
                // Success and failure are reported as a bool, not as null like the other methods.
                return true;
            }
            catch (Exception e)
            {
                _logger.Exception("LimitListBusinessModel: ", e);
                return false;
            }
        }
    }
}
