/*
 * Routes data access for each entity type to every repository registered for it, keyed by the
 * type's name, and fans sync work out to repository and sync operation pairs. Reads merge or pick
 * among the results of all matching repositories, and writes repeat on each of them in order.
 * Every public data method catches its own exceptions, logs them and returns null or false instead
 * of throwing. Repositories registered with a sync operation also take part in reads and writes,
 * while Sync and IsSyncPending call the operation's methods by reflection because the pairs are
 * stored untyped. A SyncMessage starts a background partial sync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using LANLADOR.AppShell.DAL.Interfaces.SyncOperations;
using LANLADOR.AppShell.Services.Interfaces;
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.DAL
{
    public class DalManager: IDalManager
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Per entity type, keyed by typeof(T).ToString(), the repositories registered without a
        /// sync operation, stored as object so one dictionary can hold every type.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<object>> _repositories;
        /// <summary>
        /// Per entity type, each repository registered with a sync operation mapped to that
        /// operation; GetRepository also uses these repository keys for ordinary reads and writes.
        /// </summary>
        private readonly ConcurrentDictionary<string, Dictionary<object, object>> _syncOperations;
        private readonly IMessenger _messenger;

        public DalManager(ILogger logger, IMessenger messenger)
        {
            this._logger = logger;
            this._syncOperations = new ConcurrentDictionary<string, Dictionary<object, object>>();
            this._repositories = new ConcurrentDictionary<string, List<object>>();
            this._messenger = messenger;

            // The subscription lasts for this instance's lifetime; each SyncMessage starts a
            // partial sync through HandleSync.
            messenger.Register<SyncMessage>(this, HandleSync);
        }

        /// <summary>
        /// Appends the repository to its type's list; registering the same instance twice adds it
        /// twice, so every read returns its rows twice and every write reaches it twice.
        /// </summary>
        public void Register<T>(IRepository<T> repository) where T : class, new()
        {
            try
            {
                var values = new List<object>();

                if (_repositories.ContainsKey(typeof(T).ToString()))
                {
                    _repositories.TryGetValue(typeof(T).ToString(), out values);
                    // If the key was removed between ContainsKey and TryGetValue, values comes
                    // back null and a fresh list is used instead.
                    values = values ?? new List<object>();
                    values.Add(repository);
                    _repositories[typeof(T).ToString()] = values;
                }
                else
                {
                    values.Add(repository);
                    _repositories.TryAdd(typeof(T).ToString(), values);
                }
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: Repository Registration Error ", ex, GetType());
            }
        }

        /// <summary>
        /// Adds a repository and operation pair for the type; registering the same repository
        /// instance again makes Dictionary.Add throw, which is caught and logged, so the first
        /// pairing stays.
        /// </summary>
        public void Register<T>(IRepository<T> repository, ISyncOperation<T> syncOperation) where T : class, new()
        {
            try
            {
                var values = new Dictionary<object, object>();

                if (_syncOperations.ContainsKey(typeof(T).ToString()))
                {
                    _syncOperations.TryGetValue(typeof(T).ToString(), out values);
                    values = values ?? new Dictionary<object, object>();
                    values.Add(repository, syncOperation);
                    _syncOperations[typeof(T).ToString()] = values;
                }
                else
                {
                    values.Add(repository, syncOperation);
                    _syncOperations.TryAdd(typeof(T).ToString(), values);
                }
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: Repository SyncOperation Registration Error ", ex, GetType());
            }
        }

        /// <summary>
        /// Concatenates every repository's rows for T in the order GetRepository yields them: with
        /// two repositories holding 3 and 2 rows the result has 5 items, even if they describe the
        /// same records. Any failure, including an unregistered type, gives null rather than
        /// partial data.
        /// </summary>
        public async Task<List<T>> GetAsync<T>() where T : class, new()
        {
            try
            {
                var values = new List<T>();

                var repositories = GetRepository<T>();

                foreach (var repository in repositories)
                {          
                    var items = await repository.GetAsync();
                    values.AddRange(items);
                }

                return values;
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: GetAsync Failure", ex, GetType());
                return null;
            }
        }

        public async Task<T> GetAsync<T>(string id) where T : class, new()
        {
            try
            {
                // A null or empty id throws here, and the catch below turns it into a logged null
                // result.
                if (string.IsNullOrEmpty(id))
                {
                    throw new Exception($"Value cannot be null.");
                }

                // The last repository that finds the row wins; with none registered a fresh new T is
                // returned, and null when no repository finds it.
                var value = new T();
                var found = false;

                var repositories = GetRepository<T>();

                foreach (var repository in repositories)
                {                    
                    var item = await repository.GetAsync(id);
                    // A non-null item always replaces the current value, while a null one does so
                    // only before anything has been found: results x, null, y give y, and results
                    // x, null give x.
                    if (item != null || !found)
                    {
                        value = item;
                        found = item != null;
                    }
                }

                return value;
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: GetAsync Failure", ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// Runs the same predicate against each repository and concatenates the matches; with
        /// BaseRepository a null predicate returns all rows.
        /// </summary>
        public async Task<List<T>> GetAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new()
        {
            try
            {
                var values = new List<T>();

                var repositories = GetRepository<T>();

                foreach (var repository in repositories)
                {            
                    var items = await repository.GetAsync(predicate);
                    values.AddRange(items);
                }

                return values;
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: GetAsync Failure", ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// Writes the entity to every repository in turn; the first failure stops the loop and
        /// returns false, and repositories already written keep the row.
        /// </summary>
        public async Task<bool> InsertAsync<T>(T entity) where T : class, new()
        {
            try
            {
                var repositories = GetRepository<T>();

                foreach (var repository in repositories)
                {                 
                    await repository.InsertAsync(entity);
                }

                return true;
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: InsertAsync Failure", ex);
                return false;
            }
        }


        /// <summary>
        /// The repository loop is outside and the entity loop inside: with repositories A and B and
        /// entities 1 and 2 the order is A1, A2, B1, B2, and a failure leaves the earlier writes in
        /// place.
        /// </summary>
        public async Task<bool> InsertAsync<T>(List<T> entities) where T : class, new()
        {
            try
            {
                var repositories = GetRepository<T>();

                foreach (var repository in repositories)
                {
                    foreach (var entity in entities)
                    {
                        await repository.InsertAsync(entity);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: InsertAsync Failure", ex);
                return false;
            }
        }

        /// <summary>
        /// Like InsertAsync, each repository is visited in turn and the first exception stops the
        /// loop, leaving earlier updates applied.
        /// </summary>
        public async Task<bool> UpdateAsync<T>(T entity) where T : class, new()
        {
            try
            {
                var repositories = GetRepository<T>();

                foreach (var repository in repositories)
                {                
                    await repository.UpdateAsync(entity);
                }

                return true;
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: InsertAsync Failure", ex);
                return false;
            }
        }

        public async Task<bool> UpdateAsync<T>(List<T> entities) where T : class, new()
        {
            try
            {
                var repositories = GetRepository<T>();

                foreach (var repository in repositories)
                {
                    foreach (var entity in entities)
                    {
                        await repository.UpdateAsync(entity);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: UpdateAsync Failure", ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes from each repository in turn; a failure partway through leaves earlier deletions
        /// done and returns false.
        /// </summary>
        public async Task<bool> DeleteAsync<T>(T entity) where T : class, new()
        {
            try
            {
                var repositories = GetRepository<T>();

                foreach (var repository in repositories)
                {                 
                    await repository.DeleteAsync(entity);
                }

                return true;
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: DeleteAsync Failure", ex);
                return false;
            }
        }

        public async Task<bool> DeleteAsync<T>(List<T> entities) where T : class, new()
        {
            try
            {
                var repositories = GetRepository<T>();

                foreach (var repository in repositories)
                {
                    foreach (var entity in entities)
                    {
                        await repository.DeleteAsync(entity);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: DeleteAsync Failure", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the sync operation of every registered pair one after another, awaiting each before
        /// the next. The false status message in finally is sent even when the loop fails.
        /// </summary>
        public async Task Sync(SyncType syncType = SyncType.Partial)
        {
            try
            {
                // Notify the world DAL is syncing 
                this._messenger.Send(new SyncStatusChangedMessage(true));

                // Types are visited in the ConcurrentDictionary's enumeration order, which sets no
                // fixed order between entity types.
                foreach (var pairs in _syncOperations)
                {
                    var repositoriesAndSyncOperations = pairs.Value;

                    foreach (var repositoryAndOpertaion in repositoriesAndSyncOperations)
                    {
                        var repository = repositoryAndOpertaion.Key;
                        var operation = repositoryAndOpertaion.Value;

                        var typeOfRepository = repository.GetType();
                        var typeOfSyncOperation = operation.GetType();

                        // The generic T is lost in storage, so Sync is looked up by name on the
                        // operation's runtime type, with the repository's runtime type and
                        // SyncType as parameter types; if nothing matches, the result is null and
                        // the Invoke below throws into the inner catch.
                        var method = typeOfSyncOperation.GetRuntimeMethod("Sync",
                            new[] { typeOfRepository, typeof(SyncType) });

                        // The inner catch keeps one failing pair from stopping the rest; that
                        // pair's failure is only logged.
                        try
                        {
                            //Instance Invoke, first param is the instance
                            var task = (Task)method.Invoke(operation, new[] { repository, syncType });
                            await task;
                        }
                        catch (System.Exception ex)
                        {
                            this._logger.Exception(
                                $"DalManager: Sync Failure typeOfRepository: {typeOfRepository.FullName}, typeOfSyncOperation :{typeOfSyncOperation.FullName}",
                                ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: Sync Failure", ex);
            }
            finally
            {
                // Unnotify the world DAL is done syncing
                this._messenger.Send(new SyncStatusChangedMessage(false));
            }
        }

        /// <summary>
        /// Drops both the plain and the sync registrations for T. Afterwards every data call for T
        /// fails because GetRepository throws, and Sync no longer visits those pairs; the messenger
        /// subscription stays.
        /// </summary>
        public void Unregister<T>()
        {
            var key = typeof(T).ToString();

            _repositories.TryRemove(key, out var values);
            _syncOperations.TryRemove(key, out var operations);
        }

        /// <summary>
        /// Starts the sync on the thread pool without awaiting it, so the messenger's Send returns
        /// before syncing finishes; the default SyncType.Partial is always used.
        /// </summary>
        private void HandleSync(SyncMessage syncMessage)
        {
            Task.Run(async () =>
            {
                // Only Partial Sync for Sync Event
                await Sync();
            });
        }

        /// <summary>
        /// Merges the plain repositories and the repository keys of sync pairs for T into one
        /// sequence, plain ones first. It throws when neither map has T, and each public caller
        /// catches that.
        /// </summary>
        private IEnumerable<IRepository<T>> GetRepository<T>() where T : class, new()
        {
            var values = new List<object>();

            var hasRepositoryKey = _repositories.TryGetValue(typeof(T).ToString(), out var repositoryValues);
            var hasSyncOperationKey = _syncOperations.TryGetValue(typeof(T).ToString(), out var syncOperationValues);

            if (!hasRepositoryKey && !hasSyncOperationKey)
            {
                throw new Exception($"Repository of type {typeof(T)} is not registered.");
            }

            if (repositoryValues != null || syncOperationValues != null)
            {
                if (repositoryValues != null)
                {
                    values.AddRange(repositoryValues);
                }

                if (syncOperationValues != null)
                {
                    values.AddRange(syncOperationValues.Select(e => e.Key));
                }

                // Cast is deferred, so a stored object that is not IRepository<T> fails only when
                // the caller enumerates it, inside that caller's try.
                var repositories = values.Cast<IRepository<T>>();
                return repositories;
            }

            // This should never happen
            return new List<IRepository<T>>();
        }

        /// <summary>
        /// Returns true as soon as any operation's IsSyncPending reports true and skips the rest.
        /// Pairs whose lookup or call fails are logged and count as not pending, so false means no
        /// pair reported pending.
        /// </summary>
        public async Task<bool> IsSyncPending()
        {
            try
            {
                foreach (var pairs in _syncOperations)
                {
                    var repositoriesAndSyncOperations = pairs.Value;

                    foreach (var repositoryAndOpertaion in repositoriesAndSyncOperations)
                    {
                        var repository = repositoryAndOpertaion.Key;
                        var operation = repositoryAndOpertaion.Value;

                        var typeOfRepository = repository.GetType();
                        var typeOfSyncOperation = operation.GetType();

                        // Looked up by reflection in the same way as Sync, with the repository's
                        // runtime type as the only parameter type.
                        var method = typeOfSyncOperation.GetRuntimeMethod("IsSyncPending",
                            new[] { typeOfRepository });

                        try
                        {
                            //Instance Invoke, first param is the instance
                            var task = (Task<bool>)method.Invoke(operation, new[] { repository });
                            await task;

                            if (task.Result)
                            {
                                return true;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            this._logger.Exception(
                                $"DalManager: IsSyncPending Failure typeOfRepository: {typeOfRepository.FullName}, typeOfSyncOperation :{typeOfSyncOperation.FullName}",
                                ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.Exception("DalManager: Sync Failure", ex);
            }
            
            return false;
        }
    }
}
