/*
 * Runs Foundation routers over real loopback TCP so that tests can connect nodes the way the app's
 * data links would. TcpUtility hands out TcpSocket wrappers and counts them. TcpDataLinkCreator
 * connects a socket and gives the router a TcpDataLink. TcpNode listens on a port the OS picks,
 * wraps each accepted client in its own TcpDataLink, and also serves as the IFoundationManager.
 * Each link frames packets with a length prefix and reads them on its own background thread. When
 * a read fails, the link closes its socket and reports the closure, which is how DropLinks makes
 * both ends see a link loss.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;

namespace Gemini.Tests.RoguePlatform
{
    /// <summary>A TCP socket as the platform's ITCPUtility hands it out; closed once its data link ends.</summary>
    public class TcpSocket : ITCPSocket
    {
        /// <summary>
        /// Written by Close and read from other threads, so IsConnected turns false at once, even
        /// while the TcpClient still reports itself connected.
        /// </summary>
        private volatile bool _closed;

        /// <summary>
        /// Nagle is turned off so that each small framed packet is sent straight away instead of
        /// being held back to be coalesced.
        /// </summary>
        public TcpSocket(TcpClient client = null) { Client = client ?? new TcpClient(); Client.NoDelay = true; }

        public TcpClient Client { get; private set; }

        public bool IsConnected { get { return !_closed && Client.Connected; } }

        public bool Close() { _closed = true; Client.Close(); return true; }
    }

    public class TcpUtility : ITCPUtility
    {
        public FoundationPlatforms SupportedPlatform { get { return FoundationPlatforms.Android; } }

        /// <summary>
        /// A public field, so that Interlocked can increment it when several threads create sockets
        /// at once and tests can then read the total.
        /// </summary>
        public int SocketsCreated;

        public ITCPSocket CreateSocket() { Interlocked.Increment(ref SocketsCreated); return new TcpSocket(); }
    }

    /// <summary>Foundation packets over TCP: a 4-byte little-endian length, then the payload.</summary>
    public class TcpDataLink : FoundationDataLink
    {
        private readonly TcpSocket _socket;
        private readonly NetworkStream _stream;
        private OnDataReceivedListener _received;
        private OnDataLinkClosedListener _closed;

        public TcpDataLink(TcpSocket socket) { _socket = socket; _stream = socket.Client.GetStream(); }

        public override void SetOnDataReceivedListener(OnDataReceivedListener received) { _received = received; }

        public override void SetOnDataLinkClosedListener(OnDataLinkClosedListener listener) { _closed = listener; }

        public override void WriteData(byte[] data)
        {
            // The lock keeps a length prefix and its payload together, so two threads writing at
            // once cannot interleave their frames. For example, a 10-byte payload goes out as 4
            // bytes holding 10, then the 10 bytes.
            lock (_stream)
            {
                _stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                _stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// SetOnDataReceivedListener must be called before Start. If it is not, the first packet
        /// calls a null delegate, the exception is caught in Read, and the link closes.
        /// </summary>
        public override void Start() { new Thread(Read) { IsBackground = true }.Start(); }

        /// <summary>
        /// Closing the socket makes the blocked read in Read throw, so the reader thread still runs
        /// its close path and notifies the closed listener.
        /// </summary>
        public override void Stop() { _socket.Close(); }

        private void Read()
        {
            try
            {
                var length = new byte[4];
                while (true)
                {
                    // ReadExactly throws when the stream ends partway through, so a peer that
                    // disconnects in mid-frame ends the loop the same way a clean close does.
                    _stream.ReadExactly(length, 0, 4);
                    // A negative length prefix makes this allocation throw, and that also ends the
                    // link.
                    var data = new byte[BitConverter.ToInt32(length, 0)];
                    _stream.ReadExactly(data, 0, data.Length);
                    _received(data);
                }
            }
            catch (Exception) { }
            _socket.Close();
            // The closed listener is called only after the socket is closed, so IsConnected is
            // already false when it runs.
            _closed?.Invoke();
        }
    }

    /// <summary>The platform's data link creator for TCP: connects the socket and adds the link to the router.</summary>
    public class TcpDataLinkCreator : IDataLinkCreator
    {
        private readonly FoundationRouter _router;

        public TcpDataLinkCreator(FoundationRouter router) { _router = router; }

        public List<object[]> Created { get; } = new List<object[]>();

        /// <summary>
        /// Expects args as the socket, the host string and the port int, in that order. If Connect
        /// throws, the exception goes to the caller and nothing is recorded or routed.
        /// </summary>
        public void CreateDataLink(params object[] args)
        {
            var socket = (TcpSocket)args[0];
            socket.Client.Connect((string)args[1], (int)args[2]);
            // Tests read Created from other threads, so it is locked while the arguments are
            // added.
            lock (Created) Created.Add(args);
            _router.AddDataLink(new TcpDataLink(socket));
        }

        public void StartDataLinkWatcher(params object[] args) { throw new NotSupportedException(); }
        public void StopDataLinkWatcher() { throw new NotSupportedException(); }
        public void SetOnDataLinkCreatedListener(OnDataLinkCreatedListener callback) { }
        public void SetOnDataLinkCreationFailedListener(OnDataLinkCreationFailedListener callback) { }
    }

    /// <summary>
    /// A Foundation node (router and discovery) that takes TCP links on 127.0.0.1 at a free port. As the
    /// IFoundationManager of the interface service it stands where the app's FoundationManager does.
    /// </summary>
    public class TcpNode : IFoundationManager, IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<TcpSocket> _accepted = new List<TcpSocket>();
        private readonly FoundationDiscoverPolicy _discovery;

        public TcpNode(string address, bool listen)
        {
            Router = new FoundationRouter(address);
            // TrySetResult completes PeerSeen with the first address other than this node's own.
            // Any later address is ignored.
            Router.SetAddressAddedListener(a => { if (a != address) PeerSeen.TrySetResult(a); });
            Router.Initialize();
            // The router must be initialized before this call. Service port 100 carries the
            // discovery traffic.
            _discovery = new FoundationDiscoverPolicy(Router.CreateServicePipe(100), address);
            // A node that does not listen has no listener and leaves Port at 0. It can still link
            // out through TcpDataLinkCreator.
            if (!listen) return;
            // Port 0 lets the OS choose a free port, and the actual port is read back only after
            // Start.
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(Accept);
        }

        public FoundationRouter Router { get; private set; }
        public int Port { get; private set; }
        public TaskCompletionSource<string> PeerSeen { get; } = new TaskCompletionSource<string>();

        /// <summary>Closes every accepted link, as when the instrument goes out of range.</summary>
        public void DropLinks() { lock (_accepted) { foreach (var s in _accepted) s.Close(); _accepted.Clear(); } }

        /// <summary>
        /// The listener is stopped first, so the accept loop stops taking new links before the
        /// existing ones are dropped.
        /// </summary>
        public void Dispose() { _listener?.Stop(); DropLinks(); }

        /// <summary>
        /// Runs until the listener stops, when AcceptTcpClientAsync throws and the catch ends the
        /// loop quietly.
        /// </summary>
        private async Task Accept()
        {
            try
            {
                while (true)
                {
                    var socket = new TcpSocket(await _listener.AcceptTcpClientAsync());
                    // Each socket is recorded before the router gets its link, so DropLinks can
                    // close every link that was already handed over.
                    lock (_accepted) _accepted.Add(socket);
                    Router.AddDataLink(new TcpDataLink(socket));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Always true, because the constructor has already initialized the router.
        /// </summary>
        public bool IsInitialized { get { return true; } }
        public void Initialize(IDataLinkCreator creator) { throw new NotSupportedException(); }
        public FoundationPipe CreateClientPipe(string destinationAddress, int destinationPort) { return Router.CreateClientPipe(destinationAddress, destinationPort); }
        /// <summary>
        /// Besides opening the router pipe, it registers the interface with discovery, so peers can
        /// find it by interfaceId at localPort.
        /// </summary>
        public FoundationPipe CreateServicePipe(string interfaceId, int localPort, string description = "")
        {
            var pipe = Router.CreateServicePipe(localPort);
            pipe.InterfaceId = interfaceId;
            _discovery.AddLocalInterface(interfaceId, localPort, description);
            return pipe;
        }
        public void AddOnInterfaceNotification(string interfaceId, OnInterfaceNotificationListener callback) { _discovery.AddOnInterfaceNotification(interfaceId, callback); }
        public void RemoveOnInterfaceNotification(string interfaceId, OnInterfaceNotificationListener callback) { _discovery.RemoveOnInterfaceNotification(interfaceId, callback); }
        public void RemoveAllInterfaceNotifications(string interfaceId) { _discovery.RemoveAllInterfaceNotificaitons(interfaceId); }
        public void SetOnInitializedCompleteListener(OnInitializedListener callback) { }
        public void SetOnInitializedErrorListener(OnErrorCallback callback) { }
        /// <summary>
        /// The address listeners that callers pass here are ignored. The router's own listener is
        /// set in the constructor and feeds PeerSeen.
        /// </summary>
        public void SetOnAddressAddedListener(OnAddressAddedListener callback) { }
        public void SetOnAddressRemovedListener(OnAddressRemovedListener callback) { }
        public void ClearDiscoveryInformation() { _discovery.ClearDiscoveryInformation(); }
        public void RequestDiscoveryUpdate() { _discovery.RequestDiscoveryUpdate(); }
    }
}
