/*
 * Appends log messages to a single file under the app's personal folder and keeps that file under
 * a size cap. Each public level method casts its argument to LogMessage and, on a worker task,
 * queues it and drains the queue. Draining appends every dequeued message through IFileService and
 * trims the file after each one. Failures caught here are printed to the console, and the first of
 * each kind is sent to Raygun.
 */
using LANLADOR.AppShell.Services.Interfaces;
using CommonServiceLocator;
using Mindscape.Raygun4Net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Android
{
    public class FileLogWriter : ILogWriter
    {
        private readonly object _lockLog = new object();
        private string _folderName;
        /// <summary>
        /// This is the constructor argument times 1000: the default of 2048 gives a cap of
        /// 2,048,000, which the trim compares with the character count of the file text.
        /// </summary>
        private long _MAX_LOGFILE_SIZE;
        private ConcurrentQueue<LogMessage> _queue;
        private IFileService _fileService;
        /// <summary>
        /// The trim flag belongs to each instance, while the enqueue and log flags are static and
        /// so shared by all writers in the process.
        /// </summary>
        private bool isFileTrimExceptionSentToRaygun;

        private static bool isEnqueExceptionSentToRaygun;
        private static bool isLogExceptionSentToRaygun;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_logFileSize">The maximum size of the log file.  Size in Kilobytes</param>
        public FileLogWriter(long _logFileSize = 2048)
        {
            _fileService = ServiceLocator.Current.GetInstance<IFileService>();
            _folderName = "Logs";
            this._MAX_LOGFILE_SIZE = _logFileSize * 1000;
            this._queue = new ConcurrentQueue<LogMessage>();
        }

        private void PerformFileTrim(string filename)
        {
            try
            {
                long fileSize = new FileInfo(filename).Length;
                string content = _fileService.Read(filename);

                // The cap is compared with the character count, not the byte size, and whole
                // leading lines are dropped until it fits. If no newline remains, IndexOf gives
                // -1 and only the last characters up to the cap are kept.
                while (content.Length > _MAX_LOGFILE_SIZE)
                {
                    int endOfLine = content.IndexOf('\n', 0);
                    content = endOfLine < 0 ? content.Substring((int)(content.Length - _MAX_LOGFILE_SIZE)) : content.Substring(endOfLine + 1);
                }
                _fileService.Write(content, filename);
            }
            catch (Exception ex)
            {
                if (!isFileTrimExceptionSentToRaygun)
                {
                    isFileTrimExceptionSentToRaygun = true;
                    RaygunClient.Current.SendInBackground(ex);
                }
                Console.WriteLine("Log Failure: " + ex.ToString());
            }
        }

        private void AddLogToQueue(LogMessage log)
        {
            try
            {
                _queue.Enqueue(log);
                // Whichever thread enqueues also drains the whole queue, so a message may be
                // written by another caller's drain.
                Log();
            }
            catch (Exception ex)
            {
                if (!isEnqueExceptionSentToRaygun)
                {
                    isEnqueExceptionSentToRaygun = true;
                    RaygunClient.Current.SendInBackground(ex);
                }
                Console.WriteLine("Add to Queue Failure: " + ex.ToString());
            }
        }

        private string GetLogFileName()
        {
            var dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            var folder = Path.Combine(dir, this._folderName);

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // The path is the personal folder plus "Logs" plus "logfile.log"; the folder is
            // created on any call that finds it missing.
            var logPath = Path.Combine(folder, "logfile.log");

            return logPath;
        }

        public async Task Debug(object log)
        {
            // The cast runs inside the task but outside AddLogToQueue's try, so an argument that
            // is not a LogMessage faults the task and the await rethrows the error to the caller.
            await Task.Run(() => AddLogToQueue((LogMessage)log));
        }

        public async Task Information(object log)
        {
            await Task.Run(() => AddLogToQueue((LogMessage)log));
        }

        public async Task Error(object log)
        {
            await Task.Run(() => AddLogToQueue((LogMessage)log));
        }

        public async Task Exception(object log, Exception exception)
        {
            await Task.Run(() => AddLogToQueue((LogMessage)log));
        }

        public async Task Warning(object log)
        {
            await Task.Run(() => AddLogToQueue((LogMessage)log));
        }

        private void Log()
        {
            try
            {
                LogMessage log;

                // If an entry throws, for example a null message at ToString, the loop stops and
                // the remaining entries stay queued until the next enqueue drains them.
                while (_queue.TryDequeue(out log))
                {
                    // The lock keeps each append together with its trim, so two threads on one
                    // instance cannot interleave a rewrite with an append.
                    lock (_lockLog)
                    {
                        var filename = GetLogFileName();
                        _fileService.Append(log.ToString(), filename);
                        PerformFileTrim(filename);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!isLogExceptionSentToRaygun)
                {
                    isLogExceptionSentToRaygun = true;
                    RaygunClient.Current.SendInBackground(ex);
                }
                Console.WriteLine("Log Failure: " + ex.ToString());
            }
        }
    }
}
