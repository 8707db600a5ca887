using System;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Opens a local socket to a device and builds a data link over it, allowing only one connect
    /// or disconnect operation at a time.
    /// </summary>
    public class LocalConnectionService : ILocalConnectionService
    {
        public const string HINT = "local";

        private readonly ILocalSocketUtility _utility;
        private readonly IDataLinkCreator _datalinkCreator;
        private readonly object _lock;

        private volatile bool _working;
        private ILocalSocket _socket;

        public LocalConnectionService(
            ILocalSocketUtility utility, IDataLinkCreator creator)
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
            LocalConnectionParameters localParameters = parameters as LocalConnectionParameters;
            if (localParameters == null)
                throw new ArgumentException("parameters must be of type LocalConnectionParameters");

            // The connected check and the _working flag are tested and set under one lock, so two
            // concurrent calls cannot both start work.
            lock (_lock)
            {
                if (_socket != null && _socket.IsConnected)
                    throw new InvalidOperationException("The service is already connected to a device.");
                if (_working)
                    throw new InvalidOperationException("Operation in progress");
                _working = true;
            }

            // The caller gets the exception from socket or data link creation through the returned
            // task, and _working is still cleared so a later call may retry.
            return Task.Run(() =>
                {
                    try
                    {
                        CancellationTokenSource ctSource = new CancellationTokenSource();

                        // _socket is replaced before the data link exists, so IsConnected may
                        // report the new socket while the link is still being built.
                        _socket = _utility.CreateSocket();
                        _datalinkCreator.CreateDataLink(new object[] {
                            _socket, localParameters.SocketName});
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

            // The continuation runs whether Close succeeds or throws, so _working is always reset,
            // but a Close failure does not surface in the returned task.
            return Task.Factory.StartNew(() =>
                {
                    _socket.Close();
                })
                .ContinueWith(result =>
                    {
                        _working = false;
                    });
        }

        public Task<bool> IsConnected()
        {
            return Task<bool>.Factory.StartNew(() =>
                {
                    return _socket != null && _socket.IsConnected;
                });
        }
    }

    /// <summary>
    /// Defaults to creating a data link on the fixed socket name below.
    /// </summary>
    public class LocalConnectionParameters : IRogueConnectionParams
    {
        private readonly string DEFAULT_SOCKET_NAME = "lanlador.local.socket";

        public LocalConnectionParameters()
        {
            CreateDataLink = true;
            SocketName = DEFAULT_SOCKET_NAME;
        }

        public bool CreateDataLink { get; set; }
        public string SocketName { get; set; }
        public string Name { get; set; }
        public bool OverrideTotalConnectionTimeout { get; set; }
        public int TotalConnectionTimeoutMs { get; set; }
    }
}
