/*
 * Generic SQLite repository for one entity type that works through the async connection supplied
 * by SqliteDb. The constructor creates the table for T on a short-lived synchronous connection and
 * then seeds it, so the table exists before any query. Insert and update fall back to
 * insert-or-replace when SQLite reports busy or a constraint violation, delete retries once only
 * when busy, and other errors propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using SQLite;

namespace LANLADOR.AppShell.DAL.Repositories
{
    public class BaseRepository<T>: IRepository<T> where T : class, new()
    {
        private readonly SQLiteAsyncConnection _db;

        public BaseRepository(SqliteDb sqliteDb)
        {
            try
            {
                _db = sqliteDb.GetAsyncConnection();
                using (var db = sqliteDb.GetConnection())
                {
                // The table is created on a separate synchronous connection that is disposed at
                // once, and this happens before Seed<T> runs.
                db.CreateTable<T>();
                }
                sqliteDb.Seed<T>();
            }
            catch (Exception)
            {
                // Setup failures are swallowed after Debugger.Break, so construction still
                // succeeds, and _db stays null if the async connection itself could not be
                // obtained.
                Debugger.Break();
            }
        }

        /// <summary>
        /// Exposes the raw async table query so callers can add their own filtering before
        /// materializing results.
        /// </summary>
        public AsyncTableQuery<T> AsQueryable()
        {
            return _db.Table<T>();
        }

        public async Task<List<T>> GetAsync()
        {
			return await _db.Table<T>().ToListAsync();
		}

        public async Task<List<T>> GetAsync(Expression<Func<T, bool>> predicate)
        {
            var items = _db.Table<T>();
            // A null predicate returns every row, the same result as the parameterless GetAsync.
            if (predicate != null)
            {
                items = items.Where(predicate);
            }

            return await items.ToListAsync();
        }

        public async Task<T> GetAsync(string id)
        {
            // FindAsync looks up by primary key and yields null when no row matches;
            // DalManager.GetAsync(id) relies on that null to pick among repositories.
            return await _db.FindAsync<T>(id);
        }

        public async Task<int> InsertAsync(T entity)
        {
            try
            {
                return await _db.InsertAsync(entity);
            }
            catch (SQLiteException ex)
            {
                // A constraint failure such as a duplicate primary key turns the insert into a
                // replace of the existing row.
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    // DB Constraint Error // Locked -> Replace
                    return await InsertOrReplaceAsync(entity);
                }
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<int> UpdateAsync(T entity)
        {
            try
            {
                return await _db.UpdateAsync(entity);
            }
            catch (SQLiteException ex)
            {
                // A busy or constraint error on update also switches to insert-or-replace, which
                // inserts the row when it does not exist yet.
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    // DB Constraint Error // Locked -> Replace
                    return await InsertOrReplaceAsync(entity);
                }
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<int> InsertOrReplaceAsync(T entity)
        {
            try
            {
                return await _db.InsertOrReplaceAsync(entity);
            }
            catch (SQLiteException ex)
            {
                // Busy or constraint errors get exactly one retry; a second failure propagates to
                // the caller.
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {  
                    // DB Constraint Error // Locked -> Replace
                    return await _db.InsertOrReplaceAsync(entity);
                }
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<int> DeleteAsync(T entity)
        {
            try
            {
                return await _db.DeleteAsync(entity);
            }
            catch (SQLiteException ex)
            {
                // Only busy gets a second attempt; a constraint failure or a second busy error
                // propagates to the caller.
                if (ex.Result == SQLite3.Result.Busy)
                {
                    // DB Busy -> Retry
                    return await _db.DeleteAsync(entity);
                }
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
