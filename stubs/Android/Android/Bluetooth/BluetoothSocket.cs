// Stands in for Mono.Android's Android.Bluetooth.BluetoothSocket: the RFCOMM connection is a TCP connection
// to the device's port (or one a server socket accepted), so whatever runs over it (framing, protocol) runs unchanged.
using System;
using System.IO;
using System.Net.Sockets;
using Android.Runtime;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private static readonly System.Collections.Generic.List<BluetoothSocket> s_open = new System.Collections.Generic.List<BluetoothSocket>();
        private static volatile bool s_appEnded;
        private readonly object _lock = new object();
        private TcpClient _client;
        private Stream _input;
        private Stream _output;
        private volatile bool _connected;

        internal BluetoothSocket(BluetoothDevice device)
        {
            RemoteDevice = device;
        }

        /// <summary>A connection a server socket accepted.</summary>
        internal BluetoothSocket(BluetoothDevice device, TcpClient client) : this(device)
        {
            NetworkStream stream = client.GetStream();
            _client = client;
            _input = new InputStreamInvoker(stream);
            _output = new OutputStreamInvoker(stream);
            _connected = true;
            lock (s_open) s_open.Add(this);
        }

        public BluetoothDevice RemoteDevice { get; }

        public bool IsConnected
        {
            get { return _connected; }
        }

        public Stream InputStream
        {
            get { return _input ?? throw new Java.IO.IOException("socket not connected"); }
        }

        public Stream OutputStream
        {
            get { return _output ?? throw new Java.IO.IOException("socket not connected"); }
        }

        /// <summary>Blocks until connected; a refused or unreachable device fails as on Android, with an IOException.</summary>
        public void Connect()
        {
            lock (_lock)
            {
                if (_connected)
                    throw new Java.IO.IOException("socket already connected");
                if (s_appEnded)
                    throw new Java.IO.IOException("the app's process has ended");
                var client = new TcpClient { NoDelay = true };
                try
                {
                    client.Connect(RemoteDevice.Host, RemoteDevice.Port);
                }
                catch (SocketException e)
                {
                    client.Dispose();
                    throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1", e);
                }
                NetworkStream stream = client.GetStream();
                _client = client;
                _input = new InputStreamInvoker(stream);
                _output = new OutputStreamInvoker(stream);
                _connected = true;
                lock (s_open) s_open.Add(this);
            }
        }

        /// <summary>
        /// The app's process ends (ended true) or a new one starts: its connections close, and an ended app's
        /// threads connect no more, as they would be gone with the process on Android.
        /// </summary>
        internal static void AppEnded(bool ended)
        {
            s_appEnded = ended;
            BluetoothSocket[] open;
            lock (s_open) { open = s_open.ToArray(); s_open.Clear(); }
            foreach (BluetoothSocket socket in open)
                socket.Close();
        }

        public void Close()
        {
            lock (_lock)
            {
                _connected = false;
                if (_client != null)
                {
                    _client.Dispose();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
