/*
 * Starts a Miteto server on a free port with one user read from a temp file, seeds one limit into
 * that user's organization and runs a full sync through the DAL manager of an AppShellDatabase
 * aimed at the server. It then checks that the limit is stored locally with its name, length and
 * organization, and that a last limit sync time was recorded.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using Xunit;

namespace Gemini.Tests.AppShell
{
    [Collection("AppShell")]
    public class LimitSyncTests
    {
        [Fact]
        public async Task DalManagerSyncRunsTheRegisteredLimitSyncAgainstMiteto()
        {
            var usersFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(usersFile, "{\"users\":[{\"email\":\"ana@example.com\",\"password\":\"fiber-ana\",\"organizations\":[{\"id\":\"org-acme\",\"name\":\"Acme Fiber\"}]}]}");
            using (var miteto = MitetoServer.Server.Start(0, usersFile))
            using (var db = new AppShellDatabase(miteto.BaseUrl))
            {
                // The token goes into the process-wide ApplicationConstants. The class is in the
                // "AppShell" collection, so xUnit does not run it alongside other tests that
                // change those constants.
                ApplicationConstants.AuthenticationToken = miteto.Store.Authenticate("ana@example.com", "fiber-ana");
                var org = miteto.Store.OrganizationOf(miteto.Store.UserForToken(ApplicationConstants.AuthenticationToken), "org-acme");
                // The limit is put straight into the server's store, so the only way it can reach
                // the local list is the sync below.
                miteto.Store.Put(org, "limits", JsonNode.Parse(
                    "{\"id\":\"tia-568\",\"name\":\"TIA-568 singlemode\",\"fiberType\":\"sm\",\"maxLength\":3000,\"lossThresholdType\":\"Total loss\",\"lossThresholds\":{\"1310\":1.5},\"isCustomTestLimit\":false}").AsObject());

                await db.Get<IDalManager>().Sync(SyncType.Full);

                // Single also checks that the sync created exactly one local limit.
                var limit = (await db.Get<ILimitListBusinessModel>().GetLimitList()).Single();
                Assert.Equal("TIA-568 singlemode", limit.Name);
                Assert.Equal(3000, limit.MaxLength);
                Assert.Equal("org-acme", limit.OrganizationId);
                Assert.NotEqual(0, ApplicationConstants.LastLimitSyncTime);
            }
            // The users file is deleted only after the server has been disposed, and only when
            // every assertion passed.
            File.Delete(usersFile);
        }
    }
}
