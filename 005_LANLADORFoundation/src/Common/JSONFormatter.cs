using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text;


namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// This class converts JSON messages to byte arrays in preparation for network transmission.
	/// This should be used in conjunction with the <see cref="JSONProtocol"/>.
	/// The JSON protocol ensures that any reliability, correlation and ordering needed for working JSON messaging.
	/// 
	/// For a more stye guide version of this protocol see: http://www.jsonrpc.org/specification_v1
	/// </summary>
	public static class JSONFormatter
	{
		/// <summary>
		/// Creates a JSON version of the message dictionary.
		/// </summary>
		/// <returns>The JSON string.</returns>
		/// <param name="dict">The message dictionary.</param>
		public static string ToString(Dictionary<string,string> dict)
		{
			// Values must be strings, so nested objects and numbers have to be pre-encoded by the
			// caller.
			return JsonConvert.SerializeObject (dict);
		}

		/// <summary>
		/// Takes a JSON message string and converts it into a Dictionary.
		/// </summary>
		/// <returns>The dictionary.</returns>
		/// <param name="data">The JSON encoded message.</param>
		public static Dictionary<string,string> FromString(string data)
		{
			return JsonConvert.DeserializeObject<Dictionary<string, string>> (data);
		}

		/// <summary>
		/// Converts a message dictionary into a point formatted UTF-8 byte array. The byte array can be sent directly over a <see cref="FoundationPipe"/>.
		/// </summary>
		/// <returns>Serialized JSON message.</returns>
		/// <param name="dict">The message dictionary.</param>
		public static byte[] ToBytes(Dictionary<string,string> dict)
		{
			String jsonMsg = JsonConvert.SerializeObject (dict);
			return Encoding.UTF8.GetBytes (jsonMsg);
		}

		/// <summary>
		/// Converts a JSON encoded UTF-8 byte array into a mutable message dictionary that can be easily changed and resent.
		/// </summary>
		/// <returns>The bytes.</returns>
		/// <param name="data">The JSOn encoded data.</param>
		public static Dictionary<string, string> FromBytes(byte[] data)
		{
			// Decodes the whole array as UTF-8. JSON that is not a flat string map makes Json.NET
			// throw.
			return JsonConvert.DeserializeObject<Dictionary<string, string>> (Encoding.UTF8.GetString(data, 0, data.Length));
		}
	}
}
