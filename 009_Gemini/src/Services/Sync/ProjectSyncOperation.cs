using System;
using System.Collections.Generic;
using Gemini.Client;
using Gemini.Mappers;
using Gemini.Models;
using Gemini.Repository;
using Gemini.Sync;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Providers;

namespace Gemini.Services.Sync
{
    public class ProjectSyncOperation : IProjectSyncOperation
    {
        private readonly IProjectManager _projectManager;
        private readonly IProjectRepository _projectRepository;
        private readonly IFiberGroupRepository _fiberGroupRepository;
        private readonly ITestSetupRepository _testSetupRepository;
        private readonly IResultRepository _resultRepository;
        private readonly IGalaxyClient _galaxyClient;
        private readonly ILogger _logger;
        private readonly IReferenceRepository _referenceRepository;

        public ProjectSyncOperation(IProjectManager projectManager, IGalaxyClient galaxyClient,
            IProjectRepository projectRepository, IFiberGroupRepository fiberGroupRepository,
            ITestSetupRepository testSetupRepository, IResultRepository resultRepository,
            IReferenceRepository referenceRepository, ILogger logger)
        {
            _projectManager = projectManager;
            _galaxyClient = galaxyClient;
            _projectRepository = projectRepository;
            _fiberGroupRepository = fiberGroupRepository;
            _testSetupRepository = testSetupRepository;
            _resultRepository = resultRepository;
            _referenceRepository = referenceRepository;
            _logger = logger;
        }

        /// <summary>
        /// Async version of Sync.
        /// if (!DatabaseHelper.IsUsingDefaultDatabase()) checks are made to make sure the user has not logged out.
        /// </summary>
        public async Task SyncAsync(bool fullSync)
        {
            // Deletions go out before the remote list is fetched, so projects just archived on the
            // server are already missing from that list.
            RemoveProjectsFromGalaxyDeletedLocallyByUser();
            IList<JsonProjectSummary> allRemoteProjects = await _galaxyClient.GetProjectsAsync();
            IList<Project> localProjects = _projectRepository.List();

            var allRemoteProjectUids = new List<string>(allRemoteProjects.Select(jsonProject => jsonProject.uuid));
            // A local project is kept only if it has never been uploaded (Local) or the server
            // still lists it; any other local project was archived remotely.
            var validLocalProjects = new List<Project>(localProjects.Where(project => project.Local || allRemoteProjectUids.Contains(project.Uid)));

            // Except compares by Project equality, so this gives the local projects dropped by the
            // filter above, and their data is removed.
            var locallyArchivedProjects = new List<Project>(localProjects.Except(validLocalProjects));
            RemoveSelectedProjectsArchivedOnGalaxy(locallyArchivedProjects);

            // Upload runs before download so local edits reach the server before server data is
            // merged over them.
            SyncProjectsUpToGalaxy(validLocalProjects);

            // The default database being in use means the user has logged out, so nothing is
            // downloaded into it.
            if (!DatabaseHelper.IsUsingDefaultDatabase())
            {
                await SyncProjectsDownFromGalaxyAsync(fullSync, allRemoteProjects);
            }
            else
            {
                // GEMAPP-1593 If user already logged out, do not sync down projects.
                _logger.Warning("--->>> GEMAPP-1593:ProjectSyncOperation.SyncAsync was trying to sync down projects after user already logged out.");
            }
        }

        public void Sync(bool fullSync)
        {
            RemoveProjectsFromGalaxyDeletedLocallyByUser();

            IList<JsonProjectSummary> allRemoteProjects = _galaxyClient.GetProjects();
            IList<Project> localProjects = _projectRepository.List();

            List<string> allRemoteProjectUids =
                new List<string>(allRemoteProjects.Select(jsonProject => jsonProject.uuid));
            var validLocalProjects =
                new List<Project>(localProjects.Where(project => project.Local || allRemoteProjectUids.Contains(project.Uid)));

            var locallyArchivedProjects = new List<Project>(localProjects.Except(validLocalProjects));
            RemoveSelectedProjectsArchivedOnGalaxy(locallyArchivedProjects);

            SyncProjectsUpToGalaxy(validLocalProjects);
            // Unlike SyncAsync, this path does not check for logout before downloading.
            SyncProjectsDownFromGalaxy(fullSync, allRemoteProjects);
        }

