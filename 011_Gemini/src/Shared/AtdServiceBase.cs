using LANLADOR.Foundation.Mapper;
using AtdSerializer;
using AtdSerializer.Model;
using AtdSerializer.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Gemini.Shared
{
    // AppModel is the root object of the object graph maintained by the app
    // AtdModel is the associated root of the object graph used for atd file serialization
    public class AtdServiceBase<AppModel> : IAtdServiceBase<AppModel>
    {

        private readonly IAtdSerializer _serializer;
        private readonly IMapper _mapper;
        private readonly IAtdRepoServiceBase<AppModel> _repoService;

        // Prevent data races when retrieving results from the app's database dispite its connection pool being configured to serialized mode
        private readonly object _dataLock;

        // Prevent overwritting one file with another as the output folder's directory structure is generated automatically based on the report's contents, and two reports will clash if they have the same Id (possible due to merge operations)
        private readonly object _fileLock;

        public AtdServiceBase(IAtdSerializer serializer, IMapper mapper, IAtdRepoServiceBase<AppModel> repoService)
        {
            _serializer = serializer;
            _mapper = mapper;
            _repoService = repoService;
            _dataLock = new object();
            _fileLock = new object();
        }

        /// <summary>
        /// The database is always released, even when saving throws. Returns the output folder of
        /// one report that was saved, or null when none were.
        /// </summary>
        public string SaveAllProjectsToFiles(string rootFolder, ReportGenerationProgress progress = null)
        {
            try
            {
                AcquireDb(progress);
                return RunProjectFileSaveTasks(rootFolder, progress);
            }
            finally
            {
                _repoService.ReleaseDb();
            }
        }

        public string SaveProjectToFiles(string pid, string rootFolder, ReportGenerationProgress progress = null)
        {
            try
            {
                AcquireDb(progress, pid);
                return RunProjectFileSaveTasks(rootFolder, progress);
            }
            finally
            {
                _repoService.ReleaseDb();
            }
        }

        public Task<string> SaveAllProjectsToFilesAsync(string rootFolder, ReportGenerationProgress progress = null) => Task.Run(() => SaveAllProjectsToFiles(rootFolder, progress));
        public Task<string> SaveProjectToFilesAsync(string pid, string rootFolder, ReportGenerationProgress progress = null) => Task.Run(() => SaveProjectToFiles(pid, rootFolder, progress));

        /// <summary>
        /// One task per fiber group runs at once, so the repository calls here are taken under
        /// _dataLock, as tasks already started may be calling GetData.
        /// </summary>
        private string RunProjectFileSaveTasks(string rootFolder, ReportGenerationProgress progress)
        {
            var reportTasks = new List<Task<string>>();

            // Kick off processes to construct and save all of the reports in parallel
            lock (_dataLock)
            {
                foreach (var pid in _repoService.GetProjects())
                {
                    foreach (var fgid in _repoService.GetFiberGroups(pid))
                    {
                        reportTasks.Add(SaveFiberGroupToFileAsync(fgid, rootFolder, progress));
                    }
                }
            }

            // WaitAll throws an AggregateException if any save throws, for example an I/O error,
            // so no path is returned in that case.
            Task.WaitAll(reportTasks.ToArray());

            // Find the first successfully completed task and return the filepath where the report was saved
            var successfulTask = reportTasks.FirstOrDefault((Task<string> t) => t.Result != null);
            return successfulTask == null ? null : successfulTask.Result;
        }

        private string SaveFiberGroupToFile(string fgid, string rootFolder, ReportGenerationProgress progress)
        {
            var report = GetReport(fgid);
            if (report == null)
            {
                // A missing report still counts as done, so the completed count can reach the
                // total.
                FiberGroupCompleted(progress);
                return null;
            }

            // Getting the destination for the generated report
            var atdRelativeFilePath = AtdFileUtility.GenerateFilePath(report);
            var filePath = Path.Combine(rootFolder, atdRelativeFilePath);

            // Directories are made before the write because File.Open does not create missing
            // folders.
            CreateParentDirectories(Directory.GetParent(filePath));
            SaveToFileLocked(filePath, report, progress);

            // Return AppData folder
            return Path.Combine(rootFolder, new DirectoryInfo(AtdFileUtility.GenerateFolderPath(report)).Parent.Name);
        }

        // Retrieves a report from the database using its (app-model) Id as a query
        private Report GetReport(string fgid)
        {
            lock (_dataLock)
            {
                var data = _repoService.GetData(fgid);
                if (data == null)
                    return null;

                return _mapper.Convert<Report, AppModel>(data);
            }
        }

        private Task<string> SaveFiberGroupToFileAsync(string fgid, string rootFolder, ReportGenerationProgress progress) =>
                Task.Run(() => SaveFiberGroupToFile(fgid, rootFolder, progress));

        // Serializes a report to memory, and then uses the resulting byte array to write it a file
        private void SaveToFileLocked(string path, Report report, ReportGenerationProgress progress)
        {
            // Serializing into memory first means a failed serialize never leaves a partly written
            // file, and the file lock is held only for the copy.
            using (var outputBuffer = new MemoryStream())
            {
                try
                {
                    _serializer.Serialize(report, outputBuffer);
                }
                catch (Exception e)
                {
                    // A serialize failure is logged, counted as done and passed on to the caller.
                    Console.WriteLine(e.Message);
                    FiberGroupCompleted(progress);
                    throw;
                }

                lock (_fileLock)
                {
                    using (var fileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        // The buffer must be rewound after serializing or CopyTo would write
                        // nothing.
                        outputBuffer.Seek(0, SeekOrigin.Begin);
                        outputBuffer.CopyTo(fileStream);
                    }
                }

                FiberGroupCompleted(progress);
            }
        }

        private void AcquireDb(ReportGenerationProgress progress, string pid = null)
        {
            // Loading is signalled with zero counts before the possibly slow acquire; the totals
            // come from the repository only after it has been acquired.
            UpdateProgress(progress, loadingDb: true, totalFg: 0, completedFg: 0);
            if (pid == null)
            {
                _repoService.AcquireDb();
            }
            else
            {
                _repoService.AcquireDb(pid);
            }
            UpdateProgress(progress, loadingDb: false, totalFg: _repoService.GetFiberGroupCount(), completedFg: 0);
        }

        private void FiberGroupCompleted(ReportGenerationProgress progress)
        {
            if (progress != null)
            {
                // Locking the progress object makes the read and increment of FiberGroupsCompleted
                // one step across parallel tasks. UpdateProgress takes the same lock again, which
                // is allowed because C# monitors are re-entrant.
                lock (progress)
                {
                    UpdateProgress(progress, loadingDb: false, totalFg: progress.TotalFiberGroups, completedFg: ++progress.FiberGroupsCompleted);
                }
            }
        }

        private void UpdateProgress(ReportGenerationProgress progress, bool loadingDb, int totalFg, int completedFg)
        {
            if (progress != null)
            {
                lock (progress)
                {
                    progress.LoadingDatabase = loadingDb;
                    progress.TotalFiberGroups = totalFg;
                    progress.FiberGroupsCompleted = completedFg;
                    progress.ProgressUpdated();
                }
            }
        }

        // Creates all directories required to save report to a file
        private void CreateParentDirectories(DirectoryInfo dir)
        {
            if (dir.Exists)
                return;

            // Recurses to the topmost missing directory first, so each level is created after its
            // parent.
            CreateParentDirectories(dir.Parent);
            dir.Create();
        }
    }
}
