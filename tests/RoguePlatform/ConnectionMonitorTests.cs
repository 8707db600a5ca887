/*
 * Exercises the connection monitor's state machine against a real TCP link, a port where nothing
 * listens, and a service whose check fails. It also tests the Bluetooth service against a scripted
 * adapter. The auto-connect tests share the helpers NewMonitor, Changes and AssertNext. NewMonitor
 * wires the states, Changes queues every connection-changed message sent on a messenger, and
 * AssertNext takes the next message within five seconds and compares its Connected flag and serial
 * number. Every monitor test calls Stop at its end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;
using Xunit;

namespace Gemini.Tests.RoguePlatform
{
    /// <summary>The connection monitor and the connection services under it.</summary>
    public class ConnectionMonitorTests
    {
        /// <summary>The states wired as the bootstrappers wire them, the monitor starting from CheckConnectionState.</summary>
        internal static RogueConnectionMonitor NewMonitor(IMessenger messenger)
        {
            // Fifty milliseconds between checks keeps each drop, retry and failure well inside the
            // five-second waits of AssertNext.
            var context = new ConnectionMonitorStateContext() { TimeBetweenChecksMs = 50 };
            var factory = new ConnectionMonitorStateFactory();
            // CheckConnectionState is kept in its own variable because it is both registered with
            // the factory and handed to the monitor as its first state.
            var check = new CheckConnectionState(context, factory);
            foreach (var state in new ConnectionMonitorState[] { new AttemptConnectState(context, factory), check, new CheckStatusChangedState(context, factory),
                new CleanSlateState(context, factory), new ConnectionErrorState(context, factory), new WaitingState(context, factory) })
            {
                // Each state is registered under its full type name as given by
                // GetType().ToString().
                factory.RegisterState(state, state.GetType().ToString());
            }
            return new RogueConnectionMonitor(check, context, messenger);
        }

        internal static BlockingCollection<RogueConnectionChangedMessage> Changes(IMessenger messenger)
        {
            var changes = new BlockingCollection<RogueConnectionChangedMessage>();
            // The collection itself is the recipient token, and the messenger runs Add on
            // whichever thread sends the message, so a thread-safe BlockingCollection is needed.
            messenger.Register<RogueConnectionChangedMessage>(changes, changes.Add);
            return changes;
        }

        internal static void AssertNext(BlockingCollection<RogueConnectionChangedMessage> changes, bool connected, string serial)
        {
            RogueConnectionChangedMessage message;
            // TryTake waits up to 5000 ms, so a missing change fails with "no connection change"
            // instead of hanging the test.
            Assert.True(changes.TryTake(out message, 5000), "no connection change");
            Assert.Equal(connected, message.Connected);
            Assert.Equal(serial, message.SerialNumber);
        }

        [Fact]
        public async Task MonitorConnectsSeesTheLinkDropAndAttemptsAgain()
        {
            using (var instrument = new TcpNode("30001", true))
            {
                var app = new TcpNode("30002", false);
                var creator = new TcpDataLinkCreator(app.Router);
                var messenger = new Messenger();
                var changes = Changes(messenger);
                var monitor = NewMonitor(messenger);

                // Start returns at once; the connection itself shows up later as the first
                // message, carrying the parameters' Name as its serial number.
                Assert.True(monitor.Start(new TCPConnectionService(new TcpUtility(), creator), new TCPConnectionParameters() { Name = "SN-1", Port = instrument.Port }));
                AssertNext(changes, true, "SN-1");
                // The app node must also see the instrument's address as its peer, which shows the
                // link was really made over TCP.
                Assert.Equal("30001", await app.PeerSeen.Task.WaitAsync(TimeSpan.FromSeconds(5)));

                // Dropping the links must yield a disconnect and then, with no further action from
                // the test, a reconnect, so the creator ends up having made two links.
                instrument.DropLinks();
                AssertNext(changes, false, "SN-1");
                AssertNext(changes, true, "SN-1");
                Assert.Equal(2, creator.Created.Count);

                // Stop sends one final disconnect, after which the monitor neither runs nor
                // reports a connection.
                Assert.True(await monitor.Stop());
                AssertNext(changes, false, "SN-1");
                Assert.False(monitor.IsRunning());
                Assert.False(await monitor.IsConnected());
            }
        }

        [Fact]
        public void MonitorKeepsAttemptingWhileNothingListensAndRefusesASecondStart()
        {
            var messenger = new Messenger();
            var changes = Changes(messenger);
            var monitor = NewMonitor(messenger);
            var creator = new TcpDataLinkCreator(new FoundationRouter("30011"));
            // Binding to port 0 lets the system choose a free port; stopping the listener leaves a
            // port on which nothing listens.
            var closedPort = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closedPort.Start();
            var port = ((System.Net.IPEndPoint)closedPort.LocalEndpoint).Port;
            closedPort.Stop();

            // This utility is kept so its SocketsCreated count can show the attempts of the first
            // service.
            var utility = new TcpUtility();

            Assert.True(monitor.Start(new TCPConnectionService(utility, creator), new TCPConnectionParameters() { Name = "SN-2", Port = port }));
            // A second Start while running returns false, and its service is never used, since
            // only the first utility's count is watched.
            Assert.False(monitor.Start(new TCPConnectionService(new TcpUtility(), creator), new TCPConnectionParameters() { Name = "SN-3", Port = port }));
            // More than two sockets within five seconds shows that the monitor keeps retrying
            // after failed attempts.
            Assert.True(SpinWait.SpinUntil(() => utility.SocketsCreated > 2, 5000));

            Assert.True(monitor.IsRunning());
            // No change is announced while a connection was never made, and stopping announces
            // none either.
            Assert.Equal(0, changes.Count);
            Assert.True(monitor.Stop().Result);
            Assert.Equal(0, changes.Count);
        }

        [Fact]
        public async Task AFailedCheckDisconnectsAndStartsOver()
        {
            var messenger = new Messenger();
            var changes = Changes(messenger);
            var monitor = NewMonitor(messenger);
            var service = new FailingCheckService();

            // The parameters carry only a Name, which FailingCheckService ignores; it connects at
            // once.
            Assert.True(monitor.Start(service, new TCPConnectionParameters() { Name = "SN-4" }));
            AssertNext(changes, true, "SN-4");
            // The third IsConnected throws, so the monitor must report a disconnect and then
            // connect again.
            AssertNext(changes, false, "SN-4");
            AssertNext(changes, true, "SN-4");
            // The failed check must lead to exactly one Disconnect call on the service.
            Assert.Equal(1, service.Disconnects);
            await monitor.Stop();
        }

        /// <summary>Connects at once; its third connection check fails.</summary>
        private class FailingCheckService : IRogueConnectionService
        {
            private bool _connected;
            private int _checks;
            public int Disconnects;
            public FoundationPlatforms SupportedPlatform { get { return FoundationPlatforms.Unknown; } }
            public string Hint { get { return "test"; } }
            public Task Connect(int msTimeout, CancellationTokenSource token, IRogueConnectionParams parameters) { _connected = true; return Task.CompletedTask; }
            public Task Disconnect() { Disconnects++; _connected = false; return Task.CompletedTask; }
            public Task<bool> IsConnected()
            {
                // Interlocked keeps the count exact if checks overlap; only the third call throws,
                // and every later call reports the connected flag again.
                if (Interlocked.Increment(ref _checks) == 3) throw new IOException("check failed");
                return Task.FromResult(_connected);
            }
        }

        [Fact]
        public async Task BluetoothPairsOnlyWhenAskedAndRepairsWhenForced()
        {
            var bluetooth = new FakeBluetooth("RG-1");
            var creator = new RecordingCreator();
            var service = new BluetoothConnectionService(bluetooth, creator);

            // Without Pair the unpaired device is not paired and Connect throws IOException; the
            // adapter records no call.
            await Assert.ThrowsAsync<IOException>(() => service.Connect(1000, new CancellationTokenSource(), new BluetoothConnectionParameters() { Name = "RG-1" }));
            // RG-9 is unknown to the adapter, so ResolveDeviceFromName returns null and Connect
            // throws even with Pair set, again without pairing.
            await Assert.ThrowsAsync<IOException>(() => service.Connect(1000, new CancellationTokenSource(), new BluetoothConnectionParameters() { Name = "RG-9", Pair = true }));

            // With Pair set the device is paired exactly once, the socket opens, and the creator
            // gets the device name as its second argument.
            await service.Connect(1000, new CancellationTokenSource(), new BluetoothConnectionParameters() { Name = "RG-1", Pair = true });
            Assert.True(await service.IsConnected());
            Assert.Equal("RG-1", creator.Args[1]);
            Assert.Equal(new[] { "pair RG-1" }, bluetooth.Calls);

            await service.Disconnect();
            // ForceRepair removes the existing pair and pairs again, even though the device was
            // already paired.
            await service.Connect(1000, new CancellationTokenSource(), new BluetoothConnectionParameters() { Name = "RG-1", Pair = true, ForceRepair = true });
            Assert.Equal(new[] { "pair RG-1", "unpair RG-1", "pair RG-1" }, bluetooth.Calls);
        }

        /// <summary>
        /// Keeps only the arguments of the last CreateDataLink call; the watcher and listener
        /// methods do nothing.
        /// </summary>
        private class RecordingCreator : IDataLinkCreator
        {
            public object[] Args;
            public void CreateDataLink(params object[] args) { Args = args; }
            public void StartDataLinkWatcher(params object[] args) { }
            public void StopDataLinkWatcher() { }
            public void SetOnDataLinkCreatedListener(OnDataLinkCreatedListener callback) { }
            public void SetOnDataLinkCreationFailedListener(OnDataLinkCreationFailedListener callback) { }
        }

        /// <summary>A Bluetooth adapter that sees one device and keeps its pairing.</summary>
        private class FakeBluetooth : IBluetoothUtility
        {
            private readonly Device _device;
            private bool _paired;

            public FakeBluetooth(string name) { _device = new Device() { Name = name }; }

            public List<string> Calls { get; } = new List<string>();
            public FoundationPlatforms SupportedPlatform { get { return FoundationPlatforms.Android; } }
            /// <summary>
            /// PairedDevices and IsPaired both follow _paired, so Pair and RemovePair change what
            /// the service sees.
            /// </summary>
            public List<IBluetoothDevice> PairedDevices { get { return _paired ? new List<IBluetoothDevice> { _device } : new List<IBluetoothDevice>(); } }
            public int PairingTimeoutMs { get; set; }
            public int DiscoveryTimeoutMs { get; set; }
            public Task<bool> IsPaired(IBluetoothDevice device, CancellationTokenSource token) { return Task.FromResult(_paired); }
            public Task<IBluetoothDevice> ResolveDeviceFromName(string name, CancellationTokenSource token) { return Task.FromResult<IBluetoothDevice>(name == _device.Name ? _device : null); }
            /// <summary>
            /// A socket is handed out only while the device is paired.
            /// </summary>
            public Task<IBluetoothSocket> OpenSocket(string uuid, IBluetoothDevice device, CancellationTokenSource token) { return Task.FromResult<IBluetoothSocket>(_paired ? new Socket() : null); }
            public Task Pair(IBluetoothDevice device, CancellationTokenSource token) { Calls.Add("pair " + device.Name); _paired = true; return Task.CompletedTask; }
            public Task RemovePair(IBluetoothDevice device, CancellationTokenSource token) { Calls.Add("unpair " + device.Name); _paired = false; return Task.CompletedTask; }

            private class Device : IBluetoothDevice { public string Name { get; set; } }

            /// <summary>
            /// Starts connected and reports disconnected only after Close.
            /// </summary>
            private class Socket : IBluetoothSocket
            {
                public bool IsConnected { get; private set; } = true;
                public bool Close() { IsConnected = false; return true; }
            }
        }
    }
}
