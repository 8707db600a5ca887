// Stands in for Mono.Android's Android.Bluetooth.BluetoothServerSocket: a TCP listener on 127.0.0.1 (see
// BluetoothAdapter); Accept blocks until a peer connects and gives a BluetoothSocket over that connection.
using System.Net;
using System.Net.Sockets;

namespace Android.Bluetooth
{
    public sealed class BluetoothServerSocket : Java.Lang.Object
    {
        private readonly TcpListener _listener;

        internal BluetoothServerSocket(TcpListener listener)
        {
            _listener = listener;
        }

        /// <summary>The peer's device is known by its address only; Close from another thread makes a waiting Accept fail with an IOException.</summary>
        public BluetoothSocket Accept()
        {
            TcpClient client;
            try
            {
                client = _listener.AcceptTcpClient();
            }
            catch (System.Exception e) when (e is SocketException || e is System.InvalidOperationException || e is System.ObjectDisposedException)
            {
                throw new Java.IO.IOException("bt socket closed, read return: -1", e);
            }
            client.NoDelay = true;
            var peer = (IPEndPoint)client.Client.RemoteEndPoint;
            var device = new BluetoothDevice(null, BluetoothAdapter.AddressOf(peer.Port), peer.Address.ToString(), peer.Port);
            return new BluetoothSocket(device, client);
        }

        public void Close()
        {
            _listener.Stop();
        }
    }
}
