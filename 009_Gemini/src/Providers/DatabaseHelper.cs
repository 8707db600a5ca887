/*
 * Chooses and opens the app's SQLite file: a default file for signed-out data, one file per
 * organization and user, and a legacy `gemini.db` that is converted when it is found. Each
 * constructor reads `WritableDatabase`, which lets `SQLiteOpenHelper` run `OnCreate` or
 * `OnUpgrade`, and then stores the handle in the static `CurrentWritableDatabase`. The setter of
 * that property closes the previous handle, then seeds limits and test setups. When `OnUpgrade`
 * finds a legacy file it only sets static flags, and the next get or set of
 * `CurrentWritableDatabase` runs `CheckForUpgrade`. That step copies or drops the legacy data,
 * deletes the legacy file and sends `AppUpgradeCompleteMessage`. Services, flags and the per-path
 * upgrade records are static, so they are shared by every instance in the process.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using LANLADOR.AppShell.Services.Interfaces;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Models;
using Gemini.Models.SerializationModels;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Sync;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using ILogger = LANLADOR.AppShell.Services.Interfaces.ILogger;

namespace Gemini.Providers
{
    /// <summary>
    /// Instances are created mostly for their side effect: each constructor replaces the shared
    /// static handle, so the newest helper decides which file the rest of the app uses.
    /// </summary>
    public class DatabaseHelper : Android.Database.Sqlite.SQLiteOpenHelper
    {
        #region Static Variables and Methods
        /// <summary>
        /// Backup files are named from this prefix, an underscore, a sequence number and the source
        /// file name, and `GetBackupConvertedDbFiles` finds them by this prefix.
        /// </summary>
        public static string DB_BACKUP_PREFIX = "BACKUP-";

        /// <summary>
        /// Guards only `_performingStandardDbUpgrade`; the data deposit flags below are read and
        /// written without this lock.
        /// </summary>
        private static object _upgradeLock = new object();

        private const string ROOT_DATABASE_NAME = "gemini.db";
        private const string DEFAULT_ORG_NAME = "DEFAULT_ORG";
        private const string DEFAULT_USER_ID  = "DEFAULT_USER";

        /// <summary>
        /// These four are filled lazily by `InitRequiredServices` and kept for the life of the
        /// process; any static method that logs must run that method first.
        /// </summary>
        private static IMessenger _messenger= null;
        private static IAccountService _accountService= null;
        private static IPreferencesService _preferencesService = null;
        private static ILogger _logger = null;

        /// <summary>
        /// Set by `OnUpgrade` when a step that may drop user rows ran; it is carried in every
        /// `AppUpgradeCompleteMessage`.
        /// </summary>
        public static bool UserDataLossRiskDuringUpgrade { get; set; } = false;
        /// <summary>
        /// Set by each failing backup, bootstrap, upgrade or handle swap; the code never clears it.
        /// </summary>
        public static bool UpgradeErrorEncountered { get; set; } = false;

        public static bool AppUpgradePerformed { get; set; } = false;

        /// <summary>
        /// True while a legacy-file conversion is pending; it also forces the
        /// `CurrentWritableDatabase` getter to reopen so the conversion runs on the next read.
        /// </summary>
        private static bool _performingDataDepositUpgrade = false;
        /// <summary>
        /// Chooses whether `ManageLegacyDatabase` copies the legacy file under the account's name
        /// (true) or only deletes it (false).
        /// </summary>
        private static bool _copyLegacyToDefault = false;

        private static bool _performingStandardDbUpgrade = false;

        /// <summary>
        /// Maps a database path to the version it had before `OnUpgrade` ran in this process.
        /// `BootstrapLimits` reads it, and `Dictionary.Add` throws if the same path is upgraded
        /// twice.
        /// </summary>
        private static readonly Dictionary<string, int> UpgradedDbs = new Dictionary<string, int>();

        /// <summary>
        /// Paths whose standard limits were already deleted and reloaded, so the delete in
        /// `BootstrapLimits` happens at most once per path per process.
        /// </summary>
        private static List<string> LimitReloadedDbs = new List<string>();

        public static bool PerformingDataDepositUpgrade
        {
            get
            {
                return _performingDataDepositUpgrade;
            }
            set { _performingDataDepositUpgrade = value; }
        }

        public static bool PerformingStandardDbUpgrade
        {
            get
            {
                lock (_upgradeLock) {
                    return _performingStandardDbUpgrade;
                }
            }
            set
            {
                lock (_upgradeLock)
                {
                    _performingStandardDbUpgrade = value;
                }
            }
        }

        /// <summary>
        /// Counts `OnUpgrade` calls on this instance for the log only.
        /// </summary>
        private int _upgradeCount = 0;

        /// <summary>
        /// Passed to `SQLiteOpenHelper`, which compares it with the version stored in the file. A
        /// lower stored version triggers `OnUpgrade`, and a missing file triggers `OnCreate`.
        /// </summary>
        public static readonly int DATABASE_VERSION = DatabaseVersions.ALTERLIMITS_V114;

        private static SQLiteDatabase _currentWritableDatabase = null;
        public static SQLiteDatabase CurrentWritableDatabase
        {
            get
            {
                // A pending deposit makes the getter run even when a handle exists, so the legacy
                // file is converted and a new handle is chosen before the caller gets one.
                if ( _currentWritableDatabase is null || _performingDataDepositUpgrade) // could also be true if there is an app upgrade in the works
                {
                    try
                     {
                            CheckForUpgrade();
                            // The helper is built only for its constructor, which assigns
                            // `_currentWritableDatabase` through the setter; `helper` itself is
                            // used just for the log line.
                            var helper = new DatabaseHelper(Android.App.Application.Context);
                            _logger.Information($"DatabaseHelper.[get]{nameof(CurrentWritableDatabase)} requesting DB " + helper.DatabaseName);
                    }
                     catch (SQLiteReadOnlyDatabaseException rodbex)
                     {
                            // This exception is most likely caused by a database upgrade in process and
                            // incomplete upgrade leaving the database read only. Since this could be as a
                            // result of how we choose to upgrade the database, we will assume that this
                            // is expected on occasion and in such a situation, we want to simply refresh 
                            // and get the current database. This will help the app recover and switch over
                            // do the full upgrade path to follow.
                            _logger.Error($"Error trying to get CurrentWritableDatabase:{rodbex}\n....trying again");
                            // The retry closes the current handle and builds a fresh helper, whose
                            // constructor installs a new handle through the setter.
                            _currentWritableDatabase?.Close();
                            var helper = new DatabaseHelper(Android.App.Application.Context);
                            _logger.Error($"DatabaseHelper.[get]{nameof(CurrentWritableDatabase)} - 2nd chance path - requesting DB " + helper.DatabaseName);
                     }
                     catch (Exception ex)
                     {
                            // Other failures mark the upgrade as failed and are rethrown to the
                            // caller.
                            _logger.Error($"Unexpected exception trying to GET DatabaseHelper.{nameof(CurrentWritableDatabase)} {ex}");
                            UpgradeErrorEncountered = true;
                            throw ex;
                     }
                }

                // Returns whatever the constructor path above installed, or the existing handle
                // when no reopen was needed.
                return _currentWritableDatabase;
            }
            set
            {
                // The value must not be null: its `Path` is read here, before any check.
                _logger.Information($"About to update DatabaseHelper.{nameof(CurrentWritableDatabase)} " + value.Path);
                try
                {
                    // A pending deposit is finished before the old handle closes, so the legacy
                    // file is moved while no new database is active yet. When the new handle is the
                    // legacy file itself, the move waits for the next get.
                    if (value.Path != GetLegacyDatabaseFile().Path)
                    {
                        CheckForUpgrade();
                    }
                    // The old handle is closed only after any pending deposit, so
                    // `ManageLegacyDatabase` still runs while the previous file is open.
                    _currentWritableDatabase?.Close();
                }
                catch (Java.Lang.IllegalStateException isex)
                {
                    _logger.Error($"{nameof(CurrentWritableDatabase)} " + CurrentWritableDatabase.Path + " could not be closed:" + isex);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Unexpected exception trying to SET DatabaseHelper.{nameof(CurrentWritableDatabase)} {value.Path}:{ex}");
                    UpgradeErrorEncountered = true;
                    throw ex;
                }

                // Seeding runs after the field changes because both bootstrap methods work on the
                // repositories, and `BootstrapLimits` keys its reload on
                // `_currentWritableDatabase.Path`.
                _currentWritableDatabase = value;
                BootstrapLimits(Android.App.Application.Context);
                BootstrapTestSetups(Android.App.Application.Context);
            }
        }

        /// <summary>
        /// Runs the pending legacy conversion once. The flags are cleared only after
        /// `ManageLegacyDatabase` returns, so if it throws, the next get tries again.
        /// </summary>
        private static void CheckForUpgrade()
        {
            if (_performingDataDepositUpgrade)
            {
                ManageLegacyDatabase(_copyLegacyToDefault);
                _performingDataDepositUpgrade = false;
                _copyLegacyToDefault = false;
                // Called again after the conversion so services are ready for the helper built
                // next.
                InitRequiredServices();
            }
        }

        /// <summary>
        /// With `copyOfflineData` true, the signed-out data is renamed into the account's file
        /// before the helper opens it, so the account starts with that data instead of an empty
        /// file.
        /// </summary>
        public static DatabaseHelper GetDatabaseHelper(Context context, string orgId, string userId, bool copyOfflineData)
        {
            if (copyOfflineData)
            {
                SetUpUserDbFile(context, orgId, userId);
            }

            return new DatabaseHelper(context, orgId, userId);
        }

        /// <summary>
        /// Moves the default file to the organization and user name, for example to
        /// `orgA-user1-gemini.db`. If no default file exists, nothing happens and the helper later
        /// creates or opens the user file as usual.
        /// </summary>
        public static void SetUpUserDbFile(Context context, string orgId, string userId)
        {
            // List the databases prior to data deposit operations.
            ListDatabases(context);

            var defaultFile = context.GetDatabasePath(GetDefaultDatabaseName());
            if (defaultFile.Exists())
            {
                var newFile = context.GetDatabasePath(GetUserSpecificDatabaseName(orgId, userId));
                // The journal is renamed along with the database so SQLite finds the pair under
                // the new name.
                var defaultJournalFile = context.GetDatabasePath(defaultFile.ToString() + "-journal");
                var newJournalFile = context.GetDatabasePath(newFile.ToString() + "-journal");
                
                _logger.Information($"DatabaseHelper.{nameof(SetUpUserDbFile)} about to back up the default database {defaultFile} before switching to named database{newFile}.");
                // The default file is backed up into the database directory before the rename, so
                // the signed-out data can still be recovered after it changes owner.
                WriteDatabaseBackup(GetDefaultDatabaseName());
                defaultFile.RenameTo(newFile);
                defaultJournalFile.RenameTo(newJournalFile);
                _logger.Information($"DatabaseHelper.{nameof(SetUpUserDbFile)} AFTER renaming db");
                
                // List the databases  after the data deposit operations.
                ListDatabases(context);
            }
        }

        /// <summary>
        /// Signed-out data counts as present exactly when the default file
        /// `DEFAULT_ORG-DEFAULT_USER-gemini.db` exists.
        /// </summary>
        public static bool OffLineDataExists()
        {
            return Application.Context.GetDatabasePath(GetDefaultDatabaseName()).Exists();
        }

        /// <summary>
        /// "Resets" the database helper to the default database--used when signing
        /// out to restore the original "offline" data. See also SetUpUserDbFile().
        /// </summary>
        public static void SwitchToDefaultDatabase(Context context)
        {
            // List the databases prior to data deposit operations.
            _logger.Information($"DatabaseHelper.{nameof(SwitchToDefaultDatabase)} BEFORE switching to default database:");
            ListDatabases(context);
            // Building the helper opens the default file and makes it current through the setter;
            // the variable only supplies the name for the log.
            var helper = new DatabaseHelper(context, DEFAULT_ORG_NAME, DEFAULT_USER_ID);
            // List the databases after the database switch.
            _logger.Information($"DatabaseHelper.{nameof(SwitchToDefaultDatabase)} AFTER switching to default database " + helper.DatabaseName + ":");
            ListDatabases(context);
            BootstrapLimits(context);
            BootstrapTestSetups(context);
        }

        public static bool IsUsingDefaultDatabase()
        {
            // This goes through the getter, so it may open or convert a database before the suffix
            // test.
            return CurrentWritableDatabase.Path.EndsWith(GetDefaultDatabaseName());
        }

        private static void ListDatabases(Context context)
        {
            _logger.Information($"DatabaseHelper.{nameof(ListDatabases)}--->>>");
            foreach (var db in context.DatabaseList())
            {
                _logger.Information($"--->{db}");
            }

        }
        
        /// <summary>
        /// "Resets" the database helper to the default database--used when signing
        /// out to restore the original "offline" data. See also SetUpUserDbFile().
        /// </summary>
        public static DatabaseHelper GetDatabaseHelperDefault(Context context)
        {
            // Unlike `SwitchToDefaultDatabase`, this only builds the helper, which still makes the
            // default file current in its constructor; it writes no file listing and does not call
            // the bootstrap methods itself.
            return new DatabaseHelper(context, DEFAULT_ORG_NAME, DEFAULT_USER_ID);
        }

        /// <summary>
        /// Performs conversion of old Gemini and early RogueTurboApp database 
        /// files. If indicated copy the old database under a new name so that it can 
        /// be treated as user data.
        /// </summary>
        private static void ManageLegacyDatabase(bool copyLegacyDbFileToDataDepositName)
        {
            Context context = Android.App.Application.Context;
            // List the databases prior to data deposit operations.
            _logger.Information($"DatabaseHelper.{nameof(ManageLegacyDatabase)} BEFORE backing up legacy database:");
            ListDatabases(context);
            string databaseName = DatabaseHelper.ROOT_DATABASE_NAME;
            // Manages the file present that is named gemini.db, if it exists.
            // This search takes advantage of the file name arguments that
            // create gemini.db if one isn't already there but nothing more
            // or less than that.
            var legacyFile = context.GetDatabasePath(databaseName);
            // Without a legacy file there is nothing to convert. The flags are still cleared by
            // `CheckForUpgrade`, but no completion message is sent from here.
            if (legacyFile.Exists() is false)
            {
                _logger.Warning("Couldn't find the legacy database file:" + legacyFile.Path);
                return;
            }

            // Make a backup copy of the legacy database file no matter which user is signed
            // in or what the state of the app is.
            WriteDatabaseBackup();
            // Services are needed here because the target name depends on the account state at
            // conversion time.
            InitRequiredServices();
            // A signed-in account gets the legacy data as `org-account-gemini.db`, built from the
            // account service; otherwise it goes to the default file.
            string newDatabaseName = _accountService.IsSignedIn()?GetUserSpecificDatabaseName(_accountService.CurrentOrganizationId, _accountService.AccountName):GetDefaultDatabaseName();
            var newDatabaseFile = context.GetDatabasePath(newDatabaseName);
            var journalFile  = context.GetDatabasePath(legacyFile.ToString() + "-journal");
            // `File.Copy` without the overwrite flag throws if the target file already exists, so
            // this path expects the account's file not to exist yet.
            if (copyLegacyDbFileToDataDepositName)
            {
                // Copy the user data from the old database into a version of the database that
                // matches the user organization and user name.
                var newJournalFile = context.GetDatabasePath(newDatabaseName + "-journal"); 
                // The deletes below run in both cases; when no copy is made, the legacy rows are
                // left only in the backups.
                File.Copy(legacyFile.ToString(),newDatabaseFile.ToString());
                if (journalFile.Exists())
                {
                    File.Copy(journalFile.ToString(),newJournalFile.ToString());
                }
            }

            // Remove the legacy files from the file system because they will only serve to confuse later;
            // backup copies were previously taken in either path.
            File.Delete(legacyFile.Path);
            File.Delete(journalFile.Path);
            // After deletion, limits and test setups are seeded again, so the current data has the
            // standard rows even when no legacy rows were copied.
            BootstrapLimits(Application.Context);
            BootstrapTestSetups(Application.Context);
            ServiceLocator.Current.GetInstance<IPreferencesService>().SetYesCopyToMiteto();
            // List the databases  after the data deposit operations.
            _logger.Information($"DatabaseHelper.{nameof(ManageLegacyDatabase)} list of DB files after file maintenance operations:");
            ListDatabases(context);
            _logger.Information($"DatabaseHelper About to send AppUpgradeCompleteMessage after data deposit conversion.");
            // This message ends the deposit path. `OnUpgrade` sends its own message only when no
            // deposit is pending, so a single upgrade does not report twice.
            AppUpgradePerformed = true;
            _messenger.Send(new AppUpgradeCompleteMessage(DateTime.Now, UserDataLossRiskDuringUpgrade));
        }

        /// <summary>
        /// Tries sequence numbers 0, 1, 2 and so on until a name is free. For example, if
        /// `BACKUP-_0gemini.db` and `BACKUP-_1gemini.db` exist, it returns the full path of
        /// `BACKUP-_2gemini.db`.
        /// </summary>
        public static string GetUniqueBackupDbName(string rootName = null)
        {
            bool done = false;
            int seq = 0;
            var archiveName = string.Empty;
            do
            {
                // Each candidate is a full path in the database directory, so `File.Exists` tests
                // the real file.
                archiveName = GetDatabaseBackupName(seq,rootName);
                if (!File.Exists(archiveName))
                {
                    done = true;
                }
                else
                {
                    seq++;
                }
            } while (!done);
            return archiveName;
        }

        #endregion Static Variables and Methods


        // This is the primary constructor. Note that is depends on the static API for the settings and
        // account services.
        public DatabaseHelper(Context context, string orgId, string userId) : base(context, GetUserSpecificDatabaseName(orgId, userId), null, DatabaseHelper.DATABASE_VERSION)
        {
            // Services must be ready before `WritableDatabase`, because `OnConfigure`, `OnUpgrade`
            // and the setter all log through `_logger`.
            InitRequiredServices();
            try
            {
                // Reading `WritableDatabase` opens the file and runs any pending `OnCreate` or
                // `OnUpgrade` before the setter installs the handle.
                CurrentWritableDatabase = WritableDatabase;
            }
            catch (Exception e)
            {
                _logger.Error($"Error In DatabaseHelper(Context context, string orgId, string userId):{e}");
                throw e;
            }
            _logger.Information(GetType().Name + ".cons(context,org,user) CurrentWritableDatabase --->>>" + CurrentWritableDatabase.Path);
        }

        /// <summary>
        /// The file name is fixed by `GetDatabaseName()` before this body runs. The legacy
        /// `gemini.db` is chosen whenever it exists, so an upgrade runs on that file first.
        /// </summary>
        public DatabaseHelper(Context context) : base(context, GetDatabaseName(), null, DatabaseHelper.DATABASE_VERSION)
        {
            InitRequiredServices();
            // When the legacy file is open, the setter skips `CheckForUpgrade` because the new
            // path is the legacy path. The conversion then waits for the next get of
            // `CurrentWritableDatabase`.
            if (GetLegacyDatabaseFile().Exists())
            {
                CurrentWritableDatabase = WritableDatabase; // necessary to trigger the upgrade, if there is one
                _logger.Information("DatabaseHelper(Context): Database upgrade initiated for " + CurrentWritableDatabase.Path);
            }
            else
            {
                try
                {
                    CurrentWritableDatabase = WritableDatabase; // necessary to trigger the upgrade, if there is one
                }
                catch (Exception e)
                {
                    _logger.Error($"Error In DatabaseHelper(Context){e}");
                    throw e;
                }
                _logger.Information(GetType().Name + ".cons(context) CurrentWritableDatabase --->>>" + CurrentWritableDatabase.Path);
            }
        }

        /// <summary>
        /// Priority order: the legacy file if present, then the account file named from stored
        /// preferences, then the default file.
        /// </summary>
        public static string GetDatabaseName()
        {
            InitRequiredServices();
            // While `gemini.db` exists, every name lookup, including the backup made by
            // `WriteDatabaseBackup()`, resolves to the legacy file.
            if (GetLegacyDatabaseFile().Exists())
            {
                return ROOT_DATABASE_NAME;
            }

            string dbName = string.Empty;
            if (_accountService.IsSignedIn() && _preferencesService.GetLastOrganization() != null)
            {
                // The signed-in name comes from the last stored organization and user in
                // preferences, not the account service; the two must agree or another file is
                // opened. An account stored before any organization was chosen uses the default.
                dbName = GetUserSpecificDatabaseName(_preferencesService.GetLastOrganization().Id,
                    _preferencesService.GetLastUserId());
            }
            else
            {
                // This branch returns without the log line below, so only account-specific names
                // are logged.
                return GetDefaultDatabaseName();
            }
            var achLogger = ServiceLocator.Current.GetInstance<Gemini.Services.ILogger>();
            achLogger?.Info("DatabaseHelper.GetDatabaseName() USING DATABASE NAMED--->" + dbName);
            return dbName;
        }

        /// <summary>
        /// Each service is resolved once and cached; later calls only check for null.
        /// </summary>
        private static void InitRequiredServices()
        {
            if (_logger == null)
            {
                _logger = ServiceLocator.Current.GetInstance<ILogger>();
            }
            if (_messenger == null)
            {
                _messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            }

            if (_accountService == null)
            {
                _accountService = ServiceLocator.Current.GetInstance<IAccountService>();
            }

            if (_preferencesService == null)
            {
                _preferencesService = ServiceLocator.Current.GetInstance<IPreferencesService>();
            }
        }

        /// <summary>
        /// Returns the folder that holds the chosen database file, not the file itself. Backup
        /// names and the two listings below are built in this folder.
        /// </summary>
        public static string GetDatabasePath()
        {
            string dbName = string.Empty;
            IPreferencesService preferencesService = ServiceLocator.Current.GetInstance<IPreferencesService>();
            if(ServiceLocator.Current.GetInstance<IAccountService>().IsSignedIn() && preferencesService.GetLastOrganization() != null)
            {
                dbName = GetUserSpecificDatabaseName(preferencesService.GetLastOrganization().Id, preferencesService.GetLastUserId());
            }
            else
            {
                dbName = GetDefaultDatabaseName();
            }
            // `Parent` can be null, which is why the callers check for null.
            return Application.Context.GetDatabasePath(dbName).Parent;
        }

        /// <summary>
        /// Get the known database name for the database we use when no user is logged in.
        /// </summary>
        public static string GetDefaultDatabaseName()
        {
            // The result is `DEFAULT_ORG-DEFAULT_USER-gemini.db`, which has the same shape as a
            // user name from `GetUserSpecificDatabaseName`.
            return DEFAULT_ORG_NAME + "-" + DEFAULT_USER_ID + "-" + "gemini.db";
        }

        /// <summary>
        /// Example: with `seqNum` 3 and no `rootName`, the result is
        /// `&lt;folder&gt;/BACKUP-_3gemini.db`. With `rootName`
        /// `DEFAULT_ORG-DEFAULT_USER-gemini.db`, it is
        /// `&lt;folder&gt;/BACKUP-_3DEFAULT_ORG-DEFAULT_USER-gemini.db`.
        /// </summary>
        public static string GetDatabaseBackupName(int seqNum, string rootName = null)
        {
            var dbPath = GetDatabasePath();
            if (dbPath is null)
            {
                throw new Exception("No database path found. Should always have a database path.");
            }
            return dbPath + Path.DirectorySeparatorChar + $"{DatabaseHelper.DB_BACKUP_PREFIX}_{seqNum}" + (rootName ?? DatabaseHelper.ROOT_DATABASE_NAME);
        }

        public static string GetLegacyDatabaseRootPath()
        {
            string databaseName = DatabaseHelper.ROOT_DATABASE_NAME;
            Java.IO.File dbName =  Application.Context.GetDatabasePath(databaseName);
            return dbName?.Parent;
        }
        /// <summary>
        /// Only resolves the path; the file is not created, so callers test `Exists()`.
        /// </summary>
        private static Java.IO.File GetLegacyDatabaseFile()
        {
            string databaseName = DatabaseHelper.ROOT_DATABASE_NAME;
            return Application.Context.GetDatabasePath(databaseName); ;
        }


        /// <summary>
        /// The parts are joined with dashes: organization `orgA` and user `user1` give
        /// `orgA-user1-gemini.db`. Null parts become empty text, which gives `--gemini.db`.
        /// </summary>
        public static string GetUserSpecificDatabaseName(string orgId, string userId)
        {
            return orgId + "-" + userId + "-" + ROOT_DATABASE_NAME;
        }

        /// <summary>
        /// `SQLiteOpenHelper` calls this each time the file is opened, before `OnCreate` or
        /// `OnUpgrade`.
        /// </summary>
        public override void OnConfigure(SQLiteDatabase db)
        {
            _logger.Information("DatabaseHelper.OnConfigure " + db.Path);
            base.OnConfigure(db);
        }

        // NOTE This function is only executed if there isn't already a 
        // database with the required name present in local storage.
        public override void OnCreate(SQLiteDatabase db)
        {
            // This schema must match the result of running every upgrade step. For example, the
            // limits table here already has the `CAT_TYPE` and `STD_TYPE` columns that
            // `UpdateToVersion114` adds.
            _logger.Information("[DEBUG] Creating database...");

            // Creates the tables for the database.
            db.ExecSQL("CREATE TABLE [" + ProjectContract.TABLE_NAME + "] ([" +
                       CommonContract._ID + "] TEXT PRIMARY KEY NOT NULL UNIQUE, [" +
                       ProjectContract.NAME + "] TEXT NOT NULL, [" +
                       ProjectContract.LOCAL + "] INTEGER, [" +
                       "last_updated" + "] INTEGER, [" +
                       ProjectContract.LAST_SYNC_UP_TIME + "] INTEGER, [" +
                       ProjectContract.LAST_SYNC_DOWN_TIME + "] INTEGER, [" +
                       ProjectContract.PROGRESS_PASSED + "] INTEGER, [" +
                       ProjectContract.PROGRESS_FAILED + "] INTEGER, [" +
                       ProjectContract.PROGRESS_TOTAL + "] INTEGER )");

            db.ExecSQL("CREATE TABLE [" + DeletedProjectsContract.TABLE_NAME + "] ([" +
                       CommonContract._ID + "] TEXT PRIMARY KEY NOT NULL UNIQUE )");

            db.ExecSQL("CREATE TABLE [" + FiberGroupContract.TABLE_NAME + "] ([" +
                       CommonContract._ID + "] TEXT PRIMARY KEY NOT NULL UNIQUE, [" +
                       "project_uid" + "] TEXT NOT NULL, [" +
                       "name" + "] TEXT NOT NULL, [" +
                       "last_updated" + "] INTEGER NOT NULL, [" +
                       "fiber_type" + "] TEXT NOT NULL, [" +
                       "start_fiber" + "] INTEGER, [" +
                       "fiber_count" + "] INTEGER, [" +
                       "end_1_connector" + "] TEXT, [" +
                       "end_2_connector" + "] TEXT, [" +
                       "end_1_name" + "] TEXT, [" +
                       "end_2_name" + "] TEXT, [" +
                       "mpo_polarity" + "] TEXT, [" +
                       "connection_count" + "] INTEGER, [" +
                       "splice_count" + "] INTEGER, [" +
                       "progress_passed" + "] INTEGER, [" +
                       "progress_failed" + "] INTEGER, [" +
                       "progress_total" + "] INTEGER, [" +
                       "deleted" + "] INTEGER)");

            db.ExecSQL("CREATE TABLE [" + TestSetupContract.TABLE_NAME + "] ([" +
                       CommonContract._ID + "] TEXT PRIMARY KEY NOT NULL UNIQUE, [" +
                       "last_updated" + "] INTEGER NOT NULL, [" +
                       TestSetupContract.LOCAL + "] INTEGER NOT NULL, [" +
                       TestSetupContract.NAME + "] TEXT NOT NULL, [" +
                       TestSetupContract.DESCRIPTION + "] TEXT, [" +
                       TestSetupContract.FIBER_MODE + "] TEXT, [" +
                       TestSetupContract.TYPE + "] TEXT NOT NULL, [" +
                       TestSetupContract.EFI_RULE + "] TEXT, [" +
                       TestSetupContract.LIMIT_ID + "] TEXT, [" +
                       TestSetupContract.EFI_ENDS + "] TEXT, [" +
                       TestSetupContract.DIRECTION + "] TEXT, [" +
                       TestSetupContract.TEST_METHOD + "] TEXT, [" +
                       TestSetupContract.LOOP_SIZE + "] TEXT, [" +
                       TestSetupContract.PAIR_MODE + "] TEXT, [" +
                       TestSetupContract.ARCHIVED + "] INTEGER NOT NULL, [" +
                       TestSetupContract.RUN_OLTS_TEST + "] INTEGER NOT NULL, [" +
                       TestSetupContract.RUN_ORL_TEST +"] INTEGER NOT NULL, [" +
                       TestSetupContract.ORL_TEST_LIMIT_ID +"] TEXT)");

            // This join table links fiber groups to test setups by their UIDs; its own key is an
            // autoincrement integer.
            db.ExecSQL("CREATE TABLE [" + "fibergroup_testsetup" + "] ([" +
                       CommonContract._ID + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE, [" +
                       "fibergroup_uid" + "] TEXT NOT NULL, [" +
                       "testsetup_uid" + "] TEXT NOT NULL)");

            db.ExecSQL("CREATE TABLE [" + ResultContract.TABLE_NAME + "] ([" +
                       CommonContract._ID + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE, [" +
                       ResultContract.PROJECT_UID + "] TEXT NOT NULL, [" +
                       ResultContract.FIBERGROUP_UID + "] TEXT NOT NULL, [" +
                       ResultContract.FIBER + "] INTEGER, [" +
                       ResultContract.PASSED + "] INTEGER, [" +
                       ResultContract.COMPLETE + "] INTEGER, [" +
                       ResultContract.DATA + "] TEXT, [" +
                       "last_updated" + "] INTEGER, [" +
                       ResultContract.MAIN_TEST_INFORMATION + "] TEXT, [" +
                       ResultContract.REMOTE_TEST_INFORMATION + "] TEXT)");

            db.ExecSQL("CREATE TABLE [" + LimitContract.TABLE_NAME + "] ([" +
                       CommonContract._ID + "] TEXT PRIMARY KEY NOT NULL UNIQUE, [" +
                       LimitContract.FIBER_TYPE + "] TEXT NOT NULL, [" +
                       LimitContract.NAME + "] TEXT NOT NULL, [" +
                       LimitContract.DESCRIPTION + "] TEXT, [" +
                       LimitContract.MAX_LENGTH + "] REAL, [" +
                       LimitContract.LOSS_TYPE + "] TEXT NOT NULL, [" +
                       LimitContract.LOSS_THRESHOLDS + "] TEXT, [" +
                       LimitContract.LOSS_PER_SPLICE + "] REAL, [" +
                       LimitContract.LOSS_PER_CONNECTOR + "] REAL, [" +
                       "last_updated" + "] INTEGER, [" +
                       LimitContract.ARCHIVED + "] INTEGER, [" +
                       LimitContract.LOCAL + "] INTEGER, [" +
                       LimitContract.IS_CUSTOM_TEST_LIMIT + "] INTEGER, [" +
                       LimitContract.LOSS_PER_TESTCORD_TO_TESTCORD + "] REAL, [" +
                       LimitContract.LOSS_PER_TESTCORD_TO_FUT + "] REAL, [" +
                       LimitContract.REFERENCE_METHODS_SUPPORTED + "] TEXT, [" +
                       LimitContract.OBSOLETE + "] INTEGER, [" +
                       LimitContract.CALC_TO_USE + "] TEXT, [" +
                       LimitContract.CAT_TYPE + "] TEXT, [" +
                       LimitContract.STD_TYPE + "] TEXT)");

            db.ExecSQL("CREATE TABLE [" + SoftwareVersionContract.TABLE_NAME + "] ([" +
                       CommonContract._ID + "] TEXT PRIMARY KEY NOT NULL UNIQUE, [" +
                       "package" + "] TEXT NOT NULL, [" +
                       "version" + "] TEXT NOT NULL, [" +
                       "url" + "] TEXT NOT NULL)");

            db.ExecSQL("CREATE TABLE [" + ReferenceContract.TABLE_NAME + "] ([" +
                       CommonContract._ID + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE, [" +
                       ReferenceContract.PROJECT_UID + "] TEXT NOT NULL, [" +
                       ReferenceContract.FIBERGROUP_UID + "] TEXT NOT NULL, [" +
                       ReferenceContract.FIBER + "] INTEGER, [" +
                       ReferenceContract.DATA + "] TEXT, [" +
                       "last_updated" + "] INTEGER)");
        }

        /// <summary>
        /// Runs when the file's stored version is below `DATABASE_VERSION`. Each step is guarded
        /// only by comparing `oldVersion` with its own constant, so an old file passes through
        /// every step whose constant is greater than its version.
        /// </summary>
        public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
        {
            // The legacy file, if any, is copied outside the database folder before any schema
            // change; the result is ignored.
            BackUpLegacyDbNameExternal();
            _upgradeCount++;
            _logger.Information($"Performing OnUpgrade interation number:{_upgradeCount}");
            PerformingStandardDbUpgrade = true;
            try
            {
                _logger.Information($"Turbo: Database Upgrade: old ver {oldVersion}, new ver {newVersion}");

                // Files older than the base version are not migrated table by table. Only the
                // deposit flag is set, so the legacy file is later deleted without its rows being
                // copied.
                if (oldVersion < DatabaseVersions.DATABASE_BASE_VERSION)
                {
                    UpgradeLoseUserData(db);
                    UserDataLossRiskDuringUpgrade = true;
                }
                else
                {
                    // This step drops and recreates the limits table, so stored limits are lost,
                    // hence the data loss flag.
                    if (oldVersion < DatabaseVersions.ALTERLIMITS_V111)
                    {
                        UpgradeForTIA5683D(db);
                        UserDataLossRiskDuringUpgrade = true;
                    }

                    // The reference table is created here, and then the legacy file check decides
                    // whether a data deposit copy follows.
                    if (oldVersion < DatabaseVersions.DATA_DEPOSIT_VERSION)
                    {
                        UpgradeForReferenceTable(db);
                        UpgradeToDataDeposit(db);
                    }

                    if (oldVersion < DatabaseVersions.TEST_RESULT_DATA_VERSION)
                    {
                        UpdateToVersion113(db);
                    }

                    if (oldVersion < DatabaseVersions.ALTERLIMITS_V114)
                    {
                        UpdateToVersion114(db);
                    }
                }
                // Recorded only when every step succeeded. `BootstrapLimits` uses the old version
                // to decide whether to reload the standard limits.
                UpgradedDbs.Add(db.Path, oldVersion);
            }
            catch (Exception ex)
            {
                _logger.Error($"Encountered an error when upgrading database from version {oldVersion} to {newVersion}: {ex}");

                UpgradeErrorEncountered = true;

                throw ex;
            }
            finally
            {
                // This also runs after a failure, so a completion message is still sent when no
                // deposit is pending, carrying the loss flag as it stands.
                PerformingStandardDbUpgrade = false;
                if (PerformingDataDepositUpgrade is false) // no legacy Turbo database found. normal database upgrade -- finish up
                {
                    AppUpgradePerformed = true;
                    _logger.Information($"DatabaseHelper About to send AppUpgradeCompleteMessage after standard DB conversion that doesn't include a data deposit conversion.");
                    _messenger.Send(new AppUpgradeCompleteMessage(DateTime.Now, UserDataLossRiskDuringUpgrade));
                }
                _logger.Information($"DatabaseHelper.OnUpgrade(...) from {oldVersion} to {newVersion}: method completed for standard database conversion. Data deposit conversion to follow? {_copyLegacyToDefault}");
            }
        }

        /// <summary>
        /// A backup is taken before the limits table is replaced. A backup failure throws and stops
        /// the upgrade through the catch in `OnUpgrade`.
        /// </summary>
        private void UpgradeForTIA5683D(SQLiteDatabase db)
        {
            _logger.Information($"DatabaseHelper.{nameof(UpgradeForTIA5683D)}");
            WriteDatabaseBackup();

            // The recreated table lacks the `CAT_TYPE` and `STD_TYPE` columns;
            // `UpdateToVersion114` adds them.
            db.ExecSQL($"DROP TABLE IF EXISTS [{LimitContract.TABLE_NAME}]");
            db.ExecSQL($"CREATE TABLE [{LimitContract.TABLE_NAME}] ([" +
                                            CommonContract._ID + "] TEXT PRIMARY KEY NOT NULL UNIQUE, [" +
                                            LimitContract.FIBER_TYPE + "] TEXT NOT NULL, [" +
                                            LimitContract.NAME + "] TEXT NOT NULL, [" +
                                            LimitContract.DESCRIPTION + "] TEXT, [" +
                                            LimitContract.MAX_LENGTH + "] REAL, [" +
                                            LimitContract.LOSS_TYPE + "] TEXT NOT NULL, [" +
                                            LimitContract.LOSS_THRESHOLDS + "] TEXT, [" +
                                            LimitContract.LOSS_PER_SPLICE + "] REAL, [" +
                                            LimitContract.LOSS_PER_CONNECTOR + "] REAL, [" +
                                            "last_updated" + "] INTEGER, [" +
                                            LimitContract.ARCHIVED + "] INTEGER, [" +
                                            LimitContract.LOCAL + "] INTEGER, [" +
                                            LimitContract.IS_CUSTOM_TEST_LIMIT + "] INTEGER, [" +
                                            LimitContract.LOSS_PER_TESTCORD_TO_TESTCORD + "] REAL, [" +
                                            LimitContract.LOSS_PER_TESTCORD_TO_FUT + "] REAL, [" +
                                            LimitContract.REFERENCE_METHODS_SUPPORTED + "] TEXT, [" +
                                            LimitContract.OBSOLETE + "] INTEGER, [" +
                                            LimitContract.CALC_TO_USE + "] TEXT)");
        }

        /// <summary>
        /// Uses plain `CREATE TABLE`, so it fails if the reference table already exists.
        /// </summary>
        private void UpgradeForReferenceTable(SQLiteDatabase db)
        {
            db.ExecSQL("CREATE TABLE [" + ReferenceContract.TABLE_NAME + "] ([" +
                       CommonContract._ID + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE, [" +
                       ReferenceContract.PROJECT_UID + "] TEXT NOT NULL, [" +
                       ReferenceContract.FIBERGROUP_UID + "] TEXT NOT NULL, [" +
                       ReferenceContract.FIBER + "] INTEGER, [" +
                       ReferenceContract.DATA + "] TEXT, [" +
                       "last_updated" + "] INTEGER)");
        }

        /// <summary>
        /// This step touches no tables. It only checks for the legacy file and arms the flags that
        /// `CheckForUpgrade` acts on after the open finishes.
        /// </summary>
        private bool UpgradeToDataDeposit(SQLiteDatabase db)
        {
            _logger.Information($"DatabaseHelper.{nameof(UpgradeToDataDeposit)}");
            Context context = Android.App.Application.Context;
            ListDatabases(context);
            string databaseName = DatabaseHelper.ROOT_DATABASE_NAME;
            var legacyFile = context.GetDatabasePath(databaseName);
            if (legacyFile.Exists() is false)
            {
                _logger.Information("Couldn't find the legacy database file:" + legacyFile.Path);
                return false;
            }

            // Both flags together mean the legacy data is copied under the account's file name
            // before the legacy file is deleted.
            _performingDataDepositUpgrade = true;
            _copyLegacyToDefault = true;

            return true;
        }

        /// <summary>
        /// Adds the two test information columns to results. `ALTER TABLE ADD` fails if a column
        /// already exists, so this must run once per file.
        /// </summary>
        private void UpdateToVersion113(SQLiteDatabase db)
        {
            db.ExecSQL("ALTER TABLE [" + ResultContract.TABLE_NAME + "] ADD [" +
                       ResultContract.MAIN_TEST_INFORMATION + "] TEXT");

            db.ExecSQL("ALTER TABLE [" + ResultContract.TABLE_NAME + "] ADD [" +
                       ResultContract.REMOTE_TEST_INFORMATION + "] TEXT");
        }

        /// <summary>
        /// Adds the category and standard type columns to limits, which `OnCreate` includes for new
        /// files.
        /// </summary>
        private void UpdateToVersion114(SQLiteDatabase db)
        {
            db.ExecSQL("ALTER TABLE [" + LimitContract.TABLE_NAME + "] ADD [" +
                       LimitContract.CAT_TYPE + "] TEXT");

            db.ExecSQL("ALTER TABLE [" + LimitContract.TABLE_NAME + "] ADD [" +
                       LimitContract.STD_TYPE + "] TEXT");

        }


        /// <summary>
        /// Arms only the deposit flag, leaving `_copyLegacyToDefault` false, so
        /// `ManageLegacyDatabase` deletes the legacy file without copying it.
        /// </summary>
        private void UpgradeLoseUserData(SQLiteDatabase db)
        {
            _logger.Information($"DatabaseHelper.{nameof(UpgradeLoseUserData)}");
            Android.Content.Context context = Android.App.Application.Context;
            ListDatabases(context);
            string databaseName = DatabaseHelper.ROOT_DATABASE_NAME;
            // Manages the file present that is named gemini.db, if it exists.
            // This search takes advantage of the file name arguments that
            // create gemini.db if one isn't already there but nothing more
            // or less than that.
            var legacyFile = context.GetDatabasePath(databaseName);
            if (legacyFile.Exists() is false)
            {
                _logger.Information("Couldn't find the legacy database file:" + legacyFile.Path);
                return;
            }

            /* For some upgrades, it becomes simpler to replace the offline data if its
             * at an older version and add data we were already planning to bootstrap 
             * on first install anyway.
             */
            _performingDataDepositUpgrade = true;
        }
        
        /// <summary>
        /// Writes a copy of `gemini.db` into the app's files folder with a fresh GUID in its name,
        /// so repeated calls never overwrite each other. It returns false when there is no legacy
        /// file or the copy fails, and never throws from the copy.
        /// </summary>
        public static bool BackUpLegacyDbNameExternal()
        {
            InitRequiredServices();
            var legacyFile = GetLegacyDatabaseFile();
            if (!legacyFile.Exists())
            {
                _logger.Warning("DatabaseHelper cannot find file " + legacyFile.Path + " so no backup will be made.");
                return false;
            }
            
            // Make a backup copy of the legacy database file using the app's own files directory because
            // this is used early in the upgrade or first install path when the database might not 
            // be ready for access.
            string nameUUID = System.Guid.NewGuid().ToString();
            // This folder differs from the database folder, so these copies do not show up in
            // `GetBackupConvertedDbFiles`.
            var dataDir = Application.Context.FilesDir.Path;
            string backupName = $"RogueTurboApp-{DB_BACKUP_PREFIX}-{nameUUID}-{ROOT_DATABASE_NAME}";
            var dbPath = dataDir + Path.DirectorySeparatorChar +backupName;
            
            try
            {
                // Removes any file already at the target so the copy cannot fail on an existing
                // name.
                if (File.Exists(dbPath))
                {
                    File.Delete(dbPath);
                }
                File.Copy(legacyFile.Path, dbPath);
                _logger.Information("DatabaseHelper Backed up legacy DB file " + legacyFile.Path + " to " + dbPath);
            }
            catch (Exception ex)
            {
                _logger.Error($"DatabaseHelper Error backing up DB file {legacyFile.Path} to {dbPath}:{ex}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Backs up the file `GetDatabaseName()` selects right now: the legacy file while it
        /// exists, otherwise the account or default file.
        /// </summary>
        public static void WriteDatabaseBackup()
        {
            WriteDatabaseBackup(GetDatabaseName());
        }

        /// <summary>
        /// `origFileName` is a bare file name resolved in the database folder, and the copy goes to
        /// the next free `BACKUP-_n` name there.
        /// </summary>
        public static void WriteDatabaseBackup(string origFileName)
        {
            string path = string.Empty; 
            string archiveName = string.Empty;
            
            try
            {
                archiveName = GetUniqueBackupDbName(origFileName);
                path = Android.App.Application.Context.GetDatabasePath(origFileName)?.Path;
                // A missing source is not an error: nothing is copied and the method returns
                // quietly.
                if (!File.Exists(path))
                {
                    _logger.Information($"{nameof(DatabaseHelper)}.{nameof(WriteDatabaseBackup)}(string) could not find source file" + origFileName);
                    return;
                }
                File.Copy(path, archiveName);
                _logger.Information("Backed up DB file " + path + " to " + archiveName);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error backing up DB file {path} to {archiveName}:{ex}");
                UpgradeErrorEncountered = true;
                // A copy failure marks the upgrade as failed and is rethrown, which aborts callers
                // such as the limits upgrade step.
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when `limits.json` was read and merged. On a read or merge failure it logs,
        /// sets `UpgradeErrorEncountered` and returns false instead of throwing.
        /// </summary>
        public static bool BootstrapLimits(Context context)
        {
            // Make sure all the standard Limits are loaded in the database.
            var limitRepository = ServiceLocator.Current.GetInstance<ILimitRepository>();
            // If the current file was upgraded in this process from below `ALTERLIMITS_V114`, its
            // standard limits are deleted once, so the merge below reloads them. This runs outside
            // the try, so failures here reach the caller.
            if (_currentWritableDatabase is not null)
            {
                if (UpgradedDbs.ContainsKey(_currentWritableDatabase.Path))
                {
                    if (UpgradedDbs[_currentWritableDatabase.Path] < DatabaseVersions.ALTERLIMITS_V114)
                    {
                        if (!LimitReloadedDbs.Contains(_currentWritableDatabase.Path))
                        {
                            limitRepository.Delete(limitRepository.GetStandardLimits());
                            LimitReloadedDbs.Add(_currentWritableDatabase.Path);
                        }
                    }
                }
            }

            try
            {
                // Every bundled JSON limit is converted to a `Limit`, and the whole list is handed
                // to the repository in a single `Merge` call.
                List<Limit> limits = JsonConvert
                    .DeserializeObject<List<JsonLimit>>(new StreamReader(context.Assets.Open("limits.json")).ReadToEnd())
                    .Select(json => json.CreateLimit()).ToList();
                limitRepository.Merge(limits);
                return true;
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<Gemini.Services.ILogger>().Error("BootstrapLimits() Error initializing the limits ={0}", ex);
                UpgradeErrorEncountered = true;
            }

            return false;
        }

        /// <summary>
        /// Seeds test setups from `testsetups.json` only when the table has no rows, so it returns
        /// true only when it actually seeded.
        /// </summary>
        public static bool BootstrapTestSetups(Context context)
        {
            var testSetupRepository = ServiceLocator.Current.GetInstance<ITestSetupRepository>();

            // Checked before the try, so a failing repository call throws to the caller instead of
            // setting the error flag.
            bool dbHasTestSetupRows = testSetupRepository.AnyExist();
            try
            {
                if (!dbHasTestSetupRows)
                {
                    var testSetups = JsonConvert
                        .DeserializeObject<List<JsonTestSetup>>(new StreamReader(context.Assets.Open("testsetups.json")).ReadToEnd())
                        .Select(json => json.ToTestSetup(true)).ToList();
                    // The setups are built with `ToTestSetup(true)` and saved in one call; the
                    // `false` argument is passed as shown.
                    testSetupRepository.Save(testSetups, false);
                    return true;
                }

                _logger.Information($"DatabaseHelper.{nameof(BootstrapTestSetups)} skipping because there are already test setups in the local database.");
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<Gemini.Services.ILogger>().Error("BootstrapLimits() Error initializing the limits ={0}", ex);
                UpgradeErrorEncountered = true;
            }

            return false;
        }

        /// <summary>
        /// Reports whether the project repository holds any rows.
        /// </summary>
        public static bool LocalProjectsExist()
        {
            return ServiceLocator.Current.GetInstance<IProjectRepository>().AnyExist();
        }

        /// <summary>
        /// Returns bare file names, not paths, of every file in the database folder whose name
        /// contains `BACKUP-`. It returns null when the folder is unknown.
        /// </summary>
        public static string[] GetBackupConvertedDbFiles()
        {
            string path = DatabaseHelper.GetDatabasePath();
            if (path is null)
            {
                _logger.Information($"{nameof(DatabaseHelper)}.{nameof(GetBackupConvertedDbFiles)} did not find any backup files.");
                return null;
            }
            string[] filePaths = Directory.GetFiles(path, "*" + DatabaseHelper.DB_BACKUP_PREFIX + "*");
            if (filePaths is null)
            {
                return null;
            }
            string[] fileNames = new string[filePaths.Length];
            for (int i = 0; i < filePaths.Length; i++)
            {
                // Only the name is kept, so callers must rebuild a full path with
                // `GetDatabasePath()`.
                fileNames[i] = Path.GetFileName(filePaths[i]);
            }

            return fileNames;
        }
        /// <summary>
        /// Lists file names in the database folder that match `*-*-gemini.db`, which covers both
        /// `orgA-user1-gemini.db` and `DEFAULT_ORG-DEFAULT_USER-gemini.db`. It returns null when
        /// the folder is unknown.
        /// </summary>
        public static string[] GetUserandDefaultDbFiles()
        {
            string path = DatabaseHelper.GetDatabasePath();
            if (path is null)
            {
                _logger.Information($"{nameof(DatabaseHelper)}.GetUserDbFiles did not find any org-user or default database files.");
                return null;
            }
            string[] filePaths = Directory.GetFiles(path,"*" + "-" + "*" + "-" + ROOT_DATABASE_NAME);
            if (filePaths is null)
            {
                return null;
            }
            string[] fileNames = new string[filePaths.Length];
            for (int i = 0; i < filePaths.Length; i++)
            {
                fileNames[i] = Path.GetFileName(filePaths[i]);
            }

            return fileNames;
        }
    }
}
