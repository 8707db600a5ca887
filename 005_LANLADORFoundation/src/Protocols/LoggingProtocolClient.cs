/*
 * Decorator that logs each request before forwarding it to the inner client, then logs the result
 * once it completes, formatting both through string.Format. Both methods run on a new task that
 * blocks on the inner task. A failed inner call therefore skips the second log line and surfaces
 * wrapped in an AggregateException.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.Foundation.Protocols
{
    public class LoggingProtocolClient<Request, Response>  : ComposableProtocolClient<Request, Response>
    {
        private LoggingDelegate _logger;

        /// <summary>
        /// The delegate is called for every log line, so a null delegate fails on the first send.
        /// </summary>
        public LoggingProtocolClient(LoggingDelegate log)
        {
            _logger = log;
        }

        public override Task<Response> SendRequest(Request request, CancellationToken token, int timeoutMs = -1, ProgressUpdatedEventHandler progressHandler = null)
        {
            return Task.Run<Response>(() => { 
                    _logger(string.Format("Sending: {0} ", request));
                    var result = base.SendRequest(request, token, timeoutMs, progressHandler);
                    result.Wait();
                    _logger(string.Format("Received: {0} ", result.Result));
                    return result.Result;
                }
            );
        }

        public override Task<T> SendRequestForResponse<T>(Request request, CancellationToken token, int timeoutMs = -1)
        {
            return Task.Run<T>(() =>
                {
                    _logger(string.Format("Sending: {0} ", request));
                    var response = base.SendRequestForResponse<T>(request, token, timeoutMs);
                    response.Wait();
                    _logger(string.Format("Received: {0} ", response.Result));
                    return response.Result;
                }
            );
        }
    }
}
