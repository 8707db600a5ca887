/*
 * Gives the data layer SQLite connections to the file whose path comes from ISqlite, and seeds the
 * fixed lookup rows. GetAsyncConnection opens one asynchronous connection on first use and reuses
 * it. GetConnection opens a new locked connection on each call. Seed<T> picks the predefined list
 * for T and passes each item to InsertIfNotExist, which inserts it only when no row with its Id
 * exists.
 */
using System;
using System.Linq.Expressions;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using SQLite;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class SqliteDb
    {
        private readonly ISqlite _sqlite;
        private SQLiteAsyncConnection _sqLiteAsyncConnection;

        public SqliteDb(ISqlite sqlite)
        {
            _sqlite = sqlite;
        }

        public SQLiteAsyncConnection GetAsyncConnection()
        {
            if (_sqLiteAsyncConnection == null)
            {
                var sqliteFilename = _sqlite.GetDatabasePath();


                // The true argument stores DateTime values as ticks.
                _sqLiteAsyncConnection = new SQLiteAsyncConnection(sqliteFilename, true);
            }


            return _sqLiteAsyncConnection;
        }
        public SQLiteConnectionWithLock GetConnection()
        {
            var sqliteFilename = _sqlite.GetDatabasePath();
            // FullMutex serializes use of this connection across threads, and Create makes the
            // file when it is missing. The caller owns the returned connection and must dispose
            // it.
            var sqLiteConnectionWithLock = new SQLiteConnectionWithLock( new SQLiteConnectionString(sqliteFilename, SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite, true));
            
           
           
           return sqLiteConnectionWithLock;
        }

        /// <summary>
        /// Inserts the predefined rows for T. Only PolarityType, Organization, FiberMode and FiberType
        /// are handled; any other T does nothing. Calling it again adds no duplicates.
        /// </summary>
        public virtual void Seed<T>()
        {
            if (typeof(T) == typeof(PolarityType))
            {
                foreach (var polarity in PolarityType.Values)
                {
                    // The lambda captures this iteration's polarity, so each predicate matches
                    // only its own Id.
                    InsertIfNotExist(polarity, e => e.Id == polarity.Id);
                }
            }

            else if (typeof(T) == typeof(Organization))
            {
                foreach (var organization in Organization.Values)
                {
                    InsertIfNotExist(organization, e => e.Id == organization.Id);
                }
            }
            else if (typeof(T) == typeof(FiberMode))
            {
                foreach (var fiberMode in FiberMode.Values)
                {
                    InsertIfNotExist(fiberMode, e => e.Id == fiberMode.Id);
                }
            }
            else if (typeof(T) == typeof(FiberType))
            {
                foreach (var fiberType in FiberType.Values)
                {
                    InsertIfNotExist(fiberType, e => e.Id == fiberType.Id);
                }
            }
        }


        public void InsertIfNotExist<T>(T obj, Expression<Func<T, bool>> predicate) where T : new()
        {
            try
            {
                using (var connection = GetConnection())
                {
                // Find returns the first matching row or null. The insert then runs as a separate
                // statement on the same connection.
                var result = connection.Find(predicate);
                if (result == null)
                {
                    connection.Insert(obj);
                }
                }
            }
            catch (Exception e)
            {
                // Rethrows the original exception with its stack trace unchanged.
                throw;
            }
        }

    }
}
