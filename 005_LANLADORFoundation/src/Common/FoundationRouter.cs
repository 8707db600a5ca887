/*
 * Routes protobuf-serialized RoutingMessage packets between local pipes and a set of data links.
 * Bytes from a link are deserialized and dispatched by message type. Packets addressed to another
 * router are written back out. Local packets go to the routing policy, to the event policy, or to
 * the pipe whose slot in a 1000-entry table matches the destination port. Outgoing data and events
 * from pipes are wrapped into messages stamped with this router's address and the pipe's port,
 * sent over a link the routing policy picks for the destination address, and written on a
 * thread-pool task. Every added link, including the loopback link from Initialize, first receives
 * a routing request and is then started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ProtoBuf;

namespace LANLADOR.Foundation.Common
{
    public class FoundationRouter : IFoundationRouter
    {
        /// <summary>
        /// Wildcard destination address: CheckForward treats it as local, and WriteEvent expands it
        /// into one message per address the routing policy knows.
        /// </summary>
        public const string ALL = "*";
        private const int MAX_PIPES = 1000;

        /// <summary>
        /// Pipe table indexed by local port number; a null slot is a free port, and each pipe's
        /// close callback sets its own slot back to null.
        /// </summary>
        private readonly FoundationPipe[] _pipes = new FoundationPipe[MAX_PIPES];
        protected internal static String s_RouterName;
        private String _routerName;
        private IFoundationRoutingPolicy _routePolicy;
        private FoundationEventPolicy _eventPolicy;
        private OnDataLinkClosedListener _dataLinkClosed;
        private OnPipeClosedListener _pipeClosedListener;
        /// <summary>
        /// Once set by Initialize, later calls to Initialize return at once without adding another
        /// loopback link.
        /// </summary>
        private volatile bool _isInitialized;

        /// <summary>
        /// With no name, the address is a random number from 0 to 99999 from a generator seeded
        /// with a new Guid's hash code.
        /// </summary>
        public FoundationRouter(string name = "")
        {
            if (String.IsNullOrEmpty(name))
            {
                var rand = new Random(Guid.NewGuid().GetHashCode());

                _routerName = rand.Next(100000).ToString();

                Logger.GetLogger().Log("Router Name: {0}", _routerName);
            }
            else
            {
                _routerName = name;
            }

            // The shortest-path policy is built with this router's own name, so its routing
            // requests and route tables are computed from this address.
            _routePolicy = new ShortestPathRoutingPolicy(_routerName);
            _eventPolicy = new FoundationEventPolicy();
        }

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            // The loopback link goes through AddDataLink like any other link, so it gets the same
            // receive and close handlers and an initial routing request.
            AddDataLink(new LoopBackDataLink());
        }

        public String GetAddress()
        {
            return _routerName;
        }

        public void SetAddressAddedListener(OnAddressAddedListener listener)
        {
            _routePolicy.SetOnAddressAddedListener(listener);
        }

        public void SetAddressRemovedListener(OnAddressRemovedListener listener)
        {
            _routePolicy.SetOnAddressRemovedListener(listener);
        }

        public void AddDataLink(FoundationDataLink dataLink)
        {
            if (dataLink == null)
            {
                // Null is rejected before any listener is set or anything is written.
                throw new NullReferenceException("dataLink");
            }
            // Each lambda captures this particular link, so incoming data and the close notice are
            // handled together with the link they came from, which error replies and route removal
            // rely on.
            dataLink.SetOnDataReceivedListener((byte[] data) => SafeProcessIncomingMessage(data, dataLink));
            dataLink.SetOnDataLinkClosedListener(() => SafeProcessDataLinkClosed(dataLink));
            try
            {
                // The routing request is written synchronously, before Start; if it fails the
                // error is only logged and the link is still started.
                WritePacket(_routePolicy.GetRoutingRequestMessage(), dataLink, true);
            }
            catch (Exception ex)
            {
                Log("Could not write initial request packet for foundation routing.");
                LogError(ex);
            }
            dataLink.Start();
        }

        private void SafeProcessDataLinkClosed(FoundationDataLink link)
        {
            // The whole body is wrapped so that no exception propagates back into the data link
            // that raised the close event.
            try
            {
                // The policy drops routes through the closed link and returns routing messages to
                // announce; a null result returns here, so the closed-link listener runs only when
                // the policy returns a list.
                var messages = _routePolicy.RemoveDataLink(link);

                if (messages == null)
                {
                    return;
                }

                foreach (var message in messages)
                {
                    // Each announcement is sent in its own try block, so one destination without a
                    // path does not stop the rest.
                    try
                    {
                        WritePacket(message);
                    }
                    catch (Exception e)
                    {
                        LogPacket("Failed to send", message);
                        LogError(e);
                    }
                }

                if (_dataLinkClosed != null)
                {
                    _dataLinkClosed();
                }
            }
            catch (Exception ex)
            {
                Log("ProcessDataLinkClosed catch all tripped.");
                LogError(ex);
            }
        }

        private void SafeProcessIncomingMessage(byte[] data, FoundationDataLink link)
        {
            try
            {
                // Deserialization errors, the argument checks below and exceptions thrown by the
                // handlers, such as an unknown port on an error message, all land in the catch
                // below and are only logged.
                var msgIn = Serializer.Deserialize<RoutingMessage>(new MemoryStream(data));

                ProcessIncomingMessage(msgIn, link);
            }
            catch (Exception ex)
            {
                Log("Incoming message catch all was tripped {0}", ex);
                LogError(ex);
            }
        }

        private void ProcessIncomingMessage(RoutingMessage packet, FoundationDataLink link)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }
            if (link == null)
            {
                throw new ArgumentNullException("link");
            }
            LogPacket("Read", packet);
            // A type value outside the four known ones matches no case and the packet is silently
            // dropped.
            switch (packet.type)
            {
                case RoutingMessage.MessageType.Event:
                    {
                        ProcessIncomingEventMessage(packet, link);
                        break;
                    }

                case RoutingMessage.MessageType.Error:
                    {
                        ProcessIncomingErrorMessage(packet, link);
                        break;
                    }

                case RoutingMessage.MessageType.Message:
                    {
                        ProcessIncomingDataMessage(packet, link);
                        break;
                    }

                case RoutingMessage.MessageType.Router:
                    {
                        ProcessIncomingRouterMessage(packet, link);
                        break;
                    }

            }
        }

        private void ProcessIncomingEventMessage(RoutingMessage packet, FoundationDataLink link)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }
            if (link == null)
            {
                throw new ArgumentNullException("link");
            }
            if (packet.type != RoutingMessage.MessageType.Event)
            {
                throw new InvalidFoundationStateException("ProcessIncomingErrorMessage only works with type='event'");
            }
            // Events addressed to another router are forwarded and not raised here; a "*"
            // destination is handled locally.
            if (CheckForward(packet))
            {
                return;
            }
            _eventPolicy.ProcessIncomingEventMessage(packet);
        }

        private void ProcessIncomingErrorMessage(RoutingMessage packet, FoundationDataLink link)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }
            if (link == null)
            {
                throw new ArgumentNullException("link");
            }
            if (packet.type != RoutingMessage.MessageType.Error)
            {
                throw new InvalidFoundationStateException("ProcessIncomingErrorMessage only works with type='error'");
            }
            if (CheckForward(packet))
            {
                return;
            }
            // The destination port selects the pipe and is bounds-checked before the table is
            // indexed.
            int pipeId = packet.destination.port;
            if (pipeId >= 0 && pipeId < MAX_PIPES && _pipes[pipeId] != null)
            {
                _pipes[pipeId].OnErrorReceived(packet.source.address, packet.source.port, packet.data);
                return;
            }
            // No error reply is sent for a bad port on an incoming error message; the exception is
            // logged by SafeProcessIncomingMessage.
            throw new InvalidFoundationPortException(string.Format("{0} is not valid", pipeId));
        }

        private void ProcessIncomingDataMessage(RoutingMessage packet, FoundationDataLink link)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }
            if (link == null)
            {
                throw new ArgumentNullException("link");
            }
            if (packet.type != RoutingMessage.MessageType.Message)
            {
                throw new InvalidFoundationStateException("ProcessIncomingDataMessage only works with type='message'");
            }
            if (CheckForward(packet))
            {
                return;
            }
            int pipeId = packet.destination.port;
            // Rejects a port outside 0–999 and the port of a pipe that is closed or was never
            // opened.
            if (pipeId < 0 || pipeId >= MAX_PIPES || _pipes[pipeId] == null)
            {
                LogPacket("Invalid pipeid was detected.", packet);
                // The error goes back to the sender's address and port, written on the link the
                // packet arrived on rather than on one chosen by the policy.
                RoutingMessage errPacket = CreateErrorPacket(FoundationErrorCode.InvalidPortNumber, packet.source.address, packet.source.port);
                WritePacket(errPacket, link);
                return;
            }
            _pipes[pipeId].OnDataReceived(packet.source.address, packet.source.port, packet.data);
        }

        private void ProcessIncomingRouterMessage(RoutingMessage packet, FoundationDataLink link)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }
            if (link == null)
            {
                throw new ArgumentException("link");
            }
            if (packet.type != RoutingMessage.MessageType.Router)
            {
                throw new InvalidFoundationStateException("ProcessIncomingDataMessage only works with type='message'");
            }
            if (CheckForward(packet))
            {
                return;
            }
            // The policy updates its routes from the message and the link it came on, and may
            // return messages to pass on; null means there is nothing to send.
            var sendPackets = _routePolicy.ProcessRoutingMessage(packet, link);

            if (sendPackets == null)
            {
                return;
            }
            foreach (var msg in sendPackets)
            {
                try
                {
                    // Each message is sent on its own, so one failed send does not stop the
                    // remaining ones.
                    WritePacket(msg);
                }
                catch (Exception e)
                {
                    LogPacket("Failed to send.", msg);
                    LogError(e);
                }
            }
        }

        public void SetOnDataLinkClosedListener(OnDataLinkClosedListener callback)
        {
            _dataLinkClosed = callback;
        }

        public void SetOnPipeClosedListener(OnPipeClosedListener callback)
        {
            _pipeClosedListener = callback;
        }

        /// <summary>
        /// Returns true when the packet belongs to another router and has been passed on (or the
        /// attempt failed and was logged), telling the caller to stop; false means this router's
        /// name or "*" matched.
        /// </summary>
        private bool CheckForward(RoutingMessage packet)
        {
            if (packet.destination.address != ALL && packet.destination.address != _routerName)
            {
                try
                {
                    // The packet is re-sent unchanged, keeping its original source, on the link
                    // the policy prefers for its destination.
                    WritePacket(packet);
                }
                catch (Exception e)
                {
                    LogPacket("Failed to pass along.", packet);
                    LogError(e);
                }
                return true;
            }
            return false;
        }

        // Pipes are created on several threads (discovery, the app); one at a time, two can't take one port.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FoundationPipe CreateClientPipe(String destinationAddress, int destinationPort)
        {
            // The address is checked before a slot is taken, so an invalid address leaves the pipe
            // table unchanged.
            FoundationAddressValidator.ValidAddress(destinationAddress);

            if (destinationPort < 0)
            {
                throw new InvalidFoundationPortException(String.Format("Port {0} is invalid.", destinationPort));
            }
            // First-fit scan for the lowest empty slot: with ports 0 and 1 in use and 2 free, the
            // pipe gets local port 2. Service pipes share this table, so client pipes get
            // whichever low ports they left free.
            var freePort = -1;
            for (int x = 0; x < MAX_PIPES; x++)
            {
                if (_pipes[x] == null)
                {
                    freePort = x;
                    break;
                }
            }
            if (freePort < 0)
            {
                throw new PortNumberOverflowException("No free ports available");
            }
            // The delegates capture freePort, so every data and event write from this pipe carries
            // it as the source port, and closing the pipe frees exactly that slot before notifying
            // the pipe-closed listener.
            var pipe = new FoundationPipe((data, offset, length, destAddress, destPort) => WriteData(destAddress, destPort, freePort, data, offset, length),
                (address, eventId, data) => WriteEvent(address, eventId, freePort, data), _eventPolicy.RegisterEvent,
                rmPipe =>
                {
                    _pipes[freePort] = null;
                    if (_pipeClosedListener != null)
                    {
                        _pipeClosedListener(rmPipe);
                    }
                }, freePort, destinationAddress, destinationPort);
            _pipes[freePort] = pipe;
            return pipe;
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FoundationPipe CreateServicePipe(int localPort)
        {
            // localPort is used directly as the table index; a value outside 0–999 makes the array
            // access throw IndexOutOfRangeException, and a taken port throws PortInUseException.
            if (_pipes[localPort] != null)
            {
                throw new PortInUseException(String.Format("Port {0} is already being used.", localPort));
            }
            // Same delegates as a client pipe, bound to localPort; the remote is given as "" and
            // -1 because a service pipe has no fixed peer.
            var pipe = new FoundationPipe(
                (data, offset, length, destAddress, destPort) => WriteData(destAddress, destPort, localPort, data, offset, length),
                (address, eventId, data) => WriteEvent(address, eventId, localPort, data), _eventPolicy.RegisterEvent,
                rmPipe =>
                {
                    _pipes[localPort] = null;
                    if (_pipeClosedListener != null)
                    {
                        _pipeClosedListener(rmPipe);
                    }
                }, localPort, "", -1);
            _pipes[localPort] = pipe;
            return pipe;
        }

        private RoutingMessage CreateErrorPacket(FoundationErrorCode code, String destination, int destPort)
        {
            var msg = new RoutingMessage();
            msg.type = RoutingMessage.MessageType.Error;
            // The payload is one byte holding the error code, and the source port is 0 rather than
            // a pipe's port.
            msg.data = new[] { (byte)code };
            msg.destination = new RoutingMessage.Address()
            {
                address = destination,
                port = destPort
            };
            msg.source = new RoutingMessage.Address()
            {
                address = _routerName,
                port = 0
            };
            return msg;
        }

        private RoutingMessage GenerateEventMessage(String eventId, int sourcePort, byte[] data, String destAddress)
        {
            // Events are sent to port 0; ProcessIncomingEventMessage ignores the port and hands
            // the packet to the event policy.
            var newMessage = new RoutingMessage
            {
                type = RoutingMessage.MessageType.Event,
                data = data,
                eventid = eventId,
                destination = new RoutingMessage.Address
                {
                    address = destAddress,
                    port = 0
                },
                source = new RoutingMessage.Address
                {
                    address = _routerName,
                    port = sourcePort
                }
            };
            return newMessage;
        }

        private void WriteEvent(String address, String eventId, int sourcePort, byte[] data)
        {
            List<String> listOfAddresses;
            // "*" becomes every address the routing policy currently lists; any other address
            // yields exactly one message.
            if (address == ALL)
            {
                listOfAddresses = (List<string>)_routePolicy.ListOfAddresses();
            }
            else
            {
                listOfAddresses = new List<string> { address };
            }
            var messages = new List<RoutingMessage>();
            foreach (var destinationAddress in listOfAddresses)
            {
                messages.Add(GenerateEventMessage(eventId, sourcePort, data, destinationAddress));   
            }
            // All messages are built before any is written; a write that throws, such as one with
            // no path, stops the loop and the remaining addresses get nothing.
            foreach (var message in messages)
            {
                WritePacket(message);
            }
        }

        private void WriteData(String destinationAddress, int destinationPort, int sourcePort, byte[] data, int offset, int length)
        {
            // A null or empty payload is rejected before the address is checked.
            if (data == null || data.Length == 0)
            {
                throw new InvalidDataException();
            }
            if (string.IsNullOrWhiteSpace(destinationAddress))
            {
                throw new InvalidFoundationAddressException("Foundation address can not be null or empty");
            }
            byte[] newData;
            // A slice is copied only when length differs from the array length: for a 10-byte
            // array with offset 2 and length 5, newData holds data[2] through data[6]. When length
            // equals the array length the whole array is sent unchanged and offset is not
            // consulted.
            if (data.Length != length)
            {
                newData = new byte[length];
                Array.ConstrainedCopy(data, offset, newData, 0, length);
            }
            else
            {
                newData = data;
            }
            WriteData(destinationAddress, destinationPort, sourcePort, newData);
        }

        private void WriteData(String destinationAddress, int destinationPort, int sourcePort, byte[] data)
        {
            var packet = new RoutingMessage
            {
                type = RoutingMessage.MessageType.Message,
                data = data,
                destination = new RoutingMessage.Address()
                {
                    address = destinationAddress,
                    port = destinationPort
                },
                source = new RoutingMessage.Address()
                {
                    address = _routerName,
                    port = sourcePort
                }
            };
            WritePacket(packet);
        }

        private void WritePacket(RoutingMessage message)
        {
            FoundationDataLink link = _routePolicy.GetPreferredLinkForAddress(message.destination.address);

            if (link == null)
            {
                throw new DataLinkNotFoundException(String.Format("Could not find a path to {0}.", message.destination.address));
            }
            WritePacket(message, link);
        }

        private void WritePacket(RoutingMessage message, FoundationDataLink link, bool writeSync = false)
        {
            LogPacket("Write", message);
            byte[] msgOut;
            // Serialization runs on the calling thread, so a message that cannot be serialized
            // throws to the caller before any task starts.
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, message);
                msgOut = stream.ToArray();
            }
            // The write runs on the thread pool; if it fails, the error is logged, the link is
            // stopped and the exception is rethrown into the task.
            var writeTask = Task.Run(() =>
            {
                try
                {
                    link.WriteData(msgOut);
                }
                catch (Exception e)
                {
                    LogError(e);
                    Log("{0}", "Removing data link due to error");
                    link.Stop();
                    throw e;
                }
            });
            // Only synchronous writes wait; a failed write then surfaces as an AggregateException
            // from Wait, while other callers return before the write finishes and never see its
            // failure.
            if (writeSync)
            {
                writeTask.Wait();
            }
        }

        private void LogError(Exception e)
        {
            Log("{0} {1}", e.Message, e.StackTrace);
        }

        private void LogPacket(String message, RoutingMessage packet)
        {
            var packetString = string.Format("Source: {0}:{1} Destination: {2}:{3} Type: {4}", packet.source.address,
                packet.source.port, packet.destination.address, packet.destination.port, packet.type);
            Log("{0} - {1}", message, packetString);
        }

        public void Log(String format, params Object[] args)
        {
            // All of the router's logging, including packet traces, goes out at verbose level.
            Logger.GetLogger().Verbose(format, args);
        }
    }
}
