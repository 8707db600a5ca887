/*
 * Exposes the app's SQLite tables for projects, fiber groups, results, test setups, limits,
 * software versions, references and deleted projects through a ContentProvider addressed by
 * content URIs under one authority. A static UriMatcher turns each request path into an integer
 * code. Query, GetType, Delete, Update and Insert each switch on that code to pick a table and
 * build a WHERE clause from path segments, which FindIdInUri counts from the end and
 * FindForwardInUri from the start, with each path value passed through Quote. Writes go to
 * DatabaseHelper.CurrentWritableDatabase and then call NotifyChange, which requests a network sync
 * only when the SyncAdapter is not already syncing.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using Android.Net;
using Android.Preferences;
using CommonServiceLocator;
using Gemini.DependencyInjection;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Utilities;
using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;

namespace Gemini.Providers
{
    /// <summary>
    /// AUTHORITY must stay equal to the literal in the ContentProvider attribute on
    /// ProjectProvider, because every matcher path is registered under AUTHORITY while Android
    /// routes requests by the attribute's value.
    /// </summary>
    public static class ProjectProviderContract
    {
        public const string AUTHORITY = "com.lanlador.gemini";
        public static Uri CONTENT_URI =
            Uri.Parse("content://" + AUTHORITY);

        public class CommonColumns
        {
            public const string _ID = "_id";
            public const string LAST_UPDATED = "last_updated";
        }
    }


    /// <summary>
    /// Exported = false means other apps cannot resolve this provider; only components of this app
    /// reach it.
    /// </summary>
    [ContentProvider(new[] { "com.lanlador.gemini" },
        Exported = false)]
    public class ProjectProvider : ContentProvider
    {
        // Codes URI_MATCHER returns for the registered paths; they only need to be distinct. Each
        // of the method chains below handles its own subset and throws ArgumentException for any
        // code it lacks.
        private const int PROJECT_ALL = 1;
        private const int PROJECT_ID = 2;
        private const int FIBERGROUP_ALL = 3;
        private const int FIBERGROUP_ID = 4;
        private const int FIBERGROUP_LIST = 5;
        private const int FIBERGROUP_NEXT = 6;
        private const int FIBERGROUP_PREVIOUS = 7;
        private const int RESULT_ALL = 8;
        private const int RESULT_ID = 9;
        private const int FIBERGROUP_RESULTS = 10;
        private const int FIBER_RESULT = 11;
        private const int TESTSETUP_ALL = 12;
        private const int TESTSETUP_ID = 13;
        private const int FIBERGROUP_TESTSETUPS = 14;
        private const int FIBERGROUP_TESTSETUPS_FIBERGROUPUID = 15;
        private const int LIMIT_ALL = 16;
        private const int LIMIT_ID = 17;
        private const int SOFTWARE = 18;
        private const int DELETED_PROJECTS = 19;
        private const int DELETED_PROJECT = 20;
        private const int FIBERGROUP_PREVIOUS_WITH_SORT = 21;
        private const int FIBERGROUP_NEXT_WITH_SORT = 22;
        private const int REFERENCE_ALL = 23;
        private const int REFERENCE_ID = 24;


        private static readonly UriMatcher URI_MATCHER;

        // In each pattern, * matches one segment of any text and # one segment of digits, so the
        // fiber in result/# must be numeric while ids elsewhere can be any text uid. A path that
        // fits no pattern yields NoMatch, which falls to the default or final else of every
        // method.
        static ProjectProvider()
        {
            URI_MATCHER = new UriMatcher(UriMatcher.NoMatch);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "project/", PROJECT_ALL);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "project/*", PROJECT_ID);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "project/*/fibergroup/", FIBERGROUP_LIST);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "project/*/fibergroup/*/next", FIBERGROUP_NEXT);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "project/*/fibergroup/*/previous",
                FIBERGROUP_PREVIOUS);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "project/*/fibergroup/*/result",
                FIBERGROUP_RESULTS);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "project/*/fibergroup/*/result/#", FIBER_RESULT);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "fibergroup/", FIBERGROUP_ALL);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "fibergroup/*", FIBERGROUP_ID);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "result/", RESULT_ALL);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "result/*", RESULT_ID);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "testsetup/", TESTSETUP_ALL);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "testsetup/*", TESTSETUP_ID);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "fibergroupstestsetups/", FIBERGROUP_TESTSETUPS);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "fibergroupstestsetups/*",
                FIBERGROUP_TESTSETUPS_FIBERGROUPUID);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "limit/", LIMIT_ALL);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "limit/*", LIMIT_ID);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "software/", SOFTWARE);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "deletedproject/", DELETED_PROJECTS);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "deletedproject/*", DELETED_PROJECT);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "project/*/fibergroup/*/nextwithsort",
                FIBERGROUP_NEXT_WITH_SORT);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "project/*/fibergroup/*/previouswithsort",
                FIBERGROUP_PREVIOUS_WITH_SORT);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "reference/", REFERENCE_ALL);
            URI_MATCHER.AddURI(ProjectProviderContract.AUTHORITY, "reference/*", REFERENCE_ID);
        }

        // Cache for DbHelper, filled on its first read.
        private DatabaseHelper _dbHelper;

        // Resolved lazily by NotifyChange on the first write notification.
        private SyncAdapter _syncAdapter;

        // Does no work, so creation cannot fail here; the database is reached on the first request
        // through DatabaseHelper.CurrentWritableDatabase.
        public override bool OnCreate()
        {
            return true;
        }

        // Resolves DatabaseHelper through the ServiceLocator once and returns the cached instance
        // on later reads.
        private DatabaseHelper DbHelper
        {
            get
            {
                if (_dbHelper == null)
                {
                    _dbHelper = ServiceLocator.Current.GetInstance<DatabaseHelper>();
                }

                return _dbHelper;
            }
        }

        // Chooses the table and WHERE text for the matched code, then runs one SQLiteQueryBuilder
        // query; the builder ANDs the caller's selection with the appended WHERE text, and
        // projection and selectionArgs pass through unchanged. A null sortOrder is replaced by the
        // branch's default; a caller's sortOrder is kept except in the two WITH_SORT branches,
        // which overwrite it.
        public override ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs,
            string sortOrder)
        {
            ICursor c = null;
            // Stays null, meaning no LIMIT, except in the next and previous branches, which set
            // "1".
            var limit = (string) null;

            // Build the query
            SQLiteQueryBuilder builder = new SQLiteQueryBuilder();
            // Filled only by GetSortPreferences in the WITH_SORT branches; other branches leave
            // these values unread.
            var defaultSort = "";
            var ascending = true;
            switch (URI_MATCHER.Match(uri))
            {
                case PROJECT_ID:
                    builder.Tables = ProjectContract.TABLE_NAME;
                    // For project/p1 this appends _id = 'p1'.
                    builder.AppendWhere(string.Format("{0} = {1}", CommonContract._ID, Quote(uri.LastPathSegment)));
                    break;
                case PROJECT_ALL:
                    builder.Tables = ProjectContract.TABLE_NAME;
                    break;
                case DELETED_PROJECTS:
                    builder.Tables = DeletedProjectsContract.TABLE_NAME;
                    break;
                case FIBERGROUP_ID:
                    builder.Tables = FiberGroupContract.TABLE_NAME;
                    builder.AppendWhere(string.Format("{0} = {1}", CommonContract._ID, Quote(uri.LastPathSegment)));
                    break;
                case FIBERGROUP_ALL:
                    builder.Tables = FiberGroupContract.TABLE_NAME;
                    break;
                case FIBERGROUP_LIST:
                    builder.Tables = FiberGroupContract.TABLE_NAME;
                    // For project/p1/fibergroup/ the segments are project, p1, fibergroup, so
                    // index 1 gives p1.
                    builder.AppendWhere(string.Format("{0} = {1}", "project_uid",
                        Quote(FindForwardInUri(uri, 1))));
                    // Sorting by name without case and then by _id gives equal names a fixed
                    // order, the same order the next and previous comparisons walk.
                    if (sortOrder == null)
                        sortOrder = "name COLLATE NOCASE, " + CommonContract._ID;
                    break;
                case FIBERGROUP_NEXT:
                    builder.Tables = FiberGroupContract.TABLE_NAME;
                    builder.AppendWhere(string.Format("{0} = {1}", "project_uid",
                        Quote(FindForwardInUri(uri, 1))));
                    // Keeps groups whose name, then _id, is above the current group's. FindIdInUri(uri,
                    // 1) is the second segment from the end, the group uid in ".../{g}/next". This
                    // comparison uses NOCASE, as the sort does.
                    builder.AppendWhere(
                        string.Format(" AND ({0} COLLATE NOCASE > ( select r2.{1} from {2} r2 where r2.{3} = {4}) OR ({0} COLLATE NOCASE = ( select r2.{1} from {2} r2 where r2.{3} = {4}) AND {3} > {4}))",
                            "name", "name", FiberGroupContract.TABLE_NAME,
                            CommonContract._ID, Quote(FindIdInUri(uri, 1))));
                    if (sortOrder == null)
                        sortOrder = "name COLLATE NOCASE, " + CommonContract._ID;
                    // With groups u1 "alpha", u2 "Beta", u3 "beta" and current u2, u1 fails both
                    // tests and u3 has an equal name under NOCASE with _id 'u3' > 'u2', so the
                    // single row is u3. From u3 no row passes, and a uid that does not exist makes
                    // the subquery NULL, so the cursor is empty.
                    limit = "1";
                    break;
                case FIBERGROUP_PREVIOUS:
                    builder.Tables = FiberGroupContract.TABLE_NAME;
                    builder.AppendWhere(string.Format("{0} = {1}", "project_uid",
                        Quote(FindForwardInUri(uri, 1))));
                    // Mirror of FIBERGROUP_NEXT: the name, then _id, is below the current one, the sort is
                    // descending and only one row is kept, so the row is the nearest preceding
                    // group.
                    builder.AppendWhere(
                        string.Format(" AND ({0} COLLATE NOCASE < ( select r2.{1} from {2} r2 where r2.{3} = {4}) OR ({0} COLLATE NOCASE = ( select r2.{1} from {2} r2 where r2.{3} = {4}) AND {3} < {4}))",
                            "name", "name", FiberGroupContract.TABLE_NAME,
                            CommonContract._ID, Quote(FindIdInUri(uri, 1))));
                    // Descending order makes LIMIT 1 keep the closest lower group. In this branch
                    // and in FIBERGROUP_NEXT a caller's non-null sortOrder replaces the default
                    // and can change which row is kept.
                    if (sortOrder == null)
                        sortOrder = "name COLLATE NOCASE DESC, " + CommonContract._ID + " DESC";
                    limit = "1";
                    break;
                case FIBERGROUP_RESULTS:
                    builder.Tables = ResultContract.TABLE_NAME;
                    // AppendWhere adds raw text, so the second clause needs its own leading " AND
                    // ". For project/p1/fibergroup/g7/result, index 1 gives p1 and index 3 gives
                    // g7.
                    builder.AppendWhere(string.Format("{0} = {1}", ResultContract.PROJECT_UID,
                        Quote(FindForwardInUri(uri, 1))));
                    builder.AppendWhere(string.Format(" AND {0} = {1}", ResultContract.FIBERGROUP_UID,
                        Quote(FindForwardInUri(uri, 3))));
                    if (sortOrder == null)
                        sortOrder = ResultContract.FIBER;
                    break;
                case FIBER_RESULT:
                    builder.Tables = ResultContract.TABLE_NAME;
                    builder.AppendWhere(string.Format("{0} = {1}", ResultContract.PROJECT_UID,
                        Quote(FindForwardInUri(uri, 1))));
                    builder.AppendWhere(string.Format(" AND {0} = {1}", ResultContract.FIBERGROUP_UID,
                        Quote(FindForwardInUri(uri, 3))));
                    // For project/p1/fibergroup/g7/result/12 there are six segments;
                    // FindIdInUri(uri, 0) reads index 5, giving fiber = '12'.
                    builder.AppendWhere(string.Format(" AND {0} = {1}", ResultContract.FIBER, Quote(FindIdInUri(uri, 0))));
                    break;
                case RESULT_ID:
                    builder.Tables = ResultContract.TABLE_NAME;
                    // FindIdInUri(uri, 0) is the last segment, the same value LastPathSegment
                    // gives.
                    builder.AppendWhere(string.Format("{0} = {1}", CommonContract._ID, Quote(FindIdInUri(uri, 0))));
                    break;
                case RESULT_ALL:
                    builder.Tables = ResultContract.TABLE_NAME;
                    break;
                case TESTSETUP_ID:
                    builder.Tables = TestSetupContract.TABLE_NAME;
                    builder.AppendWhere(string.Format("{0} = {1}", CommonContract._ID, Quote(uri.LastPathSegment)));
                    break;
                case TESTSETUP_ALL:
                    builder.Tables = TestSetupContract.TABLE_NAME;
                    break;
                case FIBERGROUP_TESTSETUPS_FIBERGROUPUID:
                    // Joins each test setup to its link rows in fibergroup_testsetup on
                    // testsetup._id = testsetup_uid, and then keeps only the links of the group
                    // named in the last segment.
                    builder.Tables = string.Format("{0} inner join {1} on ({0}.{2} = {1}.{3})",
                        TestSetupContract.TABLE_NAME, "fibergroup_testsetup", CommonContract._ID,
                        "testsetup_uid");
                    builder.AppendWhere(string.Format("{0} = {1}", "fibergroup_uid",
                        Quote(uri.LastPathSegment)));
                    break;
                case LIMIT_ALL:
                    builder.Tables = LimitContract.TABLE_NAME;
                    break;
                case SOFTWARE:
                    builder.Tables = SoftwareVersionContract.TABLE_NAME;
                    break;
                case FIBERGROUP_NEXT_WITH_SORT:
                    GetSortPreferences(out defaultSort, out ascending);
                    builder.Tables = FiberGroupContract.TABLE_NAME;
                    builder.AppendWhere(string.Format("{0} = {1}", "project_uid",
                        Quote(FindForwardInUri(uri, 1))));
                    // The stored column and direction replace any caller sortOrder, and name ASC
                    // is added as a tie-break unless the sort column is name. For column c and
                    // descending this gives "c DESC, name ASC"; for name and ascending, "name
                    // ASC". The group segment is not read and no limit is set, so the cursor holds
                    // every group of the project.
                    sortOrder = defaultSort + (ascending ? " ASC" : " DESC");
                    if (defaultSort != "name")
                    {
                        sortOrder = sortOrder + ", name ASC";
                    }

                    break;
                case FIBERGROUP_PREVIOUS_WITH_SORT:
                    // Builds exactly the same filter and order as FIBERGROUP_NEXT_WITH_SORT.
                    GetSortPreferences(out defaultSort, out ascending);
                    builder.Tables = FiberGroupContract.TABLE_NAME;
                    builder.AppendWhere(string.Format("{0} = {1}", "project_uid",
                        Quote(FindForwardInUri(uri, 1))));
                    sortOrder = defaultSort + (ascending ? " ASC" : " DESC");
                    if (defaultSort != "name")
                    {
                        sortOrder = sortOrder + ", name ASC";
                    }

                    break;
                case REFERENCE_ALL:
                    builder.Tables = ReferenceContract.TABLE_NAME;
                    break;
                case REFERENCE_ID:
                    builder.Tables = ReferenceContract.TABLE_NAME;
                    builder.AppendWhere(string.Format("{0} = {1}", CommonContract._ID, Quote(FindIdInUri(uri, 0))));
                    break;
                default:
                    // Reached by unmatched paths and also by matched codes this switch has no case
                    // for: FIBERGROUP_TESTSETUPS, LIMIT_ID and DELETED_PROJECT.
                    throw new ArgumentException("Query does not support Uri: " + uri);
            }

            var db = DatabaseHelper.CurrentWritableDatabase;
            // Any exception from running the query is caught and written to the console, so Query
            // returns a null cursor instead of throwing; callers must check for null.
            try
            {
                c = builder.Query(db,
                    projection,
                    selection, selectionArgs,
                    null, null,
                    sortOrder,
                    limit
                );
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Error trying to create the cursor:{ex}");
            }

            return c;
        }

        // Only ten codes map to a MIME type; other matched paths, such as fiber-group lists,
        // limits or deleted projects, throw ArgumentException just like unmatched ones.
        public override string GetType(Uri uri)
        {
            switch (URI_MATCHER.Match(uri))
            {
                case PROJECT_ID:
                    return ProjectContract.CONTENT_TYPE_ITEM;
                case PROJECT_ALL:
                    return ProjectContract.CONTENT_TYPE_LIST;
                case FIBERGROUP_ID:
                    return FiberGroupContract.CONTENT_TYPE_ITEM;
                case FIBERGROUP_ALL:
                    return FiberGroupContract.CONTENT_TYPE_LIST;
                case RESULT_ALL:
                    return ResultContract.CONTENT_TYPE_LIST;
                case RESULT_ID:
                    return ResultContract.CONTENT_TYPE_ITEM;
                case TESTSETUP_ALL:
                    return TestSetupContract.CONTENT_TYPE_LIST;
                case TESTSETUP_ID:
                    return TestSetupContract.CONTENT_TYPE_ITEM;
                case REFERENCE_ALL:
                    return ReferenceContract.CONTENT_TYPE_LIST;
                case REFERENCE_ID:
                    return ReferenceContract.CONTENT_TYPE_ITEM;
                default:
                    throw new ArgumentException("Get type does not support Uri: " + uri);
            }
        }

        // Each branch runs URI_MATCHER.Match again. The item and list branches build their own
        // filter from the path and ignore selection and selectionArgs, while RESULT_ALL,
        // TESTSETUP_ALL and REFERENCE_ALL pass the caller's selection through, where a null
        // selection deletes every row of that table.
        public override int Delete(Uri uri, string selection, string[] selectionArgs)
        {
            var db = DatabaseHelper.CurrentWritableDatabase;
            var countOfDeletedRows = -1;
            if (URI_MATCHER.Match(uri) == FIBERGROUP_TESTSETUPS_FIBERGROUPUID)
            {
                var select = string.Format("{0} = {1}", "fibergroup_uid",
                    Quote(uri.LastPathSegment));
                // Deleting fibergroupstestsetups/g7 removes only the link rows of group g7; the
                // test setups themselves stay.
                countOfDeletedRows = db.Delete("fibergroup_testsetup", select, null);
            }
            else if (URI_MATCHER.Match(uri) == PROJECT_ID)
            {
                var select = string.Format("{0} = {1}", CommonContract._ID, Quote(uri.LastPathSegment));
                countOfDeletedRows = db.Delete(ProjectContract.TABLE_NAME, select, null);
            }
            else if (URI_MATCHER.Match(uri) == DELETED_PROJECT)
            {
                var select = string.Format("{0} = {1}", CommonContract._ID, Quote(uri.LastPathSegment));
                countOfDeletedRows = db.Delete(DeletedProjectsContract.TABLE_NAME, select, null);
            }
            else if (URI_MATCHER.Match(uri) == FIBERGROUP_ID)
            {
                var select = string.Format("{0} = {1}", CommonContract._ID, Quote(uri.LastPathSegment));
                countOfDeletedRows = db.Delete(FiberGroupContract.TABLE_NAME, select, null);
            }
            else if (URI_MATCHER.Match(uri) == FIBERGROUP_LIST)
            {
                // For project/p1/fibergroup/ there are three segments, so FindIdInUri(uri, 1)
                // reads index 1, p1, and every group of that project is removed.
                var select = string.Format("{0} = {1}", "project_uid", Quote(FindIdInUri(uri, 1)));
                countOfDeletedRows = db.Delete(FiberGroupContract.TABLE_NAME, select, null);
            }
            else if (URI_MATCHER.Match(uri) == RESULT_ALL)
            {
                countOfDeletedRows = db.Delete(ResultContract.TABLE_NAME, selection, selectionArgs);
            }
            else if (URI_MATCHER.Match(uri) == TESTSETUP_ALL)
            {
                countOfDeletedRows = db.Delete(TestSetupContract.TABLE_NAME, selection, selectionArgs);
            }
            else if (URI_MATCHER.Match(uri) == LIMIT_ID)
            {
                var select = string.Format("{0} = {1}", CommonContract._ID, Quote(uri.LastPathSegment));
                countOfDeletedRows = db.Delete(LimitContract.TABLE_NAME, select, null);
            }
            else if (URI_MATCHER.Match(uri) == TESTSETUP_ID)
            {
                var select = string.Format("{0} = {1}", CommonContract._ID, Quote(uri.LastPathSegment));
                countOfDeletedRows = db.Delete(TestSetupContract.TABLE_NAME, select, null);
            }
            else if (URI_MATCHER.Match(uri) == REFERENCE_ALL)
            {
                countOfDeletedRows = db.Delete(ReferenceContract.TABLE_NAME, selection, selectionArgs);
            }
            else
            {
                throw new ArgumentException("Delete not supported on Uri: " + uri);
            }

            // Observers of the request URI are notified only after the delete returns; an
            // exception from db.Delete skips the notification.
            NotifyChange(uri);
            return countOfDeletedRows;
        }

        // PROJECT_ID, DELETED_PROJECT, FIBERGROUP_ID, TESTSETUP_ID and LIMIT_ID go through
        // SimpleUidUpsert, which inserts when no row matches. RESULT_ID and REFERENCE_ID only
        // update, so a missing row gives 0.
        public override int Update(Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            var db = DatabaseHelper.CurrentWritableDatabase;
            var countOfUpdatedRows = -1;
            if (URI_MATCHER.Match(uri) == PROJECT_ID)
            {
                countOfUpdatedRows = SimpleUidUpsert(ProjectContract.TABLE_NAME, uri, values, selection,
                    selectionArgs);
            }
            else if (URI_MATCHER.Match(uri) == DELETED_PROJECT)
            {
                countOfUpdatedRows = SimpleUidUpsert(DeletedProjectsContract.TABLE_NAME, uri, values, selection,
                    selectionArgs);
            }
            else if (URI_MATCHER.Match(uri) == RESULT_ID)
            {
                countOfUpdatedRows = SimpleUpdate(ResultContract.TABLE_NAME, uri, values, selection, selectionArgs);
            }
            else if (URI_MATCHER.Match(uri) == FIBERGROUP_ID)
            {
                countOfUpdatedRows = SimpleUidUpsert(FiberGroupContract.TABLE_NAME, uri, values, selection,
                    selectionArgs);
            }
            else if (URI_MATCHER.Match(uri) == TESTSETUP_ID)
            {
                countOfUpdatedRows = SimpleUidUpsert(TestSetupContract.TABLE_NAME, uri, values, selection,
                    selectionArgs);
            }
            else if (URI_MATCHER.Match(uri) == LIMIT_ID)
            {
                countOfUpdatedRows = SimpleUidUpsert(LimitContract.TABLE_NAME, uri, values, selection,
                    selectionArgs);
            }
            else if (URI_MATCHER.Match(uri) == REFERENCE_ID)
            {
                countOfUpdatedRows = SimpleUpdate(ReferenceContract.TABLE_NAME, uri, values, selection, selectionArgs);
            }
            else
            {
                throw new ArgumentException("Update not supported on Uri: " + uri);
            }

            NotifyChange(uri);
            return countOfUpdatedRows;
        }

        // Every branch goes through SimpleInsert, which already notifies observers of the new
        // row's URI; Insert then notifies the same URI once more.
        public override Uri Insert(Uri uri, ContentValues values)
        {
            Uri returnValueUri = null;
            var db = DatabaseHelper.CurrentWritableDatabase;
            if (URI_MATCHER.Match(uri) == PROJECT_ALL)
            {
                returnValueUri = SimpleInsert(ProjectContract.TABLE_NAME, uri, values);
            }
            else if (URI_MATCHER.Match(uri) == FIBERGROUP_LIST)
            {
                returnValueUri = SimpleInsert(FiberGroupContract.TABLE_NAME, uri, values);
            }
            else if (URI_MATCHER.Match(uri) == RESULT_ALL)
            {
                returnValueUri = SimpleInsert(ResultContract.TABLE_NAME, uri, values);
            }
            else if (URI_MATCHER.Match(uri) == TESTSETUP_ALL)
            {
                returnValueUri = SimpleInsert(TestSetupContract.TABLE_NAME, uri, values);
            }
            else if (URI_MATCHER.Match(uri) == FIBERGROUP_TESTSETUPS)
            {
                // Inserting at fibergroupstestsetups/ adds one link row between a fiber group and
                // a test setup.
                returnValueUri = SimpleInsert("fibergroup_testsetup", uri, values);
            }
            else if (URI_MATCHER.Match(uri) == LIMIT_ALL)
            {
                returnValueUri = SimpleInsert(LimitContract.TABLE_NAME, uri, values);
            }
            else if (URI_MATCHER.Match(uri) == SOFTWARE)
            {
                returnValueUri = SimpleInsert(SoftwareVersionContract.TABLE_NAME, uri, values);
            }
            else if (URI_MATCHER.Match(uri) == REFERENCE_ALL)
            {
                returnValueUri = SimpleInsert(ReferenceContract.TABLE_NAME, uri, values);
            }
            else
            {
                throw new ArgumentException("Insert not supported on Uri: " + uri);
            }

            NotifyChange(returnValueUri);
            return returnValueUri;
        }

        // SQLiteDatabase.Insert returns the new row id, or -1 when the insert fails, and that id
        // is appended to the request URI. For example, an insert at result/ that yields row 57
        // returns .../result/57, and a failed insert returns .../result/-1.
        private Uri SimpleInsert(string table, Uri uri, ContentValues values)
        {
            long insertedID = DatabaseHelper.CurrentWritableDatabase.Insert(table, null, values);
            Uri returnValueUri = ContentUris.WithAppendedId(uri, insertedID);
            NotifyChange(returnValueUri);
            return returnValueUri;
        }


        // Targets the row whose _id is the last path segment and ANDs any caller selection after
        // it; selectionArgs bind only placeholders in that selection. For result/42 with selection
        // "fiber = ?" the WHERE is _id = '42' AND fiber = ?.
        private int SimpleUpdate(string table, Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            var db = DatabaseHelper.CurrentWritableDatabase;
            var id = uri.LastPathSegment;
            var where = ProjectProviderContract.CommonColumns._ID + " = " + Quote(id);
            if (!string.IsNullOrEmpty(selection))
            {
                where += " AND " + selection;
            }

            return db.Update(table, values, where, selectionArgs);
        }

        // Updates the row whose _id is the last path segment, and when no row matches, inserts
        // values as a new row with conflicts ignored. The insert reads only values, so the new
        // row's _id comes from values and not from the URI. On that path the result is the row id
        // from InsertWithOnConflict, or -1 when a conflict is ignored, cast to int rather than a
        // row count.
        private int SimpleUidUpsert(string table, Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            var db = DatabaseHelper.CurrentWritableDatabase;
            var id = uri.LastPathSegment;
            var where = string.Format("{0} = {1}", ProjectProviderContract.CommonColumns._ID, Quote(id));
            if (!string.IsNullOrEmpty(selection))
            {
                where += " AND " + selection;
            }

            var rowsUpdated = db.Update(table, values, where, selectionArgs);
            if (rowsUpdated == 0)
            {
                try
                {
                    rowsUpdated = (int) db.InsertWithOnConflict(table, null, values, Conflict.Ignore);
                }
                catch (SQLiteReadOnlyDatabaseException dbEx)
                {
                    System.Console.WriteLine(
                        $@"ProjectProvider.SimpleUidUpsert DB={db.Path} encountered an unexpected exception {dbEx} ");
                    throw dbEx;
                }
            }

            return rowsUpdated;
        }

        // Builds the same _id filter as SimpleUpdate and only updates, never inserting.
        private int SimpleUidUpdate(string table, Uri uri, ContentValues values, string selection,
            string[] selectionArgs)
        {
            var db = DatabaseHelper.CurrentWritableDatabase;
            var id = uri.LastPathSegment;
            var where = ProjectProviderContract.CommonColumns._ID + " = " + Quote(id);
            if (!string.IsNullOrEmpty(selection))
            {
                where += " AND " + selection;
            }

            return db.Update(table, values, where, selectionArgs);
        }


        // Counts back from the end: endIndex 0 is the last segment. For
        // project/p1/fibergroup/g7/next the count is 5, so endIndex 1 gives index 3, g7. An
        // endIndex past the first segment produces a negative index and fails.
        private string FindIdInUri(Uri uri, int endIndex)
        {
            var size = uri.PathSegments.Count - (endIndex + 1);
            string last = uri.PathSegments[size];

            return last;
        }

        // Counts from the start of the path, where index 0 is the first segment, e.g. "project".
        private string FindForwardInUri(Uri uri, int index)
        {
            string last = uri.PathSegments[index];

            return last;
        }

        // Wraps the value in single quotes and doubles any quote inside it, so a'b becomes 'a''b'.
        // A null value becomes '' and then matches only empty-string ids.
        private static string Quote(string value)
        {
            return DatabaseUtils.SqlEscapeString(value ?? string.Empty);
        }


        // syncToNetwork is false while the SyncAdapter is syncing, so changes written during a
        // sync do not request another network sync.
        protected void NotifyChange(Uri uri)
        {
            if (_syncAdapter == null)
            {
                _syncAdapter = SimpleDI.Instance.Get<SyncAdapter>();
            }

            Context.ContentResolver.NotifyChange(uri, (ContentObserver) null, !_syncAdapter.IsSyncing);
        }

        // Reads the default shared preferences: the direction defaults to ascending, and the
        // column defaults to the Key of the first entry in Constants.SortPreferencesKey. The
        // stored column is inserted unquoted into ORDER BY by the WITH_SORT branches.
        private static void GetSortPreferences(out string sortColumn, out bool ascending)
        {
            var preferences =
                PreferenceManager.GetDefaultSharedPreferences(Application.Context);

            ascending = preferences.GetBoolean(Constants.FiberGroupSortAsc, true);
            sortColumn = preferences.GetString(Constants.FiberGroupSort, Constants.SortPreferencesKey.First().Key);
        }
    }
}
