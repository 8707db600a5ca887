/*
 * Immutable progress event sent through the messenger. InstallerService's handler passes it to the
 * package's ParentPackage.SetProgress and uses Type to detect when installs are idle.
 */
using System;

namespace LANLADOR.AppShell.Services
{
	public class InstallerProgressMessage
	{
		public InstallerStatusType Type { get; private set; }
		public Package Package { get; private set; }
		public int Progress { get; private set; }
		public Exception Error { get; private set; }

		public InstallerProgressMessage(InstallerStatusType type, Package package, int progress, Exception error)
		{
			Type = type;
			Package = package;
			Progress = progress;
			Error = error;
		}
	}
}
