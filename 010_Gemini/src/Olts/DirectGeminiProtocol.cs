/*
 * Sends protobuf-serialized Gemini requests over a FoundationPipe and routes what comes back.
 * Replies and errors go to the listener of the single pending request, and unsolicited events go
 * to a shared event callback. SetPipe must be called before any request, since it binds the pipe
 * handlers that feed OnDataReceived, OnErrorReceived and OnEventReceived. Only one request may be
 * in flight: a non-null _responseListener marks the protocol busy, and replies are matched to the
 * request by a message id that counts 0 to 99. The timed overload adds a timer and a retry count
 * on top of the plain send, and clears the busy state before each resend.
 */
using System;
using System.IO;
using LANLADOR.Foundation.Common;
using ProtoBuf;

namespace Gemini.Olts
{
    public class DirectGeminiProtocol : IGeminiProtocol
    {

        /// <summary>
        /// The pipe whose handlers are bound to this instance, replaced only through SetPipe.
        /// </summary>
        private FoundationPipe _pipe;
        private OnGeminiEventListener _eventCallback;
        /// <summary>
        /// Non-null exactly while a request awaits its reply. A second SendRequest is refused until
        /// a reply, an error or ClearCurrentRequest sets it back to null.
        /// </summary>
        private OnGeminiRequestCompleteListener _responseListener;

        /// <summary>
        /// Id stamped on the next request; it wraps so that ids run 0 through 99.
        /// </summary>
        private int _currentMessageId;
        /// <summary>
        /// Id of the outstanding request, compared with each reply's messageId so that stale
        /// replies are dropped.
        /// </summary>
        private int _pendingMessageId;

        private static DirectGeminiProtocol _singleton;

        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance afterward.
        /// </summary>
        public static DirectGeminiProtocol GetInstance()
        {
            if (_singleton == null)
            {
                _singleton = new DirectGeminiProtocol();
            }
            return _singleton;
        }

        public void SetPipe(FoundationPipe pipe)
        {
            // A null pipe is refused before anything changes, so the current binding stays intact.
            if (pipe == null)
                throw new NullReferenceException();

            // Detaches the handlers from the previous pipe before the new one is bound, so the old
            // pipe no longer drives this instance.
            if (_pipe != null)
                UnBindEvents(_pipe);
            _pipe = pipe;
            BindEvents(_pipe);
        }

        public void SetOnGeminiEventListener(OnGeminiEventListener listener)
        {
            // Removing the listener first keeps the same delegate from being subscribed twice when
            // it is registered again; when the callback is still null, the plain add is enough.
            if (_eventCallback != null)
            {
                _eventCallback -= listener;
            }
            _eventCallback += listener;
        }

