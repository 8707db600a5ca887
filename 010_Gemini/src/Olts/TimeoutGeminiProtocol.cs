/*
 * Wraps DirectGeminiProtocol so that each request either completes or fails with a
 * TimeoutException after a set time, 20000 ms by default. Pipe and event listener setup pass
 * straight through to the wrapped layer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    public class TimeoutGeminiProtocol : IGeminiProtocol
    {
        private const int DEFAULT_TIME_OUT = 20000;

        private readonly DirectGeminiProtocol _nextLayer;

        public TimeoutGeminiProtocol(DirectGeminiProtocol nextLayer)
        {
            _nextLayer = nextLayer;
        }

        public void SetPipe(FoundationPipe pipe)
        {
            _nextLayer.SetPipe(pipe);
        }

        public void SetOnGeminiEventListener(OnGeminiEventListener listener)
        {
            _nextLayer.SetOnGeminiEventListener(listener);
        }

        public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener)
        {
            SendRequest(request, listener, DEFAULT_TIME_OUT, 1);
        }

        public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener, int timeout, int retries = 1)
        {
            // The wait runs on a pool thread, so SendRequest returns at once and the listener is
            // always called from that thread.
            Task.Run(() =>
            {
                var wait = new ManualResetEvent(false);
                GeminiResponse response = null;
                Exception results = null;
                _nextLayer.SendRequest(request, (res, exp) =>
                {
                    response = res;
                    results = exp;
                    wait.Set();
                });
                
                // On timeout the wrapped layer's current request is cleared and a TimeoutException
                // is reported; a late reply then only sets the event and never reaches the
                // listener.
                if (!wait.WaitOne(timeout))
                {
                    _nextLayer.ClearCurrentRequest();
                    var message = string.Format("Message of type {0} timed out after {1} ms", request.type, timeout);
                    listener(null, new TimeoutException(message));
                    Logger.GetLogger().Error(message);
                    return;
                }
                listener(response, results);
            });
        }
    }
}
