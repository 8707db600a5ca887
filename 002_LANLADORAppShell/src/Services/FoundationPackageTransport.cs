/*
 * Copies a package's data stream into a temporary file under /foundation/temp on a background task
 * and reports push progress through the installer notifier. PushPackage creates the folder and
 * recreates a file named from the package's name and version. It then streams the data across,
 * turning any failure or cancellation into an ERROR notification and a false result. Background
 * pushes are not handled and succeed at once without copying anything.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;
using Models = LANLADOR.AppShell.Services;
using Android.Content;
using Java.Util.Zip;
using Android.OS;
using Android.App;
using Plugin.Connectivity.Abstractions;
using LANLADOR.AppShell.DAL.MitetoClient;
using Newtonsoft.Json;
using LANLADOR.Foundation.Converter;
using System.Threading;
using LANLADOR.AppShell.DAL.Exceptions;
using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Services
{
    public class FoundationPackageTransport : IPackageTransportService
    {
        private IInstallerProgressNotifier _notifier;
        private Interfaces.ILogger _logger;
        private readonly string TAG = "[FoundationPackageTransport]";

        public FoundationPackageTransport(IInstallerProgressNotifier notifier,Interfaces.ILogger logger)
        {
            _notifier = notifier;
            _logger = logger;
        }
        /// <summary>
        /// The token is checked only between chunks inside WritePackageToFile; it is not passed to
        /// Task.Run.
        /// </summary>
        public Task<bool> PushPackage(Package p,bool background,CancellationToken token)
        {
            return Task.Run(() =>
            {
                try
                {
                    if(background)
                    {
                        //transport does not support background
                        return true;
                    }
                    CheckCreateTempDir();

                    var file = CreatePackageFile(p);
                    WritePackageToFile(background, p, file,token);

                    return true;
                }
                catch (Exception e)
                {
                    _logger.Error(e.Message);
                    //failed to push
                    _notifier.Notify(background, p, Models.InstallerStatusType.ERROR, 0, e);
                    return false;
                }
            });
        }

        private void CheckCreateTempDir()
        {
            if (!Directory.Exists("/foundation/temp"))
            {
                CreateDir("/foundation/temp");
            }
        }

        private Java.IO.File CreatePackageFile(Package p)
        {           
            // For example, a package demo at version 1.2 goes to /foundation/temp/demo-1.2.tmp.
            var fileName = string.Format("{0}-{1}.tmp", p.Name, p.Version);
            string path = Path.Combine("/foundation/temp", fileName);
            var file = CreateFile(path);

            return file;
        }

        private void WritePackageToFile(bool background,Package p, Java.IO.File file,CancellationToken token)
        {
            int totalBytesWritten = 0;
            int progressPercent = -1;
            byte[] buffer = new byte[7000];
            int count = 0;
               
            // FileMode.Open needs the file to exist, and CreateFile has just recreated it empty,
            // so writing starts at byte zero. The data stream must report its Length, which the
            // percent calculation reads.
            using (var inputSteam = p.CreateDataStream())
            using (var package = new BinaryWriter(File.Open(file.Path, FileMode.Open)))
            {
                while ((count = inputSteam.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // The token is checked after each read and before that chunk is written. The
                    // exception thrown here reaches PushPackage's catch, which sends ERROR and
                    // returns false.
                    if (token.IsCancellationRequested)
                    {
                        _logger.Information(string.Format("{0} Push cancelled. Package = {1}",TAG, p.DisplayName ?? p.Name));
                        token.ThrowIfCancellationRequested();
                    }
                    package.Write(buffer, 0, count);
                    totalBytesWritten += count;
                    // With the 7000-byte buffer and a 70000-byte stream, the first chunk gives 10.
                    // Values are truncated, and each value below 100 is sent once, because 100 is
                    // sent after the loop.
                    var percent = (int)(((float)totalBytesWritten / (float)inputSteam.Length) * 100);
                    if (progressPercent != percent && percent < 100)
                    {
                        _notifier.Notify(background,p, Models.InstallerStatusType.PUSHING, percent);
                        progressPercent = percent;
                    }
                }
            }

            _notifier.Notify(background, p, Models.InstallerStatusType.PUSHING,100);
        }

        private Java.IO.File CreateFile(string path)
        {
            Java.IO.File file = new Java.IO.File(path);
            // Any old file with the same name is deleted and a new empty one is created, readable,
            // writable and executable by all users.
            if (file.Exists())
            {
                file.Delete();
            }
            file.CreateNewFile();
            file.SetReadable(true, false);
            file.SetWritable(true, false);
            file.SetExecutable(true, false);
            return file;
        }

        private Java.IO.File CreateDir(string path)
        {
            Java.IO.File dir = new Java.IO.File(path);
            
            dir.Mkdirs();
            dir.SetReadable(true, false);
            dir.SetWritable(true, false);
            dir.SetExecutable(true, false);

            return dir;
        }
    }
}
