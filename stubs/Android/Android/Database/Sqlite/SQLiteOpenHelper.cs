// Stands in for Mono.Android's Android.Database.Sqlite.SQLiteOpenHelper: opens the app's database file under the
// context's database folder and brings it to the helper's version (kept in the database's user_version) by
// OnCreate, OnUpgrade or OnDowngrade in one transaction.
using System;
using System.IO;
using Android.Content;

namespace Android.Database.Sqlite
{
    public abstract class SQLiteOpenHelper : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly string _name;
        private readonly int _newVersion;
        private SQLiteDatabase _database;
        private bool _isInitializing;

        /// <summary>
        /// The factory is ignored here, while Android uses it to build the cursors that the
        /// database's queries return.
        /// </summary>
        protected SQLiteOpenHelper(Context context, string name, SQLiteDatabase.ICursorFactory factory, int version)
        {
            if (version < 1)
                throw new Java.Lang.IllegalArgumentException("Version must be >= 1, was " + version);
            _context = context;
            _name = name;
            _newVersion = version;
        }

        public string DatabaseName
        {
            get { return _name; }
        }

        /// <summary>The open database, opened (and created, upgraded or downgraded) on first use.</summary>
        public SQLiteDatabase WritableDatabase
        {
            get
            {
                lock (this)
                {
                    return GetDatabaseLocked();
                }
            }
        }

        /// <summary>
        /// Android falls back to a read-only open when the writable one fails, but here that
        /// failure is thrown.
        /// </summary>
        public SQLiteDatabase ReadableDatabase
        {
            get { return WritableDatabase; }
        }

        public virtual void OnConfigure(SQLiteDatabase db)
        {
        }

        public abstract void OnCreate(SQLiteDatabase db);

        public abstract void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion);

        public virtual void OnDowngrade(SQLiteDatabase db, int oldVersion, int newVersion)
        {
            throw new SQLiteException("Can't downgrade database from version " + oldVersion + " to " + newVersion);
        }

        public virtual void OnOpen(SQLiteDatabase db)
        {
        }

        public virtual void Close()
        {
            lock (this)
            {
                if (_isInitializing)
                    throw new Java.Lang.IllegalStateException("Closed during initialization");
                if (_database != null && _database.IsOpen)
                {
                    _database.Close();
                    _database = null;
                }
            }
        }

        private SQLiteDatabase GetDatabaseLocked()
        {
            if (_database != null && _database.IsOpen)
                return _database;
            if (_isInitializing)
                throw new Java.Lang.IllegalStateException("getDatabase called recursively");

            SQLiteDatabase db = null;
            try
            {
                _isInitializing = true;
                // Android opens an in-memory database when the name is null, but here the path
                // always comes from GetDatabasePath.
                string path = _context.GetDatabasePath(_name).AbsolutePath;
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                db = SQLiteDatabase.OpenOrCreate(path);
                OnConfigure(db);

                int version = db.Version;
                if (version != _newVersion)
                {
                    db.BeginTransaction();
                    try
                    {
                        if (version == 0)
                            OnCreate(db);
                        else if (version > _newVersion)
                            OnDowngrade(db, version, _newVersion);
                        else
                            OnUpgrade(db, version, _newVersion);
                        db.Version = _newVersion;
                        db.SetTransactionSuccessful();
                    }
                    finally
                    {
                        db.EndTransaction();
                    }
                }

                OnOpen(db);
                _database = db;
                return db;
            }
            finally
            {
                _isInitializing = false;
                if (db != null && db != _database)
                    db.Close();
            }
        }
    }
}
