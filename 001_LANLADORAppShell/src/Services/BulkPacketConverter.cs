/*
 * Converts BulkPacket objects to and from byte arrays by handing each call to a
 * JsonZipConverterService set up with UTF-8. The ByteEncoding property reads and writes that inner
 * service's encoding, so a change affects both directions.
 */
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;
using System.Text;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services
{
    public class BulkPacketConverter : IConverter<BulkPacket>
    {
        private readonly JsonZipConverterService _converter;

		public BulkPacketConverter()
        {
			_converter = new JsonZipConverterService 
			{
				ByteEncoding = Encoding.UTF8
			};
        }

		public Encoding ByteEncoding { get { return _converter.ByteEncoding; } set { _converter.ByteEncoding = value; } }

		public BulkPacket FromBytes(byte[] data)
		{
			return _converter.FromBytes<BulkPacket>(data);
		}

		public byte[] ToBytes(BulkPacket obj)
		{
			return _converter.ToBytes(obj);
		}
    }
}
