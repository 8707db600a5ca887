namespace LANLADOR.AppShell.Services
{
	/// <summary>
	/// Settable pairing of an InstallerPackage with a ScheduledType value.
	/// </summary>
	public class ScheduledItem
	{
		public ScheduledType Type { get; set; }
		public InstallerPackage Package { get; set; }
	}
}
