/*
 * Kinds of scheduled installer work: download, push, or ready to install.
 */
namespace Gemini.Installer
{
    public enum ScheduledType
    {
        DownloadItem = 0,
        PushItem = 1,
        ReadToInstall = 2
    }
}
