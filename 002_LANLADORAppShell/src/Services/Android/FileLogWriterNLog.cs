/*
 * Writes the app's log to a rolling file through NLog and keeps its size, count and level settings
 * in step with the app's own logging interface. Either constructor copies the settings and then
 * calls InitNLog. InitNLog builds the file path under the AppLogs folder, creates a named logger
 * and a file target with archive limits, and replaces NLog's process-wide configuration. Changing
 * the interface properties only updates the stored values. The running target and rule pick them
 * up only when ApplySettings runs InitNLog again.
 */
using System;
using System.IO;
using Android.OS;
using NLog;
using NLog.Config;
using NLog.Targets;
using LANLADOR.AppShell.Services.Interfaces;
using NLog.Targets.Wrappers;
using System.Runtime.CompilerServices;

namespace LANLADOR.AppShell.Services.Android
{
    public class FileLogWriterNLog : IFileLogWriterSync
    {
        /// <summary>
        /// Set by GetLog and reused by every write method, so InitNLog must run before any
        /// Debug/Error/Warning/Information call.
        /// </summary>
        private NLog.Logger _logger;
        private const string _folderName = "AppLogs";
        /// <summary>
        /// An empty value makes GenerateLogFileRootName fall back to the type's full name as the
        /// file name.
        /// </summary>
        private string _rootFileName = "";
        private string _generatedFileName = string.Empty;
        private const string _rootFileExt = ".log";
        /// <summary>
        /// Default of 1,000,000 bytes before the current file is rolled into an archive, replaced
        /// by either constructor.
        /// </summary>
        public long ArchiveAboveSize { get; set;} = 1000000;
        public int MaxArchiveFiles { get; set; } = 5;

        private long _currentMaxLogSize;
        private int _currentMaxLogFiles;
        private LogLevel _currentLogLevel;

        private NLog.LogLevel _nLogLevel = NLog.LogLevel.Info;

        private FileTarget _fileTarget;
        private LoggingRule _fileRule;

        public FileLogWriterNLog(LogFileParameters parms)
        {
            _rootFileName = parms.RootFileName;
            ArchiveAboveSize = parms.ArchiveAboveSize;
            MaxArchiveFiles = parms.MaxArchiveFiles;
            // Assumes the app's LogLevel numbering matches NLog's ordinals, for example 2 maps to
            // Info.
            _nLogLevel = NLog.LogLevel.FromOrdinal((int)parms.LogLevel);

            _currentLogLevel = parms.LogLevel;
            _currentMaxLogSize = parms.ArchiveAboveSize;
            _currentMaxLogFiles = parms.MaxArchiveFiles;

            InitNLog();
        }

        public FileLogWriterNLog(string rootFilename)
        {
            _rootFileName = rootFilename;
            ArchiveAboveSize = LANLADOR.AppShell.AppCore.ApplicationConstants.MaxLogFileSizeCurrent;
            MaxArchiveFiles = LANLADOR.AppShell.AppCore.ApplicationConstants.MaxLogFilesCurrent;
            // The constant is read as an NLog ordinal here and cast to the app's LogLevel below,
            // so both enums must share the same numbering.
            _nLogLevel = NLog.LogLevel.FromOrdinal(LANLADOR.AppShell.AppCore.ApplicationConstants.LogLevelCurrent);

            _currentLogLevel = (LogLevel)LANLADOR.AppShell.AppCore.ApplicationConstants.LogLevelCurrent;
            _currentMaxLogSize = ArchiveAboveSize;
            _currentMaxLogFiles = MaxArchiveFiles;

            InitNLog();
        }

        public NLog.LogLevel NLogLevel
        {
            get { return _nLogLevel; }

            set
            {
                _nLogLevel = value;
            }
        }

        LogLevel IFileLogWriterSync.CurrentLogLevel {
            get
            {
                return _currentLogLevel;
            }
            set
            {
                _currentLogLevel = value;
                // Only the stored NLog level changes here. The active LoggingRule keeps its old
                // minimum until ApplySettings rebuilds it.
                if((int)value != NLogLevel.Ordinal)
                {
                    NLogLevel = NLog.LogLevel.FromOrdinal((int)value);
                }
            }
        }

        long IFileLogWriterSync.CurrentMaxLogSize
        {
            get
            {
                return _currentMaxLogSize;
            }
            set
            {
                _currentMaxLogSize=value;
                // ArchiveAboveSize feeds the FileTarget only inside InitNLog, so the new size
                // limit applies after ApplySettings.
                if(_currentMaxLogSize!= ArchiveAboveSize)
                {
                    ArchiveAboveSize =value;
                }
            }
        }

