using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Bluetooth;
using Gemini.Tests.Instrument;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>
    /// Gemini's instrument jobs (G9-G12) from its start on the host, with the instrument stand-in as its one bonded
    /// Bluetooth device, named by the carrier's serial number as a Rogue advertises itself.
    /// </summary>
    [Collection("Gemini")]
    public class InstrumentJobTests : IClassFixture<InstrumentProcess>, IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-instrument").FullName;
        private readonly string _carrier;

        public InstrumentJobTests(InstrumentProcess instrument)
        {
            _carrier = (string)instrument.Settings["carrierSerialNumber"];
            Environment.SetEnvironmentVariable(BluetoothAdapter.DevicesSetting, _carrier + "=" + instrument.Port);
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            return IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands, waitFor);
        }

        /// <summary>Device select opens at the start; the carrier's name scanned pairs it, and device select closes.</summary>
        private string[] ScanAndPair(params string[] then)
        {
            var commands = new List<string> { "?activity Gemini.Activities.RogueSelectActivity", "click Scan to Connect", "scan " + _carrier, "?activity Gemini.Activities.LoginActivity", "home" };
            commands.AddRange(then);
            return commands.ToArray();
        }

        [Fact]
        public void ScanningTheCarrierPairsItKeepsItAndTheStatusShowsIt()
        {
            var paired = Run("connected_status_device \"" + _carrier + "\"", ScanAndPair());
            Assert.Contains("connected_status_device \"" + _carrier + "\"", paired["screen"]);
            Assert.Contains("toast: Connected to " + _carrier, paired["output"]);
            Assert.Contains(_carrier, File.ReadAllText(Path.Combine(_data, "shared_prefs", "preferences.json")));
        }
    }
}
