/*
 * Builds acknowledgement packets, splits payloads into indexed data packets, and rebuilds payloads
 * from them. Command 1 marks data and Command 2 marks an acknowledgement, which matches how
 * BulkPipeProtocolServer dispatches incoming packets.
 */
using System;
using System.Collections.Generic;

namespace LANLADOR.Foundation.Protocols
{
	/// <summary>
	/// Class containing methods that will be useful for both client and server when doing Bulk Transactions
	/// </summary>
	public static class BulkUtility
	{
		#region Public Methods

		/// <summary>
		/// Generates a Response packet with the provided information.
		/// </summary>
		/// <param name="status">Status</param>
		/// <param name="message">Message</param>
		/// <returns>BulkPacket</returns>
		public static BulkPacket GenerateResponsePacket(int status, string message)
		{
			BulkPacket packet = new BulkPacket ();
			packet.Command = 2;
			packet.Status = status;
			packet.Message = message;

			return packet;
		}

		/// <summary>
		/// Generates a Byte Array from the contents of a list of packets. This method assumes that each packet contains a copy of the total amount of bytes of the transaction
		/// and they contain a unique identifier that will be useful when rebuilding the packet. The method also assumes each packet can fit in available memory.
		/// </summary>
		/// <param name="packets">Packets</param>
		/// <returns>Byte[]</returns>
		public static byte[] GenerateByteArray(List<BulkPacket> packets)
		{
			// Sorts the caller's list in place by Index, so packets that arrived out of order
			// still rebuild the original byte order.
			packets.Sort ((x, y) => x.Index.CompareTo (y.Index));

			int index = 0;
			// The buffer is sized from the first packet's TotalBytes. An empty list throws
			// ArgumentOutOfRangeException here.
			byte[] data = new byte[packets [0].TotalBytes];

			foreach (var packet in packets)
			{
				// Stops any write past the buffer. Packets that together carry fewer than
				// TotalBytes leave zero bytes at the end.
				if (packet.Data == null || packet.Data.Length > data.Length - index)
				{
					throw new ArgumentException("Packet data exceeds the total number of bytes of the transaction.", "packets");
				}

				foreach (byte b in packet.Data)
				{
					data[index++] = b;
				}
			}

			return data;
		}

		/// <summary>
		/// Generates a list of packets from a Byte Array.
		/// </summary>
		/// <param name="data">Data</param>
		/// <param name="maxSize">The maximum size of a packet.</param>
		/// <param name="id">A packet identifier</param>
		/// <param name="windowSize">The size of the Window.</param>
		/// <returns>A list of packets</returns>
		public static List<BulkPacket> GenerateDataPackets(byte[] data, int maxSize, int id, int windowSize)
		{
			List<BulkPacket> retval = new List<BulkPacket> ();

			int index = 0;
			// maxSize must be above zero for position to advance. Empty data yields an empty list.
			int position = 0;

			while (position < data.Length)
			{
				// The last chunk takes whatever remains: 7 bytes with a maxSize of 3 give sizes 3,
				// 3 and 1.
				int nextSize = (position + maxSize > data.Length) ? data.Length - position : maxSize;
				byte[] nextData = new byte[nextSize];

				Array.Copy (data, position, nextData, 0, nextSize);

				BulkPacket nextPacket = new BulkPacket ();
				nextPacket.Command = 1;
				nextPacket.Data = nextData;
				// Every packet repeats TotalBytes, Id and WindowSize, so the receiver can size and
				// check the transaction from any single packet.
				nextPacket.TotalBytes = data.Length;
				nextPacket.Index = index;
				nextPacket.Id = id;
				nextPacket.WindowSize = windowSize;

				retval.Add (nextPacket);

				index++;
				position += nextData.Length;
			}

			return retval;
		}

		#endregion
	}
}
