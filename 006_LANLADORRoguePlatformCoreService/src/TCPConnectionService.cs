using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Opens a TCP socket to the Foundation and builds a data link over it, allowing only one
    /// connect or disconnect operation at a time.
    /// </summary>
    public class TCPConnectionService : ITCPConnectionService
    {
        public const string HINT = "tcp";

        private readonly ITCPUtility _utility;
        private readonly IDataLinkCreator _datalinkCreator;
        private readonly object _lock;

        private volatile bool _working;
        private ITCPSocket _socket;

        public TCPConnectionService(ITCPUtility utility, IDataLinkCreator creator)
        {
            _working = false;
            _lock = new object();

            _utility = utility;
            _datalinkCreator = creator;
        }

        public string Hint
        {
            get { return HINT; }
        }

        public FoundationPlatforms SupportedPlatform
        {
            get { return _utility.SupportedPlatform; }
        }

        public Task Connect(int msTimeout, CancellationTokenSource token, IRogueConnectionParams parameters)
        {
            TCPConnectionParameters tcpParameters = parameters as TCPConnectionParameters;
            if (tcpParameters == null)
                throw new ArgumentException("parameters must be of type TCPConnectionParameters");

            lock (_lock)
            {
                if (_socket != null && _socket.IsConnected)
                    throw new InvalidOperationException("The service is already connected to a device.");
                if (_working)
                    throw new InvalidOperationException("Operation in progress");
                _working = true;
            }

            return Task.Run(() =>
                {
                    try
                    {
                        if (token != null)
                            token.Token.ThrowIfCancellationRequested();

                        // A socket left from a lost link is closed before it is replaced.
                        if (_socket != null)
                            _socket.Close();

                        // The creator connects the socket to the address and adds the data link;
                        // the args are the socket, address, port and the connecting package.
                        _socket = _utility.CreateSocket();
                        if (_socket == null)
                            throw new IOException("Could not create a TCP socket");
                        _datalinkCreator.CreateDataLink(new object[] {
                            _socket, tcpParameters.IpAddress, tcpParameters.Port, tcpParameters.PackgeName});
                        if (!_socket.IsConnected)
                            throw new IOException(string.Format("Could not connect to {0}:{1}", tcpParameters.IpAddress, tcpParameters.Port));
                    }
                    finally
                    {
                        _working = false;
                    }
                });
        }

        public Task Disconnect()
        {
            lock (_lock)
            {
                if (_socket == null)
                    throw new InvalidOperationException("Not connected");

                if (_working)
                    throw new InvalidOperationException("Operation in progress");
                _working = true;
            }

            return Task.Run(() =>
                {
                    try
                    {
                        _socket.Close();
                    }
                    finally
                    {
                        _working = false;
                    }
                });
        }

        public Task<bool> IsConnected()
        {
            return Task.FromResult(_socket != null && _socket.IsConnected);
        }
    }
}
