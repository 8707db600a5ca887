/*
 * Adds message ids, timeouts, retries and CleanSlate handling on top of
 * DirectParallelGeminiProtocol, which only serializes and writes. SendRequest queues its work on
 * the thread pool. There each send takes a message id, starts a timeout timer, records a pending
 * entry keyed by that id in _list, and hands the request down with OnGeminiResponseReceived as the
 * shared listener. Responses and timer expirations both arrive in OnGeminiResponseReceived, which
 * looks up the entry by id, cancels its timer and removes it. It then either calls the caller's
 * listener or resends with one fewer retry. InitializeNextLayers has to run first, because every
 * other call goes through the lower layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    public class ParallelGeminiProtocol : IGeminiProtocol
    {
        #region Private


        /// <summary>
        /// Private, so instances come from GetSingleton through ValueFactory. The event starts
        /// unsignaled.
        /// </summary>
        private ParallelGeminiProtocol()
        {
            _list = new List<KeyValuePair<int, ParallelProtocolItem>>();
            _currentMessageId = 0;
            _blockingCalls = new System.Threading.AutoResetEvent(false);
        }

        private const int INFINITE_TIMEOUT = -1;
        /// <summary>
        /// Ids wrap at this value: CurrentMessageId yields 1 through 99 and then 0, so at most 100
        /// distinct ids exist before one is reused.
        /// </summary>
        private const int MAX_ITEMS_IN_LIST = 100;
        /// <summary>
        /// Milliseconds the sender keeps the send lock after each write, which spaces consecutive
        /// packets by at least this much.
        /// </summary>
        private const int DELAY_FOR_PACKET_SEND = 50;


        #endregion

        #region IGeminiProtocol Implementation

        /// <summary>
        /// Binds the shared lower-layer instance to the pipe; this must be called before
        /// SetOnGeminiEventListener, SendRequest or SetPipe, which dereference _nextLayer.
        /// </summary>
        public void InitializeNextLayers(FoundationPipe pipe)
        {
            _nextLayer = DirectParallelGeminiProtocol.GetInstance();
            _nextLayer.SetPipe(pipe);
        }

        public void SetOnGeminiEventListener(OnGeminiEventListener listener)
        {
            _nextLayer.SetOnGeminiEventListener(listener);    
        }

        public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener)
        {
            SendRequest(request, listener, INFINITE_TIMEOUT, 1);
        }

        /// <summary>
        /// Returns at once, and the work runs on a pool task. Sends are serialized by the static
        /// _lock, so requests leave in the order their tasks acquire it, not necessarily the order
        /// of the calls. A timeout of -1 becomes 20000 ms inside the task.
        /// </summary>
        public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener, int timeout,
            int retries = 1)
        {
            Task.Run(() =>
            {
                // Taken before the send lock; the getter takes the same lock itself. A retry
                // passes the same request object back in, so it is stamped with a new id here.
                request.message_id = CurrentMessageId;
                lock (_lock)
                {
                    var requestToSend = new QueueProtocolItem(request, listener, timeout, retries);
                    var threadId = TaskScheduler.Current.Id;
                    Logger.GetLogger()
                        .Log(
                            string.Format(
                                "[ParallelGeminiProtocol::SendRequest] Sending message with message id: {0} Type: {1} Timeout: {2}",
                                requestToSend.Request.message_id, requestToSend.Request.type, timeout));
                    if (requestToSend.Request.type == MessageTypes.SendMessageToRemote)
                    {
                        Logger.GetLogger()
                            .Log(
                                "[ParallelGeminiProtocol::SendRequest] Sending message with message content: " +
                                requestToSend?.Request?.send_request?.message_to_send.Replace('{', ' ').Replace('}', ' '));
                    }
                    // Oversized content is only logged; the request is still sent.
                    if (requestToSend?.Request?.send_request?.message_to_send.Length > 60)
                    {
                        Logger.GetLogger()
                            .Log(
                                string.Format(
                                    "[ParallelGeminiProtocol::SendRequest] Message content/packet size is too long: {0}",
                                    requestToSend?.Request?.send_request?.message_to_send.Length));
                    }
                    timeout = timeout == -1 ? 20000 : timeout;
                    Logger.GetLogger().Log($"TURBO_TIMING ParallelGeminiProtocol.SendRequest/{threadId}  about to start timer " +
                                           $"|{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

                    // Runs after timeout ms with the request as state. If no entry with this id
                    // remains, because it was answered or dropped by a CleanSlate, nothing
                    // happens. Otherwise a synthetic response with the request's id and type, plus
                    // a TimeoutException, goes through the normal response path, where it can be
                    // retried.
                    PclTimer pollingTimer = new PclTimer((state) =>
                            {
                                List<KeyValuePair<int, ParallelProtocolItem>> val;
                                lock (_list)
                                    val = _list.Where(arg => arg.Key == (state as GeminiRequest).message_id).ToList();
                                if (!val.Any())
                                {
                                    return;
                                }
                                if (val.FirstOrDefault().Value.ProtocolItem.Request.type == MessageTypes.CleanSlate)
                                {
                                    _blockingCalls.Set();
                                }
                                var cancelResponse = new GeminiResponse { messageId = (state as GeminiRequest).message_id, type = (state as GeminiRequest).type };
                                var str = $"Message of type {cancelResponse.type} timed out after {timeout} ms";
                                OnGeminiResponseReceived(cancelResponse, new TimeoutException(str));
                            },
                        request, timeout);
                    // Start is used only to log how long the response took.
                    var toBeAdded = new ParallelProtocolItem
                    {
                        ProtocolItem = requestToSend,
                        TimeoutTimer = pollingTimer,
                        Start = DateTime.Now
                    };
                    // A fresh event is created before a CleanSlate is written, so that a signal left
                    // over from an earlier CleanSlate cannot release the wait below early, and a fast
                    // response signals the event that is waited on.
                    if (requestToSend.Request.type == MessageTypes.CleanSlate)
                        _blockingCalls = new System.Threading.AutoResetEvent(false);
                    // The entry is added before the write so that a fast response can find it by
                    // id.
                    lock (_list)
                        _list.Add(new KeyValuePair<int, ParallelProtocolItem>(requestToSend.Request.message_id, toBeAdded));
                    Logger.GetLogger().Log($"TURBO_TIMING ParallelGeminiProtocol.SendRequest/{threadId}  sending request to _nextlayer " +
                                           $"|{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
                    
                    // Every request, retries included, reports back through
                    // OnGeminiResponseReceived, which dispatches to the caller's listener stored
                    // in the entry.
                    _nextLayer.SendRequest(requestToSend.Request, OnGeminiResponseReceived);

                    lock (_list)
                        Logger.GetLogger().Log("[ParallelGeminiProtocol] Items in list: " + GetItemsInList());

                    // CleanSlate drops every other pending entry, so their later responses and
                    // timeouts are ignored and their listeners are never called. The sender then
                    // blocks here, holding the send lock (responses take the list's own lock), until
                    // the CleanSlate response or timeout signals, or until 20 s pass.
                    if (requestToSend.Request.type == MessageTypes.CleanSlate)
                    {
                        lock (_list)
                        _list.RemoveAll((obj) => {
                                        return obj.Key != requestToSend.Request.message_id;
                                    });
                        _blockingCalls.WaitOne(20000);
                    }
                    Task.Delay(DELAY_FOR_PACKET_SEND).Wait();
                }
            });
        }

        /// <summary>
        /// Each read advances the counter, so reading it just to inspect the value consumes an id.
        /// Example: at 99 the next read computes 100 % 100 and returns 0.
        /// </summary>
        public int CurrentMessageId
        {  
            get {
                lock (_lock)
                {
                    _currentMessageId++;
                    _currentMessageId %= MAX_ITEMS_IN_LIST;
                    return _currentMessageId;
                }
            }
        }

        #endregion

        public static ParallelGeminiProtocol GetSingleton()
        {
            return _singleton.Value;
        }

        /// <summary>
        /// Rebinds the lower layer to a different pipe, which unhooks the previous one.
        /// </summary>
        public void SetPipe(FoundationPipe pipe)
        {
            _nextLayer.SetPipe(pipe);
        }

       
        private DirectParallelGeminiProtocol _nextLayer;  
        private System.Threading.AutoResetEvent _blockingCalls;
        /// <summary>
        /// Lazy&lt;T&gt; builds the instance on first Value access, and its default mode lets only
        /// one thread run the factory.
        /// </summary>
        private static readonly Lazy<ParallelGeminiProtocol> _singleton = new Lazy<ParallelGeminiProtocol>(ValueFactory);
        /// <summary>
        /// Guards both id allocation and the send section. _list has its own lock, so responses can
        /// be handled while a sender holds this one.
        /// </summary>
        private static object _lock = new object();
        private volatile List<KeyValuePair<int, ParallelProtocolItem>> _list;
        private volatile int _currentMessageId;

        /// <summary>
        /// Called by the lower layer with real responses and by timeout timers with a synthetic
        /// response and a TimeoutException. A response whose id has no pending entry is ignored,
        /// which covers a late reply to an attempt that already timed out.
        /// </summary>
        private void OnGeminiResponseReceived(GeminiResponse response, Exception exception)
        {
            var threadId = TaskScheduler.Current.Id;
            Logger.GetLogger().Log($"[ParallelGeminiProtocol::OnGeminiResponseReceived] Received message with message id: {response?.messageId} Exception: {exception?.Message?.ToString()}");
            Logger.GetLogger().Log(
                $"[ParallelGeminiProtocol::OnGeminiResponseReceived] Response Error code: {response.error_code} type: {response.type} message id: {response?.messageId}");
            Logger.GetLogger().Log($"TURBO_TIMING ParallelGeminiProtocol.OnGeminiResponseReceived/{threadId}  start " +
                                   $" | {(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

            List<KeyValuePair<int, ParallelProtocolItem>> itemsList;
            lock (_list)
                itemsList = _list.Where(x => x.Key == response.messageId).ToList();
            if (!itemsList.Any())
            {
                return;
            }
            if (response.type == MessageTypes.CleanSlate)
            {
                _blockingCalls.Set();
            }
            var protocolItem = itemsList.First();
            // Cancelling stops the timer from also reporting a timeout for an entry that was just
            // answered.
            protocolItem.Value.TimeoutTimer?.Cancel();
            Logger.GetLogger().Log(
                $"[ParallelGeminiProtocol::OnGeminiResponseReceived] Message: {response.messageId} Time taken: {DateTime.Now.Subtract(protocolItem.Value.Start).TotalSeconds}s type: {response.type}");

            // Error codes 43, and 82 on PerformOltsTest, go straight to the listener with no
            // retry. The entry is removed, so a later request that reuses its id is not matched to it.
            if (response.error_code == 43)
            {
                Logger.GetLogger().Log("[ParallelGeminiProtocol::OnGeminiResponseReceived] [ATCommandTimeout] occured");
                var failureException = GeminiErrors.GetException(response.error_code);
                lock (_list)
                    _list.Remove(protocolItem);
                protocolItem.Value.ProtocolItem.Listener(response, failureException);
                return;
            }

            if (response.type == MessageTypes.PerformOltsTest && response.error_code == 82)
            {
                Logger.GetLogger().Log("[ParallelGeminiProtocol::OnGeminiResponseReceived] [StartOltsTestNotLinked] occured");
                var failureException = GeminiErrors.GetException(response.error_code);
                lock (_list)
                    _list.Remove(protocolItem);
                protocolItem.Value.ProtocolItem.Listener(response, failureException);
                return;
            }

            // Example: Retries = 3 with an error gives 2 > 0, so the request is retried. The
            // resend carries Retries = 2, then 1, and at 1 the check 0 > 0 fails and the listener
            // gets the error. Retries = 1 never retries.
            var retryable = (exception != null || response.error_code > 0) &&
                            (itemsList.First().Value.ProtocolItem.Retries - 1) > 0;

            Logger.GetLogger().Log($"[ParallelGeminiProtocol::OnGeminiResponseReceived] Should retry: {retryable}");

            // On a retry the caller is not told about the failed attempt; only the final outcome
            // reaches the listener.
            if (!retryable)
            {
                protocolItem.Value.ProtocolItem.Listener(response, exception);
            }

            lock (_list)
            {
          
                // Removes by id rather than by the found pair, which also clears any other entry
                // holding this id.
                _list.RemoveAll((obj) => {
                                return obj.Key == response.messageId;
                            });
                Logger.GetLogger().Log("[ParallelGeminiProtocol::OnGeminiResponseReceived] Items in list: " + GetItemsInList());
            }


            if (retryable)
            {
                var requestToRetry = protocolItem.Value.ProtocolItem;
                Logger.GetLogger().Log(
                    $"[ParallelGeminiProtocol::OnGeminiResponseReceived] Retrying: {requestToRetry.Request.type} Attempts left: {(requestToRetry.Retries - 1)}");

                Logger.GetLogger().Log($"TURBO_TIMING ParallelGeminiProtocol.OnGeminiResponseReceived/{threadId}  retry count now {requestToRetry.Retries - 1} " +
                                       $"|{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
                
                // Goes through the full SendRequest path again: a new id, a new timer, and the
                // same per-attempt timeout.
                SendRequest(requestToRetry.Request, requestToRetry.Listener, requestToRetry.Timeout,
                    requestToRetry.Retries - 1);
            }

            Logger.GetLogger().Log($"TURBO_TIMING ParallelGeminiProtocol.OnGeminiResponseReceived/{threadId}  end " +
                                   $"|{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
        }

        private static ParallelGeminiProtocol ValueFactory()
        {
            return new ParallelGeminiProtocol();
        }

        /// <summary>
        /// Callers hold the _list lock while this enumerates it.
        /// </summary>
        private string GetItemsInList()
        {
            var resString = string.Empty;
            foreach (var obj in _list)
            {
                resString = resString + obj.Key.ToString() + " , ";
            }
            return resString;
        }
    }
}
