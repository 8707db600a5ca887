// Settings of the instrument stand-in (the Rogue carrier with its Gemini module), read from a JSON file:
// where it listens, what it reports about itself, and the simulated link its measurements are computed from.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Instrument
{
    public class InstrumentSettings
    {
        /// <summary>TCP port on 127.0.0.1; 0 takes any free port (the bound port is printed).</summary>
        [JsonProperty("port")] public int Port = 7700;
        [JsonProperty("serialNumber")] public string SerialNumber = "GEM-000123";
        [JsonProperty("remoteSerialNumber")] public string RemoteSerialNumber = "GEM-000124";
        /// <summary>The carrier's serial number, also its Bluetooth name; no dash, as the installer's package items split on '-'.</summary>
        [JsonProperty("carrierSerialNumber")] public string CarrierSerialNumber = "ROGUE000042";
        [JsonProperty("model")] public string Model = "Gemini OLTS";
        [JsonProperty("description")] public string Description = "Gemini optical loss test set (simulated)";
        [JsonProperty("firmwareVersion")] public string FirmwareVersion = "v1.0.A170";
        [JsonProperty("protocolVersion")] public string ProtocolVersion = "1.0";
        [JsonProperty("hardwareVersion")] public string HardwareVersion = "1.0";
        [JsonProperty("calibrationDate")] public string CalibrationDate = "20260101";
        /// <summary>The folder the file storage serves; relative paths are taken from the settings file's folder.</summary>
        [JsonProperty("storageFolder")] public string StorageFolder = "storage";
        /// <summary>Power each light source launches, in dBm.</summary>
        [JsonProperty("sourcePowerDbm")] public double SourcePowerDbm = -3.0;
        [JsonProperty("engines")] public List<EngineSettings> Engines = new List<EngineSettings>();
        [JsonProperty("link")] public LinkSettings Link = new LinkSettings();
        [JsonProperty("packages")] public List<PackageSettings> Packages = new List<PackageSettings>();
        /// <summary>Channels of an MPO switch joined to the module (12); 0, the default, joins none.</summary>
        [JsonProperty("mpoSwitchChannels")] public int MpoSwitchChannels;

        public static InstrumentSettings Load(string path)
        {
            var settings = JsonConvert.DeserializeObject<InstrumentSettings>(File.ReadAllText(path));
            if (!Path.IsPathRooted(settings.StorageFolder))
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                settings.StorageFolder = Path.Combine(folder, settings.StorageFolder);
            }
            if (settings.Engines.Count == 0)
                throw new InvalidDataException(path + ": at least one engine is needed");
            return settings;
        }

        /// <summary>Loss of the simulated link at a wavelength; a wavelength it does not list cannot be measured.</summary>
        public double LinkLossDb(int wavelength)
        {
            double loss;
            if (!Link.LossDb.TryGetValue(wavelength.ToString(), out loss))
                throw new ArgumentOutOfRangeException(nameof(wavelength), wavelength, "the simulated link gives no loss at this wavelength");
            return loss;
        }
    }

    public class EngineSettings
    {
        /// <summary>Physical port number (108 left, 114 right, 109/115 centre).</summary>
        [JsonProperty("port")] public int Port;
        [JsonProperty("wavelengths")] public List<int> Wavelengths = new List<int>();
        [JsonProperty("commWavelength")] public int CommWavelength;
    }

    public class LinkSettings
    {
        [JsonProperty("lengthMeters")] public double LengthMeters;
        [JsonProperty("orlDb")] public double OrlDb;
        /// <summary>The length of the units' reference cords joined, what a referencing step measures.</summary>
        [JsonProperty("cordLengthMeters")] public double CordLengthMeters = 2.0;
        /// <summary>Loss in dB, keyed by wavelength in nm.</summary>
        [JsonProperty("lossDb")] public Dictionary<string, double> LossDb = new Dictionary<string, double>();
    }

    public class PackageSettings
    {
        [JsonProperty("model")] public string Model;
        [JsonProperty("package")] public string Package;
        [JsonProperty("version")] public string Version;
    }
}
