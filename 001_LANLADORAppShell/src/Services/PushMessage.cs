/*
 * Settable holder for a named, versioned byte payload with a NextByte position, a command and an
 * optional error.
 */
using System;

namespace LANLADOR.AppShell.Services
{
	public class PushMessage
	{
		public Exception Error { get; set; }
		public string Command { get; set; }
		public string Name { get; set; }
		public string Version { get; set; }
		public int NextByte { get; set; }
		public byte[] Data { get; set; }
	}
}
