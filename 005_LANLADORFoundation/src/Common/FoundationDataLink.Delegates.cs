/*
 * Declares the callback signatures for link and pipe events: a link closing, raw bytes arriving,
 * pipe data or errors tagged with their source address and port, and a pipe closing.
 */
using System;

namespace LANLADOR.Foundation.Common
{
    public delegate void OnDataLinkClosedListener();

    public delegate void OnDataReceivedListener(byte[] data);

    public delegate void OnPipeDataReceivedListener(String sourceAddress, int sourcePort, byte[] data);

    public delegate void OnPipeErrorReceivedListener(String sourceAddress, int sourcePort, byte[] data);

    public delegate void OnPipeClosedListener(FoundationPipe pipe);

    internal delegate void WriteEvent(String address, String eventId, byte[] data);

    /// <summary>
    /// Internal write hook: the bytes to send are the slice of data from offset spanning length,
    /// addressed to destinationAddress and destinationPort.
    /// </summary>
    internal delegate void WriteData(byte[] data, int offset, int length, String destinationAddress, int destinationPort);
}
