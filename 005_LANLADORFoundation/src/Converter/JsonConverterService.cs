/*
 * Serializes any type to a JSON string with Newtonsoft and encodes it with ByteEncoding, which is
 * UTF-16 little-endian by default. Registration calls throw NotSupportedException.
 */
using System;
using Newtonsoft.Json;
using System.Text;

namespace LANLADOR.Foundation.Converter
{
	public class JsonConverterService: IConverterService
	{
		#region IConverterService implementation

		public JsonConverterService()
		{
			ByteEncoding = Encoding.Unicode;
		}

		/// <summary>
		/// Sender and receiver must use the same encoding, or FromBytes decodes the wrong text.
		/// </summary>
		public Encoding ByteEncoding {
			get;
			set;
		}

		public T FromBytes<T>(byte[] data)
		{
			return JsonConvert.DeserializeObject<T>(this.ByteEncoding.GetString(data, 0, data.Length));
		}

		public IConverter<T> GetConverter<T>()
		{
			throw new NotSupportedException ();
		}

		public void RegisterType<T>(IConverter<T> converter)
		{
			throw new NotSupportedException ();
		}

		public void UnregisterType<T>()
		{
			throw new NotSupportedException ();
		}

		public byte[] ToBytes<T>(T obj)
		{
			var jsonString = JsonConvert.SerializeObject(obj);
			return this.ByteEncoding.GetBytes(jsonString);
		}

		#endregion
	}
}
