/*
 * Serializes objects to GZip-compressed JSON and back by wrapping one JsonConverterService.
 * ToBytes writes the JSON bytes through a GZipStream, and FromBytes inflates the whole payload
 * into memory before handing it to the JSON service. The encoding and the per-type converter
 * registry live in that inner instance, so types registered here shape the JSON before it is
 * compressed.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using LANLADOR.Foundation.Converter;

namespace LANLADOR.AppShell.Services
{
    /// <summary>
    /// JSON as the Foundation's JsonConverterService writes it, compressed with GZip.
    /// </summary>
    public class JsonZipConverterService : IConverterService
    {
        private readonly JsonConverterService _json = new JsonConverterService();

        public Encoding ByteEncoding { get { return _json.ByteEncoding; } set { _json.ByteEncoding = value; } }

        public byte[] ToBytes<T>(T obj)
        {
            using (var output = new MemoryStream())
            {
                // leaveOpen is true, and this block must end before ToArray because disposing the
                // GZipStream writes its final block while the MemoryStream stays readable.
                using (var zip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    var json = _json.ToBytes(obj);
                    zip.Write(json, 0, json.Length);
                }
                return output.ToArray();
            }
        }

        public T FromBytes<T>(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var json = new MemoryStream())
            {
                input.CopyTo(json);
                return _json.FromBytes<T>(json.ToArray());
            }
        }

        public void RegisterType<T>(IConverter<T> converter) => _json.RegisterType(converter);

        public void UnregisterType<T>() => _json.UnregisterType<T>();

        public IConverter<T> GetConverter<T>() => _json.GetConverter<T>();
    }
}
