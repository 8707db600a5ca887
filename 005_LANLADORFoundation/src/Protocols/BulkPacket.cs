/*
 * One frame of the bulk protocol. It is either a chunk of payload with its position and the total
 * size, or an acknowledgement whose Command, Status and Message carry the peer's result.
 */
namespace LANLADOR.Foundation.Protocols
{
    public class BulkPacket
    {
        public int Id { get; set; }

        public byte [] Data { get; set; }

        public int Command { get; set; }

        public int Status { get; set; }

        public string Message { get; set; }

        public int Index { get; set; }

        public int TotalBytes { get; set; }

        public int WindowSize { get; set; }
    }
}
