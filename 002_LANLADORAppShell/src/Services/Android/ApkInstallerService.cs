/*
 * Installs an app from a packaged zip. The package's data stream is written to a zip under
 * /foundation and unzipped into a folder named after the package; the APK found inside is copied
 * back to /foundation and installed with the pm shell command. Progress and failures go out as
 * InstallerProgressMessage values through the messenger rather than as exceptions to the caller of
 * Install(Package). Both Install overloads are synchronized on the instance, and the package
 * overload calls the other while holding the lock, which works because the lock is reentrant.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using LANLADOR.AppShell.Services.Android.Internals;
using LANLADOR.AppShell.Services.Interfaces;
using Models = LANLADOR.AppShell.Services;
using Android.Content;
using Android.Net;
using LANLADOR.AppShell.Services.Android;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.Foundation.Android;

namespace LANLADOR.AppShell.Services.Android
{
    public class ApkInstallerService : IApkInstallerService
    {
        private IShellService _shellService;
        private IMessenger _messenger;
        private Interfaces.ILogger _logger;

        private string TAG = "ApkInstallerService";

        public ApkInstallerService(IShellService shellService,IMessenger messenger,Interfaces.ILogger logger)
        {
            _shellService = shellService;
            _messenger = messenger;
            _logger = logger;
        }

        /// <summary>
        /// A validation failure sends an ERROR message and returns, and the package in that message
        /// may itself be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Install(Package package)
        {
            //validate
            Exception error = null;
            if(package == null)
            {
                error = new NullReferenceException("Package must not be null.");
            }
            else if(package.Name == null)
            {
                error = new NullReferenceException("Package must have name.");
            }
            else if(package.CreateDataStream == null)
            {
                error = new NullReferenceException("Package must contain data.");
            }

            if (error != null)
            {
                //if we get an error notify and return
                NotifyProgress(Models.InstallerStatusType.ERROR, package, 0, error);
                return;
            }

            // dir is the extraction folder; the finally block deletes it whatever happens, so
            // nothing from one run is left for the next.
            string dir = Path.Combine("/foundation", package.Name);
            try
            {
                //write file to temp dir
                NotifyProgress(Models.InstallerStatusType.EXTRACTING, package, 0);                

                // GenerateName appends .zip unless it is already there, so a package named demo is
                // written to /foundation/demo.zip, replacing any earlier file.
                var file = new Java.IO.File("/foundation", GenerateName(package.Name, ".zip"));

                if (file.Exists())
                {
                    file.Delete();
                }

                file.CreateNewFile();
                // With ownerOnly set to false, these calls grant execute, read and write to all
                // users, not only the file's owner.
                file.SetExecutable(true, false);
                file.SetReadable(true, false);
                file.SetWritable(true, false);

                //write package to temp dir
                byte[] buffer = new byte[8192];
                int count = 0;

                using (var inputStream = package.CreateDataStream())
                using (var fileStream = new Java.IO.FileOutputStream(file.Path, false))
                {
                    while ((count = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, count);
                    }
                }

                //unzip package to temp dir
                DeleteDir(dir);
                Unzip(file.Path, dir);
                file.Delete();

                //find apk to install
                Java.IO.File apk = null;
                // Only files in the first level of subfolders are searched, and files lying
                // directly in dir are not. The break leaves only the inner loop, so with several
                // subfolders the APK kept is the first one in the last subfolder that has any.
                var dirs = System.IO.Directory.GetDirectories(dir);
                foreach (var d in dirs)
                {
                    var apks = System.IO.Directory.GetFiles(d);
                    foreach (var a in apks)
                    {
                        var f = new Java.IO.File(a);
                        if (IsApk(f))
                        {
                            apk = f;
                            break;
                        }
                    }
                }

                //if we found an apk
                if (apk != null)
                {
                    //move apk to foundation dir and install
                    var dest = new Java.IO.File("/foundation", apk.Name);
                    // The copy keeps the APK's file name, and GenerateName leaves a .apk name
                    // unchanged, so the overload below finds the file at /foundation.
                    System.IO.File.Copy(apk.Path, dest.Path, true);
                    dest.SetExecutable(true, false);
                    dest.SetReadable(true, false);
                    dest.SetWritable(true, false);

                    //install
                    Install(apk.Name,"/foundation",package);
                    // dest is deleted only after Install returns normally; if Install throws, the
                    // copy stays and the catch reports the error.
                    dest.Delete();
                }
                else
                {
                    NotifyProgress(Models.InstallerStatusType.ERROR, package, 0, new Exception("Package does not contain an APK."));
                }
            }
            catch (Exception e)
            {
                global::Android.Util.Log.Error(this.TAG,"1");
                NotifyProgress(Models.InstallerStatusType.ERROR, package, 0, e);
                _logger.Error(TAG + " " + e.Message);
            }
            finally
            {
                // A cleanup failure sends its own ERROR message, so a package can receive ERROR
                // after COMPLETED, or a second ERROR.
                try
                {
                    //clean up temp folder
                    DeleteDir(dir);
                }
                catch (Exception e)
                {
                    global::Android.Util.Log.Error(this.TAG, "1");
                    NotifyProgress(Models.InstallerStatusType.ERROR, package, 0, e);
                    _logger.Error(TAG + " " + e.Message);
                }

            }
        }

        /// <summary>
        /// Installs an existing APK from apkDir with pm install -r, which lets pm replace an
        /// already installed version. It throws when apkName is null or the file is missing.
        /// Progress messages are sent only when package is given; without one, the command output
        /// is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Install(string apkName,string apkDir = "/foundation",Package package = null)
        {
            if (apkName == null)
            {
                throw new NullReferenceException("APK name must be specified");
            }

            //validate apk exists
            var file = new Java.IO.File(apkDir, GenerateName(apkName, ".apk"));

            if (!file.Exists())
            {
                throw new Java.IO.FileNotFoundException("APK does not exist");
            }

            if (package != null)
            {
                NotifyProgress(Models.InstallerStatusType.INSTALLING, package, 0);
            }

            file.SetExecutable(true, false);
            file.SetReadable(true, false);
            file.SetWritable(true, false);

            //silent installer
            var cmd = string.Format("pm install -r {0}", file.Path);
            var task = _shellService.ExecuteCommand(cmd);

            // Blocks until the command ends. The shell service returns output lines, including any
            // launch error as a line, instead of faulting.
            task.Wait();

            var results = task.Result;
            if (package != null)
            {
                string combined = "";
                // The first line containing success, in any case, marks the package installed and
                // sends COMPLETED. Otherwise every line is joined with newlines into the ERROR
                // message; for example, the output Failure [reason] yields an ERROR with that
                // text.
                foreach (var l in results)
                {
                    if (l.ToLower().Contains("success"))
                    {
                        package.Installed = true;
                        NotifyProgress(Models.InstallerStatusType.COMPLETED, package, 0);
                        return;
                    }
                    else
                    {
                        combined += l + "\n";
                    }
                }

                NotifyProgress(Models.InstallerStatusType.ERROR, package, 0, new Exception(combined));
            }
        }

        private void DeleteDir(string path)
        {
            if(System.IO.Directory.Exists(path))
            {
                System.IO.Directory.Delete(path, true);
            }
        }

        private bool IsApk(Java.IO.File file)
        {
            return file.Name.EndsWith(".apk", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Appends ext unless name already ends with it, ignoring case: app with .apk gives
        /// app.apk, while App.APK is returned as is.
        /// </summary>
        private string GenerateName(string name, string ext)
        {
            if (name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            {
                return name;
            }

            return name.Insert(name.Length, ext);
        }

        private void Unzip(string zipPath, string extractPath)
        {
            Unzip unZipper = new Unzip(zipPath);
            unZipper.ExtractToDirectory(extractPath);
        }

        private void NotifyProgress(Models.InstallerStatusType type,
                                    Package package,
                                    int progress,
                                    Exception error = null)
        {
            _messenger.Send(new Models.InstallerProgressMessage(type, package, progress, error));
        }
    }
}