        internal protected virtual void SyncProjectsUpToGalaxy(IEnumerable<Project> toSyncUp)
        {
            if (toSyncUp == null)
            {
                return;
            }

            foreach (Project project in toSyncUp)
            {
                try
                {
                    SyncProjectToGalaxy(project);
                }
                catch (Exception e)
                {
                    // Rethrowing here stops the upload loop at the first project that fails; later
                    // projects are not tried.
                    throw e;
                }
            }
        }

        internal protected virtual void SyncProjectsDownFromGalaxy(bool fullSync, IEnumerable<JsonProjectSummary> allRemoteProjects)
        {
            if (allRemoteProjects == null)
            {
                return;
            }

            // Test setups are loaded once and shared across every project so each project download
            // does not query them again.
            IList<TestSetup> allTestSetups = _testSetupRepository.ListAll();

            foreach (JsonProjectSummary jsonProject in allRemoteProjects)
            {
                SyncProjectFromGalaxy(jsonProject.uuid, fullSync, allTestSetups);
            }
        }

        internal protected virtual void RemoveSelectedProjectsArchivedOnGalaxy(IEnumerable<Project> toRemove)
        {
            if (toRemove == null)
            {
                return;
            }

            foreach (Project project in toRemove)
            {
                RemoveProjectFromGemini(project);
            }
        }

        internal protected virtual void SyncProjectFromGalaxy(string projectUid, bool fullSync, IList<TestSetup> allTestSetups)
        {
            try
            {
                Project localProject = _projectRepository.Get(projectUid);

                // Zero asks the server for the whole project; it is used for projects not yet
                // stored locally and for a full sync, otherwise only changes since the last
                // download are asked for.
                long lastSyncDownTime = (localProject == null || fullSync) ? 0 : localProject.LastSyncDownTime;

                JsonProject jsonProject = _galaxyClient.GetProject(projectUid, lastSyncDownTime);

                // Collects the fiber group uids whose progress must be recomputed; a HashSet keeps
                // each uid once even when several results share a group.
                ISet<string> fiberGroupsToRecalculateResultsFor = new HashSet<string>();

                // With no test setups the fiber group updates are skipped, but results, references
                // and deletions are still applied.
                if (allTestSetups != null &&
                    jsonProject.ToFiberGroupsToUpdate(allTestSetups) != null)
                {
                    foreach (FiberGroup fiberGroup in jsonProject.ToFiberGroupsToUpdate(allTestSetups))
                    {
                        SaveFiberGroupFromServer(fiberGroup);
                        fiberGroupsToRecalculateResultsFor.Add(fiberGroup.Uid);
                    }
                }

                // A result can mark a fiber group for recalculation even when that group was not
                // part of this download.
                foreach (Result newResult in jsonProject.ToResults())
                {
                    SaveResultFromServer(newResult);
                    fiberGroupsToRecalculateResultsFor.Add(newResult.FiberGroupUid);
                }

                foreach (Reference reference in jsonProject.ToReferences())
                {
                    SaveReferenceFromServer(reference);
                }

                foreach (FiberGroup fiberGroup in jsonProject.ToFiberGroupsToDelete(allTestSetups))
                {
                    RemoveFiberGroupFromGemini(fiberGroup);
                }

                // Listed after saves and deletions, so it reflects the stored state and deleted
                // groups are not recalculated.
                var allFiberGroups = _fiberGroupRepository.List(jsonProject.uuid);

                foreach (FiberGroup fiberGroup in allFiberGroups.Where(fiberGroup => fiberGroupsToRecalculateResultsFor.Contains(fiberGroup.Uid)))
                {
                    RecalculateProgressForFiberGroup(fiberGroup);
                }

                // Runs after recalculation so project progress is built from the updated fiber
                // groups.
                CreateOrUpdateProject(jsonProject, localProject, allFiberGroups);

                _logger.Debug("Synced project {0} - {1} down from galaxy. FullSync?? {2}", jsonProject.name, projectUid, fullSync);
            }
            catch (Exception e)
            {
                _logger.Error("Exception while fetching project {0}: {1}", projectUid, e);
            }
        }

