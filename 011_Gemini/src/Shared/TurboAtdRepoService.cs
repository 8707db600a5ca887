/*
 * Keeps the project, fiber group, result, reference, test setup and limit records in memory and
 * answers lookups from those cached lists. A caller must first call an AcquireDb overload. It
 * blocks on a one-slot semaphore and loads either every record or one project's records. The query
 * methods then filter the cached lists, and ReleaseDb drops them and frees the slot. Between a
 * release and the next acquire the lists are null, so any query made then throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gemini.Models;
using Gemini.Repository;
using Gemini.Shared;
using Gemini.Services;
using Plugin.Settings.Abstractions;

namespace Gemini.Shared
{
    public class TurboAtdRepoService : AtdRepoServiceBase<TurboAtdData>, ITurboAtdRepoService
    {

        private readonly IProjectRepository _projectRepo;
        private readonly IFiberGroupRepository _fgRepo;
        private readonly IResultRepository _resultRepo;
        private readonly IReferenceRepository _refRepo;
        private readonly ITestSetupRepository _tsRepo;
        private readonly ILimitRepository _limitRepo;
        /// <summary>
        /// One-slot semaphore: only one Acquire/Release span holds the cached lists at a time, and
        /// a second AcquireDb blocks until ReleaseDb runs.
        /// </summary>
        private readonly Semaphore _dbLock;

        private IList<Project> _projects;
        private IList<FiberGroup> _fiberGroups;
        private IList<TestSetup> _testSetups;
        private IList<Reference> _references;
        private IList<Result> _results;
        private IList<Limit> _limits;

        public TurboAtdRepoService(
            IProjectRepository projectRepo,
            IFiberGroupRepository fgRepo,
            IResultRepository resultRepo,
            IReferenceRepository refRepo,
            ITestSetupRepository tsRepo,
            ILimitRepository limitRepo)
        {
            this._projectRepo = projectRepo;
            this._fgRepo = fgRepo;
            this._resultRepo = resultRepo;
            this._refRepo = refRepo;
            this._tsRepo = tsRepo;
            this._limitRepo = limitRepo;
            _dbLock = new Semaphore(1, 1);
        }

        public override void AcquireDb()
        {
            _dbLock.WaitOne();
            // We just read everything. Don't maintain a database context
            _projects = _projectRepo.List();
            _fiberGroups = _fgRepo.ListAll();
            _results = _resultRepo.ListAll();
            _references = _refRepo.ListAll();
            _testSetups = _tsRepo.ListAll();
            _limits = _limitRepo.ListAll();
        }

        /// <summary>
        /// Loads only the project with id pid and its dependents. Only the first test setup of each
        /// fiber group is fetched. A limit is loaded only when that test setup exists and names
        /// one, so _limits can be shorter than _testSetups. If Get returns null for pid, the later
        /// repository calls receive that null.
        /// </summary>
        public override void AcquireDb(string pid)
        {
            _dbLock.WaitOne();
            var proj = _projectRepo.Get(pid);
            _projects = new List<Project> { proj };
            _fiberGroups = _fgRepo.List(proj);
            _references = _refRepo.FindByProject(proj);
            _results = _resultRepo.FindByProject(proj);

            _limits = new List<Limit>();
            _testSetups = new List<TestSetup>();
            foreach (FiberGroup fg in _fiberGroups)
            {
                if (fg.TestSetups != null && fg.TestSetups.Count > 0)
                {
                    TestSetup ts = _tsRepo.Get(fg.TestSetups[0].Uid);
                    if (ts != null) {
                        _testSetups.Add(ts);

                        // Limits
                        if (ts.LimitId != null)
                        {
                            Limit lim = _limitRepo.Get(ts.LimitId);
                            if (lim != null)
                            {
                                _limits.Add(lim);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must follow a successful AcquireDb: releasing without holding the slot pushes the
        /// semaphore past its maximum of one, which Semaphore rejects with SemaphoreFullException.
        /// </summary>
        public override void ReleaseDb()
        {
            // clear data to minimize memory footprint (can be a lot of data)
            _projects = null;
            _fiberGroups = null;
            _testSetups = null;
            _results = null;
            _references = null;
            _limits = null;

            // force garbage collection just to reduce memory footprint
            GC.Collect();

            _dbLock.Release();
        }

        public override IEnumerable<string> GetProjects()
        {
            return _projects.Select(p => p.Uid);
        }

        /// <summary>
        /// Counts every loaded fiber group, across all projects when the parameterless AcquireDb
        /// was used.
        /// </summary>
        public override int GetFiberGroupCount()
        {
            return _fiberGroups.Count;
        }

        public override IEnumerable<string> GetFiberGroups(string pid)
        {
            return _fiberGroups.Where(fg => fg.ProjectUid == pid).Select(fg => { return fg.Uid; });
        }

        /// <summary>
        /// Returns null unless the fiber group exists, has at least one test setup, belongs to a
        /// loaded project, and has at least one result and one reference, checked in that order.
        /// The test setup used is the one embedded in the fiber group, not the copy held in
        /// _testSetups.
        /// </summary>
        public override TurboAtdData GetData(string fgid)
        {
            FiberGroup fg = _fiberGroups.FirstOrDefault(f => f.Uid == fgid);
            if (fg == null || fg.TestSetups == null || fg.TestSetups.Count == 0)
            {
                return null;
            }

            Project proj = _projects.FirstOrDefault(p => p.Uid == fg.ProjectUid);
            if (proj == null)
            {
                return null;
            }

            TestSetup ts = fg.TestSetups[0];
            if (ts == null)
            {
                return null;
            }

            var rfg = _results.Where(r => r.FiberGroupUid == fg.Uid).ToList();
            if (rfg == null || rfg.Count == 0)
            {
                return null;
            }

            var refs = _references.Where(r => r.FiberGroupUid == fg.Uid).ToList();
            if (refs == null || refs.Count == 0)
            {
                return null;
            }

            // Limit stays null when the test setup names none or its id is not among the loaded
            // limits.
            Limit limit = null;
            if (ts.LimitId != null)
            {
                limit = _limits.FirstOrDefault(l => l.Id == ts.LimitId);
            }
            // Limits problem: Grab anyway. The cable will specify the standard.

            return new TurboAtdData
            {
                Project = proj,
                FiberGroup = fg,
                TestSetup = ts,
                Results = rfg,
                References = refs,
                Limit = limit
            };
        }
    }
}
