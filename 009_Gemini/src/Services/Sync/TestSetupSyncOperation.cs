/*
 * Syncs test setups in both directions with the Galaxy client, in the same order as the limit
 * sync. First it pushes setups still flagged Local, then sends archive requests for setups
 * archived since the last sync time. Next it downloads setups changed since then (all of them on a
 * full sync) and keeps only those whose Type is in TestType.Values. A full sync also deletes local
 * setups whose Uid is missing from the downloaded list, and the new sync time, read at the start,
 * is stored only after every step returns.
 */
using System;
using Gemini.Client;
using Gemini.Models;
using Gemini.Providers;
using Gemini.Repository;
using Gemini.Models.Constants;
using System.Collections.Generic;
using Gemini.Models.SerializationModels;
using System.Linq;

namespace Gemini.Services.Sync
{
    public interface ITestSetupSyncOperation : ISyncOperation
    {
    }

    public class TestSetupSyncOperation : ITestSetupSyncOperation
    {
        private readonly IGalaxyClient _galaxyClient;
        private readonly ITestSetupRepository _testSetupRepository;
        private readonly IPreferencesService _preferencesService;

        public TestSetupSyncOperation(IGalaxyClient galaxyClient, ITestSetupRepository testSetupRepository, IPreferencesService preferencesService)
        {
            _galaxyClient = galaxyClient;
            _testSetupRepository = testSetupRepository;
            _preferencesService = preferencesService;
        }

        public void Sync(bool fullSync)
        {
            long syncTime = Timestamp.CurrentTimestamp();

            long lastSync = _preferencesService.GetLastTestSetupSyncTime();

            SyncToGalaxy();
            ArchiveOnGalaxy(lastSync);
            SyncFromGalaxy(fullSync, lastSync);

            _preferencesService.PutLastTestSetupSyncTime(syncTime);
        }

        private void SyncToGalaxy()
        {
            foreach (TestSetup testSetup in _testSetupRepository.ListLocal())
            {
                Console.WriteLine($"Sending test setup {testSetup.Name} ({testSetup.Uid}) to miteTo");
                SyncTestSetupToGalaxy(testSetup);
            }
        }

        private void ArchiveOnGalaxy(long lastSyncTime)
        {
            // The lastSync time from preferences is used here whether or not this is a full sync.
            IList<TestSetup> archivedTestSetups = _testSetupRepository.ListArchived(lastSyncTime);
            if (archivedTestSetups == null)
            {
                return;
            }
            foreach (TestSetup archivedTestSetup in archivedTestSetups)
            {
                Console.WriteLine($"Sending archive of test setup {archivedTestSetup.Name} ({archivedTestSetup.Uid}) to miteTo");
                _galaxyClient.ArchiveTestSetup(archivedTestSetup.Uid);
            }
        }

        private void SyncFromGalaxy(bool fullSync, long lastSyncTime)
        {
            long since = fullSync ? 0 : lastSyncTime;
            IList<JsonTestSetup> allRemoteTestSetups = _galaxyClient.GetTestSetups(since);

            List<TestType> validTestTypes = TestType.Values;

            // Setups with an unknown Type are dropped before saving. Example: remote setups of
            // types X, Y and Z, where only X and Y are in TestType.Values, saves two.
            var testSetups = allRemoteTestSetups.Select(json => json.ToTestSetup()).Where(a => validTestTypes.Contains(a.Type)).ToList();

            _testSetupRepository.Save(testSetups);

            if (fullSync)
            {
                // Removal uses the unfiltered remote list, so a local setup whose remote copy has
                // an unknown Type is kept, not deleted.
                RemoveTestSetupsThatNoLongerExist(allRemoteTestSetups);
            }
        }

        private void SyncTestSetupToGalaxy(TestSetup testSetup)
        {
            var jsonTestSetup = new JsonTestSetup(testSetup);
            _galaxyClient.PutTestSetup(jsonTestSetup);
            Console.WriteLine($"Synced up test setup {testSetup.Name}");
            // Cleared only after PutTestSetup returns, so a failed upload leaves the setup Local
            // and it is sent again on the next sync.
            testSetup.Local = false;
            _testSetupRepository.Save(testSetup);
        }

        // If a test setup was not archived by user, just not sent by galaxy, remove locally
        private void RemoveTestSetupsThatNoLongerExist(IEnumerable<JsonTestSetup> allRemoteTestSetups)
        {
            var allRemoteTestSetupUids = new List<String>(allRemoteTestSetups.Select(json => json.uuid));

            var toRemove = _testSetupRepository.ListAll().Where(testSetup => !allRemoteTestSetupUids.Contains(testSetup.Uid)).ToList();
            _testSetupRepository.Delete(toRemove);
        }
    }
}
