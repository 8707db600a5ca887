/*
 * Inserts new Project records and saves edits through the DAL manager, setting Local and the
 * current timestamp on every write. A failed write is logged and returned as null.
 */
using System;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.BusinessModels
{
    public class ProjectCreateEditBusinessModel : IProjectCreateEditBusinessModel
    {
        private readonly IDalManager _dalManager;
        private readonly ILogger _logger;

        public ProjectCreateEditBusinessModel(IDalManager dalManager, ILogger logger)
        {
            _dalManager = dalManager;
            _logger = logger;
        }

        public async Task<Project> CreateProject(Project project)
        {
            try
            {
                // A fresh GUID replaces any id the caller set, so each call inserts a new record.
                project.Id = Guid.NewGuid().ToString();
                // With no organization selected the project gets the Default id.
                // SwitchToOrganization later moves such projects to the organization that is
                // picked.
                project.OrganizationId = string.IsNullOrEmpty(ApplicationConstants.SelectedOrganizationId) ?
                    Organization.Default.Id : ApplicationConstants.SelectedOrganizationId;
                project.Local = true;
                project.LastUpdated = Timestamp.CurrentTimestamp();

                await _dalManager.InsertAsync(project);

                // The same instance is returned, now carrying the generated id and stamps.
                return project;
            }
            catch (System.Exception e)
            {
                _logger.Exception("ProjectCreateEditBusinessModel: Create Project Failure ", e);
            }

            return null;
        }

        public async Task<Project> UpdateProject(Project project)
        {
            try
            {
                // OrganizationId is left as it is; only Local and LastUpdated change before the
                // update.
                project.Local = true;
                project.LastUpdated = Timestamp.CurrentTimestamp();
                await _dalManager.UpdateAsync(project);

                return project;
            }
            catch (System.Exception e)
            {
                _logger.Exception("ProjectCreateEditBusinessModel: Update Project Failure ", e);
            }

            return null;
        }
    }
}
