/*
 * Stores test results for each fiber group and fiber through the Android content resolver, using
 * the column names in ResultContract. CreateFromCursor reverses ContentValuesAndroid: Data,
 * MainEnvironment and RemoteEnviroment travel as JSON text columns, and Passed and Complete travel
 * as 1 or 0. Save and both bulk deletes send a LocalRepositoryChangedMessage through the messenger
 * after the resolver call. The finders build their selections as text and double any single quotes
 * in uid values.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Net;
using Gemini.Content;
using Gemini.DataAccess;
using Gemini.Models;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Shared;
using Newtonsoft.Json;
using Logger = LANLADOR.Foundation.Common.Logger;


namespace Gemini.Repository
{
    public class ResultRepository : BaseRepository<Result>, IResultRepository
    {
        #region BaseContract
        /// <summary>
        /// Column names and content types for the results table; _ID and LAST_UPDATED, used below,
        /// come from CommonContract.
        /// </summary>
        public class ResultContract : CommonContract
        {
            public static string PROJECT_UID = "project_uid";
            public static string FIBERGROUP_UID = "fibergroup_uid";
            public static string FIBER = "fiber";
            public static string PASSED = "passed";
            public static string COMPLETE = "complete";
            public static string DATA = "data";
            public static readonly string REMOTE_TEST_INFORMATION = "remote_test_information";
            public static readonly string MAIN_TEST_INFORMATION = "main_test_information";
            
            public static string CONTENT_TYPE_LIST = "vnd.android.cursor.dir/vnd.com.lanlador.gemini.results";
            public static string CONTENT_TYPE_ITEM = "vnd.android.cursor.item/vnd.com.lanlador.gemini.results";
            public static string TABLE_NAME = "results";
            public static Android.Net.Uri ContentUri()
            {
                return CreateUri("result/");
            }

            /// <summary>
            /// Uri for one row; Save uses it to update an existing result by its _Id.
            /// </summary>
            public static Android.Net.Uri ContentUriWithResultId(long resultId)
            {
                return CreateUri("result/{0}", resultId);
            }
        }
        #endregion

        public ResultRepository(Context _context, IMessenger messenger) : base(_context, messenger)
        {}

        /// <summary>
        /// Inserts when _Id is 0 and updates otherwise, so a new Result must keep _Id at 0 until
        /// its first save.
        /// </summary>
        public void Save(Result result, bool updatedClientSide)
        {
            using (var cv = this.ContentValuesAndroid(result))
            {
                if (result._Id == 0)
                {
                    // ContentValuesAndroid leaves _ID out for a zero id, so the provider picks the
                    // row id, and the code reads it back from the returned Uri.
                    Android.Net.Uri added = _context.ContentResolver.Insert(ResultContract.ContentUri(), cv.AndroidContentValues);
                    // For a returned Uri ending in /42, the last segment is "42" and _Id becomes
                    // 42, so a later Save on the same object updates that row.
                    result._Id = Convert.ToInt64(added.LastPathSegment);
                }
                else
                {
                    _context.ContentResolver.Update(ResultContract.ContentUriWithResultId(result._Id), cv.AndroidContentValues, null, null);
                }
            }
            _messenger.Send(new LocalRepositoryChangedMessage());
        }

        public IList<Result> ListAll()
        {
            return List(ResultContract.ContentUri());
        }

        public IList<Result> FindByFiberGroup(FiberGroup fiberGroup)
        {
            // Doubling quotes keeps a uid such as a'b inside the literal as 'a''b'.
            return List(ResultContract.ContentUri(), "{0} = '{1}'", new object[] { ResultContract.FIBERGROUP_UID, fiberGroup.Uid?.Replace("'", "''")});
        }

        /// <summary>
        /// Returns the stored row for this group and fiber, or a new unsaved Result carrying the
        /// group's uid, its project uid and the fiber. With no context, the lookup is skipped and a
        /// new Result is returned.
        /// </summary>
        public Result FindByFiberGroupAndFiberOrCreate(FiberGroup fiberGroup, long fiber)
        {
            var result = _context == null ? null : FindByFiberGroupAndFiber(fiberGroup.Uid, fiber);
            if (result == null)
            {
                result = new Result();
                result.FiberGroupUid = fiberGroup.Uid;
                result.ProjectUid = fiberGroup.ProjectUid;
                result.Fiber = fiber;
            }
            return result;
        }

        public Result FindByFiberGroupAndFiber(string fiberGroupUid, long fiber)
        {
            // The fiber number is a long and goes into the selection unquoted, for example
            // FIBERGROUP_UID = 'g1' AND FIBER = 3.
            return First(ResultContract.ContentUri(), "{0} = '{1}' AND {2} = {3}", new object[] { ResultContract.FIBERGROUP_UID, fiberGroupUid?.Replace("'", "''"), ResultContract.FIBER, fiber });
        }

        public IList<Result> FindByProject(Project project)
        {
            return List(ResultContract.ContentUri(), "{0} = '{1}'", new object[] { ResultContract.PROJECT_UID, project.Uid?.Replace("'", "''")});
        }

        public IDataCursor CursorForFiberGroup(FiberGroup fiberGroup)
        {
            // Binds the uid through a ? argument, orders rows by the fiber column, and calls
            // LoadInBackground directly, so the query runs on the calling thread.
            return new DataCursor(new CursorLoader(_context, ResultContract.ContentUri(),
                null, string.Format("{0} = ?", ResultContract.FIBERGROUP_UID), new[] {fiberGroup.Uid}, 
                ResultContract.FIBER).LoadInBackground());
        }

        public IList<Result> FindModifiedAfter(Project project, long lastSync)
        {
            // The >= makes the bound inclusive: with lastSync 1000, a row last updated at exactly
            // 1000 is returned again.
            return List(ResultContract.ContentUri(), "{0} = '{1}' AND {2} >= {3}",
                new object[] {ResultContract.PROJECT_UID, project.Uid?.Replace("'", "''"), ResultContract.LAST_UPDATED, lastSync});
        }

        public void DeleteAllForProject(string projectUid)
        {
            // The project uid is bound through a selection argument; the change message is sent
            // even when no row matched.
            _context.ContentResolver.Delete(ResultContract.ContentUri(), string.Format("{0} = ?", ResultContract.PROJECT_UID), new[] {projectUid});
            _messenger.Send(new LocalRepositoryChangedMessage());
        }

        public void DeleteAllForFiberGroup(string fiberGroupUid)
        {
            _context.ContentResolver.Delete(ResultContract.ContentUri(), string.Format("{0} = ?", ResultContract.FIBERGROUP_UID), new[] { fiberGroupUid});
            _messenger.Send(new LocalRepositoryChangedMessage());
        }

        /// <summary>
        /// Rebuilds a Result from the current cursor row by reading back what ContentValuesAndroid
        /// writes: 1 or 0 flags become booleans and the JSON columns are deserialized.
        /// </summary>
        public override Result CreateFromCursor(IDataCursor cursor)
        {
            Result result = new Result();
            result._Id = cursor.GetLong(cursor.GetColumnIndex(ResultContract._ID));
            result.ProjectUid = cursor.GetString(cursor.GetColumnIndex(ResultContract.PROJECT_UID));
            result.FiberGroupUid = cursor.GetString(cursor.GetColumnIndex(ResultContract.FIBERGROUP_UID));
            result.Fiber = cursor.GetLong(cursor.GetColumnIndex(ResultContract.FIBER));
            // Only the stored value 1 counts as true; any other number reads as false.
            result.Passed = cursor.GetLong(cursor.GetColumnIndex(ResultContract.PASSED)) == 1 ? true : false;
            result.Complete = cursor.GetLong(cursor.GetColumnIndex(ResultContract.COMPLETE)) == 1;
            // A Data JSON that fails to parse is not caught here, unlike the two environment
            // columns below, so the exception leaves this method.
            string json = cursor.GetString(cursor.GetColumnIndex(ResultContract.DATA));
            // A null column keeps the empty ResultData made by the constructor.
            if (json != null)
                result.Data = JsonConvert.DeserializeObject<ResultData>(json);

            //if not null or blank then attempt to parse.
            //IF this has an error, then we eat it and continue - users can re-run the test.
            try
            {
                var testCursor = cursor.GetString(cursor.GetColumnIndex(ResultContract.MAIN_TEST_INFORMATION));
                // Blank text is skipped and MainEnvironment is left unassigned; that includes the
                // empty string written when serializing failed.
                if (!string.IsNullOrWhiteSpace(testCursor))
                {
                    result.MainEnvironment = JsonConvert.DeserializeObject<TestEnvironment>(testCursor);
                }
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log($"CreateFromCursor() Error Loading MainTestEnvironment: {e}");
            }

            //if not null or blank then attempt to parse.
            //IF this has an error, then we eat it and continue - users can re-run the test.
            try
            {
                var remoteCursor = cursor.GetString(cursor.GetColumnIndex(ResultContract.REMOTE_TEST_INFORMATION));
                if (!string.IsNullOrWhiteSpace(remoteCursor))
                {
                    result.RemoteEnviroment = JsonConvert.DeserializeObject<TestEnvironment>(remoteCursor);
                }
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log($"CreateFromCursor() Error Loading RemoteTestEnvironment: {e}");
            }
            return result;
        }

        /// <summary>
        /// Builds the column set for Save. Data is serialized directly, while an environment that
        /// fails to serialize is stored as an empty string instead of aborting the save.
        /// </summary>
        protected internal virtual IContentValuesAndroid ContentValuesAndroid(Result result)
        {
            string data = null;
            if (result.Data != null)
            {
                data = JsonConvert.SerializeObject(result.Data);
            }

            string mainEnvironment = null;
            if (result.MainEnvironment != null)
            {
                try
                {
                    mainEnvironment = JsonConvert.SerializeObject(result.MainEnvironment);
                }
                catch (Exception)
                {
                    mainEnvironment = string.Empty;
                }
            }

            string remoteEnvironment = null;
            if (result.RemoteEnviroment != null)
            {
                try
                {
                    remoteEnvironment = JsonConvert.SerializeObject(result.RemoteEnviroment);
                }
                catch (Exception)
                {
                    remoteEnvironment = string.Empty;
                }
            }

            IContentValuesAndroid cv = new ContentValueContainer(new ContentValues());
            // A zero id is left out so inserts get a provider-assigned id; a positive id is kept
            // so the row keeps its identity.
            if (result._Id > 0)
                cv.Put(ResultContract._ID, result._Id);
            cv.Put(ResultContract.PROJECT_UID, result.ProjectUid);
            cv.Put(ResultContract.FIBERGROUP_UID, result.FiberGroupUid);
            cv.Put(ResultContract.FIBER, result.Fiber);
            cv.Put(ResultContract.LAST_UPDATED, result.LastUpdated);
            // Stored as 1 or 0 to match the == 1 checks in CreateFromCursor.
            cv.Put(ResultContract.PASSED, result.Passed ? 1 : 0);
            cv.Put(ResultContract.COMPLETE, result.Complete ? 1 : 0);
            cv.Put(ResultContract.DATA, data);
            cv.Put(ResultContract.MAIN_TEST_INFORMATION, mainEnvironment);
            cv.Put(ResultContract.REMOTE_TEST_INFORMATION, remoteEnvironment);
            return cv;
        }

        public override IContentValues ContentValues(Result result)
        {
            return ContentValuesAndroid(result);
        }
    }
}
