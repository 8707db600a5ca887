using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Bluetooth;
using Gemini.Tests.Instrument;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>
    /// Gemini's manual mode and software updates against the instrument stand-in, paired from the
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

        /// <summary>A session from Home once the instrument is connected: paired by scanning its name, else reconnected by itself.</summary>
        private Dictionary<string, string> Run(string waitFor, bool pair, params string[] then)
        {
            var commands = new List<string>();
            if (pair)
                commands.AddRange(new[] { "?activity Gemini.Activities.RogueSelectActivity", "click Scan to Connect", "scan " + _carrier, GeminiApp.ReconnectEnds });
            commands.AddRange(new[] { "home", "?connected_status_device \"" + _carrier + "\"" });
            commands.AddRange(then);
            return IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands.ToArray(), waitFor);
        }

        [Fact]
        public void TheOpmReadsTheInstrumentsPower()
        {
            var screen = Run(" dBm", true, "wait 2000", "click Manual Test", "?manual_mode_opm_button \"OPM\"\n", "click OPM")["screen"];

            // The meter reads the far source's power less the simulated link's loss at the wavelength shown.
            Match reading = Regex.Match(screen, @"(\d+) nm \| (-?[\d.]+) dBm");
            JObject settings = _instrument.Settings;
            double power = (double)settings["sourcePowerDbm"] - (double)settings["link"]["lossDb"][reading.Groups[1].Value];
            Assert.Equal(power.ToString("0.00", CultureInfo.InvariantCulture), reading.Groups[2].Value);
        }

        [Fact]
        public void TheOrlReadsTheLinksReturnLossAfterTheOrlReference()
        {
            var screen = Run(" dB\n", true, "wait 2000", "click Manual Test", "?manual_mode_orl_button \"ORL\"\n", "click ORL", "?btn_start_stop", "click btn_start_stop",
                "?Reference the unit", "click Button1", "?engine_reference_button", "wait 500", "click engine_reference_button:1", "?referencingTestMethod", "item referencingTestMethod 6",
                "click Continue", "?referencingStepNext", "click Next", "wait 3000", "click Next", "wait 3000", "click Next", "?referencingdonebtn",
                "click Done", "?referenceCompleteBtn", "click referenceCompleteBtn", "?btn_start_stop \"Start\"", "click btn_start_stop")["screen"];

            // The ORL computed from the reference's open and terminated cord and the link's reflection is the link's.
            Match reading = Regex.Match(screen, @"(\d+) nm \| ([\d.]+) dB");
            Assert.Equal(((double)_instrument.Settings["link"]["orlDb"]).ToString("0.0", CultureInfo.InvariantCulture), reading.Groups[2].Value);
        }

        [Fact]
        public void APackageFromTheCloudIsInstalledOnTheInstrument()
        {
            string software = Directory.CreateTempSubdirectory("gemini-software").FullName;
            File.WriteAllText(Path.Combine(software, "carrier.bin"), "carrier software 1.1");
            File.WriteAllText(software + ".json", "{\"users\":[],\"software\":[{\"pkg\":\"rogue1.carrier\",\"version\":\"1.1\",\"url\":\"software/carrier.bin\"}]}");
            using (var miteto = MitetoServer.Server.Start(0, software + ".json", null, software))
            {
                GeminiApp.SetMitetoUrl(_data, miteto.BaseUrl);
                string[] toUpdates = { "wait 2000", "click Remote Mode", "?sm_engine_toggle", "menu Home", "?Updates", "click Updates", "?activity Gemini.Activities.UpdateActivity" };

                // The row names the package the instrument lacks; once pushed, the instrument is told to install it.
                string started = "carrier 1.1 | Done |";
                Assert.Contains(started, Run(started, true, toUpdates.Concat(new[] { "?carrier 1.1 | Waiting to download", "click update_button" }).ToArray())["screen"]);

                // The instrument now reports the version it was sent, so the next start finds nothing newer, and nothing is pending.
                string none = Run("No updates available.", false, toUpdates)["screen"];
                Assert.Contains("No updates available.", none);
                Assert.DoesNotContain("Waiting to download", none);
            }
            File.Delete(software + ".json");
            Directory.Delete(software, true);
        }
    }
}
