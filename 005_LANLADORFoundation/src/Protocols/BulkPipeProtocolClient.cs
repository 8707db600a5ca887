/*
 * Sends a request over a pipe as chunked packets with windowed acknowledgements, then reassembles
 * the reply from incoming data packets. SendRequest allows one request at a time by creating a
 * shared ManualResetEventSlim under a lock. A background task serializes the request and splits it
 * into packets. On the first packet and on every WindowSize-th packet after it, the task blocks on
 * the event until the pipe callback sees an acknowledgement. Incoming data packets are collected,
 * acknowledged on the same boundaries and, once their bytes reach TotalBytes, decoded into the
 * reply before the event is signalled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using System.Collections.Generic;
using LANLADOR.Foundation.Converter;

namespace LANLADOR.Foundation.Protocols
{
  
    public class BulkPipeProtocolClient<Request, Response> : IPipeProtocolClient <Request, Response>
    {
        private readonly IConverterService _converter;
        /// <summary>
        /// Non-null only while a request is in flight. Its presence blocks a second SendRequest,
        /// and both the acknowledgement path and the reply path set it.
        /// </summary>
        private ManualResetEventSlim _sendEvent;
        private object _lock;
        private FoundationPipe _pipe;
        /// <summary>
        /// Incremented for each request and stamped into every outgoing data packet of that
        /// request.
        /// </summary>
        private int _id;
        /// <summary>
        /// Set on the receive callback when the server reports an error or the reply cannot be
        /// decoded; the sending thread rethrows it after it wakes.
        /// </summary>
        private Exception _requestException;
        private Response _response;
        /// <summary>
        /// Volatile because the receive callback thread writes it while the waiting send thread
        /// polls it.
        /// </summary>
        private volatile bool _replyComplete;
        /// <summary>
        /// Data packets of the reply being received. It is null between replies, and HandleData
        /// treats data that arrives then as unexpected.
        /// </summary>
        private List <BulkPacket> _packets;
        /// <summary>
        /// Running sum of Data lengths, compared with each packet's TotalBytes to detect the end of
        /// the reply.
        /// </summary>
        private int _totalBytesReceived;
        public DateTime _startReceiveTime;

        public BulkPipeProtocolClient(IConverterService converter)
        {
            _converter = converter;
            _id = 0;
            _lock = new object();
            // Defaults are 5000 bytes per packet and one acknowledgement expected every 100
            // packets.
            MaxPacketSize = 5000;
            WindowSize = 100;
        }

        public int MaxPacketSize
        {
            get;
            set;
        }

        public int WindowSize
        {
            get;
            set;
        }

        /// <summary>
        /// Throws MessageInProgressException while another request holds the event. Otherwise the
        /// work runs on a thread-pool task, and its finally block clears the event and any stored
        /// exception so the next request can start.
        /// </summary>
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
                        _id++;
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
            
        public Task<T> SendRequestForResponse<T>(Request request, CancellationToken token, int timeoutMs = -1)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Receive callback registered by SetPipe. Command 2 marks an acknowledgement from the
        /// peer, and any other packet is taken as reply data.
        /// </summary>
        protected void OnDataReceived(string address, int port, byte[] data)
        {
            var packet = _converter.FromBytes<BulkPacket>(data);
            if ( packet.Command == 2)
            {
                HandleResponses(packet);
                return;
            }

            HandleData(packet);
        }
            
        private Response SendRequestSync(Request request, CancellationToken token, int timeoutMs, ProgressUpdatedEventHandler progressHandler)
        {
            // Reply state is reset before anything is sent, because reply data may start arriving
            // as soon as the first packet goes out.
            _packets = new List<BulkPacket>();
            _replyComplete = false;
            _totalBytesReceived = 0;

            var bytes = _converter.ToBytes(request);
            // BulkUtility decides the packet layout; this loop relies only on each packet's Data
            // and on the list's Count.
            var packets = BulkUtility.GenerateDataPackets(bytes, MaxPacketSize, _id , WindowSize);
            var index = 0;
            var totalBytes = 0;
            var waits = 0;
            var lastProgress = -1;
            var start = DateTime.Now;

            foreach (var bp in packets)
            {
                var sendBytes = _converter.ToBytes(bp);
                _pipe.WriteData(sendBytes);

                totalBytes += bp.Data.Length;

                // With the default window of 100, the sender blocks after packets 0, 100, 200 and
                // so on, so at most 100 packets are in flight unacknowledged. WindowSize must be
                // positive, because zero makes the modulo throw from the second packet on.
                if ((index == 0) || ((index % WindowSize) == 0))
                {
                    waits++;
                    // A timeout of -1 waits indefinitely, and a cancelled token makes Wait throw
                    // OperationCanceledException.
                    if (!_sendEvent.Wait(timeoutMs, token))
                    {
                        throw new TimeoutException();
                    }

                    // An acknowledgement with status 1 stores a BulkException before it sets the
                    // event, so the error surfaces here.
                    if (_requestException != null)
                    {
                        throw _requestException;
                    }

                    // Reset so that the next window boundary waits for a fresh acknowledgement.
                    _sendEvent.Reset();
                }

                index++;

                if (progressHandler != null)
                {
                    // For example, packet 3 of 8 gives (3/8)*100 = 37 after truncation. The
                    // handler fires only when the whole percentage changes.
                    var progress = (int)(((float)index / (float)packets.Count) * 100.0);
                    if (progress != lastProgress)
                    {
                        progressHandler(progress);
                        lastProgress = progress;
                    }
                }
            }

            var totalTime = DateTime.Now - start;
            // Throughput in thousands of bytes per second. A zero elapsed time yields infinity
            // rather than an exception, since this is double division.
            double kbSec = ((double)totalBytes / (totalTime.TotalMilliseconds / 1000)) / 1000.0;
            double mbSec = (kbSec* .001);
            Logger.GetLogger().Log("-----------------------------------------------------");
            Logger.GetLogger().Log("Client Send: Total Packets: {0} KB/s: {1} MB/s: {2}" , index , kbSec ,mbSec);
            Logger.GetLogger().Log("Client Send: Elapsed Time: {0} Total Byte: {1}", DateTime.Now - start , totalBytes);
            Logger.GetLogger().Log("Client Send: Number of waits (for server response): {0}" , waits);
            Logger.GetLogger().Log("-----------------------------------------------------");

            if (progressHandler != null)
            {
                progressHandler(100);
            }

            // The same event now signals completion of the reply; _replyComplete tells the reply
            // from a late acknowledgement, and keeps a reply that came before the last reset.
            return WaitForResponse(timeoutMs, token);
        }

        /// <summary>
        /// Each wake that is neither the reply nor an error resets the event and waits again. Every
        /// wait starts the full timeoutMs afresh, so the total wait can exceed timeoutMs.
        /// </summary>
        private Response WaitForResponse(int timeoutMs, CancellationToken token)
        {
            while (!_replyComplete)
            {
                if (!_sendEvent.Wait(timeoutMs, token))
                {
                    throw new TimeoutException();
                }
                if (_requestException != null)
                {
                    break;
                }
                _sendEvent.Reset();
            }

            // Covers both an error reported while waiting and a reply that failed to decode, which
            // sets _replyComplete and the exception together.
            if (_requestException != null)
            {
                throw _requestException;
            }

            return _response;
        }

        private void HandleData(BulkPacket packet)
        {
            lock (_lock)
            {
                if (_packets == null)
                {
                    // The server may send another packet of data we are not 
                    // expecting. If we receive a data packet for another
                    // request, just create a new one
                    // We have set the response event to indicate the operation
                    // is complete
                    Logger.GetLogger().Log("------------------- Bulk Pipe Protocol Client --------------------");
                    Logger.GetLogger().Log("We may be out of sync. Received packet that we were not expecting");
                    Logger.GetLogger().Log("Packet: Id: {0} Type:D {0}", packet.Id , packet.Status , packet.Command );
                    Logger.GetLogger().Log("-------------------------------------------------------------------");
                    _packets = new List<BulkPacket>();
                }

                // The first packet of a reply starts the timer used for the receive throughput
                // log.
                if (_packets.Count == 0)
                {
                    _startReceiveTime = DateTime.Now;
                }

                // The list and the byte counter are updated under the same lock so they stay
                // consistent with each other.
                _packets.Add(packet);
                _totalBytesReceived += packet.Data.Length;

            }

            // Acknowledges on the same boundaries the sender waits on, keyed by the packet's own
            // Index. With the default window, packets 0, 100 and 200 each get a Command 2
            // acknowledgement.
            if ((packet.Index == 0) || ((packet.Index % WindowSize) == 0))
            {
                _pipe.WriteData(_converter.ToBytes(BulkUtility.GenerateResponsePacket(2, string.Empty)));
            }

            // Runs outside the lock and reads the _totalBytesReceived value updated above.
            CheckAndHandleComplete(packet);
        }

        private void CheckAndHandleComplete(BulkPacket packet)
        {
            // Completion is decided by byte count, not packet count. For example, with TotalBytes
            // 12000 and 5000-byte packets, a third packet of 2000 bytes brings the sum to 12000
            // and ends the reply. Packets go to GenerateByteArray in arrival order.
            if (_totalBytesReceived == packet.TotalBytes)
            {
                var totalTime = DateTime.Now - _startReceiveTime;
                double kbSec = (_totalBytesReceived / (totalTime.TotalMilliseconds / 1000)) / 1000.0;
                double mbSec = (kbSec * .001);
                Logger.GetLogger().Log("-----------------------------------------------------");
                Logger.GetLogger().Log("Last packet: Id: {0} Status: {1} Command:{2} TotalBytes:{3}", packet.Id , packet.Status , packet.Command , packet.TotalBytes);
                Logger.GetLogger().Log("Client Receive: KB/s: {0} MB/s: {1}", kbSec , mbSec);
                Logger.GetLogger().Log("Client Receive: Elapsed Time: {0} Total Byte: {1}", DateTime.Now - _startReceiveTime, _totalBytesReceived);
                Logger.GetLogger().Log("-----------------------------------------------------");
                try
                {
                    _response = _converter.FromBytes<Response>(BulkUtility.GenerateByteArray(_packets));
                }
                catch(Exception e)
                {
                    // A decode failure is stored rather than thrown, because this runs on the
                    // pipe's callback; the waiting sender rethrows it.
                    _requestException = new BulkException(e.Message);
                }
                // Clearing this state lets the next reply start from an empty list and a zero
                // count.
                _packets = null;
                _totalBytesReceived = 0;
                _replyComplete = true;
                // Copied to a local because the send task's finally block can null the field at
                // the same time.
                var sendEvent = _sendEvent;
                if (sendEvent != null)
                {
                    sendEvent.Set();
                }
            }
        }

        private void HandleResponses(BulkPacket packet)
        {
            // Status 1 marks an error on the server side. Any other status is a plain
            // acknowledgement that only wakes the sender.
            if (packet.Status == 1)
            {
                _requestException = new BulkException(packet.Message);
            }

            var sendEvent = _sendEvent;
            if (sendEvent != null)
            {
                sendEvent.Set();
            }
        }
            
        /// <summary>
        /// Must be called before SendRequest, since sending writes to _pipe. It also registers
        /// OnDataReceived as the pipe's data listener.
        /// </summary>
        public void SetPipe(FoundationPipe pipe)
        {
            _pipe = pipe;
            _pipe.SetOnDataReceived(new OnPipeDataReceivedListener(OnDataReceived));
        }
    }
}
