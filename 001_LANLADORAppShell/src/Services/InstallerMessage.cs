/*
 * Settable data holder that pairs a command, a serial number and a package list with an optional
 * error.
 */
using System;
using System.Collections.Generic;

namespace LANLADOR.AppShell.Services
{

	public class InstallerMessage
	{
		public Exception Error { get; set; }
		public string Command { get; set; }
		public string SerialNumber { get; set; }
		public List<Package> Packages { get; set; }
	}
}
