/*
 * Repository for Project records that adds an insert-or-update step keyed by Id on top of the
 * shared base repository.
 */
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;

namespace LANLADOR.AppShell.DAL.Repositories
{
    public class ProjectRepository : BaseRepository<Project>, IProjectRepository
    {
        public ProjectRepository(SqliteDb sqliteDb) : base(sqliteDb)
        {
        }

        /// <summary>
        /// Method overrides the project repository helper to insert the project or update an existing project
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public async Task InsertOrUpdateAsync(Project project)
        {
            // The Id lookup decides between inserting the incoming object and updating the stored
            // row.
            var localProject = await GetAsync(project.Id);

            if (localProject == null)
            {
                await InsertAsync(project);
            }
            else
            {
                // Only Name, LastUpdated, LastSyncDownTime and Deleted are copied, so all other
                // fields of the stored row, LastSyncUpTime included, keep their current values.
                localProject.Name = project.Name;
                localProject.LastUpdated = project.LastUpdated;
                localProject.LastSyncDownTime = project.LastSyncDownTime;
                localProject.Deleted = project.Deleted;

                await UpdateAsync(localProject);
            }
        }
    }
}
