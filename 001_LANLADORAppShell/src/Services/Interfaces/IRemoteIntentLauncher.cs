/*
 * Contract for launching another app by package name, or an activity by name.
 */
namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IRemoteIntentLauncher
    {
        void LaunchRemoteApp(string packageName);
        void LaunchRemoteActivity(string activityName);
    }
}
