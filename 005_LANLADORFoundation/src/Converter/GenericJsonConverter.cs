using System.Text;
using Newtonsoft.Json;

namespace LANLADOR.Foundation.Converter
{
    /// <summary>
    /// Converts one type to and from UTF-8 JSON, for registering with a converter service.
    /// </summary>
    public class GenericJsonConverter<T> : IConverter<T>
    {
        public byte[] ToBytes(T obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
        }

        public T FromBytes(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data, 0, data.Length));
        }
    }
}
