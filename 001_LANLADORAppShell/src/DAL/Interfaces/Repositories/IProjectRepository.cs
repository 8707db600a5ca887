/*
 * Project repository that adds a single insert-or-update call to the generic IRepository
 * operations.
 */
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.DAL.Interfaces.Repositories
{
    public interface IProjectRepository : IRepository<Project>
    {
        Task InsertOrUpdateAsync(Project project);
    }
}
