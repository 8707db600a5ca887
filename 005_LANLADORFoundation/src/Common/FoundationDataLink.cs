/*
 * Defines the byte transport contract. Callers register a received-data listener and a closed
 * listener, write raw byte arrays, and use Start and Stop to bracket the period in which the link
 * delivers data.
 */
namespace LANLADOR.Foundation.Common
{
    /// <summary>
	/// Abstract foundation data link class.
	/// </summary>
	public abstract class FoundationDataLink
	{
		/// <summary>
		/// Sets the on data received listener.
		/// </summary>
		/// <param name="received">Listener</param>
		public abstract void SetOnDataReceivedListener(OnDataReceivedListener received);

		/// <summary>
		/// Writes the data.
		/// </summary>
		/// <param name="data">Data</param>
		public abstract void WriteData(byte[] data);

		/// <summary>
		/// Sets the on data link closed listener.
		/// </summary>
		/// <param name="listener">Listener</param>
		public abstract void SetOnDataLinkClosedListener(OnDataLinkClosedListener listener);

		/// <summary>
		/// Each subclass decides what Start and Stop mean. The loop-back link, for example, queues
		/// writes until Start runs.
		/// </summary>
		public abstract void Start();
		public abstract void Stop();
	}
}
