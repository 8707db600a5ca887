using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using LANLADOR.AppShell.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.BusinessModels
{
    /// <summary>
    /// Furnishes a FiberGroupsListBusinessModel implementation of the <see cref="IFiberGroupsListBusinessModel" />.
    /// </summary>
    /// <seealso cref="LANLADOR.AppShell.BusinessModels.Interfaces.IFiberGroupsListBusinessModel" />
    public class FiberGroupsListBusinessModel : IFiberGroupsListBusinessModel
    {
        #region Data Members

        /// <summary>
        /// Plain reads and the soft delete go through the data access manager; the name list goes
        /// through the fiber group repository.
        /// </summary>
        private readonly IDalManager _dalManager;
        
        // service(s)        
        private readonly ILogger _logger;
        private readonly IFiberGroupRepository _fiberGroupRepository;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FiberGroupsListBusinessModel" /> class.
        /// </summary>
        /// <param name="dalManager">The data access layer manager.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="fiberGroupRepository">The fiber group repository.</param>
        public FiberGroupsListBusinessModel(IDalManager dalManager, ILogger logger, IFiberGroupRepository fiberGroupRepository)
        {
            // get the parameters and set the class level component(s)
            _dalManager = dalManager;
            // component(s)            
            _logger = logger;
            _fiberGroupRepository = fiberGroupRepository;
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Gets the fiber group list.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>Fiber Group objects</returns>
        public async Task<List<FiberGroup>> GetFiberGroupList(Project project)
        {
            try
            {
                //get fibergroup
                List<FiberGroup> fibergroups = await _dalManager.GetAsync<FiberGroup>(e => e.ProjectUid == project.Id && !e.Deleted);
                return fibergroups;
            }
            catch (Exception ex)
            {
                _logger.Exception("FiberGroupsListBusinessModel: Get Fiber Group List Failure", ex);
            }
            return null;
        }

        /// <summary>
        /// Gets the fiber group name list asynchronous.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>Fiber Group Name</returns>
        public async Task<List<FiberGroup>> GetFiberGroupNameList(Project project)
        {
            try
            {
                //get fibergroup
                List<FiberGroup> fibergroups = await _fiberGroupRepository.GetFiberGroupNameList(e => e.ProjectUid == project.Id && !e.Deleted);
               
                return fibergroups;
            }
            catch (Exception ex)
            {
                _logger.Exception("FiberGroupsListBusinessModel: Get Fiber Group Name List Failure", ex);
            }
            return null;
        }

        /// <summary>
        /// Gets the fiber group details.
        /// </summary>
        /// <param name="fiberGroupId">The fiber group identifier.</param>
        /// <returns>Fiber Group Details</returns>
        public async Task<FiberGroup> GetFiberGroupDetails(string fiberGroupId)
        {
            try
            {
                // Looked up by id with no Deleted check, so a soft-deleted group can still be
                // returned.
                FiberGroup fiberGroup = await _dalManager.GetAsync<FiberGroup>(fiberGroupId);
                return fiberGroup;
            }
            catch (Exception ex)
            {
                _logger.Exception("FiberGroupsListBusinessModel: Get Fiber Group Details Failure", ex);
            }
            return null;
        }

        /// <summary>
        /// Deletes the fiber group.
        /// </summary>
        /// <param name="fiberGroup">The fiber group.</param>
        /// <returns>True or False</returns>
        public async Task<bool> DeleteFiberGroup(FiberGroup fiberGroup)
        {
            try
            {
                // Deletion is soft: the row stays with Deleted set and is marked local with a new
                // timestamp, so the delete is synced rather than lost.
                fiberGroup.Deleted = true;
                fiberGroup.Local = true;
                fiberGroup.LastUpdated = Timestamp.CurrentTimestamp();

                // The parent project's timestamp is not touched here, unlike on create and update.
                await _dalManager.UpdateAsync<FiberGroup>(fiberGroup);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Exception("FiberGroupsListBusinessModel: Delete Fiber Group Failure", ex);
            }
            // False only means an exception was logged; the group passed in may already have
            // Deleted set even though it was not stored.
            return false;
        }
        #endregion
    }
}
