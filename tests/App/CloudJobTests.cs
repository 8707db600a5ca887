using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Gemini.Tests.Cloud;
using Gemini.Tests.Instrument;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>
    /// G3, G4, G17: Gemini's account and cloud jobs from its start on the host, against the Miteto stand-in on a free port.
    /// </summary>
    [Collection("Gemini")]
    public class CloudJobTests : IClassFixture<MitetoFixture>, IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-cloud").FullName;
        private readonly MitetoFixture _miteto;

        public CloudJobTests(MitetoFixture miteto)
        {
            _miteto = miteto;
            GeminiApp.SetMitetoUrl(_data, miteto.Server.BaseUrl);
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            return IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands, waitFor);
        }

        private static string[] SignIn(string password)
        {
            return new[] { "?RogueSelectActivity", "back", "?loginButton", "text username " + MitetoFixture.Email, "text password " + password, "click loginButton" };
        }

        [Fact]
        public void SignsInToAnOrganizationAndOutAgain()
        {
            var commands = new List<string>(SignIn(MitetoFixture.Password))
            {
                "?North Networks", "item spOrganizations 1", "click Organization_Select_Button"
            };
            Run("Signed in", commands.ToArray());
            Assert.True(File.Exists(Path.Combine(_data, "databases", "org-north-" + MitetoFixture.Email + "-gemini.db")));
            // The next start signs in again with the stored account, into the organization chosen.
            string screen = Run("Tap to sign in", "home", "?Signed in", "click cloud_status_image")["screen"];

            Assert.StartsWith(GeminiApp.Home, screen);
            Assert.Contains("connected_status_cloud \"Not connected\"", screen);
        }

        [Fact]
        public void AProjectCreatedOnTheDeviceGoesToTheCloudAndOneTheCloudHoldsComesDown()
        {
            var commands = new List<string>(SignIn(MitetoFixture.Password))
            {
                "?Acme Fiber", "click Organization_Select_Button", "?Signed in", "click Projects", "?ProjectListActivity",
                "menu NewUnitMenu", "?dialog_project_edit_name", "text dialog_project_edit_name Trunk A", "click dialog_project_ok"
            };
            Run("\"Trunk A\"", commands.ToArray());
            var store = _miteto.Server.Store;
            var org = store.OrganizationOf(store.UserForToken(store.Authenticate(MitetoFixture.Email, MitetoFixture.Password)), MitetoFixture.OrgId);
            string uuid = Guid.NewGuid().ToString();
            store.PutProject(org, uuid, new JsonObject { ["uuid"] = uuid, ["name"] = "Cloud Trunk" });

            // The next start signs in again and runs the full sync.
            string screen = Run("\"Cloud Trunk\"", "home", "?Signed in", "wait 1500", "click Projects", "?ProjectListActivity")["screen"];

            Assert.Contains("\"Trunk A\"", screen);
            Assert.Contains(store.ProjectSummaries(org), project => (string)project["name"] == "Trunk A");
        }

        [Fact]
        public void AWrongPasswordShowsItsErrorAndStays()
        {
            var commands = new List<string>(SignIn("wrong")) { "wait 1500" };
            var session = Run("loginButton", commands.ToArray());

            Assert.Contains("toast: The user name or password is wrong.", session["output"]);
            Assert.StartsWith("activity Gemini.Activities.LoginActivity", session["screen"]);
        }
    }
}
