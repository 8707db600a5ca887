/*
 * Tests the phone reaching the instrument over the simulated Bluetooth adapter. A class fixture
 * starts one InstrumentProcess shared by all tests in the class. It also sets the adapter's device
 * list so that one name leads to the instrument's port and another to a port nothing listens on.
 * The full scenario runs through IsolatedScenario and is checked against the instrument's own
 * settings. The two failure tests build their own connection service with a shorter discovery
 * time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using LANLADOR.Foundation.Android;
using LANLADOR.RoguePlatform.CoreServices;
using LANLADOR.RoguePlatform.CoreServices.Android;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Gemini.Tests.Instrument
{
    /// <summary>
    /// The phone reaching the instrument: Bluetooth (the Android stand-in's adapter, whose devices come
    /// from ANDROID_BLUETOOTH_DEVICES) carrying 004's BluetoothDataLink to the instrument stand-in.
    /// </summary>
    public class InstrumentTests : IClassFixture<InstrumentTests.Instrument>
    {
        public const string DeviceName = "Rogue-Test";
        public const string SilentDeviceName = "Rogue-Off";

        /// <summary>
        /// Created once for this test class and disposed after its last test.
        /// </summary>
        public class Instrument : IDisposable
        {
            public Instrument()
            {
                Process = new InstrumentProcess();
                // Binding to port 0 gets a free port from the system; once stopped, the fixture
                // holds nothing on it, so a device mapped there does not answer.
                var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                silent.Start();
                int closedPort = ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
                silent.Stop();
                // Entries take the form name=port, separated by ';'.
                Environment.SetEnvironmentVariable(BluetoothAdapter.DevicesSetting,
                    $"{DeviceName}={Process.Port};{SilentDeviceName}={closedPort}");
            }

            public InstrumentProcess Process { get; }

            public void Dispose()
            {
                Process.Dispose();
            }
        }

        private readonly Instrument _instrument;

        public InstrumentTests(Instrument instrument)
        {
            _instrument = instrument;
        }

        [Fact]
        public void OverBluetoothGeminiOltsMeasuresTheSimulatedLinkTheModuleIsBasicAndTheStorageListsItsFile()
        {
            // The device name is passed as a string argument; the result is the scenario's
            // dictionary of strings.
            var results = IsolatedScenario.Run(typeof(BluetoothScenario), nameof(BluetoothScenario.ConnectMeasureAndListFiles), DeviceName);

            JObject settings = _instrument.Process.Settings;
            Assert.Equal((string)settings["serialNumber"], results["serial"]);
            // Only the first engine in the settings is checked, as the scenario uses the first
            // engine it gets.
            var engine = (JObject)settings["engines"][0];
            foreach (int wavelength in engine["wavelengths"].Select(w => (int)w))
            {
                double linkLoss = (double)settings["link"]["lossDb"][wavelength.ToString()];
                // Both directions must equal the configured link loss for that wavelength to 2
                // decimal places; the keys match the scenario's "loss {wavelength} {direction}".
                Assert.Equal(linkLoss, double.Parse(results[$"loss {wavelength} MainToRemote"]), 2);
                Assert.Equal(linkLoss, double.Parse(results[$"loss {wavelength} RemoteToMain"]), 2);
            }
            Assert.Equal((double)settings["link"]["lengthMeters"], double.Parse(results["length"]), 2);
            // The scenario returns names separated by commas; the stored file must be among them.
            Assert.Contains(InstrumentProcess.StoredFile, results["files"].Split(','));
            Assert.Equal("Basic", results["license"]);
        }

        [Fact]
        public async Task ADeviceOutOfRangeIsNotFoundByDiscovery()
        {
            // Uses the 3000 ms discovery time from Bluetooth(), shorter than the 5000 ms connect
            // limit.
            var connection = new BluetoothConnectionService(Bluetooth(), new AndroidDataLinkCreator());

            // The name is not in the adapter's device list, so discovery fails and the message
            // names that failure.
            var error = await Assert.ThrowsAsync<IOException>(() => connection.Connect(5000, new CancellationTokenSource(),
                new BluetoothConnectionParameters { Name = "Rogue-Elsewhere", Pair = true }));
            Assert.Contains("No Bluetooth device", error.Message);
        }

        [Fact]
        public async Task APairedDeviceThatDoesNotAnswerGetsNoLink()
        {
            var connection = new BluetoothConnectionService(Bluetooth(), new AndroidDataLinkCreator());

            // No pairing is requested; the device is known, but nothing answers on its port.
            await Assert.ThrowsAsync<IOException>(() => connection.Connect(5000, new CancellationTokenSource(),
                new BluetoothConnectionParameters { Name = SilentDeviceName }));
            // A failed connect leaves the service reporting that it is not connected.
            Assert.False(await connection.IsConnected());
        }

        private static AndroidBluetoothUtility Bluetooth()
        {
            return new AndroidBluetoothUtility(BluetoothAdapter.DefaultAdapter, new ContextWrapper(),
                new AndroidBluetoothDiscoveryUtility(), new AndroidBluetoothPairingUtility(), new AndroidBluetoothUnpairUtility()) { DiscoveryTimeoutMs = 3000 };
        }
    }
}