        internal protected virtual void SyncProjectToGalaxy(Project project)
        {
            try
            {
                if (project == null)
                {
                    _logger.Debug("DEBUG Project was NULL. Not syncing project up to galaxy.");
                    return;
                }

                // The time is taken before the change queries, so an edit made while uploading
                // stays newer than LastSyncUpTime and is sent next time.
                long currentTimestamp = Timestamp.CurrentTimestamp();
                long lastSyncUpTime = project.LastSyncUpTime;

                IList<FiberGroup> modifiedFiberGroups = _fiberGroupRepository.FindModifiedAfter(project, lastSyncUpTime);
                IList<Result> modifiedResults = _resultRepository.FindModifiedAfter(project, lastSyncUpTime);
                IList<Reference> modifiedReferences = _referenceRepository.FindModifiedAfter(project, lastSyncUpTime);

                // A project that was never uploaded is always sent, even with no modified
                // children.
                bool shouldSyncUp = project.Local || modifiedFiberGroups.Count > 0 || modifiedResults.Count > 0 || project.LastUpdated > lastSyncUpTime || modifiedReferences.Count > 0;

                if (shouldSyncUp)
                {
                    var jsonProject = new JsonProject(project, modifiedFiberGroups, modifiedResults, new EfiDataLoader(), modifiedReferences);
                    _galaxyClient.PutProject(jsonProject);
                    _logger.Debug("Synced up project {0}", project.Name);

                    // These are only updated after PutProject returns; if it throws, the same
                    // changes are sent again on the next sync.
                    project.LastSyncUpTime = currentTimestamp;
                    project.Local = false;
                    _projectRepository.Put(project);
                }
                else
                {
                    _logger.Debug("Not syncing project {0} up to galaxy - no changes", project.Name);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Project sync failed", e);
                // Unlike download errors, upload errors propagate to the caller.
                throw e;
            }
        }

        internal protected virtual void CreateOrUpdateProject(JsonProject jsonProject, Project project, IList<FiberGroup> fiberGroups)
        {
            if (project == null)
            {
                project = jsonProject.CreateProject();
            }

            project.UpdateProgress(fiberGroups);
            // The next incremental download asks from the project's LastUpdated time, not from the
            // device clock.
            project.LastSyncDownTime = project.LastUpdated;
            jsonProject.UpdateProjectIfChanged(project);

            _projectRepository.Put(project);
        }

        internal protected virtual void SaveFiberGroupFromServer(FiberGroup fiberGroup)
        {
            FiberGroup localFiberGroup = _fiberGroupRepository.Get(fiberGroup.Uid);
            // Skipping unchanged groups avoids rewriting rows that have not changed.
            if (localFiberGroup == null || localFiberGroup.HasDifferentContentTo(fiberGroup))
            {
                _fiberGroupRepository.Save(fiberGroup, false);
            }
        }

        internal protected virtual void SaveResultFromServer(Result result)
        {
            Result localResult = _resultRepository.FindByFiberGroupAndFiber(result.FiberGroupUid, result.Fiber);

            if (localResult == null)
            {
                _resultRepository.Save(result, false);
            }
            else
            {
                // An existing local result is merged with the server data instead of replaced,
                // keeping local data the server copy lacks.
                localResult.Data.Merge(result.Data);
                _resultRepository.Save(localResult, false);
            }
        }

        internal protected virtual void SaveReferenceFromServer(Reference reference)
        {
            Reference localReference = _referenceRepository.FindByFiberGroupAndFiber(reference.FiberGroupUid, reference.Fiber);

            if (localReference == null)
            {
                _referenceRepository.Save(reference, false);
            }
            else
            {
                localReference.Data.Merge(reference.Data);
                _referenceRepository.Save(localReference, false);
            }
        }

        protected internal virtual void RemoveProjectsFromGalaxyDeletedLocallyByUser()
        {
            IList<string> markedForDeletion = _projectRepository.GetProjectsMarkedAsDeleted();

            // ToList forces the Where so each deletion is sent once; only ids the server accepted
            // lose their deletion record, and failed ones are retried next sync.
            var successfullyRemoved = markedForDeletion.Where(id => RemoveProjectFromGalaxy(id)).ToList();

            _projectRepository.RemoveProjectDeletionRecords(successfullyRemoved);
        }

        protected internal virtual bool RemoveProjectFromGalaxy(string id)
        {
            try
            {
                _galaxyClient.ArchiveProject(id);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Failed to send project deletion to miteTo for project '{0}' due to exception{1}", id, e), id);
                return false;
            }
        }

        protected internal virtual void RemoveProjectFromGemini(Project project)
        {
            _projectManager.RemoveProjectData(project);
        }

        protected internal virtual void RemoveFiberGroupFromGemini(FiberGroup fiberGroup)
        {
            _logger.Debug("Deleting fiber group {0}", fiberGroup.Name);
            _fiberGroupRepository.Delete(fiberGroup);
            // Results are deleted with their fiber group so none are left without a group.
            _resultRepository.DeleteAllForFiberGroup(fiberGroup.Uid);
        }

        protected internal virtual void RecalculateProgressForFiberGroup(FiberGroup fiberGroup)
        {
            _projectManager.RecalculateProgressAndSave(fiberGroup, false);
        }

        /// <summary>
        /// Async version of SyncProjectsDownFromGalaxy.
        /// if (!DatabaseHelper.IsUsingDefaultDatabase()) checks are made to make sure the user has not logged out.
        /// </summary>
        protected internal virtual async Task SyncProjectsDownFromGalaxyAsync(bool fullSync, IEnumerable<JsonProjectSummary> allRemoteProjects)
        {
            if (allRemoteProjects == null)
            {
                return;
            }

            IList<TestSetup> allTestSetups = _testSetupRepository.ListAll();

            foreach (JsonProjectSummary jsonProject in allRemoteProjects)
            {
                // Logout is checked before each project, so a logout mid-download stops the
                // remaining projects.
                if (!DatabaseHelper.IsUsingDefaultDatabase())
                {
                    await SyncProjectFromGalaxyAsync(jsonProject.uuid, fullSync, allTestSetups);
                }
                else
                {
                    // GEMAPP-1593 If user already logged out, stop trying to sync down projects.
                    _logger.Warning($"--->>> GEMAPP-1593:ProjectSyncOperation.SyncProjectsDownFromGalaxyAsync was trying to sync down projects after user already logged out. Project={jsonProject.uuid} fullSync={fullSync}");
                    return;
                }
            }
        }

        /// <summary>
        /// Async version of SyncProjectFromGalaxy.
        /// if (!DatabaseHelper.IsUsingDefaultDatabase()) checks are made to make sure the user has not logged out.
        /// </summary>
        protected internal virtual async Task SyncProjectFromGalaxyAsync(string projectUid, bool fullSync, IList<TestSetup> allTestSetups)
        {
            // Checked again here because this method can be called directly and logout may happen
            // between projects.
            if (DatabaseHelper.IsUsingDefaultDatabase())
            {
                // GEMAPP-1593 User already logged out, exit early
                string msg = $"--->>> GEMAPP-1593:ProjectSyncOperation.SyncProjectsDownFromGalaxyAsync was trying to sync down projects after user already logged out. Project={projectUid} fullSync={fullSync}";
                _logger.Error(msg);
                return;
            }
            try
            {
                Project localProject = _projectRepository.Get(projectUid);

                long lastSyncDownTime = (localProject == null || fullSync) ? 0 : localProject.LastSyncDownTime;

                JsonProject jsonProject = await _galaxyClient.GetProjectAsync(projectUid, lastSyncDownTime);

                ISet<string> fiberGroupsToRecalculateResultsFor = new HashSet<string>();

                if (allTestSetups != null &&
                    jsonProject.ToFiberGroupsToUpdate(allTestSetups) != null)
                {
                    foreach (FiberGroup fiberGroup in jsonProject.ToFiberGroupsToUpdate(allTestSetups))
                    {
                        SaveFiberGroupFromServer(fiberGroup);
                        fiberGroupsToRecalculateResultsFor.Add(fiberGroup.Uid);
                    }
                }

                foreach (Result newResult in jsonProject.ToResults())
                {
                    SaveResultFromServer(newResult);
                    fiberGroupsToRecalculateResultsFor.Add(newResult.FiberGroupUid);
                }

                foreach (Reference reference in jsonProject.ToReferences())
                {
                    SaveReferenceFromServer(reference);
                }

                foreach (FiberGroup fiberGroup in jsonProject.ToFiberGroupsToDelete(allTestSetups))
                {
                    RemoveFiberGroupFromGemini(fiberGroup);
                }

                var allFiberGroups = _fiberGroupRepository.List(jsonProject.uuid);

                foreach (FiberGroup fiberGroup in allFiberGroups.Where(fiberGroup => fiberGroupsToRecalculateResultsFor.Contains(fiberGroup.Uid)))
                {
                    RecalculateProgressForFiberGroup(fiberGroup);
                }

                CreateOrUpdateProject(jsonProject, localProject, allFiberGroups);

                _logger.Debug("SyncProjectFromGalaxyAsync() Synced project {0} - {1} down from galaxy. FullSync? {2}", jsonProject.name, projectUid, fullSync);
            }
            catch (Exception e)
            {
                _logger.Error("SyncProjectFromGalaxyAsync() Exception while fetching project {0}: {1}", projectUid, e);
            }
        }
    }
}
