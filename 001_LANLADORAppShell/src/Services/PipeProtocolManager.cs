/*
 * Routes typed requests to one registered pipe client per request/response type pair, all sharing
 * a single FoundationPipe. Registrations live in three parallel lists, and Register replaces any
 * earlier client for the same pair. SendRequest runs the chosen client's request on a worker task
 * and attaches the shared pipe to a client only when it differs from the one used last. Failures
 * are logged, and the task then completes with the response type's default value.
 */
using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Protocols;
using System.Threading.Tasks;
using System.Threading;

namespace LANLADOR.AppShell.Services
{
    public class PipeProtocolManager : IPipeProtocolManager
    {
        private const string TAG = "PipeProtocolManager";

        private FoundationPipe _pipe;
        private ILogger _logger;
        /// <summary>
        /// Index i in _clients, _requestTypes and _responseTypes describes one registration, so
        /// every add and remove touches all three lists together.
        /// </summary>
        private List<object> _clients;
        private List<Type> _requestTypes;
        private List<Type> _responseTypes;
        /// <summary>
        /// Starts as a plain object so it never equals a client, which means the first request
        /// always calls SetPipe.
        /// </summary>
        private object _lastClientPipeSet;
        private readonly object _lock;

        public PipeProtocolManager(FoundationPipe pipe, ILogger logger)
        {
            _pipe = pipe;
            _logger = logger;

            _clients = new List<object>();
            _requestTypes = new List<Type>();
            _responseTypes = new List<Type>();
            _lastClientPipeSet = new object();
            _lock = new object();
        }
        public void Register<X,Y>(IPipeProtocolClient<X, Y> client)
        {
            // Removing first keeps at most one entry per type pair.
            Unregister<X,Y>();
            _clients.Add(client);
            _requestTypes.Add(typeof(X));
            _responseTypes.Add(typeof(Y));
        }

        public void Unregister<X,Y>()
        {
            if (IsRegistered<X, Y>())
            {
                int index = IndexOf<X, Y>();

                _clients.RemoveAt(index);
                _requestTypes.RemoveAt(index);
                _responseTypes.RemoveAt(index);
            }
        }

        public Task<Y> SendRequest<X, Y>(X request, CancellationToken token, int timeoutMs = -1, ProgressUpdatedEventHandler progress = null)
        {
            // The lock only covers creating the task; the task body runs afterwards on a
            // thread-pool thread, outside the lock.
            lock (_lock)
            {
                return Task.Run(() =>
                {
                    if (!IsRegistered<X,Y>())
                    {
                        // For an unregistered pair, the returned task ends faulted with this
                        // exception.
                        throw new Exception();
                    }
                    IPipeProtocolClient<X, Y> client = Get<X, Y>();
                    // For a client sequence A, A, B, SetPipe runs for A on the first call and for
                    // B on the third, but not on the second.
                    if ((object)client != _lastClientPipeSet)
                    {
                        client.SetPipe(_pipe);
                        _lastClientPipeSet = client;
                    }
                    try
                    {
                        Task<Y> response = client.SendRequest(request, token, timeoutMs, progress);
                        // Wait wraps client failures, including cancellation, in an
                        // AggregateException, which the catch below logs and turns into default(Y)
                        // (null for reference types, 0 for int).
                        response.Wait();
                        return response.Result;
                    }
                    catch (AggregateException e)
                    {
                        _logger.Error(string.Format("{0}::SendRequest<X, Y>() failed. Reason = {1}", TAG, e.Message ?? e.ToString()), null, "SendRequest");
                        if (e.InnerException != null)
                        {
                            _logger.Error(string.Format("{0}::SendRequest<X, Y>() failed. Inner Reason = {1}", TAG, e.InnerException.Message ?? e.InnerException.ToString()), null, "SendRequest");
                        }
                        return default(Y);
                    }
                });
            }
        }
        public bool IsRegistered<X,Y>() 
        {
            return (Get<X,Y>() != null);
        }

        private IPipeProtocolClient<X,Y> Get<X,Y>()
        {
            int index = IndexOf<X,Y>();
            if(index == -1)
            {
                return null;
            }
            // The cast holds because Register stored the client at this index as
            // IPipeProtocolClient<X,Y>.
            return (IPipeProtocolClient<X, Y>)_clients[index];
        }

        /// <summary>
        /// Scans the lists linearly and compares types for exact equality, so a registration for a
        /// base or derived type does not match; returns -1 when no pair matches.
        /// </summary>
        private int IndexOf<X,Y>()
        {
            for (int index = 0; index < _requestTypes.Count; index++)
            {
                if(typeof(X).Equals(_requestTypes[index]))
                {
                    if(typeof(Y).Equals(_responseTypes[index]))
                    {
                        return index;
                    }
                }
            }
            return -1;
        }
    }
}
