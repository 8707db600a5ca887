using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.Bluetooth;
using Gemini.Tests.Instrument;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>
    /// G14 and G18: Gemini's manual mode and software updates against the instrument stand-in, paired from the
    /// start by scanning its carrier's name.
    /// </summary>
    [Collection("Gemini")]
    public class ManualAndUpdateTests : IClassFixture<InstrumentProcess>, IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-manual").FullName;
        private readonly InstrumentProcess _instrument;
        private readonly string _carrier;

        public ManualAndUpdateTests(InstrumentProcess instrument)
        {
            _instrument = instrument;
            _carrier = (string)instrument.Settings["carrierSerialNumber"];
            Environment.SetEnvironmentVariable(BluetoothAdapter.DevicesSetting, _carrier + "=" + instrument.Port);
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        private Dictionary<string, string> Run(string waitFor, params string[] then)
        {
            var commands = new List<string> { "?activity Gemini.Activities.RogueSelectActivity", "click Scan to Connect", "scan " + _carrier, "wait 3000",
                "home", "?connected_status_device \"" + _carrier + "\"" };
            commands.AddRange(then);
            return IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands.ToArray(), waitFor);
        }

        [Fact]
        public void TheOpmReadsTheInstrumentsPower()
        {
            JObject settings = _instrument.Settings;
            double power = (double)settings["sourcePowerDbm"] - (double)settings["link"]["lossDb"]["1310"];
            string reading = "1310 nm | " + power.ToString("0.00", CultureInfo.InvariantCulture) + " dBm";

            var screen = Run(reading, "wait 2000", "click Manual Test", "?manual_mode_opm_button \"OPM\"\n", "click OPM")["screen"];
            Assert.Contains(reading, screen);
        }
    }
}
