/*
 * Stores Limit records through the Android ContentResolver under LimitContract URIs and converts
 * between Limit objects and rows: ContentValuesAndroid writes a limit as column values and
 * CreateFromCursor reads one back, using -1 for unset numbers and JSON text for the threshold map
 * and method list. Query methods filter rows by the archived, obsolete, local and custom-limit
 * flags, or by name. Saves and bulk deletes announce changes with a LocalRepositoryChangedMessage
 * on the messenger. Deleting a limit also clears its id from test setups through the test setup
 * repository resolved in the constructor.
 */
using Android.Content;
using GalaSoft.MvvmLight.Messaging;
using Gemini.DataAccess;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Shared;
using Gemini.Content;
using IContentValuesAndroid = Gemini.Content.IContentValuesAndroid;
using ILogger=LANLADOR.AppShell.Services.Interfaces.ILogger;
using Android.Database;
using CommonServiceLocator;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Gemini.Repository
{
    /// <summary>
    /// Responsible for managing Limit objects in a database. i.e. creation, updating, deletion
    /// and querying.
    /// </summary>
    public class LimitRepository : BaseRepository<Limit>, ILimitRepository
    {
        /// <summary>
        /// Resolved once from the service locator; Delete(string) uses it so test setups drop their
        /// references to a removed limit.
        /// </summary>
        private ITestSetupRepository _testSetupRepo;
        private readonly ILogger _logger;
        /// <summary>
        /// Cursor ordering for the name filter: names compared case-insensitively, ties broken by
        /// fiber type id in descending order.
        /// </summary>
        private static readonly string SortOrder = string.Format("{0} COLLATE NOCASE, {1} DESC",
                                             LimitContract.NAME, LimitContract.FIBER_TYPE);

        public LimitRepository(Context _context, IMessenger messenger)
            : base(_context, messenger)
        {
            _testSetupRepo = ServiceLocator.Current.GetInstance<ITestSetupRepository>();

            _logger = ServiceLocator.Current.GetInstance<ILogger>();
        }

        /// <summary>
        /// Saves the given <paramref name="limit"/> to the repository.
        /// </summary>
        public void Save(Limit limit, bool promptForMitetoCopy = true)
        {
            // A limit must already carry an id, because the row is addressed by a URI built from
            // that id.
            if (limit.Id == null)
            {
                throw new Exception(string.Format("Limit '{0}' has no id allocated", limit.Name));
            }

            // The container is disposed once the update has been handed to the resolver.
            using (var contentValues = ContentValuesAndroid(limit))
            {
                _context.ContentResolver.Update(LimitContract.ContentUriWithId(limit.Id), contentValues.AndroidContentValues, null, null);
            }


            // The flag only picks which message is sent; the update itself is the same either way.
            if (promptForMitetoCopy)
            {
                _messenger.Send(new LocalRepositoryChangedMessage());
            }
            else
            {
                _messenger.Send(new LocalRepositoryChangedMessage(false, this));
            }
        }

        /// <summary>
        /// Adds only incoming limits whose id is not already stored. For example, stored ids {A, B}
        /// and incoming {B, C} save only C; B keeps its local values.
        /// </summary>
        public void Merge(IEnumerable<Limit> limits)
        {
            if (limits.IsNullOrEmpty())
            {
                return;
            }

            var localLimits = ListAll();
            if (localLimits.IsNullOrEmpty())
            {
                // With nothing stored locally, every incoming limit is saved without a membership
                // check.
                Save(limits, false);
            }
            else
            {
                var limitsId = localLimits.Select(p => p.Id);
                var newItems = limits.Where(a => !limitsId.Contains(a.Id)).ToList();

                _logger.Debug(string.Format("LimitRepository.Merge() {0} new items merged", newItems.Count));

                Save(newItems, false);
            }
        }

        /// <summary>
        /// Returns limits that are neither archived nor obsolete and are not custom test limits.
        /// </summary>
        public IList<Limit> GetStandardLimits()
        {
            return ListNonArchived().ToList().Where(limit => !limit.IsCustomTestLimit).ToList();
        }

        /// <summary>
        /// Matches on the fiber mode's Text, so mode must not be null; limits whose fiber type has
        /// no mode are skipped.
        /// </summary>
        public IList<Limit> GetLimitsWithinFiberMode(FiberMode mode)
        {
            var limits = ListAll();
            var newItems = new List<Limit>();

            foreach (var limit in limits)
            {
                var fiberMode = limit.FiberType.Mode;
                if (fiberMode != null && fiberMode.Text.Equals(mode.Text))
                {
                    newItems.Add(limit);
                }
            }

            return newItems;
        }

        /// <summary>
        /// Saves each limit on its own, so one change message is sent per limit rather than one for
        /// the batch. A null sequence does nothing.
        /// </summary>
        public void Save(IEnumerable<Limit> limits, bool promptForMitetoCopy = true)
        {
            if (limits == null) return;

            foreach (var limit in limits)
            {
                Save(limit, promptForMitetoCopy);
            }
        }

        /// <summary>
        /// Reads every row, archived and obsolete ones included, and keeps the custom test limits.
        /// </summary>
        public IList<Limit> GetUserDefinedLimits()
        {
            return ListAll().ToList().Where(limit => limit.IsCustomTestLimit).ToList();
        }

        /// <summary>
        /// The ORL and loss variants below split the custom limits by IsLossThresholdOrl, so
        /// together they cover the whole custom set.
        /// </summary>
        public IList<Limit> GetUserDefinedOrlLimits()
        {
            return ListAll().ToList().Where(limit => limit.IsCustomTestLimit && limit.IsLossThresholdOrl()).ToList();
        }

        public IList<Limit> GetUserDefinedLossLimits()
        {
            return ListAll().ToList().Where(limit => limit.IsCustomTestLimit && !limit.IsLossThresholdOrl()).ToList();
        }

        /// <summary>
        /// Single quotes in the id are doubled so the id stays inside the quoted literal of the
        /// selection; a null id is passed on as null.
        /// </summary>
        public Limit Get(string id)
        {
            return First(LimitContract.ContentUri(),
                LimitContract._ID + " = '{0}'", id?.Replace("'", "''"));
        }

        /// <summary>
        /// Looks up the limit referenced by the test setup's LimitId; a null setup gives null.
        /// </summary>
        public Limit Get(TestSetup testSetup)
        {
            if (testSetup != null)
                return Get(testSetup.LimitId);
            return null;
        }

        public IList<Limit> ListAll()
        {
            return List(LimitContract.ContentUri());
        }

        /// <summary>
        /// Only rows updated strictly after the timestamp that are also flagged as archived.
        /// </summary>
        public IList<Limit> ListArchivedSince(long timestamp)
        {
            return List(LimitContract.ContentUri(), 
                 string.Format("{0} > {1} AND {2} == 1", "last_updated", timestamp, LimitContract.ARCHIVED));
        }

        public IList<Limit> ListNonArchived()
        {
            return List(LimitContract.ContentUri(),
                  "{0} = {1} AND {2} = {3}", LimitContract.ARCHIVED, 0, LimitContract.OBSOLETE, 0);
        }

        public IList<Limit> ListLocal()
        {
            return List(LimitContract.ContentUri(), "{0} = {1}", LimitContract.LOCAL, 1);
        }

        /// <summary>
        /// Unlike the bulk Save, the bulk deletes send a single change message after all rows are
        /// removed.
        /// </summary>
        public void Delete(IEnumerable<Limit> limits)
        {
            foreach (var limit in limits)
            {
                Delete(limit);
            }
            _messenger.Send(new LocalRepositoryChangedMessage());
        }

        public void Delete(IEnumerable<string> limitIds)
        {
            foreach (var limitId in limitIds)
            {
                Delete(limitId);
            }
            _messenger.Send(new LocalRepositoryChangedMessage());
        }

        /// <summary>
        /// Rebuilds a Limit from the current cursor row, the inverse of ContentValuesAndroid.
        /// </summary>
        public override Limit CreateFromCursor(IDataCursor cursor)
        {
            var limit = new Limit();
            limit.Id = cursor.GetString(cursor.GetColumnIndex(CommonContract._ID));

            limit.LastUpdated = cursor.GetLong(cursor.GetColumnIndex("last_updated"));

            limit.FiberType = FiberType.ForId(cursor.GetString(cursor.GetColumnIndex(LimitContract.FIBER_TYPE)));
            limit.Name = cursor.GetString(cursor.GetColumnIndex(LimitContract.NAME));
            limit.Description = cursor.GetString(cursor.GetColumnIndex(LimitContract.DESCRIPTION));

            limit.LossThresholdType = cursor.GetString(cursor.GetColumnIndex(LimitContract.LOSS_TYPE));

            // Flags are stored as 0 or 1; IS_CUSTOM_TEST_LIMIT accepts any positive value.
            limit.Archived = cursor.GetInt(cursor.GetColumnIndex(LimitContract.ARCHIVED)) == 1;
            limit.Local = cursor.GetInt(cursor.GetColumnIndex(LimitContract.LOCAL)) == 1;
            limit.IsCustomTestLimit = cursor.GetInt(cursor.GetColumnIndex(LimitContract.IS_CUSTOM_TEST_LIMIT)) > 0;
            limit.Obsolete = cursor.GetInt(cursor.GetColumnIndex(LimitContract.OBSOLETE)) == 1;
            limit.CalculationToUse = cursor.GetString(cursor.GetColumnIndex(LimitContract.CALC_TO_USE));

            // The enum columns are read through GetEnumIfExists, so a missing column or an empty
            // value leaves the property null.
            limit.CategoryType = GetEnumIfExists(typeof(CategoryType), cursor, LimitContract.CAT_TYPE, (CategoryType?)null);
            limit.StandardType = GetEnumIfExists(typeof(StandardType), cursor, LimitContract.STD_TYPE, (StandardType?)null);
            // Unset numbers are written as -1, so only positive values are copied; 0 and -1 both
            // leave the property unset.
            var maxLength = cursor.GetDouble(cursor.GetColumnIndex(LimitContract.MAX_LENGTH));
            if (maxLength > 0)
            {
                limit.MaxLength = maxLength;
            }

            var lossPerSplice = cursor.GetDouble(cursor.GetColumnIndex(LimitContract.LOSS_PER_SPLICE));
            if (lossPerSplice > 0)
            {
                limit.LossPerSplice = lossPerSplice;
            }
            var lossPerConnector = cursor.GetDouble(cursor.GetColumnIndex(LimitContract.LOSS_PER_CONNECTOR));
            if (lossPerConnector > 0) {
                limit.LossPerConnector = lossPerConnector;
            }

            var lossThresholdsValue = cursor.GetString(cursor.GetColumnIndex(LimitContract.LOSS_THRESHOLDS));
            // The thresholds are stored as JSON text and deserialized into a map keyed by long.
            limit.LossThresholds = JsonConvert.DeserializeObject<Dictionary<long, double>>(lossThresholdsValue);

            // When no positive test-cord value is stored, the connector loss is used. For example,
            // LOSS_PER_TESTCORD_TO_TESTCORD = -1 and LOSS_PER_CONNECTOR = 0.75 give
            // LossPerTestCordToTC = 0.75; if both are -1 the property stays unset.
            var lossPerTestCordToTC = cursor.GetDouble(cursor.GetColumnIndex(LimitContract.LOSS_PER_TESTCORD_TO_TESTCORD));
            if (lossPerTestCordToTC > 0)
            {
                limit.LossPerTestCordToTC = lossPerTestCordToTC;
            }
            else if (lossPerConnector > 0)
            {
                limit.LossPerTestCordToTC = lossPerConnector;
            }

            var lossPerTestCordToFUT = cursor.GetDouble(cursor.GetColumnIndex(LimitContract.LOSS_PER_TESTCORD_TO_FUT));
            if (lossPerTestCordToFUT > 0)
            {
                limit.LossPerTestCordToFUT = lossPerTestCordToFUT;
            }
            else if (lossPerConnector > 0)
            {
                limit.LossPerTestCordToFUT = lossPerConnector;
            }

            var refMethodValues = cursor.GetString(cursor.GetColumnIndex(LimitContract.REFERENCE_METHODS_SUPPORTED));
            limit.ReferenceMethodsSupported = JsonConvert.DeserializeObject<List<string>>(refMethodValues);

            return limit;
        }

        /// <summary>
        /// True when the provider returns at least one limit row of any kind.
        /// </summary>
        public bool AnyExist()
        {
            return First(LimitContract.ContentUri()) != null;
        }

        /// <summary>
        /// Hands out the same disposable container that Save uses; the caller owns it and should
        /// dispose it.
        /// </summary>
        public override IContentValues ContentValues(Limit limit) {
            return ContentValuesAndroid(limit);
        }

        /// <summary>
        /// Builds a selection for non-archived, non-obsolete limits whose lowercased name contains
        /// the query. An empty query adds no name clause, so every active limit is returned.
        /// </summary>
        protected internal virtual ICursor FilterNameCursor(string query)
        {
            var selection = string.Format("{0} = {1}", LimitContract.ARCHIVED, 0);
            selection += string.Format(" AND {0} = {1}", LimitContract.OBSOLETE, 0);
            if (query.Length > 0)
            {
                // The query is lowercased to match lower(NAME), and its quotes are doubled so it
                // stays inside the LIKE literal.
                selection += string.Format(" AND lower({0}) like '%{1}%'", LimitContract.NAME, query.ToLower().Replace("'", "''"));
            }

            return CreateBackgroundCursor(selection);
        }

        protected internal virtual ICursor CreateBackgroundCursor(string selection)
        {
            // LoadInBackground is called directly, so the query runs on the calling thread and the
            // cursor is sorted by SortOrder.
            return (ICursor)((AsyncTaskLoader) new CursorLoader(_context, LimitContract.ContentUri(), null, selection, null, SortOrder)).LoadInBackground();
        }

        protected internal virtual void Delete(Limit limit)
        {
            Delete(limit.Id);
        }

        /// <summary>
        /// Removes the row first, then clears this id from the test setups' loss and ORL limit
        /// references.
        /// </summary>
        protected internal virtual void Delete(string limitId)
        {
            _context.ContentResolver.Delete(LimitContract.ContentUriWithId(limitId), null, null);
            _testSetupRepo.ClearLossOrlTestLimitIds(limitId);
        }

        /// <summary>
        /// Nullable numbers are written as -1 when unset, which CreateFromCursor reads back as
        /// unset.
        /// </summary>
        protected internal virtual IContentValuesAndroid ContentValuesAndroid(Limit limit)
        {
            var lossThresholds = JsonConvert.SerializeObject(limit.LossThresholds);
            var lossPerConnector = limit.LossPerConnector.GetValueOrDefault(-1);

            IContentValuesAndroid contentValues = new ContentValueContainer(new ContentValues());
            contentValues.Put(LimitContract._ID, limit.Id);
            contentValues.Put("last_updated", limit.LastUpdated);
            contentValues.Put(LimitContract.FIBER_TYPE, limit.FiberType.Id);
            contentValues.Put(LimitContract.NAME, limit.Name);
            contentValues.Put(LimitContract.DESCRIPTION, limit.Description);
            contentValues.Put(LimitContract.MAX_LENGTH, limit.MaxLength.GetValueOrDefault(-1));
            contentValues.Put(LimitContract.LOSS_TYPE, limit.LossThresholdType);
            contentValues.Put(LimitContract.LOSS_PER_SPLICE, limit.LossPerSplice.GetValueOrDefault(-1));
            contentValues.Put(LimitContract.LOSS_PER_CONNECTOR, limit.LossPerConnector.GetValueOrDefault(-1));
            contentValues.Put(LimitContract.LOSS_THRESHOLDS, lossThresholds);
            contentValues.Put(LimitContract.ARCHIVED, limit.Archived ? 1 : 0);
            contentValues.Put(LimitContract.LOCAL, limit.Local ? 1 : 0);
            contentValues.Put(LimitContract.IS_CUSTOM_TEST_LIMIT, limit.IsCustomTestLimit ? 1 : 0);
            // The enum types are written as their names only when set and are parsed back by name
            // in GetEnumIfExists.
            if (limit.CategoryType != null) contentValues.Put(LimitContract.CAT_TYPE, limit.CategoryType.Value.ToString());
            if (limit.StandardType != null) contentValues.Put(LimitContract.STD_TYPE, limit.StandardType.Value.ToString());

            string refMethodValues = JsonConvert.SerializeObject(limit.ReferenceMethodsSupported);

            // An unset test-cord loss falls back to the connector loss, which may itself be the -1
            // sentinel.
            contentValues.Put(LimitContract.LOSS_PER_TESTCORD_TO_TESTCORD, limit.LossPerTestCordToTC.GetValueOrDefault(lossPerConnector));
            contentValues.Put(LimitContract.LOSS_PER_TESTCORD_TO_FUT, limit.LossPerTestCordToFUT.GetValueOrDefault(lossPerConnector));
            contentValues.Put(LimitContract.REFERENCE_METHODS_SUPPORTED, refMethodValues);

            contentValues.Put(LimitContract.OBSOLETE, limit.Obsolete ? 1 : 0);
            contentValues.Put(LimitContract.CALC_TO_USE, limit.CalculationToUse);

            return contentValues;
        }

        /// <summary>
        /// Returns defaultVal when the column is absent (index -1) or its value is null or empty;
        /// otherwise parses the stored name, and Enum.Parse throws for a name the enum does not
        /// define.
        /// </summary>
        private T GetEnumIfExists<T>(Type enumType, IDataCursor cursor, string columnName, T defaultVal)
        {
            int columnIndex = cursor.GetColumnIndex(columnName);
            if(columnIndex == -1)
            {
                return defaultVal;
            }

            var val = cursor.GetString(columnIndex);
            if (string.IsNullOrEmpty(val))
            {
                return defaultVal;
            }

            return (T)Enum.Parse(enumType, val);
        }

        /// <summary>
        /// Blank or whitespace input returns an empty list, not every limit. Archived and obsolete
        /// limits are not excluded here, unlike FilterNameCursor.
        /// </summary>
        public IList<Limit> FilterByName(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return new List<Limit>();

            // The filter is lowercased while the column is not; SQLite's LIKE ignores ASCII case
            // by default, so the match is still case-insensitive for ASCII letters.
            return List(LimitContract.ContentUri(),
                            "{0} LIKE '%{1}%'",
                                LimitContract.NAME, filter.ToLower().Replace("'", "''"));
        }
    }
}
