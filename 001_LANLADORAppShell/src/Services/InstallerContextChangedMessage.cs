/*
 * Message that carries an InstallerContext; the context is set once in the constructor and is
 * read-only after that.
 */
namespace LANLADOR.AppShell.Services
{
	public class InstallerContextChangedMessage
	{
		public InstallerContext Context { get; private set; }

		public InstallerContextChangedMessage(InstallerContext context)
		{
			Context = context;
		}
	}
}
