/*
 * Builds a diagnostic report from the app's log file. The log file name and directory come from an
 * IFileLogWriterSync that is fetched lazily from the service locator. The file text is read
 * through IFileService, and ReadLog wraps it with a device description from GetEnvironmentDetails
 * and the file size. Failures while asking for names or listing files are logged through ILogger
 * and become null results instead of exceptions.
 */
using LANLADOR.AppShell.Services.Exceptions;
using LANLADOR.AppShell.Services.Interfaces;
using CommonServiceLocator;
using System;
using System.IO;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Android
{
    /// <summary>
    /// A simple class that reads data from the log file.
    /// </summary>
    public class FileLogReader : ILogReader
    {
        private IFileLogWriterSync _fileLogWriter;
        private ILogger _logger;
        private IFileService _fileService;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="fileService">The <see cref="IFileService"/> to use for read operations</param>
        /// <param name="logger">The <see cref="ILogger"/> to use for logging operations</param>
        public FileLogReader(IFileService fileService, ILogger logger)
        {
            this._fileService = fileService;
            this._logger = logger;
        }

        /// <summary>
        /// Returns the instance of the file log writer to use for the instance.
        /// </summary>
        private IFileLogWriterSync FileLogWriter
        {
            get
            {
                // The writer is resolved on first use and then cached, so constructing this reader
                // does not need the writer to be registered yet. If resolution throws, the catch
                // blocks of GetLogFileName, GetLogFiles and GetLogDir handle it.
                if (_fileLogWriter == null)
                {
                    _fileLogWriter = ServiceLocator.Current.GetInstance<IFileLogWriterSync>();
                }

                return _fileLogWriter;
            }
        }

        private string GetLogFileName()
        {
            try
            {
                return this.FileLogWriter?.GetLogFileName();
            }
            catch (Exception ex)
            {
                _logger.Exception("Couldn't get the log file name.", ex, null, nameof(GetLogFileName));
                return null;
            }
        }

        /// <summary>
        /// Returns an array of log files used by the file logging services.
        /// </summary>
        public string[] GetLogFiles()
        {
            try
            {
                // With no writer the directory is null, Directory.GetFiles throws, and the caller
                // gets null rather than an empty array.
                string[] logFiles = Directory.GetFiles(this.FileLogWriter?.GetLogDirectory());
                return logFiles;
            }
            catch (Exception ex)
            {
                _logger.Exception("Couldn't get the log file list.", ex, null, nameof(GetLogFiles));
                return null;
            }
        }

        public Task<string> ReadLog()
        {
            return Task.Run(() =>
            {
                string retVal = "";
                string log = "";
                string currentLogFileName = GetLogFileName();
                long fileSize = 0;

                // With no file name, or no file on disk, the report still has its header, with a
                // size of 0 bytes and no log text.
                if (currentLogFileName != null)
                {
                    var fileInfo = new FileInfo(currentLogFileName);
                    if (File.Exists(currentLogFileName))
                    {
                        // The size is the byte length on disk, not the character count of the text
                        // read next.
                        fileSize = fileInfo.Length;
                        log = _fileService.Read(currentLogFileName);
                    }
                }

                // The report is laid out as the environment block, a dashed rule, the size line,
                // another rule, the log text, and a closing line of equals signs.
                retVal += GetEnvironmentDetails();
                retVal += "-----------------------------------\n";

                retVal += string.Format("Log Size   : {0} bytes \n", fileSize);
                retVal += "-----------------------------------\n";
                retVal += log;

                retVal += "\n======================================================================\n";

                return retVal;
            });
        }

        /// <summary>
        /// The device time uses the local clock and the current culture's default date format.
        /// </summary>
        public string GetEnvironmentDetails()
        {
            string retVal = "";

            retVal += "\n======================================================================\n";

            // Informative
            retVal = retVal + "\nDevice Time : " + DateTime.Now.ToString() + "\n";
            retVal = retVal + "Device Manufacturer : " + global::Android.OS.Build.Manufacturer + "\n";
            retVal = retVal + "Device : " + global::Android.OS.Build.Brand + " " + global::Android.OS.Build.Model + "\n";

            retVal += string.Format("Hardware: {0}\n", global::Android.OS.Build.Hardware);

            // The same variable is reused for each optional field. Each read sits in its own try,
            // so one failure only replaces that field with "(Not available)" followed by the
            // exception message.
            string i = string.Empty;
            try
            {
                i = global::Android.OS.Build.GetSerial();
            }
            catch (Exception ex)
            {
                i = string.Format("(Not available){0}", ex.Message);
            }
            retVal += string.Format("Serial #: {0}\n", i);

            try
            {
                i = global::Android.OS.Build.User;
            }
            catch (Exception ex)
            {
                i = string.Format("(Not available){0}", ex.Message);
            }
            retVal += string.Format("User: {0}\n", i);

            retVal = retVal + "OS : " + global::Android.OS.Build.VERSION.SdkInt + " (" + global::Android.OS.Build.VERSION.Release + ")\n";

            try
            {
                i = global::Android.OS.Build.VERSION.BaseOs;
            }
            catch (Exception ex)
            {
                i = string.Format("(Not available){0}", ex.Message);
            }
            retVal += string.Format("Base OS: {0}\n", i);

            retVal += "\n======================================================================\n";

            return retVal;
        }

        /// <summary>
        /// Returns the name of the log directory used by the logging services.
        /// </summary>
        public string GetLogDir()
        {
            try
            {
                return this.FileLogWriter?.GetLogDirectory();
            }
            catch (Exception ex)
            {
                // Unlike the other members, this one also writes the failure to the console before
                // logging it.
                Console.WriteLine(string.Format("{0}.GetLogDir couldn't get the log directory name due to exception:{1}", this.GetType(), ex));
                _logger.Exception("Couldn't get the log directory name.", ex, null, nameof(GetLogDir));
                return null;
            }
        }
    }
}
