/*
 * Runs the host tests' Session with an instrument process as the app's only bonded Bluetooth
 * device. The constructor takes the carrier serial number and port from the fixture and publishes
 * them, as serial=port, in the variable BluetoothAdapter reads. ScanAndConnect builds the commands
 * that open the connect page, scan that serial, wait, go back and wait for the home tiles; it then
 * appends the test's own commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Bluetooth;
using Gemini.Tests.Instrument;
using Xunit;

namespace Gemini.Tests.AppShell
{
    /// <summary>
    /// The AppShell's example start on the Android host with the instrument stand-in as its one bonded
    /// Bluetooth device, named by the carrier's serial number as a Rogue advertises itself.
    /// </summary>
    [Collection("AppShell")]
    public class AppShellInstrumentTests : IClassFixture<InstrumentProcess>, IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("appshell-instrument").FullName;
        private readonly string _carrier;
        private readonly int _port;

        public AppShellInstrumentTests(InstrumentProcess instrument)
        {
            _carrier = (string)instrument.Settings["carrierSerialNumber"];
            _port = instrument.Port;
            // This is set in the constructor, before any Run, so the host started inside the
            // isolated run finds the device. A serial S and port 5000 give "S=5000".
            Environment.SetEnvironmentVariable(BluetoothAdapter.DevicesSetting, _carrier + "=" + instrument.Port);
        }

        public void Dispose()
        {
            // The app's threads may still be writing its logs there.
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }

        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            // The scenario is the host tests' Session, so startup, command handling and the
            // returned screen and output are the same.
            return IsolatedScenario.Run(typeof(AppShellHostTests), nameof(AppShellHostTests.Session), _data, commands, waitFor);
        }

        private string[] ScanAndConnect(params string[] then)
        {
            // "back" returns from the connect page, and waiting for "Quick Apps" makes later
            // commands start from the home page.
            var commands = new List<string> { "click drawer", "click Connect Rogue", "?Scan to connect", "click Scan to connect", "scan " + _carrier, "wait 3000", "back", "?Quick Apps" };
            commands.AddRange(then);
            return commands.ToArray();
        }

        [Fact]
        public void ScanningTheInstrumentsNamePairsAndConnectsAndTheHeaderShowsItsSerial()
        {
            // The final wait is for the quoted serial, which appears once the header shows the
            // connected device.
            var connected = Run("\"" + _carrier + "\"", ScanAndConnect());
            Assert.Contains("toast: Successfully connected to " + _carrier, connected["output"]);
            Assert.Contains("Label \"" + _carrier + "\"", connected["screen"]);
        }

        [Fact]
        public void TheFileBrowserListsAFileTheInstrumentHoldsAndPullsItWhole()
        {
            // The command list waits for the stored file's name to be listed before clicking it,
            // then waits for its content.
            var pulled = Run("held by the instrument", ScanAndConnect("click File browser", "?" + InstrumentProcess.StoredFile, "click " + InstrumentProcess.StoredFile));
            Assert.Contains("TextView Message \"held by the instrument\"", pulled["screen"]);
        }

        [Fact]
        public void TheWirelessPagesTcpEntriesConnectTheMonitorToTheTypedPort()
        {
            // This path uses no scan. It chooses a Picker item, types the fixture's port into
            // "Entry:1" and restarts the monitor.
            var connected = Run("Launch Remote Debugging App", "click Wireless", "?Wireless Configuration", "item Picker 1", "text Entry:1 " + _port, "click Restart Connection Monitor");
            Assert.Contains("Button \" Launch Remote Debugging App \"", connected["screen"]);
        }
    }
}
