/*
 * Lists the projects that are not soft-deleted and belong to the current organization, and
 * soft-deletes a project by flagging and updating it. Failures are logged rather than thrown:
 * listing returns null, and deleting returns false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.BusinessModels
{
    public class ProjectListBusinessModel : IProjectListBusinessModel
    {
        private readonly IDalManager _dalManager;
        private readonly ILogger _logger;

        public ProjectListBusinessModel(IDalManager dalManager, ILogger logger)
        {
            _dalManager = dalManager;
            _logger = logger;
        }

        public async Task<List<Project>> GetProjectList()
        {
            try
            {
                // Soft-deleted projects stay in the database, so they must be filtered out here.
                // Only projects of the currently selected organization are returned; with none
                // selected, those of the Default placeholder, which CreateProject gives them then.
                var organizationId = string.IsNullOrEmpty(ApplicationConstants.SelectedOrganizationId) ?
                    Organization.Default.Id : ApplicationConstants.SelectedOrganizationId;
                return await _dalManager.GetAsync<Project>(e => !e.Deleted && e.OrganizationId == organizationId);
            }
            catch (System.Exception e)
            {
                _logger.Exception("ProjectListBusinessModel: Get Project List Failure ", e);
            }

            // Null means the query failed, as opposed to an empty list, which means no matching
            // projects.
            return null;
        }

        /// <summary>
        /// A soft delete: the record is kept with Deleted set, which GetProjectList then filters
        /// out. Local and LastUpdated are stamped the same way as in an update.
        /// </summary>
        public async Task<bool> DeleteProject(Project project)
        {
            try
            {
                // The caller's object is changed before the write, so if UpdateAsync throws it
                // stays marked Deleted in memory even though the store is unchanged.
                project.Deleted = true;
                project.Local = true;
                project.LastUpdated = Timestamp.CurrentTimestamp();

                await _dalManager.UpdateAsync(project);
                return true;
            }
            catch (System.Exception e)
            {
                _logger.Exception("ProjectListBusinessModel: Delete Project Failure ", e);
            }

            return false;
        }
    }
}
