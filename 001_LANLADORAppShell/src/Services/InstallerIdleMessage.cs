/*
 * Empty marker that InstallerService sends once no package with progress is still busy.
 */
namespace LANLADOR.AppShell.Services
{
	public class InstallerIdleMessage
	{
		
	}
}
