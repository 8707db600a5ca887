/*
 * Enumerations for the installer: log severity, package kinds, the installer's overall state, each
 * package's status, and which kind of scheduled update an item is.
 */
namespace LANLADOR.AppShell.Services
{
    public enum LogType
    {
        INFORMATION,
        DEBUG,
        WARNING,
        ERROR,
        EXCEPTION,
    }

    public enum PackageType
    {
        APP,
        BUNDLE,
        OS,
        DEVELOPER,
        LOCAL
    }

    public enum InstallerState
    {
        NOT_STARTED,
        WAITING_FOR_INTERFACE,
        GETTING_PACKAGES,
        CHECKING_VERSIONS,
        INSTALLING_PACKAGES,
        ROGUE_INSTALL,
        ERROR,
        IDLE
    }
    public enum InstallerStatusType
    {
        NONE,
        PENDING_DOWNLOAD,
        PENDING_PUSH,
        PENDING_INSTALL,
        PREPARING_INSTALL,
        DOWNLOADING,
        INSTALLING,
        /// <summary>
        /// DONE and COMPLETED are separate members, so code that tests for a finished status has to
        /// name the one it means.
        /// </summary>
        DONE,
        COMPLETED,
        PUSHING,
        ERROR,
        // Phases the instrument's installer reports while it installs a package.
        FORMATTING,
        VERIFYING,
        STARTING,
        EXTRACTING
    }

    // Update Types
    public enum ScheduledType
    {
        DownloadItem,
        PushItem,
        ReadyToInstall
    }
}
