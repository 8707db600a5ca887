/*
 * Contract for a project list screen: fetch the project list and delete one project, the delete
 * returning a boolean.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface IProjectListBusinessModel
    {
        Task<List<Project>> GetProjectList();
        Task<bool> DeleteProject(Project project);
    }
}
