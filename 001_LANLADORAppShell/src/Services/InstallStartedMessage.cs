/*
 * Messenger payload announcing that a foreground install of one package has started.
 */
namespace LANLADOR.AppShell.Services
{
    public class InstallStartedMessage
    {
        public InstallerPackage Package { get; private set; }

        public InstallStartedMessage(InstallerPackage package)
        {
            this.Package = package;
        }
    }
}
