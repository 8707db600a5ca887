/*
 * Supplies connection settings loaded lazily from foundation/config.json, with built-in defaults.
 * Every property getter first calls SetFieldsIfNotSet, which deserializes the JSON file into
 * private fields. Each getter then returns its field, or a default when the field is null.
 */
using System.IO;
using LANLADOR.Foundation.Common;
using Newtonsoft.Json;


namespace LANLADOR.Foundation.Android
{
	public class ConfigurationService : IConfigurationService
	{
		/// <summary>
		/// Maps the hyphenated JSON keys onto fields; absent string keys stay null and absent
		/// booleans stay false.
		/// </summary>
		[JsonObject]
		private class ConfigItem
		{
			[JsonProperty("tcp-enabled")]
			public bool TcpEnabled;

			[JsonProperty ("local-enabled")]
			public bool LocalEnabled;

			[JsonProperty("ip-address")]
			public string IpAddress;

			[JsonProperty("port")]
			public string Port;

			[JsonProperty("serial-number")]
			public string SerialNumber;

			[JsonProperty ("local-name")]
			public string SocketName;
		}

		private static readonly string FoundationDir = "foundation";
		private static readonly string ConfigFile = "config.json";

		/// <summary>
		/// This is a relative path, resolved against the process's current directory, as is the
		/// directory checked by IsFoundation.
		/// </summary>
		private readonly string ConfigPath = Path.Combine(FoundationDir, ConfigFile);
		private readonly string DEFAULT_IP_ADDRESS = "127.0.0.1";
		private readonly string DEFAULT_PORT = "1234";
		private readonly string DEFAULT_SERIAL_NUMBER = string.Empty;
		private readonly string DEFAULT_SOCKET_NAME = "lanlador.local.socket";

		private bool? _tcpEnabled;
		private bool _localEnabled;
		private string _ipAddress;
		private string _port;
		private string _serialNumber;
		private string _socketName;

		private bool _fieldsSet;

		/// <summary>
		/// The flag is set even when the file is missing or deserializes to null, so the file is
		/// not checked again. If reading or parsing throws, the flag stays unset and the next
		/// property access retries.
		/// </summary>
		private void SetFieldsIfNotSet()
		{
			if (_fieldsSet)
				return;

			SetFieldsFromFile();
			_fieldsSet = true;
		}

		private void SetFieldsFromFile()
		{
			if (File.Exists(ConfigPath))
			{
				using (StringReader reader = new StringReader(File.ReadAllText(ConfigPath)))
				{
					ConfigItem conf = JsonConvert.DeserializeObject<ConfigItem>(reader.ReadToEnd());
					if (conf == null)
						return;

					_tcpEnabled = conf.TcpEnabled;
					_localEnabled = conf.LocalEnabled;
					_ipAddress = conf.IpAddress;
					_port = conf.Port;
					_serialNumber = conf.SerialNumber;
					_socketName = conf.SocketName;
				}
			}
		}

		public bool IsFoundation
		{
			get
			{
				return Directory.Exists (FoundationDir);
			}
		}

		public bool IsTcpEnabled
		{
			get
			{
				SetFieldsIfNotSet();

				// After a file with settings is loaded, _tcpEnabled always has a value, and a missing
				// "tcp-enabled" key reads as false. Only when there is no file, or it holds no
				// settings, does the presence of the foundation directory decide.
				return _tcpEnabled ?? IsFoundation;
			}
		}

		public bool IsLocalEnabled
		{
			get
			{
				SetFieldsIfNotSet ();

				// Stays false unless a loaded file sets local-enabled to true.
				return _localEnabled;
			}
		}

		public string IpAddress
		{
			get
			{
				SetFieldsIfNotSet ();

				return _ipAddress ?? DEFAULT_IP_ADDRESS;
			}
		}

		public string Port
		{
			get
			{
				SetFieldsIfNotSet ();

				return _port ?? DEFAULT_PORT;
			}
		}

		public string SerialNumber
		{
			get
			{
				SetFieldsIfNotSet ();

				return _serialNumber ?? DEFAULT_SERIAL_NUMBER;
			}
		}

		public string SocketName
		{
			get
			{
				SetFieldsIfNotSet ();

				return _socketName ?? DEFAULT_SOCKET_NAME;
			}
		}
	}
}
