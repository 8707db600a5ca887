// Stands in for Mono.Android's Android.Database.Sqlite.SQLiteDatabase: one SQLite connection (SQLitePCLRaw, as
// sqlite-net-pcl ships it) to a database file. Statements run one at a time under the database's lock; a transaction
// keeps the lock for its thread until it ends; a query copies its rows into the cursor it returns.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Android.Content;
using SQLitePCL;

namespace Android.Database.Sqlite
{
    /// <summary>What an insert or update does when it would break a constraint.</summary>
    public enum Conflict
    {
        None = 0,
        Rollback = 1,
        Abort = 2,
        Fail = 3,
        Ignore = 4,
        Replace = 5,
    }

    public sealed class SQLiteDatabase : Java.Lang.Object
    {
        private static readonly string[] s_conflictValues = { "", " OR ROLLBACK ", " OR ABORT ", " OR FAIL ", " OR IGNORE ", " OR REPLACE " };

        // Android waits this long for another connection's lock before SQLITE_BUSY.
        private const int BusyTimeoutMilliseconds = 2500;

        private readonly object _lock = new object();
        private readonly string _path;
        private sqlite3 _handle;
        private readonly Stack<bool> _transactions = new Stack<bool>();
        private bool _childFailed;

        static SQLiteDatabase()
        {
            raw.SetProvider(new SQLite3Provider_e_sqlite3());
        }

        private SQLiteDatabase(string path, sqlite3 handle)
        {
            _path = path;
            _handle = handle;
        }

        /// <summary>
        /// Has no members in this stub, unlike Android's CursorFactory, which declares the method
        /// that builds the cursor for a query.
        /// </summary>
        public interface ICursorFactory
        {
        }

        /// <summary>Opens the file read-write, creating it when it is not there.</summary>
        internal static SQLiteDatabase OpenOrCreate(string path)
        {
            sqlite3 handle;
            int rc = raw.sqlite3_open_v2(path, out handle, raw.SQLITE_OPEN_READWRITE | raw.SQLITE_OPEN_CREATE | raw.SQLITE_OPEN_FULLMUTEX, null);
            if (rc != raw.SQLITE_OK)
            {
                string message = handle == null ? raw.sqlite3_errstr(rc).utf8_to_string() : raw.sqlite3_errmsg(handle).utf8_to_string();
                handle?.Dispose();
                throw new SQLiteException("Could not open database " + path + ": " + message + " (code " + rc + ")");
            }
            raw.sqlite3_busy_timeout(handle, BusyTimeoutMilliseconds);
            return new SQLiteDatabase(path, handle);
        }

        public string Path
        {
            get { return _path; }
        }

        public bool IsOpen
        {
            get { return _handle != null; }
        }

