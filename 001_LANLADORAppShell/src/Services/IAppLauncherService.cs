/*
 * Checks whether an app package can be launched and launches it by package name.
 */
namespace LANLADOR.AppShell.Services
{
    public interface IAppLauncherService
    {
        bool CanLaunch(string package);
        void LaunchApplication(string package);
    }
}
