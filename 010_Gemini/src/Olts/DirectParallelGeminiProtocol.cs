/*
 * Serializes Gemini requests with protobuf and writes them straight to a FoundationPipe, then
 * turns the pipe's data, error and event callbacks back into GeminiResponse, exception and
 * GeminiEvents objects. SetPipe must run before SendRequest, because sending writes to the stored
 * pipe. One response listener is stored and each SendRequest replaces it, so responses are not
 * matched to requests here; any match by message id happens in the caller. Events go to a separate
 * listener that stays until replaced.
 */
using System;
using System.IO;
using LANLADOR.Foundation.Common;
using ProtoBuf;

namespace Gemini.Olts
{
    public class DirectParallelGeminiProtocol : IGeminiProtocol
    {
        #region IGeminiProtocol Implementation

        /// <summary>
        /// Creates one shared instance on the first call and returns that same object on later
        /// calls.
        /// </summary>
        public static DirectParallelGeminiProtocol GetInstance()
        {
            if (_singleton == null)
            {
                _singleton = new DirectParallelGeminiProtocol();
            }
            return _singleton;
        }

        /// <summary>
        /// Throws on a null pipe. Handlers are removed from the previous pipe before the new one is
        /// bound, so data from the old pipe no longer reaches this object.
        /// </summary>
        public void SetPipe(FoundationPipe pipe)
        {
            if (pipe == null)
            {
                throw new NullReferenceException();
            }

            if (_pipe != null)
            {
                UnBindEvents(_pipe);
            }
            _pipe = pipe;
            BindEvents(_pipe);
        }

        public void SetOnGeminiEventListener(OnGeminiEventListener listener)
        {
            _eventCallback = listener;
        }

        /// <summary>
        /// Replaces any earlier listener, so only the most recent caller's listener receives the
        /// next response or error.
        /// </summary>
        public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener)
        {
            _responseListener = listener;

            byte[] requestBytes;
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, request);
                requestBytes = stream.ToArray();
            }
            _pipe.WriteData(requestBytes);
        }

        public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener, int timeout,
            int retries = 1)
        {
            throw new NotSupportedException();
        }


        #endregion


        private FoundationPipe _pipe;
        private OnGeminiEventListener _eventCallback;
        private OnGeminiRequestCompleteListener _responseListener;

        private static DirectParallelGeminiProtocol _singleton;

        /// <summary>
        /// After this, incoming responses are logged and dropped and errors are ignored, until the
        /// next SendRequest stores a listener.
        /// </summary>
        public void ClearCurrentRequest()
        {
            _responseListener = null;
        }

        private void BindEvents(FoundationPipe pipe)
        {
            // Link-status changes and received messages both decode as GeminiEvents and go to the
            // same event listener.
            pipe.AddFoundationEventListener("gemini.linkstatus.changed", (x, y, z, data) => OnEventReceived(data));
            pipe.AddFoundationEventListener("gemini.received.message", (x, y, z, data) => OnEventReceived(data));
            pipe.SetOnDataReceived((x, y, data) => OnDataReceived(data));
            pipe.SetOnErrorReceived((x, y, data) => OnErrorReceived(data));
        }

        private static void UnBindEvents(FoundationPipe pipe)
        {
            pipe.RemoveFoundationEventListener("gemini.linkstatus.changed");
            pipe.RemoveFoundationEventListener("gemini.received.message");
            pipe.SetOnDataReceived(null);
            pipe.SetOnErrorReceived(null);
        }

        /// <summary>
        /// Errors carry no response object, so the listener gets null plus an exception built from
        /// the error payload.
        /// </summary>
        private void OnErrorReceived(byte[] data)
        {
            if (_responseListener == null)
            {
                return;
            }
            _responseListener(null, FoundationErrorUtility.ExceptionFromErrorData(data));
        }

        /// <summary>
        /// The payload is decoded before the listener check so that its id and type can be logged
        /// when nobody is waiting. A nonzero error_code becomes an exception passed alongside the
        /// response; zero passes null.
        /// </summary>
        private void OnDataReceived(byte[] data)
        {
            var response = Serializer.Deserialize<GeminiResponse>(new MemoryStream(data));
            if (_responseListener == null)
            {
                Logger.GetLogger()
                    .Log(
                        "[DIrectParallelGeminiProtocol::OnDataReceived] No listenerResponse = MessageId:{0} Type:{1}",
                        response.messageId, response.type);
                return;
            }
            var listener = _responseListener;
            if (response.error_code != 0)
            {
                listener(response, GeminiErrors.GetException(response.error_code));
            }
            else
            {
                listener(response, null);
            }
        }

        private void OnEventReceived(byte[] data)
        {
            var events = Serializer.Deserialize<GeminiEvents>(new MemoryStream(data));
            if (_eventCallback != null)
            {
                _eventCallback(events);
            }
        }

        public void SendRequestAsync(GeminiRequest request, OnGeminiRequestCompleteListener listener)
        {
            throw new NotSupportedException();
        }
    }
}
