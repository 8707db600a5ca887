using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using LANLADOR.AppShell.DAL.Interfaces.SyncOperations;
using LANLADOR.AppShell.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LANLADOR.AppShell.Services;

namespace LANLADOR.AppShell.DAL.Interfaces
{
    /// <summary>
    /// ISyncOperation.Sync also receives a SyncType, so each registered operation decides what Full
    /// and Partial mean for its own table.
    /// </summary>
    public enum SyncType
    {
        /// <summary>
        /// Full has value 0, so default(SyncType) is Full even though IDalManager.Sync defaults to
        /// Partial.
        /// </summary>
        Full,
        Partial
    }

    /// <summary>
    /// Every entity type must be a reference type with a parameterless constructor, the same
    /// constraint as IRepository and ISyncOperation, so a registration always pairs matching types.
    /// Single-row and list operations report success as a bool, while IRepository reports an int
    /// per call. Unregister&lt;T&gt; carries no constraint, so it compiles for types that could
    /// never have been registered.
    /// </summary>
    public interface IDalManager
    {
        /// <summary>
        /// Register a <see cref="IRepository"/> which provides a manner to interact locally with a data source such as a local storage or a web service
        /// </summary>
        /// <typeparam name="T">The type of entity for the repository</typeparam>
        /// <param name="repository">The repository instance implementation</param>
        void Register<T>(IRepository<T> repository) where T : class, new();

        /// <summary>
        /// Register a <see cref="IRepository"/> which provides a manner to interact locally with a data source such
        /// as a local storage or a web service as well as a <see cref="ISyncOperation"/> which provides a way to sync the local data
        /// with a remote server at synchronization time
        /// </summary>
        /// <typeparam name="T">The type of entity for the repository</typeparam>
        /// <param name="repository">The repository instance implementation</param>
        /// <param name="syncOperation">The sync operation instance impelmentation</param>
        void Register<T>(IRepository<T> repository, ISyncOperation<T> syncOperation) where T : class, new();

        /// <summary>
        /// Get all rows of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The table type</typeparam>
        /// <returns>A list of type <typeparamref name="T"/></returns>
        Task<List<T>> GetAsync<T>() where T : class, new();

        /// <summary>
        /// Get a specific row of type <typeparamref name="T"/> that has the specified <paramref name="id"/>
        /// </summary>
        /// <typeparam name="T">The table type</typeparam>
        /// <returns>A single item of type <typeparamref name="T"/></returns>
        Task<T> GetAsync<T>(string id) where T : class, new();

        /// <summary>
        /// Returns all rows of type <typeparamref name="T"/> that matches a given expression/predicate
        /// </summary>
        /// <typeparam name="T">The table type</typeparam>
        /// <param name="predicate">The expression/predicate used for filtering an operation</param>
        /// <returns>A list of items of type <typeparamref name="T"/></returns>
        Task<List<T>> GetAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new();

        /// <summary>
        /// Inserts an item of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The table type</typeparam>
        /// <param name="entity">The item to be inserted</param>
        /// <returns>A boolean indicating success or failure</returns>
        Task<bool> InsertAsync<T>(T entity) where T : class, new();

        /// <summary>
        /// Inserts a list of items of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The table type</typeparam>
        /// <param name="entities">The list of items to be inserted</param>
        /// <returns>A boolean indicating success or failure</returns>
        Task<bool> InsertAsync<T>(List<T> entities) where T : class, new();

        /// <summary>
        /// Updates an item of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The table type</typeparam>
        /// <param name="entity">The item to be updated</param>
        /// <returns>A boolean indicating success or failure</returns>
        Task<bool> UpdateAsync<T>(T entity) where T : class, new();

        /// <summary>
        /// Updates a list of items of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The table type</typeparam>
        /// <param name="entities">The list of items to be updated</param>
        /// <returns>A boolean indicating success or failure</returns>
        Task<bool> UpdateAsync<T>(List<T> entities) where T : class, new();

        /// <summary>
        /// Deletes an item of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The table type</typeparam>
        /// <param name="entity">The item to be deleted</param>
        /// <returns>A boolean indicating success or failure</returns>
        Task<bool> DeleteAsync<T>(T entity) where T : class, new();

        /// <summary>
        /// Deletes a list of items of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The table type</typeparam>
        /// <param name="entities">The list of items to be deleted</param>
        /// <returns>A boolean indicating success or failure</returns>
        Task<bool> DeleteAsync<T>(List<T> entities) where T : class, new();

        /// <summary>
        /// Synchronizes the local data source with a remote server, performing a full or partial sync depending
        /// on the requested <see cref="SyncType"/>. 
        /// </summary>
        /// <param name="syncType">The type of sync to perform</param>
        /// <returns>A task containing the async operation</returns>
        Task Sync(SyncType syncType = SyncType.Partial);

        /// <summary>
        /// Unregister a <see cref="IRepository"/> and a <see cref="ISyncOperation"/> if registered for table type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">Table type</typeparam>
        void Unregister<T>();

        /// <summary>
        /// Check all registered <see cref="ISyncOperation"/> if there is item(s) needed to be synced
        /// </summary>
        /// <returns>True, if one of <see cref="ISyncOperation"/> has item(s) pending to be synced</returns>
        Task<bool> IsSyncPending();
    }
}
