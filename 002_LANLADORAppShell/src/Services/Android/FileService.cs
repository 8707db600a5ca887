/*
 * Wraps file reads and writes for the logging code. Every method except WriteToSharedLocation
 * holds one per-instance lock, swallows failures and returns a neutral value: an empty string, an
 * empty array or nothing. Only the first failure of any of these methods is reported to Raygun,
 * through a single shared flag.
 */
using LANLADOR.AppShell.Services.Interfaces;
using CommonServiceLocator;
using Mindscape.Raygun4Net;
using System;
using System.IO;
using System.Text;

namespace LANLADOR.AppShell.Services.Android
{
    public class FileService : IFileService
    {
        private readonly object _lockLogFile = new object();
        private const string _folderName = "LANLADOR_ErrorLogs";

        /// <summary>
        /// The flag is shared by Read, ReadBytes, Write, WriteBytes and Append, so after one
        /// failure in any of them, later failures in all of them are silent.
        /// </summary>
        private bool isLogExceptionSentToRaygun;

        public string Read(string path)
        {
            try
            {
                lock (_lockLogFile)
                {
                    return File.ReadAllText(path);
                }
            }
            catch (Exception ex)
            {
                if (!isLogExceptionSentToRaygun)
                {
                    isLogExceptionSentToRaygun = true;
                    // Read also prints to the console, but only together with that first report.
                    Console.WriteLine(String.Format("{0}.Read(...) Error trying to read the log file.  Exception: {1}", this.GetType(), ex));
                    RaygunClient.Current?.SendInBackground(ex);
                }
                return "";
            }
        }

        public byte[] ReadBytes(string path)
        {
            try
            {
                lock (_lockLogFile)
                {
                    return File.ReadAllBytes(path);
                }
            }
            catch (Exception ex)
            {
                if (!isLogExceptionSentToRaygun)
                {
                    isLogExceptionSentToRaygun = true;
                    RaygunClient.Current?.SendInBackground(ex);
                }
                return new byte[] { };
            }
        }

        public void Write(string content, string path)
        {
            try
            {
                lock (_lockLogFile)
                {
                    // WriteAllText replaces the whole file, which is how the trim in the file log
                    // writer shrinks it.
                    File.WriteAllText(path, content, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                if (!isLogExceptionSentToRaygun)
                {
                    isLogExceptionSentToRaygun = true;
                    RaygunClient.Current?.SendInBackground(ex);
                }
            }
        }

        public void WriteBytes(byte[] bytes, string path)
        {
            try
            {
                lock (_lockLogFile)
                {
                    File.WriteAllBytes(path, bytes);
                }
            }
            catch (Exception ex)
            {
                if (!isLogExceptionSentToRaygun)
                {
                    isLogExceptionSentToRaygun = true;
                    RaygunClient.Current?.SendInBackground(ex);
                }
            }
        }

        public string DownloadPath => global::Android.OS.Environment.ExternalStorageDirectory + "/Download";

        public string WriteToSharedLocation(byte[] bytes, string filename)
        {
            // Unlike the other methods, this one takes no lock and lets exceptions reach the
            // caller; CreateDirectory does nothing if the folder already exists.
            string privateStorageFolder = $"{DownloadPath}/{_folderName}";
            Directory.CreateDirectory(privateStorageFolder);

            File.WriteAllBytes(privateStorageFolder + "/" + filename, bytes);

            // Returns the full path of the written file; for example, filename "report.pdf" gives
            // DownloadPath/LANLADOR_ErrorLogs/report.pdf.
            return privateStorageFolder + "/" + filename;
        }

        public void Append(string content, string path)
        {
            try
            {
                lock (_lockLogFile)
                {
                    // AppendAllText creates the file if it does not exist yet.
                    File.AppendAllText(path, content, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                if (!isLogExceptionSentToRaygun)
                {
                    isLogExceptionSentToRaygun = true;
                    RaygunClient.Current?.SendInBackground(ex);
                }
            }
        }
    }
}