        int IFileLogWriterSync.CurrentMaxLogFiles
        {
            get
            {
                return _currentMaxLogFiles;
            }
            set
            {
                _currentMaxLogFiles = value;
                // Like the size limit, the archive count reaches NLog only on the next InitNLog.
                if(MaxArchiveFiles!=value)
                {
                    MaxArchiveFiles = value;
                }
            }
        }
        
        private void InitNLog()
        {
            // The generated log path is passed in place of the caller path, so GetLog trims it to
            // the file name. For ".../AppLogs/app.log" the logger is named "app.log".
            GetLog(GenerateLogFileRootName());

            // Step 1. Create configuration object 
            var config = new LoggingConfiguration();

            // Step 2. Create targets and add them to the configuration
            // File Target
            _fileTarget = new FileTarget();
            _fileTarget.FileName = GenerateLogFileRootName();
            // Each initialisation, including every ApplySettings, archives the existing file
            // first, so a settings change starts a fresh log file.
            _fileTarget.ArchiveOldFileOnStartup = true;
            _fileTarget.ArchiveAboveSize = ArchiveAboveSize;
            // Archives are named with the date plus a running sequence, and NLog deletes the
            // oldest once more than MaxArchiveFiles exist.
            _fileTarget.ArchiveNumbering = ArchiveNumberingMode.DateAndSequence;
            _fileTarget.MaxArchiveFiles = MaxArchiveFiles;
            config.AddTarget("file", _fileTarget);

            // Step 3. Define rules
            _fileRule = new LoggingRule("*", this.NLogLevel, _fileTarget);
            // The "*" pattern sends every logger in the process, at NLogLevel or above, to this
            // one file.
            config.LoggingRules.Add(_fileRule);

            // Step 4. Activate the configuration
            LogManager.Configuration = config;
        }

        public void Debug(object log)
        {
            // log must be non-null because ToString is called on it directly. This holds for all
            // the write methods.
            _logger.Debug(log.ToString());
        }

        public void Error(object log)
        {
            _logger.Error(log.ToString());
        }

        public void Warning(object log)
        {
            _logger.Warn(log.ToString());
        }

        public void Information(object log)
        {
            _logger.Info(log.ToString());
        }

        public void Exception(object log, Exception exception)
        {
            _logger.Error(exception, log.ToString());
        }

        private string GenerateLogFileRootName()
        {
            var logDir = GetLogDirectory();
            // With root name "app" this gives "<Personal>/AppLogs/app.log". With an empty root
            // name it gives
            // "<Personal>/AppLogs/LANLADOR.AppShell.Services.Android.FileLogWriterNLog.log".
            string path = Path.Combine(logDir, _rootFileName == string.Empty ? $"{this.GetType()}{_rootFileExt}" : $"{_rootFileName}{_rootFileExt}");
            _generatedFileName = path;

            return _generatedFileName;
        }


        public string GetLogDirectory()
        {
            string documentsDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string path = System.IO.Path.Combine(documentsDirectory, _folderName);

            try
            {
                // create the directory if it does not already exists
                if (! System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                // A failure to create the folder is only written to the console, and the path is
                // still returned, so NLog may later fail to open the file.
                Console.WriteLine($"{this.GetType()}.GetLogDirectory error creating directory{path} {ex.ToString()}");
            }      

            return path;

        }

        public string GetLogFileName()
        {
            // Empty until the constructor's InitNLog has run GenerateLogFileRootName.
            return _generatedFileName;
        }

        public NLog.ILogger GetLog([CallerFilePath] string callerFilePath = "")
        {
            string callerFile = callerFilePath;
            //for android, the full path is supplied, since 'version 4.7.3' https://github.com/NLog/NLog/wiki/Runtime-Facts

            if (callerFile.Contains("/"))
            {
                // Keeps only the text after the last "/", for example "/src/Views/Home.cs" becomes
                // "Home.cs". Paths without "/" are used whole.
                callerFile = callerFile.Substring(callerFile.LastIndexOf("/", StringComparison.CurrentCultureIgnoreCase) + 1);
            }

            // Replaces the shared _logger, so a later GetLog call changes the logger that the
            // write methods use.
            _logger = NLog.LogManager.GetLogger(callerFile);
            return _logger;
        }


        public void ApplySettings()
        {
            InitNLog();
        }
    }
}
