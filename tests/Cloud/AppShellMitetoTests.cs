/*
 * Runs AccountOperation and LimitSyncOperation against the fixture server through a RestClient
 * that always reports being online. The constructor points ApplicationConstants at a temp settings
 * file, the server address and the API prefix. The round trip pushes a local limit from one SQLite
 * file and then pulls it into a second. Both files are opened by OpenLimits in the test's temp
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using LANLADOR.AppShell.DAL.MitetoClient;
using LANLADOR.AppShell.DAL.Repositories;
using LANLADOR.AppShell.Services.Interfaces;
using Plugin.Settings;
using Xunit;

namespace Gemini.Tests.Cloud
{
    // ApplicationConstants are process-wide settings, shared with the other AppShell tests.
    [Collection("AppShell")]
    public class AppShellMitetoTests : IClassFixture<MitetoFixture>, IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("miteto-appshell").FullName;
        private readonly ILogger _logger = Fake.Of<ILogger>();
        private readonly RestClient _rest;

        public AppShellMitetoTests(MitetoFixture miteto)
        {
            // Settings go to a file in this test's folder, so the values set here don't land in
            // the app's usual settings store.
            ApplicationConstants.AppSettings = new FileSettings(Path.Combine(_dir, "settings.json"));
            ApplicationConstants.MitetoBaseUrl = miteto.Server.BaseUrl;
            ApplicationConstants.UriPrefix = "/api/v2";
            // Fake.Online makes IsConnected true, so operations that check connectivity go ahead.
            _rest = new RestClient(Fake.Online(), _logger);
        }

        public void Dispose()
        {
            // Deleting the folder also removes both database files and the settings file.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public async Task AccountOperationSignsInAndListsOrganizations()
        {
            var account = new AccountOperation(_rest, _logger);
            // The wrong password is tried first; the successful sign-in that follows is what the
            // organization listing uses.
            Assert.False(await account.Authenticate(MitetoFixture.Email, "not-the-password"));
            Assert.True(await account.Authenticate(MitetoFixture.Email, MitetoFixture.Password));
            // The names come back in the order the fixture's users file lists the organizations.
            Assert.Equal(new[] { "Acme Fiber", "North Networks" }, (await account.GetOrganizations()).Select(o => o.Name));
        }

        [Fact]
        public async Task LimitSyncOperationRoundTripsALimit()
        {
            await new AccountOperation(_rest, _logger).Authenticate(MitetoFixture.Email, MitetoFixture.Password);
            // The organization must be selected before the sync, since the limit is stored under
            // it.
            ApplicationConstants.SelectedOrganizationId = MitetoFixture.OrgId;
            var sync = new LimitSyncOperation(_rest, _logger, Fake.Online(), new Messenger());
            var sender = OpenLimits("sender.db");
            var limit = new Limit
            {
                Name = "TIA-568", FiberTypeId = "OM3", Local = true, OrganizationId = MitetoFixture.OrgId,
                LossThresholds = new List<LossThreshold> { new LossThreshold { Key = "1310", Value = 0.5 } }
            };
            await sender.InsertAsync(limit);

            // Resetting LastLimitSyncTime to 0 before each sync makes it a sync from the start, so
            // the receiver also pulls limits pushed earlier.
            ApplicationConstants.LastLimitSyncTime = 0;
            await sync.Sync(sender, SyncType.Full);
            // After a push, the sender's copy is no longer Local.
            Assert.False((await sender.GetAsync(limit.Id)).Local);

            // The receiver uses its own file, so the limit can only arrive there from the server.
            var receiver = OpenLimits("receiver.db");
            ApplicationConstants.LastLimitSyncTime = 0;
            await sync.Sync(receiver, SyncType.Full);
            var received = await receiver.GetWithLossThresholdAsync(limit.Id);
            Assert.Equal("TIA-568", received.Name);
            Assert.Equal(0.5, received.LossThresholds.Single(t => t.Key == "1310").Value);
        }

        private LimitRepository OpenLimits(string file)
        {
            // The fake ISqlite answers only GetDatabasePath, with a file in the test folder; every
            // other member gets a default value.
            var db = new SqliteDb(Fake.Of<ISqlite>(m => m.Name == "GetDatabasePath" ? Path.Combine(_dir, file) : null));
            var fiberTypes = new FiberTypeRepository(db);
            // The OM3 fiber type is inserted first because the limit names it. Wait is used
            // because this helper is synchronous.
            fiberTypes.InsertAsync(new FiberType { Id = "OM3", Text = "OM3" }).Wait();
            return new LimitRepository(db, fiberTypes, new BaseRepository<LossThreshold>(db));
        }
    }
}
