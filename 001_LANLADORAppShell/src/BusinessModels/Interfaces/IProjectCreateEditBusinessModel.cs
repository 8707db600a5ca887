/*
 * Contract for saving a project: create and update each take a Project and return a Project.
 */
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface IProjectCreateEditBusinessModel
    {
        Task<Project> CreateProject(Project project);

        Task<Project> UpdateProject(Project project);
    }
}
