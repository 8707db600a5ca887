namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// An enumeration to enable or diable the option for the foundation connection to use Bluetooth or Tcp/IP as its
	/// underlying communication mechanism.
	/// </summary>
	public enum DataLinkType
	{
		/// <summary>
		/// The data link types a connection can use.
		/// </summary>
		BLUETOOTH,
		TCPIP,
	}
}
