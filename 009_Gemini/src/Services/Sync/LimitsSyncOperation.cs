/*
 * Syncs limits in both directions with the Galaxy client. Sync runs three steps in a fixed order:
 * push limits still flagged Local, send archive commands for limits archived since the last sync
 * time, then download limits changed since that time (or all of them on a full sync) and save
 * them. A full sync also deletes local limits whose Id is absent from the downloaded list. The
 * sync time kept in preferences is written only after all three steps return, so an exception in
 * any step leaves the previous time in place for the next run.
 */
using System;
using System.Collections.Generic;
using Gemini.Client;
using Gemini.Models;
using Gemini.Repository;
using Gemini.Sync;
using System.Linq;
using Gemini.Models.Constants;
using Gemini.Providers;

namespace Gemini.Services.Sync
{
    public interface ILimitSyncOperation : ISyncOperation
    {
    }

    public class LimitSyncOperation : ILimitSyncOperation
    {
        internal protected readonly IGalaxyClient _galaxyClient;
        internal protected readonly ILimitRepository _limitRepository;
        internal protected readonly IPreferencesService _preferencesService;

        public LimitSyncOperation(IGalaxyClient galaxyClient, ILimitRepository limitRepository, IPreferencesService preferencesService)
        {
            _galaxyClient = galaxyClient;
            _limitRepository = limitRepository;
            _preferencesService = preferencesService;
        }

        public virtual void Sync(bool fullSync)
        {
            // Read before any step runs, so the stored time is no later than the start of this
            // pass.
            long syncTime = Timestamp.CurrentTimestamp();

            long lastSync = _preferencesService.GetLastLimitSyncTime();
            // A since of 0 asks for every limit, while archiving still uses lastSync either way.
            long since = fullSync ? 0 : lastSync;
            Console.WriteLine($"Sync Limits - since = {since}");

            // Uploading runs first, so pushed limits have their Local flag cleared before the
            // download and the full-sync deletion run.
            SyncToGalaxy();
            ArchiveLimitsOnGalaxy(lastSync);
            GetLimitsFromGalaxy(fullSync, since);

            _preferencesService.PutLastLimitSyncTime(syncTime);
        }

        internal protected virtual void SyncToGalaxy()
        {
            IList<Limit> localLimits =  _limitRepository.ListLocal();

            if (localLimits == null)
            {
                return;
            }

            foreach (Limit limit in localLimits)
            {
                SyncLimitToGalaxy(limit);
            }
        }

        internal protected virtual void ArchiveLimitsOnGalaxy(long lastSync)
        {
            IList<Limit> archivedLimits = _limitRepository.ListArchivedSince(lastSync);
            if (archivedLimits == null)
            {
                return;
            }
            foreach (Limit archivedLimit in archivedLimits)
            {
                Console.WriteLine($"Sending archive command for limit Name: {archivedLimit.Name} Id: ({archivedLimit.Id}) to miteTo");
                _galaxyClient.ArchiveLimit(archivedLimit.Id);
            }
        }

        internal protected virtual void GetLimitsFromGalaxy(bool fullSync, long since)
        {
            IList<JsonLimit> remoteLimits = _galaxyClient.GetLimits(since);

            //save them all to the db
            var limits = remoteLimits.Select(json => json.CreateLimit()).ToList();

            _limitRepository.Save(limits);

            if (fullSync)
            {
                RemoveLimitsThatNoLongerExist(remoteLimits);
            }
        }

        // If a limit was not archived by user, just not sent by galaxy, remove locally
        internal protected virtual void RemoveLimitsThatNoLongerExist(IEnumerable<JsonLimit> allRemoteLimits)
        {
            var allRemoteLimitUids = new List<string>(allRemoteLimits.Select(json => json.id));

            // Example: remote ids {a, b} with local limits a, b and c leaves toRemove = [c].
            var toRemove = _limitRepository.ListAll().Where(limit => !allRemoteLimitUids.Contains(limit.Id)).ToList();
            _limitRepository.Delete(toRemove);
        }

        //if we have unsynced limits send them to galaxy
        internal protected virtual void SyncLimitToGalaxy(Limit limit)
        {
            var jsonLimit = new JsonLimit(limit);
            _galaxyClient.PutLimit(jsonLimit);
            Console.WriteLine($"Synced up limit {limit.Name}");
            // Cleared only after PutLimit returns, so a failed upload keeps the limit Local and it
            // is sent again on the next sync.
            limit.Local = false;
            _limitRepository.Save(limit);
        }
    }
}
