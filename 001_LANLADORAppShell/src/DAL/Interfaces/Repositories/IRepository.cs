/*
 * Generic async CRUD contract over sqlite-net: read all rows, one row by string id, or rows
 * matching a predicate, an AsyncTableQuery for custom queries, and insert, update and delete calls
 * that each return an int.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace LANLADOR.AppShell.DAL.Interfaces.Repositories
{
    public interface IRepository<T> where T : class, new()
    {
        Task<List<T>> GetAsync();

        Task<T> GetAsync(string id);

        Task<List<T>> GetAsync(Expression<Func<T, bool>> predicate);

        AsyncTableQuery<T> AsQueryable();

        Task<int> InsertAsync(T entity);

        Task<int> UpdateAsync(T entity);

        Task<int> DeleteAsync(T entity);
    }
}
