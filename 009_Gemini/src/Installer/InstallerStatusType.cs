/*
 * Status values reported for a package as it moves through the download, push and install stages,
 * including error and completion.
 */
namespace Gemini.Installer
{
    public enum InstallerStatusType
    {
        None = 0,
        PendingDownload = 1,
        PendingPush = 2,
        PendingInstall = 3,
        Downlaoding = 4,
        Installing = 5,
        Pushing = 6,
        Error = 7,
        Complete = 8
    }
}
