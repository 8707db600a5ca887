/*
 * Settings for a rolling log file: its root name, the size above which it is archived, how many
 * archives to keep and its log level.
 */
namespace LANLADOR.AppShell.Services
{
    public class LogFileParameters
    {
        public long ArchiveAboveSize { get; set; }

        public int MaxArchiveFiles { get; set; }

        public LogLevel LogLevel { get; set; }

        public string RootFileName { get; set; }

        /// <summary>
        /// Only the root file name is required; the others default to 1000000, 5 archives and Info.
        /// </summary>
        public LogFileParameters(
            string rootFileName,
            long archiveAboveSize = 1000000,
            int maxArchiveFiles = 5,
            LogLevel logLevel = LogLevel.Info)
        {
            RootFileName = rootFileName;
            ArchiveAboveSize = archiveAboveSize;
            MaxArchiveFiles = maxArchiveFiles;
            LogLevel = logLevel;
        }
    }
}
