/*
 * Snapshot of one unit's install state. SetProgress replaces the whole object rather than changing
 * its fields.
 */
using System;

namespace LANLADOR.AppShell.Services
{
	public class InstallerProgress
	{
		public int Progress { get; set; }
		public string Message { get; set; }
		public Exception Exception { get; set; }
		public InstallerStatusType Status { get; set; }
	}
}
