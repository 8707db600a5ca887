using System;
using System.Collections.Generic;
using System.IO;
using Android.Bluetooth;
using Gemini.Tests.Instrument;
using Plugin.Settings;
using Xunit;

namespace Gemini.Tests.AppShell
{
    /// <summary>
    /// The AppShell's installer between the Miteto stand-in, which lists a newer carrier package and serves its file, and
    /// the instrument stand-in, which reports the carrier package it has installed.
    /// </summary>
    [Collection("AppShell")]
    public class AppShellInstallerTests : IClassFixture<InstrumentProcess>, IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("appshell-installer").FullName;
        private readonly string _software = Directory.CreateTempSubdirectory("appshell-software").FullName;
        private readonly string _carrier;
        private readonly MitetoServer.Server _miteto;

        public AppShellInstallerTests(InstrumentProcess instrument)
        {
            _carrier = (string)instrument.Settings["carrierSerialNumber"];
            Environment.SetEnvironmentVariable(BluetoothAdapter.DevicesSetting, _carrier + "=" + instrument.Port);
            File.WriteAllText(Path.Combine(_software, "carrier.bin"), "carrier software 1.1");
            File.WriteAllText(_software + ".json", "{\"users\":[],\"software\":[{\"pkg\":\"rogue1.carrier\",\"version\":\"1.1\",\"url\":\"software/carrier.bin\",\"softwareName\":\"Rogue carrier\",\"softwareDescription\":\"Carrier software\"}]}");
            _miteto = MitetoServer.Server.Start(0, _software + ".json", null, _software);
            new FileSettings(Path.Combine(_data, "shared_prefs", "settings.json")).AddOrUpdateValue("MitetoBaseUrl", _miteto.BaseUrl);
        }

        public void Dispose()
        {
            _miteto.Dispose();
            File.Delete(_software + ".json");
            Directory.Delete(_software, true);
            // The app's threads may still be writing its logs there.
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }

        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            return IsolatedScenario.Run(typeof(AppShellHostTests), nameof(AppShellHostTests.Session), _data, commands, waitFor);
        }

        [Fact]
        public void AnUpdateListedByTheCloudIsInstalledOnTheInstrument()
        {
            var installing = Run("Please follow the instructions on the Rogue device", "click drawer", "click Connect Rogue", "?Scan to connect", "click Scan to connect",
                "scan " + _carrier, "wait 3000", "back", "?Quick Apps", "click Check for updates", "?\"Rogue carrier\"", "click Install");
            Assert.Contains("Please follow the instructions on the Rogue device", installing["screen"]);

            // The next start reconnects by itself; the instrument now reports the listed version, so no update is left.
            var after = Run("There are no updates available at this time.", "?\"" + _carrier + "\"", "click Check for updates");
            Assert.Contains("There are no updates available at this time.", after["screen"]);
        }
    }
}
