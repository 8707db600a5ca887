/*
 * Implements the converter interface with Newtonsoft BSON serialization for any type. Converter
 * registration calls are not supported and throw NotSupportedException.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System.IO;
using MemoryStream = System.IO.MemoryStream;

namespace LANLADOR.Foundation.Converter
{
	public class BsonConvertService : IConverterService
	{
		public BsonConvertService()
		{
		}

		#region IConverterService implementation

		public T FromBytes<T>(byte[] data)
		{
			MemoryStream stream = new MemoryStream (data);
			T retValue = default(T);
			using (Newtonsoft.Json.Bson.BsonReader reader = new Newtonsoft.Json.Bson.BsonReader (stream)) {
				JsonSerializer serializer = new JsonSerializer ();
				// A BSON document has an object at its root, so when T resolves to an array
				// contract, such as a list or array, the reader must be told to read the root as
				// an array.
				reader.ReadRootValueAsArray = serializer.ContractResolver.ResolveContract (typeof(T)) is Newtonsoft.Json.Serialization.JsonArrayContract;
				retValue = serializer.Deserialize<T> (reader);
			}
			return retValue;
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
			MemoryStream retval = new MemoryStream ();
			using (Newtonsoft.Json.Bson.BsonWriter reader = new Newtonsoft.Json.Bson.BsonWriter (retval)) {
				JsonSerializer serializer = new JsonSerializer ();
				serializer.Serialize (reader, obj);
			}
			// MemoryStream.ToArray still returns the written bytes after the writer has disposed
			// the stream.
			return retval.ToArray();
		}

		#endregion
	}
}
