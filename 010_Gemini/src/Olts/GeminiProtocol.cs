/*
 * Sends Gemini protobuf requests over a FoundationPipe and delivers their replies, with at most
 * one request in flight. Link status and received-message events are deserialized as GeminiEvents
 * and forwarded to the event listener, while data and error replies complete the pending request
 * listener and clear it. A reply that arrives with no pending listener is dropped.
 */
using System;
using System.IO;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    public class GeminiProtocol
    {
        private readonly FoundationPipe _pipe;
        private OnGeminiEventListener _eventCallback;
        /// <summary>
        /// Listener of the request in flight; null means the protocol is free for the next
        /// SendRequest.
        /// </summary>
        private OnGeminiRequestCompleteListener _currentListener;
        private readonly object _lock = new object();
  
        public GeminiProtocol(FoundationPipe pipe)
        {
            if (pipe == null)
            {
                throw new ArgumentNullException("pipe");
            }
            _pipe = pipe;

            //Since protobufs do not support runtime polymorphism we have to serialize/deserialize the message as GeminiEvents, then access the subtype
            _pipe.AddFoundationEventListener("gemini.linkstatus.changed", (id, address, port, data) =>
            {
                var message = ProtoBuf.Serializer.Deserialize<GeminiEvents>(new MemoryStream(data));
                _eventCallback?.Invoke(message);
            });

            _pipe.AddFoundationEventListener("gemini.received.message", (id, address, port, data) =>
            {
                var message = ProtoBuf.Serializer.Deserialize<GeminiEvents>(new MemoryStream(data));
                _eventCallback?.Invoke(message);               
            });

            _pipe.SetOnDataReceived((sourceAddress, sourcePort, data) =>
            {
                if (_currentListener != null)
                {
                    // The listener is cleared before it is called, so the callback can send its
                    // next request without being rejected.
                    var listener = _currentListener;
                    _currentListener = null;
                    var message = ProtoBuf.Serializer.Deserialize<GeminiResponse>(new MemoryStream(data));
                    // A nonzero error_code becomes an exception from GeminiErrors and no response
                    // is passed; zero passes the response with a null error.
                    if (message.error_code != 0)
                    {
                        listener(null, GeminiErrors.GetException(message.error_code));
                        return;
                    }
                    listener(message, null);
                }
            });
            _pipe.SetOnErrorReceived((sourceAddress, sourcePort, data) =>
            {
                if (_currentListener != null)
                {
                    var listener = _currentListener;
                    _currentListener = null;
                    listener(null, FoundationErrorUtility.ExceptionFromErrorData(data));
                }
            });
        }

        public void SetOnGeminiEventListener(OnGeminiEventListener listener)
        {
            _eventCallback = listener;
        }

        public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener)
        {
            lock (_lock)
            {
                // A second request while one is pending is rejected at once with an
                // ArgumentException, and nothing is written to the pipe.
                if (_currentListener != null)
                {
                    listener(null, new ArgumentException());
                    return;
                }
                _currentListener = listener;
            }
            _currentListener = listener;
            // Every request goes out with message_id 1, so a reply completes whichever listener is
            // current rather than being matched by ID.
            request.message_id = 1;

            byte[] data;
            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, request);
                data = stream.ToArray();
            }
            _pipe.WriteData(data);
        }
    }
}
