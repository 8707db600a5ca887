/*
 * Installs an APK either from a Package or by file name, with the directory defaulting to
 * InstallerConstants.TEMP_DIR, which is /foundation/temp.
 */
namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IApkInstallerService
    {
        void Install(Package package);

        void Install(string apkName,
                     string apkDir = InstallerConstants.TEMP_DIR,
                     Package package = null);
    }
}
