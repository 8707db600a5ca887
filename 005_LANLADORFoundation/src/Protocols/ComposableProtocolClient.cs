/*
 * Decorator base that forwards every call to an inner protocol client, so subclasses can override
 * one method and add behaviour around the call. The inner client comes from the constructor or
 * from SetProtocolClient. The parameterless constructor leaves it null, so SetProtocolClient must
 * be called before any send or SetPipe.
 */
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace LANLADOR.Foundation.Protocols
{
    public class ComposableProtocolClient<Request, Response> : IPipeProtocolClient<Request, Response>
    {
        private IPipeProtocolClient<Request, Response> _client;

        public ComposableProtocolClient()
        {
        }
     
        public ComposableProtocolClient(IPipeProtocolClient<Request, Response> client)
        {
            _client = client;
        }

        public virtual Task<Response> SendRequest(Request request, CancellationToken token, int timeoutMs = -1, ProgressUpdatedEventHandler progressHandler = null)
        {
            return _client.SendRequest(request, token, timeoutMs, progressHandler);
        }

        public virtual Task<T> SendRequestForResponse <T > (Request request, CancellationToken token, int timeoutMs = -1)
        {
			return _client.SendRequestForResponse<T>(request, token, timeoutMs);
        }

        public virtual void SetPipe(FoundationPipe pipe)
        {
            _client.SetPipe(pipe);
        }

        /// <summary>
        /// Replaces the inner client; the factory uses this to wrap an existing client in a
        /// decorator.
        /// </summary>
        public void SetProtocolClient(IPipeProtocolClient<Request, Response> client)
        {
            _client = client;
        }

    }
}
