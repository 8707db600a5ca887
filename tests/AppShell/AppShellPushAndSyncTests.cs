/*
 * Runs the host tests' Session on a data folder of its own for two scenarios. One sends a
 * broadcast with key=value extras and checks that the host printed a notification built from them.
 * The other creates a limit in one start without signing in. A second start on the same folder
 * signs in, picks an organization and synchronizes. The server's store is then read directly to
 * find the limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gemini.Tests.Cloud;
using Gemini.Tests.Instrument;
using Plugin.Settings;
using Xunit;

namespace Gemini.Tests.AppShell
{
    /// <summary>
    /// The AppShell's example start on the Android host: a push message the system delivers to the app, and a
    /// limit created offline that a sync carries to the Miteto stand-in.
    /// </summary>
    [Collection("AppShell")]
    public class AppShellPushAndSyncTests : IClassFixture<MitetoFixture>, IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("appshell-push").FullName;
        private readonly MitetoFixture _miteto;

        public AppShellPushAndSyncTests(MitetoFixture miteto)
        {
            _miteto = miteto;
        }

        public void Dispose()
        {
            // The app's threads may still be writing its logs there.
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }

        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            return IsolatedScenario.Run(typeof(AppShellHostTests), nameof(AppShellHostTests.Session), _data, commands, waitFor);
        }

        [Fact]
        public void ABroadcastPushMessageGivesANotification()
        {
            // The home page is already shown, so the final wait passes at once; the "wait 500" is
            // what gives the notification time to be printed.
            var pushed = Run("AppShell2HomePage", "broadcast pushy.me notificationType=Project projectName=Trunk projectAction=ADDED projectUid=p-1", "wait 500");
            Assert.Contains("notification: Project : Trunk | ADDED", pushed["output"]);
        }

        [Fact]
        public void ASyncPushesALimitCreatedOfflineToTheCloud()
        {
            // The address must be in the settings file before the first start, so both starts on
            // this folder use this server.
            new FileSettings(Path.Combine(_data, "shared_prefs", "settings.json")).AddOrUpdateValue("MitetoBaseUrl", _miteto.Server.BaseUrl);
            // The limit is created without signing in, so it exists only in the app's local data
            // until the sync.
            Run("\"Offline limit\"", "click Limits", "?LimitListPage", "menu 1", "?Loss threshold", "text Entry Offline limit", "click Save", "?LimitListPage");

            // "item ListView 0" picks the first listed organization, which matches the OrgId the
            // store is read with below.
            Run("Acme Fiber", "click drawer", "click Sign in", "?LoginPage", "text mitetoUserName " + MitetoFixture.Email, "text mitetoPassword " + MitetoFixture.Password,
                "click btnSignIn", "?North Networks", "item ListView 0", "click Done", "?AppShell2HomePage", "click drawer", "click Synchronize", "wait 2000");

            var store = _miteto.Server.Store;
            // The store is queried as the fixture user: authenticate, resolve the user from the
            // token, then the organization.
            var org = store.OrganizationOf(store.UserForToken(store.Authenticate(MitetoFixture.Email, MitetoFixture.Password)), MitetoFixture.OrgId);
            // ListSince with 0 returns the organization's limits changed since time zero, so the
            // search covers all of them.
            Assert.Contains(store.ListSince(org, "limits", 0), limit => (string)limit["name"] == "Offline limit");
        }
    }
}
