/*
 * Reads and writes fiber group rows through the base repository, which is built on SqliteDb, and
 * keeps each group's FiberGroupTestSetup link rows and its owning project in step. Reads load base
 * rows and pass each through SetProperties, which attaches the project, the stored test-setup ids
 * and a per-test-type list of selectable test setups for the selected organization. InsertAsync,
 * the single-argument UpdateAsync and DeleteAsync also write or remove link rows and then stamp
 * the project's LastUpdated through ProjectUpdated, which throws when the project does not exist.
 * Failures are rethrown as LANLADORRepositoryException with a context string such as the id or the
 * entity serialized to JSON.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Exceptions;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using Newtonsoft.Json;

#endregion

namespace LANLADOR.AppShell.DAL.Repositories
{
    /// <summary>
    ///     Data Repository - FiberGroup methods
    /// </summary>
    public class FiberGroupRepository : BaseRepository<FiberGroup>, IFiberGroupRepository
    {
        /// <summary>
        /// Link rows between fiber groups and test setups; they are written, rebuilt and deleted
        /// alongside each fiber group.
        /// </summary>
        private readonly IFiberGroupTestSetupRepository _fiberGroupTestSetupRepository;
        /// <summary>
        /// Used both to load a fiber group's project on read and to stamp that project's
        /// LastUpdated after writes.
        /// </summary>
        private readonly IProjectRepository _projectRepository;
        /// <summary>
        /// Test setups and test types are looked up to fill each link row's type and text on save
        /// and to build the per-type choice lists on read.
        /// </summary>
        private readonly ITestSetupRepository _testSetupRepository;
        private readonly ITestTypeRepository _testTypeRepository;

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="sqliteDb"></param>
        /// <param name="fiberGroupTestSetupRepository"></param>
        /// <param name="projectRepository"> </param>
        /// <param name="testSetupRepository"> </param>
        /// <param name="testTypeRepository"> </param>
        public FiberGroupRepository(SqliteDb sqliteDb, IFiberGroupTestSetupRepository fiberGroupTestSetupRepository, IProjectRepository projectRepository, ITestSetupRepository testSetupRepository,
            ITestTypeRepository testTypeRepository)
            : base(sqliteDb)
        {
            _fiberGroupTestSetupRepository = fiberGroupTestSetupRepository;
            _projectRepository = projectRepository;
            _testSetupRepository = testSetupRepository;
            _testTypeRepository = testTypeRepository;
        }


        /// <summary>
        ///     Get all items.
        /// </summary>
        /// <returns></returns>
        public async Task<List<FiberGroup>> GetAsync()
        {
            try
            {
                var fiberGroupList = new List<FiberGroup>();

                // Each loaded row is then filled one at a time with awaited lookups, so the number
                // of repository calls grows with the number of fiber groups times the number of
                // test types.
                var fiberGroups = await base.GetAsync();

                // Set the item properties
                foreach (var fiberGroup in fiberGroups)
                {
                    var fiberGroupItem = await SetProperties(fiberGroup);
                    fiberGroupList.Add(fiberGroupItem);
                }

                return fiberGroupList;
            }
            catch (Exception ex)
            {
                // Stops in an attached debugger, then wraps the error with the context "none"
                // because this overload takes no arguments.
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, "none", ex);
            }
        }

        /// <summary>
        ///     Get specified item.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<FiberGroup> GetAsync(string id)
        {
            try
            {
                var fiberGroup = await base.GetAsync(id);
                // A missing id yields null rather than an exception; SetProperties runs only on a
                // row that was found.
                if (fiberGroup != null)
                {
                    // Set the item properties
                    fiberGroup = await SetProperties(fiberGroup);

                    return fiberGroup;
                }

                return null;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                // The id goes into the context string so the failing lookup can be identified from
                // the exception.
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, $"id:{id}", ex);
            }
        }

        /// <summary>
        ///     Get list of items.
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public async Task<List<FiberGroup>> GetAsync(Expression<Func<FiberGroup, bool>> predicate)
        {
            try
            {
                var fiberGroupList = new List<FiberGroup>();

                // The predicate filters the base query; matched rows then go through SetProperties
                // exactly like the unfiltered overload.
                var fiberGroups = await base.GetAsync(predicate);

                // Set the item properties
                foreach (var fiberGroup in fiberGroups)
                {
                    var fiberGroupItem = await SetProperties(fiberGroup);
                    fiberGroupList.Add(fiberGroupItem);
                }

                return fiberGroupList;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, "predicate", ex);
            }
        }

        /// <summary>
        ///     Insert.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<int> InsertAsync(FiberGroup entity)
        {
            try
            {
                // The fiber group row is written before its link rows, whose FiberGroupId is taken
                // from entity.Id.
                var result = await base.InsertAsync(entity);

                // Insert FiberGroupTestsetup
                foreach (var fiberGroupTestSetup in entity.FiberGroupTestSetups)
                {
                    // Every incoming link row gets a fresh Guid id and is pointed at this fiber
                    // group, whatever id or owner it carried, so entries built by SetProperties,
                    // which set no Id, can be stored as they are.
                    fiberGroupTestSetup.Id = Guid.NewGuid().ToString();
                    fiberGroupTestSetup.FiberGroupId = entity.Id;
                    await _fiberGroupTestSetupRepository.InsertAsync(fiberGroupTestSetup);
                }

                // The project stamp runs after all rows are written; if entity.ProjectUid names no
                // project it throws while the fiber group and its links are already stored.
                await ProjectUpdated(entity.ProjectUid);

                return result;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                // The whole entity, link objects included, is serialized to JSON for the error
                // context.
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, $"entity:{JsonConvert.SerializeObject(entity)}", ex);
            }
        }

        /// <summary>
        ///     Insert or update.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task InsertOrUpdateAsync(FiberGroup entity)
        {
            try
            {
                // Insert if item does not exist
                var dbEntity = await base.GetAsync(entity.Id);
                // Existence is decided by looking up the stored row for entity.Id; the insert
                // branch writes the incoming entity as given.
                if (dbEntity == null)
                {
                    await base.InsertAsync(entity);
                }
                else
                {
                    // Update the item
                    dbEntity.ConnectionCount = entity.ConnectionCount;
                    dbEntity.Deleted = entity.Deleted;
                    dbEntity.End1Connector = entity.End1Connector;
                    dbEntity.End1Name = entity.End1Name;
                    dbEntity.End2Connector = entity.End2Connector;
                    dbEntity.End2Name = entity.End2Name;
                    dbEntity.FiberCount = entity.FiberCount;
                    dbEntity.FiberTypeId = entity.FiberTypeId;
                    dbEntity.LastSyncDownTime = entity.LastSyncDownTime;
                    dbEntity.LastSyncUpTime = entity.LastSyncUpTime;
                    dbEntity.LastUpdated = entity.LastUpdated;
                    dbEntity.Local = entity.Local;
                    dbEntity.Name = entity.Name;
                    dbEntity.PolarityTypeId = entity.PolarityTypeId;
                    dbEntity.ProjectUid = entity.ProjectUid;
                    dbEntity.SpliceCount = entity.SpliceCount;
                    dbEntity.StartFiber = entity.StartFiber;
                    // Only the columns copied above change, because the stored row, not the
                    // incoming entity, is written back; any other column keeps its stored value.
                    await base.UpdateAsync(dbEntity);
                }

                // Link rows are rebuilt in both branches; unlike InsertAsync and the
                // single-argument UpdateAsync, no project stamp follows.
                await InsertOrUpdateFiberGroupTestSetupAsync(entity);
            }
            catch (Exception ex)
            {
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, $"entity:{JsonConvert.SerializeObject(entity)}", ex);
            }
        }

        /// <summary>
        ///     Insert or update FiberGroupTestSetup objects using the entity.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private async Task InsertOrUpdateFiberGroupTestSetupAsync(FiberGroup entity)
        {
            try
            {
                // Remove all items from FiberGroupTestSetup associated with this fiberGroup item from the local database
                var fiberGroupTestSetups = await _fiberGroupTestSetupRepository.GetAsync(e => e.FiberGroupId == entity.Id);
                // Every stored link row for this fiber group is deleted first, so a test setup
                // left out of the new selection loses its row and the insert loop below starts
                // from an empty set.
                foreach (var fiberGroupTestSetup in fiberGroupTestSetups)
                {
                    await _fiberGroupTestSetupRepository.DeleteAsync(fiberGroupTestSetup);
                }

                // Add FiberGroupTestsetup for selected tests.
                var fiberGroupTestSetupIds = new List<string>();
                if (entity.FiberGroupTestSetupIds != null)
                {
                    // Ids come from two sources, the flat id list and the link objects; null,
                    // empty and "0" entries are dropped from both.
                    fiberGroupTestSetupIds.AddRange(entity.FiberGroupTestSetupIds.Where(o => !string.IsNullOrEmpty(o) && o != "0"));
                }
                if (entity.FiberGroupTestSetups != null)
                {
                    fiberGroupTestSetupIds.AddRange(entity.FiberGroupTestSetups.Where(o => !string.IsNullOrEmpty(o.TestSetupId) && o.TestSetupId != "0").Select(e => e.TestSetupId));
                }
                // With no usable ids the fiber group ends up with no link rows at all, since the
                // deletion above has already run.
                if (fiberGroupTestSetupIds.Any())
                {
                    var storedTestSetupIds = new List<string>();
                    // Distinct drops ids given by both sources. Each remaining id is resolved to
                    // its test setup and that setup's test type, whose Text becomes the row's
                    // TestSetupText; an id with no stored setup gets a null TestTypeId and empty
                    // text.
                    foreach (var testSetupId in fiberGroupTestSetupIds.Distinct())
                    {
                        var testSetup = await _testSetupRepository.GetAsync(testSetupId);
                        var testTypeId = testSetup?.TestTypeId;
                        var testSetupText = "";
                        if (!string.IsNullOrEmpty(testTypeId))
                        {
                            var testType = await _testTypeRepository.GetAsync(testTypeId);
                            testSetupText = testType?.Text;
                        }
                        var testSetupIdForFiberGroup = testSetupId;
                        // When a link object has the same test type, its TestSetupId replaces the
                        // looked-up id, so the link objects win over the flat list for that type.
                        // Example: flat list [A], link object for type T with B, A and B both of
                        // type T; A maps to B and is stored, then B maps to B and is skipped,
                        // leaving one row for B.
                        if (entity.FiberGroupTestSetups != null && testTypeId != null)
                        {
                            var fiberGroupTestSetup = entity.FiberGroupTestSetups.FirstOrDefault(e => e.TestTypeId == testTypeId);
                            if (fiberGroupTestSetup != null)
                            {
                                testSetupIdForFiberGroup = fiberGroupTestSetup.TestSetupId;
                            }
                        }
                        // An id already stored (for example an old id overridden by the new
                        // selection for its test type) is not stored twice.
                        if (storedTestSetupIds.Contains(testSetupIdForFiberGroup))
                            continue;
                        storedTestSetupIds.Add(testSetupIdForFiberGroup);

                        // Recreate all the selected fiberGroupTestSetups items.
                        var item = new FiberGroupTestSetup
                        {
                            Id = Guid.NewGuid().ToString(),
                            FiberGroupId = entity.Id,
                            TestSetupId = testSetupIdForFiberGroup,
                            TestTypeId = testTypeId,
                            TestSetupText = testSetupText
                        };

                        // Each row gets a fresh Guid; its TestTypeId is that of the looked-up id,
                        // which matches any replacing link object because that object was picked
                        // by the same type.
                        await _fiberGroupTestSetupRepository.InsertAsync(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, $"entity:{JsonConvert.SerializeObject(entity)}", ex);
            }
        }

        /// <summary>
        ///     Update.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="includeFiberGroupTestsetup"></param>
        /// <returns></returns>
        public async Task<int> UpdateAsync(FiberGroup entity, bool includeFiberGroupTestsetup)
        {
            // True runs the full update below, rebuilding link rows and stamping the project;
            // false writes only the fiber group row through the base class, leaving link rows and
            // the project's LastUpdated untouched.
            return includeFiberGroupTestsetup ? await UpdateAsync(entity) : await base.UpdateAsync(entity);
        }

        /// <summary>
        ///     Update.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<int> UpdateAsync(FiberGroup entity)
        {
            try
            {
                // Link rows are replaced before the fiber group row is written and the project is
                // stamped last, so a missing project throws after both writes.
                await InsertOrUpdateFiberGroupTestSetupAsync(entity);

                var result = await base.UpdateAsync(entity);

                await ProjectUpdated(entity.ProjectUid);

                return result;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, $"entity:{JsonConvert.SerializeObject(entity)}", ex);
            }
        }

        /// <summary>
        ///     Delete.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<int> DeleteAsync(FiberGroup entity)
        {
            try
            {
                // Delete fiberGroupTestSetup records associated with this FIberGroup item.
                foreach (var fiberGroupTestSetup in await _fiberGroupTestSetupRepository.GetAsync(e => e.FiberGroupId == entity.Id))
                {
                    await _fiberGroupTestSetupRepository.DeleteAsync(fiberGroupTestSetup);
                }

                // Link rows are removed before the fiber group row so that none is left pointing
                // at a deleted group.
                var result = await base.DeleteAsync(entity);

                await ProjectUpdated(entity.ProjectUid);

                return result;
            }
            catch (LANLADORRepositoryException)
            {
                // Already wrapped errors, such as the missing-project error from ProjectUpdated,
                // pass through unchanged instead of being wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, $"entity:{JsonConvert.SerializeObject(entity)}", ex);
            }
        }

        /// <summary>
        ///     Update the Project LastUpdated time to mark as updated.
        /// </summary>
        /// <param name="projectUid"></param>
        /// <returns></returns>
        private async Task ProjectUpdated(string projectUid)
        {
            try
            {
                // Update the project.
                var project = await _projectRepository.GetAsync(projectUid);
                if (project == null)
                {
                    // The inner exception is null because no call failed; the catch below rethrows
                    // this exception as it is.
                    throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, $"projectUid:{projectUid} Project not found.", null);
                }

                // Any fiber group write that reaches this method changes its project's
                // LastUpdated, even when no project field changed.
                project.LastUpdated = Timestamp.CurrentTimestamp();
                await _projectRepository.UpdateAsync(project);
            }
            catch (LANLADORRepositoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, $"projectUid:{projectUid}", ex);
            }
        }

        /// <summary>
        ///     Helper method to set the item properties.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private async Task<FiberGroup> SetProperties(FiberGroup item)
        {
            try
            {
                // Project
                item.Project = await _projectRepository.GetAsync(item.ProjectUid);

                // FiberGroupTestSetups
                item.FiberGroupTestSetups = await _fiberGroupTestSetupRepository.GetAsync(e => e.FiberGroupId == item.Id);

                // Set FiberGroup FiberGroupTestSetupIds
                item.FiberGroupTestSetupIds = item.FiberGroupTestSetups?.Select(e => e.TestSetupId).ToList();

                // Set the FiberGroupTestSetups list objects
                var fiberGroupTestSetupsList = new List<FiberGroupTestSetup>();

                // By now FiberGroupTestSetupIds holds the stored TestSetupIds;
                // FiberGroupTestSetups is about to be replaced by a list built per test type.
                var testTypes = await _testTypeRepository.GetAsync();
                foreach (var testtype in testTypes)
                {
                    if (item.FiberGroupTestSetups != null || !item.FiberGroupTestSetups.Any(e => e.TestTypeId == testtype.Id))
                    {
                        // Each entry describes one test type: the type itself, its text and,
                        // below, its selectable setups; it has no Id, so InsertAsync assigns one
                        // if this list is saved.
                        var fiberGroupTestSetup = new FiberGroupTestSetup
                        {
                            TestType = testtype,
                            TestSetupText = testtype.Text,
                            TestTypeId = testtype.Id
                        };

                        // Choices are the setups of this type that are neither archived nor
                        // deleted and belong to ApplicationConstants.SelectedOrganizationId, so
                        // the result depends on that global value at read time.
                        var testSetups = await _testSetupRepository.GetAsync(e => e.TestTypeId == testtype.Id && !e.Archived && !e.Deleted && ApplicationConstants.SelectedOrganizationId == e.OrganizationId);
                        fiberGroupTestSetup.TestSetups = testSetups;

                        // Select the correct test setup
                        var selectedTestSetup = item.FiberGroupTestSetups.FirstOrDefault(e => e.TestTypeId == testtype.Id)?.TestSetup;
                        // The stored selection is kept only if it is among the choices; a selected
                        // setup that is archived, deleted or of another organization leaves
                        // TestSetupId and TestSetup null.
                        if (selectedTestSetup != null)
                        {
                            fiberGroupTestSetup.TestSetupId = testSetups.FirstOrDefault(e => e.Id == selectedTestSetup.Id)?.Id;
                            fiberGroupTestSetup.TestSetup = testSetups.FirstOrDefault(e => e.Id == selectedTestSetup.Id);
                        }
                        fiberGroupTestSetup.FiberGroupId = item.Id;
                        fiberGroupTestSetupsList.Add(fiberGroupTestSetup);
                    }
                }
                // From here FiberGroupTestSetups holds the per-type entries rather than the stored
                // link rows, while FiberGroupTestSetupIds still lists the stored ids.
                item.FiberGroupTestSetups = fiberGroupTestSetupsList;

                return item;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, $"item:{JsonConvert.SerializeObject(item)}", ex);
            }
        }

        /// <summary>
        ///     Get a list of fiberGroup names items.
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public async Task<List<FiberGroup>> GetFiberGroupNameList(Expression<Func<FiberGroup, bool>> predicate)
        {
            try
            {
                // Returns base rows without SetProperties, so Project, FiberGroupTestSetupIds and
                // the per-type lists are not loaded and no per-item lookups run.
                var fiberGroupList = await base.GetAsync(predicate);

                return fiberGroupList;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupRepository).FullName, "predicate", ex);
            }
        }
    }
}
