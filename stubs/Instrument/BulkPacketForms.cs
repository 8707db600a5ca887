// The instrument stand-in's bulk packets in the form each phone app sends them: Gemini's as plain JSON, the
// AppShell's as GZip-compressed JSON (its BulkPacketConverter); a reply takes the form of the last packet read.
using System.IO;
using System.IO.Compression;
using System.Text;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;

namespace Instrument
{
    public class BulkPacketForms : IConverter<BulkPacket>
    {
        private readonly JsonConverterService _json = new JsonConverterService { ByteEncoding = Encoding.UTF8 };
        private volatile bool _zipped;

        public BulkPacket FromBytes(byte[] data)
        {
            bool zipped = data.Length > 1 && data[0] == 0x1f && data[1] == 0x8b;
            _zipped = zipped;
            if (!zipped)
                return _json.FromBytes<BulkPacket>(data);
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var json = new MemoryStream())
            {
                input.CopyTo(json);
                return _json.FromBytes<BulkPacket>(json.ToArray());
            }
        }

        public byte[] ToBytes(BulkPacket packet)
        {
            byte[] json = _json.ToBytes(packet);
            if (!_zipped)
                return json;
            using (var output = new MemoryStream())
            {
                using (var zip = new GZipStream(output, CompressionLevel.Optimal, true))
                    zip.Write(json, 0, json.Length);
                return output.ToArray();
            }
        }
    }
}
