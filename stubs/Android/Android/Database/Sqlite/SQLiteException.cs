// Stands in for Mono.Android's Android.Database.Sqlite exceptions: an error SQLite reported, by its kind.

namespace Android.Database.Sqlite
{
    public class SQLiteException : Java.Lang.RuntimeException
    {
        public SQLiteException(string message) : base(message)
        {
        }
    }

    /// <summary>A write to a database that can only be read (SQLITE_READONLY).</summary>
    public class SQLiteReadOnlyDatabaseException : SQLiteException
    {
        public SQLiteReadOnlyDatabaseException(string message) : base(message)
        {
        }
    }

    /// <summary>A row that breaks a constraint: NOT NULL, UNIQUE, PRIMARY KEY ... (SQLITE_CONSTRAINT).</summary>
    public class SQLiteConstraintException : SQLiteException
    {
        public SQLiteConstraintException(string message) : base(message)
        {
        }
    }
}
