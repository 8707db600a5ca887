/*
 * Tests how AutoConnectService picks a connection service from IConfigurationService. With
 * IsFoundation it connects over TCP to the configured address, port and serial. Without it, it
 * reconnects over Bluetooth to the last device reported as connected on the messenger, and stores
 * that device's name in preferences. RecordingMonitor stands in for the connection monitor and
 * keeps what Start was given.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;
using Xamarin.Essentials;
using Xunit;

namespace Gemini.Tests.RoguePlatform
{
    /// <summary>Auto-connect chooses the connection service from the configuration.</summary>
    public class AutoConnectTests
    {
        [Fact]
        public async Task OnTheCarrierItConnectsOverTcpWithTheConfiguredSerial()
        {
            // A listening instrument node, disposed at the end of the block.
            using (var instrument = new TcpNode("30101", true))
            {
                var messenger = new Messenger();
                var changes = ConnectionMonitorTests.Changes(messenger);
                var monitor = ConnectionMonitorTests.NewMonitor(messenger);
                // The link creator sits on a second, non-listening node and records each link it
                // creates.
                var creator = new TcpDataLinkCreator(new TcpNode("30102", false).Router);
                // The port is the one the instrument node actually listens on, turned into a
                // string.
                var config = new Config() { IsFoundation = true, SerialNumber = "SN-7", IpAddress = "127.0.0.1", Port = instrument.Port.ToString() };
                var auto = new AutoConnectService(messenger, config, monitor, new ConnectionParameterUtility(config),
                    new BluetoothConnectionService(null, creator), new TCPConnectionService(new TcpUtility(), creator), new LocalConnectionService(null, creator));

                Assert.True(await auto.Connect("com.lanlador.app"));
                ConnectionMonitorTests.AssertNext(changes, true, "SN-7");
                // The fourth value recorded for the first link created is the app id passed to
                // Connect.
                Assert.Equal("com.lanlador.app", creator.Created[0][3]);
                // A second Connect returns false while the first connection stands.
                Assert.False(await auto.Connect("com.lanlador.app"));
                // The monitor is stopped inside the using block, before the instrument node is
                // disposed.
                await monitor.Stop();
            }
        }

        [Fact]
        public async Task OffTheCarrierItReconnectsOverBluetoothToTheLastConnectedDevice()
        {
            // A preferences file unique to this run, so a device name saved by another run cannot
            // take part.
            Xamarin.Essentials.Preferences.FilePath = Path.Combine(Path.GetTempPath(), "rogue-prefs-" + Guid.NewGuid() + ".json");
            var messenger = new Messenger();
            var monitor = new RecordingMonitor();
            var config = new Config() { IsFoundation = false };
            var bluetooth = new BluetoothConnectionService(null, null);
            var auto = new AutoConnectService(messenger, config, monitor, new ConnectionParameterUtility(config),
                bluetooth, new TCPConnectionService(null, null), new LocalConnectionService(null, null));

            // No device has been reported yet, so Connect fails and the monitor is never started.
            Assert.False(await auto.Connect("com.lanlador.app"));
            Assert.Null(monitor.Service);

            // RG-42 is reported connected and RG-43 disconnected, and the reconnect below goes to
            // RG-42.
            messenger.Send(new RogueConnectionChangedMessage(true, "RG-42"));
            messenger.Send(new RogueConnectionChangedMessage(false, "RG-43"));
            Assert.True(await auto.Connect("com.lanlador.app"));
            Assert.Same(bluetooth, monitor.Service);
            Assert.Equal("RG-42", monitor.Parameters.Name);
            Assert.IsType<BluetoothConnectionParameters>(monitor.Parameters);
            // The remembered name was written to the preferences file.
            Assert.Contains("RG-42", File.ReadAllText(Xamarin.Essentials.Preferences.FilePath));
        }

        /// <summary>
        /// Start keeps the service and parameters and returns true, and IsConnected and IsRunning
        /// always report false.
        /// </summary>
        private class RecordingMonitor : IRogueConnectionMonitor
        {
            public IRogueConnectionService Service;
            public IRogueConnectionParams Parameters;
            public int TimeBetweenChecksMs { get; set; }
            public bool LogStateTransitions { get; set; }
            public bool Start(IRogueConnectionService service, IRogueConnectionParams connectionParams) { Service = service; Parameters = connectionParams; return true; }
            public Task<bool> Stop() { return Task.FromResult(true); }
            public Task<bool> IsConnected() { return Task.FromResult(false); }
            public bool IsRunning() { return false; }
        }

        internal class Config : IConfigurationService
        {
            public bool IsFoundation { get; set; }
            public bool IsTcpEnabled { get; set; }
            public bool IsLocalEnabled { get; set; }
            public string IpAddress { get; set; }
            public string Port { get; set; }
            public string SerialNumber { get; set; }
            public string SocketName { get; set; }
        }
    }
}
