/*
 * Declares bulk transfer constants and generic request/response protocol roles bound to a
 * FoundationPipe. A client sends a request and awaits a response, with cancellation and an
 * optional timeout and progress callback, while a server attaches a listener that produces the
 * response for an incoming request.
 */
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.Foundation.Protocols
{
    public static class BulkConstants
    {
        public const int DEFAULT_MAX_PACKET_SIZE = 5000;
        public const int DEFAULT_WINDOW_SIZE = 100;
        public const int SEND_COMMAND = 1;
        public const int RESPOND_COMMAND = 2;
        /// <summary>
        /// Status codes 1 and 2 reuse the same numbers as the command codes, so which field a value
        /// came from decides its meaning.
        /// </summary>
        public const int FAIL_STATUS = 1;
        public const int SUCCESS_STATUS = 2;
    }

    public interface IPipeProtocolClient<Request, Response>
    {
        /// <summary>
        /// timeoutMs defaults to -1 and progressHandler to null when not supplied.
        /// </summary>
        Task<Response> SendRequest(Request request, CancellationToken token, int timeoutMs = -1,
            ProgressUpdatedEventHandler progressHandler = null);

        Task<T> SendRequestForResponse<T>(Request request, CancellationToken token, int timeoutMs = -1);

        void SetPipe(FoundationPipe pipe);
    }

    public interface IPipeProtocolServer<Request, Response>
    {
        /// <summary>
        /// Type arguments are Response then Request, matching OnRequestReceived&lt;X, Y&gt; where X
        /// is the reply and Y the request.
        /// </summary>
        void SetRequestListener(OnRequestReceived<Response, Request> listener);

        void SetPipe(FoundationPipe pipe);

        FoundationPipe GetPipe();
    }
}
