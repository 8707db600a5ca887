/*
 * Drives whole GeminiApp sessions through IsolatedScenario against the Miteto server that
 * MitetoFixture starts once for the class, and checks both the app's screen and output and the
 * server's own store. Each test gets a fresh temporary data folder, and the constructor points the
 * app's Miteto address at the fixture's server inside that folder before any run. Several tests
 * start the app twice over the same folder, so the second start finds the account, databases and
 * files the first one left. The tests also read or seed the server's store directly, through the
 * Authenticate, UserForToken and OrganizationOf chain, to put cloud data where the app must find
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using Gemini.Tests.Cloud;
using Gemini.Tests.Instrument;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>
    /// Gemini's account and cloud jobs from its start on the host, against the Miteto stand-in on a free port.
    /// </summary>
    [Collection("Gemini")]
    public class CloudJobTests : IClassFixture<MitetoFixture>, IDisposable
    {
        /// <summary>
        /// Created anew for every test, since xUnit builds a new instance of the class per test;
        /// Dispose removes it along with everything the app wrote there.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-cloud").FullName;
        private readonly MitetoFixture _miteto;

        public CloudJobTests(MitetoFixture miteto)
        {
            _miteto = miteto;
            // Must happen before the first Run, so that every start of the app in this test talks
            // to the fixture's server on its free port.
            GeminiApp.SetMitetoUrl(_data, miteto.Server.BaseUrl);
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            // Each call is one separate start of GeminiApp.Session over the same data folder, so
            // whatever a run stores carries over into the next call; the returned map holds the
            // "screen" and "output" texts the tests read.
            return IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands, waitFor);
        }

        private static string[] SignIn(string password)
        {
            // Shared opening of the sign-in tests: it leaves the first activity with back, checks
            // for the login button, types the fixture's email and the given password, and taps the
            // button. Callers append what comes next, such as the organization choice.
            return new[] { "?RogueSelectActivity", "back", "?loginButton", "text username " + MitetoFixture.Email, "text password " + password, "click loginButton" };
        }

        [Fact]
        public void SignsInToAnOrganizationAndOutAgain()
        {
            // Item 1 of the organization spinner is picked to land in North Networks; the next
            // test takes the preselected organization, Acme Fiber, without making a choice.
            var commands = new List<string>(SignIn(MitetoFixture.Password))
            {
                "?North Networks", "item spOrganizations 1", "click Organization_Select_Button"
            };
            Run("Signed in", commands.ToArray());
            // Signing in to an organization creates a database of its own, named from the
            // organization id org-north and the account's email.
            Assert.True(File.Exists(Path.Combine(_data, "databases", "org-north-" + MitetoFixture.Email + "-gemini.db")));
            // The next start signs in again with the stored account, into the organization chosen.
            string screen = Run("Tap to sign in", "home", "?Signed in", "click cloud_status_image")["screen"];

            // Tapping the cloud status image signs the stored account out, so the run ends on the
            // Tap to sign in prompt while still on the home screen.
            Assert.StartsWith(GeminiApp.Home, screen);
            Assert.Contains("connected_status_cloud \"Not connected\"", screen);
        }

        [Fact]
        public void AProjectCreatedOnTheDeviceGoesToTheCloudAndOneTheCloudHoldsComesDown()
        {
            // No spinner item is chosen, so the preselected Acme Fiber is the organization signed
            // in to, and MitetoFixture.OrgId below has to name that same organization for the
            // seeded project to reach this session.
            var commands = new List<string>(SignIn(MitetoFixture.Password))
            {
                "?Acme Fiber", "click Organization_Select_Button", "?Signed in", "click Projects", "?ProjectListActivity",
                "menu NewUnitMenu", "?dialog_project_edit_name", "text dialog_project_edit_name Trunk A", "click dialog_project_ok"
            };
            // The first run ends once the new project Trunk A is listed.
            Run("\"Trunk A\"", commands.ToArray());
            var store = _miteto.Server.Store;
            // Signs in on the server side with the same account to obtain the organization object
            // that the store's PutProject and ProjectSummaries take.
            var org = store.OrganizationOf(store.UserForToken(store.Authenticate(MitetoFixture.Email, MitetoFixture.Password)), MitetoFixture.OrgId);
            string uuid = Guid.NewGuid().ToString();
            // Added on the server between the two runs, under a fresh uuid so that it cannot clash
            // with any project the app already has.
            store.PutProject(org, uuid, new JsonObject { ["uuid"] = uuid, ["name"] = "Cloud Trunk" });

            // The next start signs in again and runs the full sync.
            string screen = Run("\"Cloud Trunk\"", "home", "?Signed in", "wait 1500", "click Projects", "?ProjectListActivity")["screen"];

            // Both directions of the sync are checked: the device's Trunk A is still listed beside
            // the downloaded Cloud Trunk, and the server's summaries now include Trunk A.
            Assert.Contains("\"Trunk A\"", screen);
            Assert.Contains(store.ProjectSummaries(org), project => (string)project["name"] == "Trunk A");
        }

        [Fact]
        public void SharedResultsAreAZipOfAtdReports()
        {
            // One timestamp, in Unix milliseconds, is used for every lastUpdated field and for the
            // measurement's timestamp.
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // A single 1310 measurement with a loss for each direction; the same fiber object is
            // then placed in both results and referenceResults.
            string loss = "[{\"wavelength\":1310,\"timestamp\":" + now + ",\"mainToRemoteLoss\":0.42,\"remoteToMainLoss\":0.44,\"length\":2.0,\"referenceMethod\":\"TIA_526_7_A_1\"}]";
            string fiber = "{\"fiberId\":\"1\",\"fiberGroupUuid\":\"fg-share\",\"lastUpdated\":" + now + ",\"mismatchLossMeasurements\":" + loss + "}";
            // The project holds one fiber group, fg-share named FG 1, with one fiber that the
            // results point to by fiberGroupUuid. The project name and the group name are what the
            // exported report must carry.
            var project = JsonNode.Parse("{\"name\":\"Results Trunk\",\"fiberGroups\":[{\"uuid\":\"fg-share\",\"name\":\"FG 1\",\"startFiber\":1,\"fiberCount\":1,"
                + "\"fiberType\":\"OS2\",\"lastUpdated\":" + now + ",\"end1Name\":\"A\",\"end2Name\":\"B\",\"testSetupIds\":[\"8c2d4e6f-1a3b-4c5d-8e7f-0a1b2c3d0001\"]}],"
                + "\"results\":[" + fiber + "],\"referenceResults\":[" + fiber + "]}").AsObject();
            var store = _miteto.Server.Store;
            // Stored in org-north under the id p-share, which makes it visible to the session that
            // signs in to North Networks below.
            store.PutProject(store.OrganizationOf(store.UserForToken(store.Authenticate(MitetoFixture.Email, MitetoFixture.Password)), "org-north"), "p-share", project);

            var commands = new List<string>(SignIn(MitetoFixture.Password))
            {
                "?North Networks", "item spOrganizations 1", "click Organization_Select_Button", "?Signed in", "click Projects", "?Results Trunk", "home", "click Share Results",
                "?Results Trunk", "click share_results_share_button", "?Instructions", "click OK", "wait 3000"
            };
            // The run ends on the share screen, and its output records the share intent the app
            // sent.
            string output = Run("ShareResultsActivity", commands.ToArray())["output"];

            Assert.Contains("android.intent.action.SEND", output);
            // Single fails the test unless exactly one zip was exported into
            // files/TempExport/Export under the data folder.
            string zip = Directory.GetFiles(Path.Combine(_data, "files", "TempExport", "Export"), "*.zip").Single();
            // The archive must contain exactly one entry whose name ends in .atd, or Single
            // throws.
            using (var archive = ZipFile.OpenRead(zip))
            using (var atd = archive.Entries.Single(e => e.Name.EndsWith(".atd")).Open())
            {
                // The global:: qualifier keeps the name AtdSerializer from resolving against the
                // surrounding Gemini.Tests namespaces.
                var report = new global::AtdSerializer.AtdSerializer().Deserialize(atd);
                // The first job maps to the seeded project, and the first cable of its first route
                // maps to the fiber group: Results Trunk and FG 1 from the JSON above.
                Assert.Equal("Results Trunk", report.Job[0].Name);
                Assert.Equal("FG 1", report.Job[0].Route[0].Cable[0].CableID);
            }
        }

        [Fact]
        public void AWrongPasswordShowsItsErrorAndStays()
        {
            // The pause gives the refused sign-in time to raise its message before the run ends.
            var commands = new List<string>(SignIn("wrong")) { "wait 1500" };
            var session = Run("loginButton", commands.ToArray());

            // The toast shows that the refusal reached the user, and the screen check shows that
            // no navigation followed it.
            Assert.Contains("toast: The user name or password is wrong.", session["output"]);
            Assert.StartsWith("activity Gemini.Activities.LoginActivity", session["screen"]);
        }
    }
}
