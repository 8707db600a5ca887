/*
 * Extends ResponsePointer with a percentage of packets sent and an event that
 * BulkPipeProtocolServer sets when sending ends.
 */
using System.Threading;

namespace LANLADOR.Foundation.Protocols
{
	public class BulkResponsePointer<T> : ResponsePointer<T>
	{
		public BulkResponsePointer()
		{
			SentResetEvent = new ManualResetEventSlim();
			Progress = 0;
		}

		public ManualResetEventSlim SentResetEvent { get; set; }

		public int Progress { get; set; }
	}
}
