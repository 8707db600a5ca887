/*
 * Manages project lifecycle and progress on top of the repositories. It creates local projects and
 * deletes a project's fiber groups, results and references by project uid; for non-local projects
 * it first marks the project as deleted. Progress flows upward: each result's pass and complete
 * flags are recomputed from the test setups and limits, then the fiber group's counts, then the
 * project's progress, but the project is updated only when the group's counts change. Fiber group
 * navigation is passed straight to the repository.
 */
using System.Collections.Generic;
using System.Linq;
using Gemini.Models;
using Gemini.Providers;
using Gemini.Repository;

namespace Gemini.Services
{
    public class ProjectManager : IProjectManager
    {
        private readonly IProjectRepository _projectRepository;
        private readonly IFiberGroupRepository _fiberGroupRepository;
        private readonly ILimitRepository _limitRepository;
        private readonly IResultRepository _resultRepository;
        private readonly IReferenceRepository _referenceRepository;
        private readonly ILogger _logger;

        public ProjectManager(IProjectRepository projectRepository, IFiberGroupRepository fiberGroupRepository, ILimitRepository limitRepository, IResultRepository resultRepository, IReferenceRepository referenceRepository, ILogger logger)
        {
            _logger = logger;
            _projectRepository = projectRepository;
            _fiberGroupRepository = fiberGroupRepository;
            _limitRepository = limitRepository;
            _resultRepository = resultRepository;
            _referenceRepository = referenceRepository;
        }

        public Project CreateAndSaveProject(string name)
        {
            // New projects are marked Local, get a client-side uid and are timestamped; the caller
            // gets back whatever Put returns.
            var project = new Project
            {
                Name = name,
                Local = true,
                Uid = ClientUidFactory.Uid(),
                LastUpdated = Timestamp.CurrentTimestamp()
            };
            return _projectRepository.Put(project);
        }

        public Project UpdateProject(Project project)
        {
            // Returns null when no stored project has this uid. Otherwise it stamps LastUpdated on
            // the passed-in project and saves that object.
            var dbProject = _projectRepository.Get(project.Uid);

            if (dbProject == null)
            {
                return null;
            }

            dbProject.Name = project.Name;
            project.LastUpdated = Timestamp.CurrentTimestamp();
            return _projectRepository.Put(project);
        }

        /// <summary>
        /// Removes the project and then its child rows by uid without marking anything deleted.
        /// DeleteProject adds that step for non-local projects.
        /// </summary>
        public void RemoveProjectData(Project project)
        {
            _logger.Debug("Deleting project {0}", project.Name);

            _projectRepository.Delete(project);

            _fiberGroupRepository.DeleteAllForProject(project.Uid);
            _resultRepository.DeleteAllForProject(project.Uid);
            _referenceRepository.DeleteAllForProject(project.Uid);
        }
        
        public void DeleteProject(Project project)
        {
            // For a non-local project, the deletion mark is written before its rows are removed.
            if (!project.Local)
            {
                _projectRepository.MarkProjectAsDeleted(project);
            }
            RemoveProjectData(project);
        }

        public FiberGroup NextFiberGroup(FiberGroup fiberGroup)
        {
            return _fiberGroupRepository.NextFiberGroup(fiberGroup);
        }

        public FiberGroup PreviousFiberGroup(FiberGroup fiberGroup)
        {
            return _fiberGroupRepository.PreviousFiberGroup(fiberGroup);
        }

        public void SaveAndCascadeResultChanges(FiberGroup fiberGroup, bool updatedClientSide)
        {
            // Project progress is rebuilt from all of its fiber groups only when this group's
            // counts changed. RecalculateProgressAndSave saves the group in either case.
            if (RecalculateProgressAndSave(fiberGroup, updatedClientSide))
            {   
                var project = _projectRepository.Get(fiberGroup.ProjectUid);
                var fiberGroups = _fiberGroupRepository.List(project);

                project.UpdateProgress(fiberGroups);

                _projectRepository.Put(project);
            }
        }

        public bool RecalculateProgressAndSave(FiberGroup fiberGroup, bool updatedClientSide)
        {
            var testSetups = fiberGroup.TestSetups.ToList();
            var results = _resultRepository.FindByFiberGroup(fiberGroup);
            // ToList runs the per-result recalculation right away, before the counts below are
            // taken.
            var updatedResults = results
                .Where(result => RecalculatePassAndCompleteForResult(fiberGroup, result, testSetups)).ToList();

            // ProgressTotal comes from the group's FiberCount, not from the number of results.
            var newFiberCount = fiberGroup.FiberCount;

            // Example: three results, one passed and complete, one failed, and one passed but
            // incomplete, give pass 1 and fail 1.
            var newProgressPass = results.Aggregate(0L, (count, result) =>
            {
                // For progress pass, we don't want failed results to count as being passed
                var value = result.Passed && result.Complete ? 1 : 0;
                return count + value;
            });
            var newProgressFail = results.Aggregate(0L, (count, result) =>
            {
                // For progress fail, we do want failed results to count as failed
                var value = result.Failed ? 1 : 0;
                return count + value;
            });

            var changed = newFiberCount != fiberGroup.ProgressTotal || newProgressPass != fiberGroup.ProgressPass ||
                          newProgressFail != fiberGroup.ProgressFail;

            // Only results whose flags changed are saved, with false as the flag. The fiber group
            // is saved even when its counts are unchanged, using the caller's flag.
            foreach (var result in updatedResults)
            {
                _resultRepository.Save(result, false);
            }

            if (changed)
            {
                fiberGroup.ProgressTotal = newFiberCount;
                fiberGroup.ProgressPass = newProgressPass;
                fiberGroup.ProgressFail = newProgressFail;
            }

            _fiberGroupRepository.Save(fiberGroup, updatedClientSide);

            return changed;
        }

        /// <summary>
        /// Both flags are ANDed over every test setup, and the limit and ORL limit are looked up
        /// for each setup. With no test setups, both stay true, so the result counts as passed and
        /// complete. Returns whether either flag changed.
        /// </summary>
        public bool RecalculatePassAndCompleteForResult(FiberGroup fiberGroup, Result result,
            IEnumerable<TestSetup> testSetups)
        {
            var newPassValue = true;
            var newCompleteValue = true;
            foreach (var testSetup in testSetups)
            {
                var limit = _limitRepository.Get(testSetup);
                var orlLimit = _limitRepository.Get(testSetup.OrlLimitId);
                newCompleteValue = newCompleteValue && testSetup.IsComplete(result.Data);
                newPassValue = newPassValue && !testSetup.IsFailed(limit, orlLimit, fiberGroup, result.Data);
            }

            var changed = result.Passed != newPassValue || result.Complete != newCompleteValue;

            if (changed)
            {
                result.Passed = newPassValue;
                result.Complete = newCompleteValue;
            }

            return changed;
        }

        public bool HasNextFiberGroup(FiberGroup fiberGroup)
        {
            return _fiberGroupRepository.HasNextFiberGroup(fiberGroup);
        }

        public bool HasPreviousFiberGroup(FiberGroup fiberGroup)
        {
            return _fiberGroupRepository.HasPreviousFiberGroup(fiberGroup);
        }
    }
}
