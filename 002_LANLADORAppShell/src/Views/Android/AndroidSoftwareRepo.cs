/*
 * Stores software packages as files named from their model, name and version, and lists, checks,
 * sizes, streams and deletes them. On a foundation device the repository is a fixed absolute
 * directory with a separate staging directory per context package name. Elsewhere it is the app's
 * external files directory and there is no staging directory. On foundation devices
 * GetOutputStream writes into staging and Publish later copies the staged file into the main
 * repository. ParsePackage and ParseFile convert between a Package and its file name, and every
 * lookup goes through them.
 */
using System;
using System.IO;
using System.Collections.Generic;

using File = Java.IO.File;

using LANLADOR.AppShell.Kernel;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.Services.Android;
using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Views.Android
{
    public class AndroidSoftwareRepo : ISoftwareRepo
    {
        #region Constants

        /// <summary>
        /// Subdirectory of the app's external files directory that serves as the repository when
        /// the device is not a foundation device.
        /// </summary>
        private const string EXTERNAL_FILES_REPO_SUB_DIR = "software";
        /// <summary>
        /// Earlier repository location, deleted recursively by the constructor on foundation
        /// devices.
        /// </summary>
        private const string IB1_REPO_DIR_OLD = "/foundation/repo/";
        private const string IB1_REPO_DIR = "/foundation/software_repo/";
        /// <summary>
        /// Parent of the staging directories; the constructor appends the current context's package
        /// name, so each context stages into its own subdirectory.
        /// </summary>
        private const string IB1_TEMP_DIR = "/foundation/temp_repo/";

        #endregion

        #region Fields

        private readonly IConfigurationService _config;
        private readonly IFileService _fileService;

        /// <summary>
        /// Main repository directory, set for both device kinds.
        /// </summary>
        private File _repo;
        /// <summary>
        /// Staging directory, set only on foundation devices; when it is null, every temp lookup
        /// falls back to _repo.
        /// </summary>
        private File _tempRepo;

        #endregion

        public AndroidSoftwareRepo(IFileService fileService,
                                    IActiveContextService contextService,
                                    IConfigurationService config,
                                    ILogger logger)
        {
            _fileService = fileService;
            _config = config;

            if (_config.IsFoundation)
            {
                if (Directory.Exists(IB1_REPO_DIR_OLD))
                {
                    // Only UnauthorizedAccessException is caught and logged; any other exception
                    // from the recursive delete propagates out of the constructor.
                    try
                    {
                        Directory.Delete(IB1_REPO_DIR_OLD, true);
                    }
                    catch (UnauthorizedAccessException exc)
                    {
                        logger.Debug(string.Format("Error deleting old software repo {0}", exc.Message));
                    }
                }

                _repo = new File(IB1_REPO_DIR);
                _tempRepo = new File(IB1_TEMP_DIR, contextService.GetCurrentContext().PackageName);

                // On foundation devices both directories are created here, while off foundation
                // the directory is first checked on the first GetSoftware call.
                CreateRepoIfNotExists();
            }
            else
            {
                _repo = contextService.GetCurrentContext().GetExternalFilesDir(EXTERNAL_FILES_REPO_SUB_DIR);
            }
        }

        /// <summary>
        /// Returns every file of the main repository, or of the staging directory when temp is true
        /// and one exists, parsed back into a Package. Missing directories are created first on
        /// each call.
        /// </summary>
        public List<Package> GetSoftware(bool temp = false)
        {
            List<Package> software = new List<Package>();
            CreateRepoIfNotExists();
            File repo = temp && _tempRepo != null ? _tempRepo : _repo;

            // Java's ListFiles returns null when the path is not a readable directory, which gives
            // an empty list here.
            if (repo.ListFiles() != null)
            {
                foreach (File repoFile in repo.ListFiles())
                {
                    software.Add(ParseFile(repoFile));
                }
            }

            return software;
        }

        public bool Contains(Package package) => Contains(package.Model, package.Name, package.Version);
        /// <summary>
        /// Model, name and version match ignoring case. On a foundation device a miss in the main
        /// repository is retried once against the staging directory, so a package still being
        /// staged counts as contained.
        /// </summary>
        public bool Contains(string model, string packageName, string version, bool temp = false)
        {
            List<Package> software = GetSoftware(temp);

            foreach (Package installed in software)
            {
                if (installed.Model.Equals(model, StringComparison.InvariantCultureIgnoreCase) && installed.Name.Equals(packageName, StringComparison.InvariantCultureIgnoreCase) && installed.Version.Equals(version, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            //check if temp software contains
            if (_config.IsFoundation && !temp)
            {
                return Contains(model, packageName, version, true);
            }

            return false;
        }

        /// <summary>
        /// Moves a staged package into the main repository; off foundation it does nothing.
        /// </summary>
        public void Publish(Package package)
        {
            if (!_config.IsFoundation)
            {
                return;
            }

            File tempFile = ParsePackage(package, true);
            File file = ParsePackage(package, false);

            // A published file whose size differs from the staged copy is deleted so that the
            // staged copy replaces it; with equal sizes the existing file is kept.
            if (file.Exists() && file.Length() != tempFile.Length())
            {
                file.Delete();
            }

            if (!file.Exists())
            {
                // The first published file with the same model and name (exact case, unlike
                // Contains) is deleted, so the new version replaces it; the break stops after one
                // match.
                Dictionary<Package, File> installedSoftwareFiles = GetSoftwareFiles();
                foreach (Package installedPackage in installedSoftwareFiles.Keys)
                {
                    if (installedPackage.Model.Equals(package.Model) && installedPackage.Name.Equals(package.Name))
                    {
                        File installedPackageFile = installedSoftwareFiles[installedPackage];
                        installedPackageFile.Delete();
                        break;
                    }
                }

                // The false second argument lifts the owner-only limit, so the file is readable,
                // writable and executable by every user.
                file.CreateNewFile();
                file.SetReadable(true, false);
                file.SetWritable(true, false);
                file.SetExecutable(true, false);

                // Overwrites the empty file just created with the staged bytes.
                System.IO.File.Copy(tempFile.Path, file.Path, true);
            }

            // The staged file is removed whether or not it was copied.
            tempFile.Delete();
        }

        /// <summary>
        /// Deletes only the main repository file and leaves staged copies alone; returns false when
        /// the file is absent, else Java's delete result.
        /// </summary>
        public bool Delete(Package package)
        {
            File file = ParsePackage(package);

            if (!file.Exists())
            {
                return false;
            }

            return file.Delete();
        }

        /// <summary>
        /// Opens the file that receives a package's bytes: in staging on foundation devices, in the
        /// main repository elsewhere. A new target first deletes another version with the same
        /// model and name in that same directory.
        /// </summary>
        public Stream GetOutputStream(Package package)
        {
            File file = ParsePackage(package, _config.IsFoundation);

            if (!file.Exists())
            {
                Dictionary<Package, File> installedSoftwareFiles = GetSoftwareFiles(_config.IsFoundation);
                foreach (Package installedPackage in installedSoftwareFiles.Keys)
                {
                    if (installedPackage.Model.Equals(package.Model) && installedPackage.Name.Equals(package.Name))
                    {
                        File installedPackageFile = installedSoftwareFiles[installedPackage];
                        installedPackageFile.Delete();
                        break;
                    }
                }

                file.CreateNewFile();
                file.SetReadable(true, false);
                file.SetWritable(true, false);
                file.SetExecutable(true, false);
            }

            // Append mode keeps any bytes already in the file and writes after them.
            return new FileStream(file.Path, FileMode.Append);
        }

        /// <summary>
        /// Reads only from the main repository; FileMode.Open throws when the file is absent, so on
        /// a foundation device a package must be published before it can be read.
        /// </summary>
        public Stream GetInputStream(Package package)
        {
            if (package == null)
            {
                throw new NullReferenceException("package must not be null");
            }

            File file = ParsePackage(package);

            return new FileStream(file.Path, FileMode.Open);
        }

        /// <summary>
        /// Size in bytes from the main repository, else from staging, else -1; off foundation both
        /// lookups resolve to the same path.
        /// </summary>
        public long GetSize(Package package)
        {
            File file = ParsePackage(package);

            if (!file.Exists())
            {
                file = ParsePackage(package, true);

                if (!file.Exists())
                {
                    return -1;
                }
            }

            return file.Length();
        }

        /// <summary>
        /// Creates missing directories and opens their permissions to all users; permissions are
        /// set only when a directory is created here.
        /// </summary>
        private void CreateRepoIfNotExists()
        {
            if (!_repo.Exists())
            {
                _repo.Mkdirs();
                _repo.SetReadable(true, false);
                _repo.SetWritable(true, false);
                _repo.SetExecutable(true, false);
            }
            if (_tempRepo != null && !_tempRepo.Exists())
            {
                _tempRepo.Mkdirs();
                // The parent of the staging directory gets the same permissions, since Mkdirs may
                // have created it too.
                File tempParentFile = _tempRepo.ParentFile;
                tempParentFile.SetReadable(true, false);
                tempParentFile.SetWritable(true, false);
                tempParentFile.SetExecutable(true, false);

                _tempRepo.SetReadable(true, false);
                _tempRepo.SetWritable(true, false);
                _tempRepo.SetExecutable(true, false);
            }
        }

        /// <summary>
        /// Same listing as GetSoftware but also keeps each file, so callers can delete the file of
        /// a matching package; it does not create directories first.
        /// </summary>
        private Dictionary<Package, File> GetSoftwareFiles(bool temp = false)
        {
            Dictionary<Package, File> software = new Dictionary<Package, File>();
            File repo = temp && _tempRepo != null ? _tempRepo : _repo;

            if (repo.ListFiles() != null)
            {
                foreach (File repoFile in repo.ListFiles())
                {
                    software.Add(ParseFile(repoFile), repoFile);
                }
            }

            return software;
        }

        /// <summary>
        /// Reverses ParsePackage: "M.N_1_2_3" gives Model "M", Name "N", Version "1.2.3". The
        /// version starts at the first piece after an underscore that starts with a digit, so
        /// "M.a_b_1_2" gives Name "a_b". A name with no underscore leaves an empty version string,
        /// and Substring then throws.
        /// </summary>
        private Package ParseFile(File file)
        {
            string fileName = file.Name;

            // Model is everything before the first dot in the name.
            string model = fileName.Split('.')[0];
            string version = "";

            string[] versionArray = fileName.Split('_');
            int first = 1;
            // The scan stops at the last piece at the latest, so a name with an underscore always
            // keeps one piece for the version: "M.N_beta" gives Name "N" and Version "beta".
            while (first < versionArray.Length - 1 && (versionArray[first].Length == 0 || !char.IsDigit(versionArray[first][0])))
            {
                first++;
            }
            // Replace removes every occurrence of the model followed by a dot, not only the
            // leading one.
            string packageName = string.Join("_", versionArray, 0, first).Replace($"{model}.", "");

            for (int i = first; i < versionArray.Length; i++)
            {
                version += versionArray[i] + ".";
            }
            // Drops the trailing dot added by the loop.
            version = version.Substring(0, version.Length - 1);

            return new Package { Model = model, Name = packageName, Version = version };
        }

        /// <summary>
        /// Builds the package's file: Model "M", Name "N", Version "1.2.3" gives "M.N_1_2_3", in
        /// staging when temp is true and staging exists, else in the main repository. The file need
        /// not exist.
        /// </summary>
        private File ParsePackage(Package package, bool temp = false)
        {
            string fileName = "";

            fileName += package.Model + ".";
            fileName += package.Name + "_";

            string version = "";
            string[] versionArray = package.Version.Split('.');
            for (int i = 0; i < versionArray.Length; i++)
            {
                version += versionArray[i] + "_";
            }
            version = version.Substring(0, version.Length - 1);
            fileName += version;

            string repoDir = temp && _tempRepo != null ? _tempRepo.Path : _repo.Path;

            return new File(repoDir, fileName);
        }
    }
}
