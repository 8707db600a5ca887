/*
 * Contract for organizations: GetOrganizations, a separate FromWeb variant that names the web as
 * its source, and switching to a given organization, which returns a boolean.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface IOrganizationBusinessModel
    {
        Task<List<Organization>> GetOrganizations();
        Task<List<Organization>> GetOrganizationsFromWeb();
        Task<bool> SwitchToOrganization(Organization organization);
    }
}
