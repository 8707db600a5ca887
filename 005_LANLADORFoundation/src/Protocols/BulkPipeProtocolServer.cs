/*
 * Serves one transaction at a time over a pipe by splitting payloads into BulkPackets. Incoming
 * data packets, meaning any Command other than 2, are collected per transaction Id until their
 * byte count reaches TotalBytes. They are then rebuilt, converted to Request and passed to the
 * request listener. The Response goes back in MaxPacketSize chunks, pausing at each window start
 * until an acknowledgement packet with Command 2 arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;

namespace LANLADOR.Foundation.Protocols
{
	public class BulkPipeProtocolServer<Request, Response> : IPipeProtocolServer<Request, Response>
	{
		/// <summary>
		/// Milliseconds SendResponse waits for each window acknowledgement before abandoning the
		/// rest of the send.
		/// </summary>
		private const int DEFAULT_WAIT_TIME = 10000;

		private object _lock;
		private FoundationPipe _pipe;
		private IConverterService _converter;
		/// <summary>
		/// Set once any acknowledgement carries Status 1.
		/// </summary>
		private bool _failedToSend;

		/// <summary>
		/// Transaction Id stamped on outgoing response packets; it is incremented after each
		/// completed request.
		/// </summary>
		public int _id;

		private OnRequestReceived<Response, Request> _requestListener;

		private List<BulkPacket> _packets;
		/// <summary>
		/// Sum of the accepted Data lengths for the current transaction, compared with TotalBytes
		/// to detect completion.
		/// </summary>
		private int _totalBytesReceived; 
		/// <summary>
		/// Set by HandleResponses and waited on by SendResponse. A new instance is created when a
		/// request completes, before the reply is sent.
		/// </summary>
		private ManualResetEventSlim _sendEvent;

		public BulkPipeProtocolServer(IConverterService converter)
		{
			_converter = converter;
			_id = 0;
			_lock = new object();

			WindowSize = 100;
			MaxPacketSize = 5000;
		}

		public int MaxPacketSize {
			get;
			set;
		}

		public int WindowSize {
			get;
			set;
		}

		public void SetRequestListener(OnRequestReceived<Response, Request> listener)
		{
			_requestListener = listener;
		}

		protected void OnDataReceived(string address, int port, byte[] data)
		{
			BulkPacket packet = _converter.FromBytes<BulkPacket>(data);

			if (packet.Command == 2)
			{
				HandleResponses(packet);
				return;
			}

			HandleData(packet, address, port);
		}

		private void HandleResponses(BulkPacket packet)
		{
			// The |= keeps a failure latched until the next completed request clears it.
			_failedToSend |= packet.Status == 1;
			_sendEvent.Set();
		}

		private void ResetTransaction(BulkPacket packet)
		{
			_packets = new List<BulkPacket>();
			_totalBytesReceived = 0;
			// Adopts the sender's window size, so this side acknowledges, and later sends, on the
			// same window boundaries as the peer.
			WindowSize = packet.WindowSize;
		}

		private void CheckAndSendResponse(BulkPacket packet, string address, int port)
		{
			// Acknowledges packet 0 and every WindowSize-th packet; with a WindowSize of 100,
			// indexes 0, 100 and 200 get a reply.
			if (packet.Index == 0 || packet.Index % WindowSize == 0)
			{
				byte[] data = _converter.ToBytes<BulkPacket>(BulkUtility.GenerateResponsePacket(2, string.Empty));
				_pipe.WriteData(data, 0, data.Length, address, port);
			}
		}

		private void CheckAndHandleComplete(BulkPacket packet, string address, int port)
		{
			// Accepted packets never push the sum past TotalBytes, so equality is reached exactly
			// when the last byte arrives.
			if (_totalBytesReceived == packet.TotalBytes)
			{
				Request req = _converter.FromBytes<Request>(BulkUtility.GenerateByteArray(_packets));
				ResponsePointer<Response> rep = _requestListener.Invoke(req);
				Response responseData = rep.Response;

				// A new event is created so acknowledgements from an earlier send cannot release
				// this one.
				_failedToSend = false;
				_sendEvent = new ManualResetEventSlim();
				_totalBytesReceived = 0;
				_id++;
				_packets = null;
				// Progress is reported only if the listener returned a BulkResponsePointer;
				// otherwise the cast gives null.
				SendResponse(responseData, address, port, rep as BulkResponsePointer<Response>);
			}
		}

		private void HandleData(BulkPacket packet, string address, int port)
		{
			bool accepted = false;

			lock (_lock)
			{
				// A missing list, an empty one, or a packet with a different Id starts a new
				// transaction and discards any partial data.
				if (_packets == null || _packets.Count == 0 || _packets[0].Id != packet.Id)
				{
					ResetTransaction(packet);
				}

				int expectedTotal = _packets.Count > 0 ? _packets[0].TotalBytes : packet.TotalBytes;

				// Rejects null data, a TotalBytes that differs from the first packet's, and data
				// that would exceed the total. The long cast keeps the sum from wrapping. For
				// example, with a total of 12000 and 10000 received, up to 2000 more bytes are
				// accepted.
				if (packet.Data != null && packet.TotalBytes == expectedTotal && (long)_totalBytesReceived + packet.Data.Length <= expectedTotal)
				{
					_packets.Add(packet);
					_totalBytesReceived += packet.Data.Length;
					accepted = true;
				}
			}

			// A rejected packet gets neither an acknowledgement nor a completion check.
			if (!accepted)
			{
				return;
			}

			CheckAndSendResponse(packet, address, port);
			CheckAndHandleComplete(packet, address, port);
		}

		public void SendResponse(Response response, string address, int port, BulkResponsePointer<Response> pointer = null)
		{
			// For example, a 12000-byte response with a MaxPacketSize of 5000 becomes three
			// packets of 5000, 5000 and 2000 bytes, at indexes 0 to 2.
			List<BulkPacket> packets = BulkUtility.GenerateDataPackets(_converter.ToBytes<Response>(response), MaxPacketSize, _id, WindowSize);
			int count = 0;
			int totalBytes = 0;
			int waitCount = 0;
			DateTime before = DateTime.Now;
			BulkPacket lastResponse = null;

			foreach (BulkPacket packet in packets)
			{
				lastResponse = packet;
				byte[] bytes = _converter.ToBytes<BulkPacket>(packet);
				_pipe.WriteData(bytes, 0, bytes.Length, address, port);
				totalBytes += packet.Data.Length;

				// Wait for the receiver to acknowledge the start of each window.
				if (count == 0 || count % WindowSize == 0)
				{
					// A timeout or a failure status stops sending. The remaining packets are
					// skipped, but the logging and pointer signalling below still run.
					if (!_sendEvent.Wait(DEFAULT_WAIT_TIME))
					{
						break;
					}

					// Reset here so the next window waits for a fresh acknowledgement.
					_sendEvent.Reset();

					if (_failedToSend)
					{
						break;
					}
				}

				count++;
				if (pointer != null) 
				{
					// With three packets, progress reads 33, 66 and then 100.
					pointer.Progress = (int)(count * 100.0 / packets.Count);
				}
			}

			TimeSpan timeSpan = DateTime.Now - before;
			// Bytes per second divided by 1000 gives KB/s, and times 0.001 gives MB/s.
			double kbs = (totalBytes / (timeSpan.TotalMilliseconds / 1000.0)) / 1000.0; 
			double mbs = kbs * 0.001;

			Logger.GetLogger().Log("-----------------------------------------------------");
			Logger.GetLogger().Log("Last packet: Id: {0} Status: {1} Command:{2} TotalBytes:{3}", lastResponse.Id, lastResponse.Status, lastResponse.Command, lastResponse.TotalBytes);
			Logger.GetLogger().Log("Server Send: Total Packets: {0} KB/s: {1} MB/s: {2}", count, kbs, mbs);
			Logger.GetLogger().Log("Server Send: Elapsed Time: {0} Total Byte: {1}", DateTime.Now - before, totalBytes);
			Logger.GetLogger().Log("Server Send: Number of waits (for server response): {0}", waitCount);
			Logger.GetLogger().Log("-----------------------------------------------------");

			if (pointer != null) 
			{
				pointer.Progress = 100;
				// Releases callers waiting on SentResetEvent whether or not every packet went out.
				pointer.SentResetEvent.Set();
			}
		}

		/// <summary>
		/// Detaches the previous pipe first, so only one pipe feeds OnDataReceived.
		/// </summary>
		public void SetPipe(FoundationPipe pipe)
		{
			if (_pipe != null)
			{
				_pipe.SetOnDataReceived(null);
			}

			_pipe = pipe;
			_pipe.SetOnDataReceived(OnDataReceived);
		}

		public FoundationPipe GetPipe()
		{
			return _pipe;
		}
	}
}