        public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener)
        {
            // A request is already awaiting its reply, so this one is dropped without being sent
            // and its listener is never called.
            if (_responseListener != null)
            {
                Logger.GetLogger().Verbose("[greo ::SendRequest] Only a single message allowed at once");
                return;
            }

            _responseListener = listener;

            // Example: with _currentMessageId at 99, the request goes out as 99, 99 becomes the
            // pending id, and the counter wraps to 0 for the next send.
            request.message_id = _currentMessageId;
            _pendingMessageId = _currentMessageId;
            _currentMessageId = (_currentMessageId + 1) % 100;

            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, request);
                data = stream.ToArray();
            }

            Logger.GetLogger().Log("TURBO_TIMING DirectGeminiProtocol::SendRequest] "
                + string.Format("Sending request = Eng:{0} Type:{1} MessageId:D {2} ",
                 request.engine_id, request.type, request.message_id)
                 + string.Format("|{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds,
                 DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));
            _pipe.WriteData(data);
        }

        /// <summary>
        /// retries counts total attempts. With retries 3, the request is sent, resent after the
        /// first and second timeouts, and the third timeout reports a TimeoutException. Retries of
        /// 0 or 1 both mean a single attempt.
        /// </summary>
        public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener, int timeout, int retries = 1)
        {
            // A negative timeout waits for the reply without limit.
            if (timeout < 0)
            {
                SendRequest(request, listener);
                return;
            }

            int attempt = 0;
            PclTimer timer = null;
            // Wraps the caller's listener so that a reply first disposes the timer. timer is a
            // captured variable, so it refers to whichever timer was created last.
            OnGeminiRequestCompleteListener onReply = (response, exception) =>
            {
                timer.Dispose();
                listener(response, exception);
            };
            PclTimerCallback onTimeout = null;
            onTimeout = (state) =>
            {
                // Clears the pending request so the resend, or a later request, is not rejected
                // as busy.
                ClearCurrentRequest();
                // attempt counts the timeouts so far; each resend gets a fresh timer before it is
                // written.
                if (++attempt < retries)
                {
                    timer = new PclTimer(onTimeout, null, timeout);
                    SendRequest(request, onReply);
                    return;
                }
                // Once attempts run out, the caller's listener gets a null response and the
                // timeout error directly, bypassing onReply.
                listener(null, new TimeoutException(string.Format("Message of type {0} timed out after {1} ms", request.type, timeout)));
            };
            timer = new PclTimer(onTimeout, null, timeout);
            SendRequest(request, onReply);
        }

        /// <summary>
        /// Forgets the pending listener so that a new SendRequest is accepted. A late reply then
        /// finds either no listener or a different pending id, and is ignored.
        /// </summary>
        public void ClearCurrentRequest()
        {
            _responseListener = null;
        }

        /// <summary>
        /// Both the link-status and received-message events go to OnEventReceived; plain data goes
        /// to OnDataReceived and errors go to OnErrorReceived.
        /// </summary>
        private void BindEvents(FoundationPipe pipe)
        {
            pipe.AddFoundationEventListener("gemini.linkstatus.changed", delegate(String name, String moduleName, int pipeId, byte[] data)
            {
                OnEventReceived(data);
            });

            pipe.AddFoundationEventListener("gemini.received.message", delegate(String name, String moduleName, int pipeId, byte[] data)
            {
                OnEventReceived(data);
            });

            pipe.SetOnDataReceived(delegate(String modulePath, int pipeId, byte[] data)
            {
                OnDataReceived(data);
            });

            pipe.SetOnErrorReceived(delegate(String modulePath, int pipeId, byte[] data)
            {
                OnErrorReceived(data);
            });
        }

        /// <summary>
        /// Counterpart of BindEvents: removes the listeners by event name and nulls the data and
        /// error handlers.
        /// </summary>
        static private void UnBindEvents(FoundationPipe pipe)
        {
            pipe.RemoveFoundationEventListener("gemini.linkstatus.changed");
            pipe.RemoveFoundationEventListener("gemini.received.message");
            pipe.SetOnDataReceived(null);
            pipe.SetOnErrorReceived(null);
        }

        /// <summary>
        /// Completes the pending request with an exception built from the error bytes; an error
        /// that arrives with nothing pending is only logged.
        /// </summary>
        private void OnErrorReceived(byte[] data)
        {
            Logger.GetLogger().Log("TURBO_TIMING DirectGeminiProtocol::OnErrorReceived] " +
                  string.Format("|{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));
            if (_responseListener == null)
                return;

            // The listener is cleared before it is invoked, so the callback can start the next
            // request without being refused as busy.
            OnGeminiRequestCompleteListener responseListener = _responseListener;
            _responseListener = null;
            if (responseListener != null)
                responseListener(null, FoundationErrorUtility.ExceptionFromErrorData(data));
        }

        private void OnDataReceived(byte[] data)
        {
            // The reply is deserialized even when nothing is waiting for it. Replies whose
            // message id does not match the outstanding request are ignored.
            GeminiResponse response = ProtoBuf.Serializer.Deserialize<GeminiResponse>(new MemoryStream(data, false));

            if (_responseListener == null)
                return;

            if (response.messageId != _pendingMessageId)
            {
                Logger.GetLogger().Verbose("[greo ::OnDataReceived] Ignoring reply with unexpected message id");
                return;
            }

            Logger.GetLogger().Log("TURBO_TIMING DirectGeminiProtocol::OnDataReceived] "
                + string.Format("Response = MessageId:{0} Type:{1} ", response.messageId, response.type)
                + string.Format("|{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));

            // Cleared before the callback runs, as in OnErrorReceived, so the callback may send
            // the next request.
            OnGeminiRequestCompleteListener responseListener = _responseListener;
            _responseListener = null;

            // A nonzero error_code turns the reply into an exception from GeminiErrors; only code
            // 0 delivers the response itself.
            if (response.error_code != 0)
            {
                responseListener(null, GeminiErrors.GetException(response.error_code));
                return;
            }
            responseListener(response, null);
        }

        /// <summary>
        /// Events are not tied to any request, so they reach the event callback whether or not a
        /// request is pending.
        /// </summary>
        private void OnEventReceived(byte[] data)
        {
            GeminiEvents geminiEvent = ProtoBuf.Serializer.Deserialize<GeminiEvents>(new MemoryStream(data, false));

            Logger.GetLogger().Log("TURBO_TIMING DirectGeminiProtocol::OnEventReceived] "
                + string.Format("e:{0} mes:{1} status:{2}", geminiEvent.engine_id, geminiEvent.ToString(), geminiEvent.linked_status)
                + string.Format("|{0}|{1}", (DateTime.Now - DateTime.MinValue).TotalMilliseconds, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")));

            if (_eventCallback != null)
                _eventCallback(geminiEvent);
        }
    }
}
