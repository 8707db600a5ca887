/*
 * Sends one serialized request over the pipe and waits for a single reply packet, allowing only
 * one request at a time. SendRequest creates a shared ManualResetEventSlim under the lock, then a
 * background task writes the bytes and blocks on the event. OnDataReceived decodes the reply into
 * _response, or OnErrorReceived stores an exception, and either one sets the event. The finally
 * block clears the event and the stored exception so another request can follow.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Common;
   
namespace LANLADOR.Foundation.Protocols
{
   public class PipeProtocolClient <Request, Response> : PipeProtocolBase <Request, Response> , IPipeProtocolClient<Request,Response>
    {
        private IConverterService _converter;
        /// <summary>
        /// Null when no request is pending; the receive callbacks drop any data that arrives then.
        /// </summary>
        private ManualResetEventSlim _sendEvent;
        private Exception _requestException;
        private Response _response;

        public PipeProtocolClient(IConverterService converter)
        {
            _converter = converter;
        }

        public Task<Response> SendRequest(Request request, CancellationToken token, int timeoutMs = -1, ProgressUpdatedEventHandler progressHandler = null)
        {
            lock (_lock)
            {
                if (_sendEvent != null)
                {
                    throw new MessageInProgressException();
                }

                _sendEvent = new ManualResetEventSlim();
            }

            return Task.Run<Response>(() =>
              {
                  try
                  {
                      return SendRequestSync(request, token, timeoutMs , progressHandler);
                  }

                  catch (Exception e)
                  {
                      throw e;
                  }
                  finally
                  {
                      Logger.GetLogger().Error("Cleaning request {0}", request);
                      _sendEvent = null;
                      _requestException = null;
                  }
              });
        }

        public virtual Task<T> SendRequestForResponse<T>(Request request, CancellationToken token, int timeoutMs = -1)
        {
            throw new NotSupportedException();
        }

        private Response SendRequestSync(Request request, CancellationToken token, int timeoutMs, ProgressUpdatedEventHandler progressHandler = null)
        {
            var bytes = _converter.ToBytes(request);
            if (progressHandler != null)
            {
                progressHandler(0);
            }

            _pipe.WriteData(bytes);
            // A timeoutMs of -1 waits forever, and a cancelled token makes Wait itself throw
            // OperationCanceledException.
            if (!_sendEvent.Wait(timeoutMs, token))
            {
                throw new TimeoutException("Request timed out");
            }

            // Checks cancellation again after waking, so a token cancelled just as the reply
            // arrived still cancels the request.
            token.ThrowIfCancellationRequested();

            if (_requestException != null)
            {
                throw _requestException;
            }

            if (progressHandler != null)
            {
                progressHandler(100);
            }

            return _response;
        }

        protected override void OnDataReceived(string address, int port, byte[] data)
        {
            // Local copy, because the send task can null the field between this check and the call
            // to Set.
            var sendEvent = _sendEvent;
            if (sendEvent == null)
            {
                return;
            }

            try
            {
                _response = _converter.FromBytes<Response>(data);
            }
            catch (Exception e)
            {
                // A decode failure is handed to the waiting sender instead of being thrown on the
                // pipe's callback thread.
                _requestException = e;
            }

            sendEvent.Set();
        }

        protected override void OnErrorReceived(string address, int port, byte[] data)
        {
            var sendEvent = _sendEvent;
            if (sendEvent == null)
            {
                return;
            }
                
            // The exception built from the error bytes is rethrown by the waiting sender once the
            // event is set.
            _requestException = FoundationErrorUtility.ExceptionFromErrorData(data);
            sendEvent.Set();
        }
    }
}
