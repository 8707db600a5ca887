namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// Error code sent between devices as part of error packets.
	/// </summary>
	public enum FoundationErrorCode
	{
		/// <summary>
		/// The numeric values travel as the first byte of error packets, so existing values must
		/// not change.
		/// </summary>
		CouldNotRoutePacket = 0,
		InvalidPortNumber = 1,

		// This is used only locally and is never sent from the device.
		FailedToInitialize = 2
	}
}