        /// <summary>The database's user_version.</summary>
        public int Version
        {
            get
            {
                SQLiteCursor cursor = Query("PRAGMA user_version;", null);
                cursor.MoveToFirst();
                return cursor.GetInt(0);
            }
            set
            {
                // A pragma takes no parameters; the value is a number.
                ExecSQL("PRAGMA user_version = " + value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>Runs one statement that returns no rows; as on Android, statements after the first are not run.</summary>
        public void ExecSQL(string sql)
        {
            Execute(sql, null);
        }

        /// <summary>The new row's id, or -1 when the insert failed (the error is logged).</summary>
        public long Insert(string table, string nullColumnHack, ContentValues values)
        {
            try
            {
                return InsertWithOnConflict(table, nullColumnHack, values, Conflict.None);
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("SQLiteDatabase", "Error inserting into " + table + ": " + e.Message);
                return -1;
            }
        }

        /// <summary>The new row's id, or -1 when no row was inserted (for example one ignored on conflict).</summary>
        public long InsertWithOnConflict(string table, string nullColumnHack, ContentValues initialValues, Conflict conflictAlgorithm)
        {
            var sql = new StringBuilder();
            sql.Append("INSERT").Append(s_conflictValues[(int)conflictAlgorithm]).Append(" INTO ").Append(table).Append('(');
            var bindArgs = new List<object>();
            ICollection<string> columns = initialValues == null ? new List<string>() : initialValues.KeySet();
            if (columns.Count > 0)
            {
                foreach (string column in columns)
                {
                    sql.Append(bindArgs.Count > 0 ? "," : "").Append(column);
                    bindArgs.Add(initialValues.Get(column));
                }
                sql.Append(") VALUES (");
                for (int i = 0; i < bindArgs.Count; i++)
                    sql.Append(i > 0 ? ",?" : "?");
            }
            else
            {
                sql.Append(nullColumnHack).Append(") VALUES (NULL");
            }
            sql.Append(')');
            lock (_lock)
            {
                int changes = Execute(sql.ToString(), bindArgs.ToArray());
                return changes > 0 ? raw.sqlite3_last_insert_rowid(Connection) : -1;
            }
        }

        /// <summary>The number of rows changed; the values are bound first, then whereArgs.</summary>
        public int Update(string table, ContentValues values, string whereClause, string[] whereArgs)
        {
            if (values == null || values.Size() == 0)
                throw new Java.Lang.IllegalArgumentException("Empty values");
            var sql = new StringBuilder();
            sql.Append("UPDATE ").Append(table).Append(" SET ");
            var bindArgs = new List<object>();
            foreach (string column in values.KeySet())
            {
                sql.Append(bindArgs.Count > 0 ? "," : "").Append(column).Append("=?");
                bindArgs.Add(values.Get(column));
            }
            if (whereArgs != null)
                bindArgs.AddRange(whereArgs);
            if (!string.IsNullOrEmpty(whereClause))
                sql.Append(" WHERE ").Append(whereClause);
            return Execute(sql.ToString(), bindArgs.ToArray());
        }

        /// <summary>The number of rows deleted; a null or empty whereClause deletes every row.</summary>
        public int Delete(string table, string whereClause, string[] whereArgs)
        {
            string sql = "DELETE FROM " + table + (!string.IsNullOrEmpty(whereClause) ? " WHERE " + whereClause : "");
            return Execute(sql, whereArgs);
        }

        /// <summary>Starts a transaction, or a nested one inside the thread's open transaction; other threads wait until it ends.</summary>
        public void BeginTransaction()
        {
            System.Threading.Monitor.Enter(_lock);
            try
            {
                if (_transactions.Count == 0)
                {
                    Execute("BEGIN EXCLUSIVE;", null);
                    _childFailed = false;
                }
                _transactions.Push(false);
            }
            catch
            {
                System.Threading.Monitor.Exit(_lock);
                throw;
            }
        }

        public void SetTransactionSuccessful()
        {
            lock (_lock)
            {
                if (_transactions.Count == 0)
                    throw new Java.Lang.IllegalStateException("Cannot perform this operation because there is no current transaction.");
                // This marks the transaction with no check for an earlier mark. Android throws
                // IllegalStateException on a second call, and it refuses other statements in a
                // marked transaction until EndTransaction.
                _transactions.Pop();
                _transactions.Push(true);
            }
        }

        /// <summary>Ends the innermost transaction; the outermost commits only when it and every nested one were marked successful.</summary>
        public void EndTransaction()
        {
            lock (_lock)
            {
                if (_transactions.Count == 0)
                    throw new Java.Lang.IllegalStateException("Cannot perform this operation because there is no current transaction.");
                try
                {
                    bool successful = _transactions.Pop();
                    if (!successful)
                        _childFailed = true;
                    if (_transactions.Count == 0)
                        Execute(_childFailed ? "ROLLBACK;" : "COMMIT;", null);
                }
                finally
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                if (_handle != null)
                {
                    raw.sqlite3_close_v2(_handle);
                    _handle.Dispose();
                    _handle = null;
                }
            }
        }

        public override string ToString()
        {
            return "SQLiteDatabase: " + _path;
        }

        private sqlite3 Connection
        {
            get
            {
                if (_handle == null)
                    throw new Java.Lang.IllegalStateException("attempt to re-open an already-closed object: " + this);
                return _handle;
            }
        }

        // Runs the statement to its end and gives the number of rows it changed.
        private int Execute(string sql, object[] bindArgs)
        {
            lock (_lock)
            {
                sqlite3_stmt statement = Prepare(sql, bindArgs);
                try
                {
                    int rc;
                    // Rows the statement returns are stepped through and dropped here, so ExecSQL
                    // accepts a query. Android's execSQL throws instead, saying that queries must
                    // go through query or rawQuery.
                    while ((rc = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                    {
                    }
                    if (rc != raw.SQLITE_DONE)
                        throw Error(rc, sql);
                    return raw.sqlite3_changes(Connection);
                }
                finally
                {
                    raw.sqlite3_finalize(statement);
                }
            }
        }

        // Runs the query and copies its columns and rows into a cursor.
        internal SQLiteCursor Query(string sql, object[] bindArgs)
        {
            lock (_lock)
            {
                sqlite3_stmt statement = Prepare(sql, bindArgs);
                try
                {
                    int count = raw.sqlite3_column_count(statement);
                    var columns = new string[count];
                    for (int i = 0; i < count; i++)
                        columns[i] = raw.sqlite3_column_name(statement, i).utf8_to_string();
                    var rows = new List<object[]>();
                    int rc;
                    while ((rc = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                    {
                        var row = new object[count];
                        for (int i = 0; i < count; i++)
                            row[i] = ColumnValue(statement, i);
                        rows.Add(row);
                    }
                    if (rc != raw.SQLITE_DONE)
                        throw Error(rc, sql);
                    return new SQLiteCursor(columns, rows);
                }
                finally
                {
                    raw.sqlite3_finalize(statement);
                }
            }
        }

        private sqlite3_stmt Prepare(string sql, object[] bindArgs)
        {
            sqlite3_stmt statement;
            string tail;
            int rc = raw.sqlite3_prepare_v2(Connection, sql, out statement, out tail);
            if (rc != raw.SQLITE_OK)
            {
                statement?.Dispose();
                throw Error(rc, sql);
            }
            int expected = raw.sqlite3_bind_parameter_count(statement);
            int count = bindArgs == null ? 0 : bindArgs.Length;
            // Any count other than the statement's parameter count throws SQLiteException here.
            // Android throws IllegalArgumentException only when there are too many arguments, and
            // it leaves missing ones bound to null.
            if (count != expected)
            {
                raw.sqlite3_finalize(statement);
                throw new SQLiteException("Expected " + expected + " bind arguments but " + count + " were provided.");
            }
            for (int i = 0; i < count; i++)
                Bind(statement, i + 1, bindArgs[i]);
            return statement;
        }

        // As Android binds: whole numbers and bool (1/0) as integers, float and double as reals, byte[] as a blob.
        private static void Bind(sqlite3_stmt statement, int index, object value)
        {
            if (value == null)
                raw.sqlite3_bind_null(statement, index);
            else if (value is string)
                raw.sqlite3_bind_text(statement, index, (string)value);
            else if (value is bool)
                raw.sqlite3_bind_int64(statement, index, (bool)value ? 1 : 0);
            else if (value is float || value is double)
                raw.sqlite3_bind_double(statement, index, Convert.ToDouble(value, CultureInfo.InvariantCulture));
            else if (value is byte[])
                raw.sqlite3_bind_blob(statement, index, (byte[])value);
            else
                raw.sqlite3_bind_int64(statement, index, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        private static object ColumnValue(sqlite3_stmt statement, int index)
        {
            switch (raw.sqlite3_column_type(statement, index))
            {
                case raw.SQLITE_INTEGER:
                    return raw.sqlite3_column_int64(statement, index);
                case raw.SQLITE_FLOAT:
                    return raw.sqlite3_column_double(statement, index);
                case raw.SQLITE_TEXT:
                    return raw.sqlite3_column_text(statement, index).utf8_to_string();
                case raw.SQLITE_BLOB:
                    return raw.sqlite3_column_blob(statement, index).ToArray();
                default:
                    return null;
            }
        }

        // The exception Android raises for the result code: read-only and constraint errors by their own types.
        private SQLiteException Error(int rc, string sql)
        {
            string message = raw.sqlite3_errmsg(_handle).utf8_to_string() + " (code " + raw.sqlite3_extended_errcode(_handle) + ")";
            if (sql != null)
                message += ", while compiling: " + sql;
            // Only these two codes get their own types here. Android maps further codes to
            // subclasses, such as SQLiteDatabaseLockedException for SQLITE_BUSY and
            // SQLiteFullException for SQLITE_FULL, and this stub reports those as plain
            // SQLiteException.
            switch (rc & 0xff)
            {
                case raw.SQLITE_READONLY:
                    return new SQLiteReadOnlyDatabaseException(message);
                case raw.SQLITE_CONSTRAINT:
                    return new SQLiteConstraintException(message);
                default:
                    return new SQLiteException(message);
            }
        }
    }
}
