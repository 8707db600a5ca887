using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Runs the connection states one after another on a background task, from the start state
    /// until stopped, and sends a RogueConnectionChangedMessage whenever the announced connection
    /// state changes.
    /// </summary>
    public class RogueConnectionMonitor : IRogueConnectionMonitor
    {
        private readonly ConnectionMonitorState _startState;
        private readonly ConnectionMonitorStateContext _context;
        private readonly IMessenger _messenger;
        private readonly object _lock;

        private CancellationTokenSource _stop;
        private Task _loop;

        public RogueConnectionMonitor(ConnectionMonitorState startState, ConnectionMonitorStateContext context, IMessenger messenger)
        {
            _startState = startState;
            _context = context;
            _messenger = messenger;
            _lock = new object();

            _context.ConnectionChanged += OnConnectionChanged;
        }

        public int TimeBetweenChecksMs
        {
            get { return _context.TimeBetweenChecksMs; }
            set { _context.TimeBetweenChecksMs = value; }
        }

        public bool LogStateTransitions { get; set; }

        public bool Start(IRogueConnectionService service, IRogueConnectionParams connectionParams)
        {
            if (service == null || connectionParams == null)
            {
                return false;
            }

            lock (_lock)
            {
                if (IsRunning())
                {
                    return false;
                }

                _context.ConnectionService = service;
                _context.ConnectionParams = connectionParams;
                _context.MsConnectTimeout = connectionParams.OverrideTotalConnectionTimeout ? connectionParams.TotalConnectionTimeoutMs : ConnectionMonitorStateContext.DEFAULT_CONNECT_TIMEOUT_MS;
                _context.StartState = _startState;
                _context.Token = new CancellationTokenSource();
                _context.SetToInitialState();

                _stop = new CancellationTokenSource();
                var stop = _stop.Token;
                _loop = Task.Factory.StartNew(() => Run(stop), TaskCreationOptions.LongRunning);
            }

            return true;
        }

        public async Task<bool> Stop()
        {
            Task loop;
            lock (_lock)
            {
                if (_loop == null)
                {
                    return false;
                }

                _stop.Cancel();
                _context.Token.Cancel();
                loop = _loop;
            }

            await loop;

            var stopped = true;
            try
            {
                var service = _context.ConnectionService;
                if (await service.IsConnected())
                {
                    await service.Disconnect();
                }
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log("RogueConnectionMonitor: could not disconnect when stopping: e={0}", e);
                stopped = false;
            }

            _context.IsConnected = false;
            _context.ReportConnectionState();

            lock (_lock)
            {
                _loop = null;
            }

            return stopped;
        }

        public Task<bool> IsConnected()
        {
            var service = _context.ConnectionService;
            return service == null ? Task.FromResult(false) : service.IsConnected();
        }

        public bool IsRunning()
        {
            var loop = _loop;
            return loop != null && !loop.IsCompleted;
        }

        private void Run(CancellationToken stop)
        {
            var state = _startState;
            while (state != null && !stop.IsCancellationRequested)
            {
                ConnectionMonitorState next;
                try
                {
                    next = state.Execute();
                }
                catch (Exception e)
                {
                    if (stop.IsCancellationRequested)
                    {
                        break;
                    }

                    _context.LastError = e;
                    next = state.GetErrorState();
                }

                if (LogStateTransitions)
                {
                    Logger.GetLogger().Log("RogueConnectionMonitor: {0} -> {1}", state.GetType().Name, next == null ? "none" : next.GetType().Name);
                }

                state = next;
            }
        }

        private void OnConnectionChanged(bool connected)
        {
            var parameters = _context.ConnectionParams;
            _messenger.Send(new RogueConnectionChangedMessage(connected, parameters == null ? null : parameters.Name));
        }
    }
}
