using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using Android.OS;

namespace LANLADOR.Foundation.Android
{
    /**
     * @brief This class is a helper class for the service side operations.
     *
     * This class is used by the AndroidFoundationService to read and write
     * messages without worrying about the underlying implementation.
     */

    public class FoundationServiceHandler : Handler
    {
        /// <summary>
        /// Stays null until a "reply" message arrives. Any send before that point uses a null
        /// Messenger.
        /// </summary>
        private Messenger _outGoingMessenger;

        private readonly Messenger _incomingMessenger;

        private AndroidFoundationService _service;

        /// <summary>
        /// Keyed by the exact eventRegex string. Incoming events are looked up by exact key, not
        /// matched as a pattern.
        /// </summary>
        private readonly Dictionary<string, OnFoundationEventReceived> _events;

        /**
         * @brief Getter method to get the incoming <Messenger> object of the service.
         */
        public Messenger IncomingMessenger => _incomingMessenger;

        /**
         * @brief
         * Constructor for <FoundationServiceHandler>. Generates the <Messenger>
         * @param service
         */
        public FoundationServiceHandler(AndroidFoundationService service)
        {
            // Checked first, because the message handlers dereference _service for PackageName and
            // for every callback.
            if (service == null)
            {
                throw new NullReferenceException("service");
            }

            _service = service;
            // Messages from bound clients are dispatched through this Handler into HandleMessage.
            _incomingMessenger = new Messenger(this);
            _events = new Dictionary<string, OnFoundationEventReceived>();
        }

        /**
         * @brief This method is used to write a message back to the client.
         *
         * @param data
         * @param destinationAddress
         * @param destinationPort
         * @param interfaceId
         */
        public void WriteData(byte[] data, string destinationAddress, int destinationPort, string interfaceId)
        {
            Bundle replyData = new Bundle();
            replyData.PutByteArray(FoundationServiceConstants.MESSAGE_DATA_FIELD, data);
            replyData.PutString(FoundationServiceConstants.MESSAGE_ADDRESS_FIELD, destinationAddress);
            replyData.PutInt(FoundationServiceConstants.MESSAGE_PORT_FIELD, destinationPort);
            replyData.PutString(FoundationServiceConstants.MESSAGE_TYPE_FIELD, FoundationServiceConstants.MESSAGE_TYPE_MESSAGE);

            // The field is left out entirely rather than sent as null, so the receiver can tell
            // the two cases apart with ContainsKey.
            if (interfaceId != null)
            {
                replyData.PutString(FoundationServiceConstants.MESSAGE_INTERFACE_ID_FIELD, interfaceId);
            }

            // Obtain takes a message from Android's pool instead of allocating a new one.
            Message replyMessage = Message.Obtain();
            replyMessage.Data = replyData;
            SendMessageToClient(replyMessage);
        }

        /**
         * @brief This method is used to write a message back to the client.
         *
         * @param data
         * @param destinationAddress
         * @param destinationPort
         */
        public void WriteData(byte[] data, string destinationAddress, int destinationPort)
        {
            WriteData(data, destinationAddress, destinationPort, null);
        }

        /**
         * @brief This method is used to write an event to the Foundation's Event Messaging System.
         *
         * @param address
         * @param eventId
         * @param data
         * @param interfaceId
         */
        public void WriteEvent(string address, string eventId, byte[] data, string interfaceId)
        {
            Bundle replyData = new Bundle();
            replyData.PutByteArray(FoundationServiceConstants.MESSAGE_DATA_FIELD, data);
            replyData.PutString(FoundationServiceConstants.MESSAGE_ADDRESS_FIELD, address);
            replyData.PutString(FoundationServiceConstants.MESSAGE_EVENT_ID_FIELD, eventId);
            replyData.PutString(FoundationServiceConstants.MESSAGE_TYPE_FIELD, FoundationServiceConstants.MESSAGE_TYPE_EVENT);

            if (interfaceId != null)
            {
                replyData.PutString(FoundationServiceConstants.MESSAGE_INTERFACE_ID_FIELD, interfaceId);
            }

            Message replyMessage = Message.Obtain();
            replyMessage.Data = replyData;
            SendMessageToClient(replyMessage);
        }

        /**
         * @brief This method is used to write an event to the Foundation's Event Messaging System.
         *
         * @param address
         * @param eventId
         * @param data
         */
        public void WriteEvent(string address, string eventId, byte[] data)
        {
            WriteEvent(address, eventId, data, null);
        }

        /**
         * @brief This method is used to add <OnFoundationEventListeners> to Foundation Events.
         *
         * @param eventRegex
         * @param listener
         * @param interfaceId
         */
        public void AddOnFoundationEventListener(string eventRegex, OnFoundationEventReceived listener, string interfaceId)
        {
            if (eventRegex == null)
            {
                throw new NullReferenceException("eventRegex");
            }

            if (listener == null)
            {
                throw new NullReferenceException("listener");
            }

            // The first listener for a regex wins. Re-registering sends nothing, so the client
            // receives exactly one register message per regex.
            if (_events.ContainsKey(eventRegex))
            {
                Logger.GetLogger().Log($"Already registered for event {eventRegex}. Skipping registration.");
                return;
            }

            // The entry is recorded locally before the client is told. If the send fails, the
            // entry stays anyway.
            _events.Add(eventRegex, listener);

            Bundle bundle = new Bundle();
            bundle.PutString(FoundationServiceConstants.MESSAGE_EVENT_ID_FIELD, eventRegex);
            bundle.PutString(FoundationServiceConstants.MESSAGE_TYPE_FIELD, FoundationServiceConstants.MESSAGE_TYPE_EVENT_REGISTER);

            if (interfaceId != null)
            {
                bundle.PutString(FoundationServiceConstants.MESSAGE_INTERFACE_ID_FIELD, interfaceId);
            }

            Message replyMessage = Message.Obtain();
            replyMessage.Data = bundle;
            SendMessageToClient(replyMessage);
        }

        /**
         * @brief This method is used to add <OnFoundationEventListeners> to Foundation Events.
         *
         * @param eventRegex
         * @param listener
         */
        public void AddOnFoundationEventListener(string eventRegex, OnFoundationEventReceived listener)
        {
            AddOnFoundationEventListener(eventRegex, listener, null);
        }

        /**
         * @brief This method is used to remove <OnFoundationEventListener> from Foundation Events.
         *
         * @param eventRegex
         * @param interfaceId
         */
        public void RemoveOnFoundationEventListener(string eventRegex, string interfaceId)
        {
            if (eventRegex == null)
            {
                throw new NullReferenceException("eventRegex");
            }

            // Unknown regexes are ignored, so no unregister is ever sent for something that was
            // never registered.
            if (!_events.ContainsKey(eventRegex))
            {
                Logger.GetLogger().Log($"Not registered for event {eventRegex}. Skipping remove.");
                return;
            }

            // The entry is removed before the client is notified. Events arriving after this are
            // logged as unregistered.
            _events.Remove(eventRegex);

            Bundle bundle = new Bundle();
            bundle.PutString(FoundationServiceConstants.MESSAGE_EVENT_ID_FIELD, eventRegex);
            bundle.PutString(FoundationServiceConstants.MESSAGE_TYPE_FIELD, FoundationServiceConstants.MESSAGE_TYPE_EVENT_DE_REGISTER);

            if (interfaceId != null)
            {
                bundle.PutString(FoundationServiceConstants.MESSAGE_INTERFACE_ID_FIELD, interfaceId);
            }

            Message replyMessage = Message.Obtain();
            replyMessage.Data = bundle;
            SendMessageToClient(replyMessage);
        }

        /**
         * @brief This method is used to remove <OnFoundationEventListener> from Foundation Events.
         *
         * @param eventRegex
         */
        public void RemoveOnFoundationEventListener(string eventRegex)
        {
            RemoveOnFoundationEventListener(eventRegex, null);
        }

        /**
         * @brief This method is used to add an interface to the service.
         *
         * @param interfaceId
         */
        public void AddInterface(string interfaceId)
        {
            Bundle replyData = new Bundle();
            replyData.PutString(FoundationServiceConstants.MESSAGE_TYPE_FIELD, FoundationServiceConstants.MESSAGE_TYPE_CREATE_INTERFACE);
            // interfaceId is not checked here and can be sent as null.
            replyData.PutString(FoundationServiceConstants.MESSAGE_INTERFACE_ID_FIELD, interfaceId);

            Message replyMessage = Message.Obtain();
            replyMessage.Data = replyData;
            SendMessageToClient(replyMessage);
        }

        /**
         * @brief This method is used to add version information about an object.
         * @param versionedItem
         * @param version
         */
        public void AddVersionInformation(string versionedItem, string version)
        {
            Bundle replyData = new Bundle();
            replyData.PutString(FoundationServiceConstants.MESSAGE_TYPE_FIELD, FoundationServiceConstants.MESSAGE_TYPE_ADD_VERSION);
            replyData.PutString(FoundationServiceConstants.MESSAGE_VERSIONED_ITEM, versionedItem);
            replyData.PutString(FoundationServiceConstants.MESSAGE_VERSION, version);

            Message replyMessage = Message.Obtain();
            replyMessage.Data = replyData;
            SendMessageToClient(replyMessage);
        }

        /*
         * @breif This method is used to remove an interface fromthe service.
         *
         * @param interfaceId
         */
        public void RemoveInterface(string interfaceId)
        {
            Bundle replyData = new Bundle();
            replyData.PutString(FoundationServiceConstants.MESSAGE_TYPE_FIELD, FoundationServiceConstants.MESSAGE_TYPE_REMOVE_INTERFACE);
            replyData.PutString(FoundationServiceConstants.MESSAGE_INTERFACE_ID_FIELD, interfaceId);

            Message replyMessage = Message.Obtain();
            replyMessage.Data = replyData;
            SendMessageToClient(replyMessage);
        }

        /**
         * @brief This method is used to send data back to the service's clients.
         *
         * @param message
         */
        private void SendMessageToClient(Message message)
        {
            try
            {
                // Only RemoteException is handled. If no reply has yet set the outgoing Messenger,
                // the failure propagates to the caller instead.
                _outGoingMessenger.Send(message);
            }
            catch (RemoteException e)
            {
                Logger.GetLogger().Log($"Foundation Service Handler: Could not write message to client. {e}");
            }
        }

        /**
         * @brief This method is used to override Android::Handler::handleMessage() and allow us full control
         * on the implementation of the message handling.
         *
         * @param message
         */
        public override void HandleMessage(Message message)
        {
            // This catch-all keeps any exception from a malformed message or a callback from
            // escaping the Handler's message loop.
            try
            {
                SafeHandleMessage(message);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log($"High level trip all triggered. FoundationServiceHandler.handleMessage. {ex}");
            }
        }

        /**
         * @brief This method is used to safely suppress errors and handle the message for the client.
         *
         * This method is a private helper method and is wrapped for safety (finally take the bread to the house).
         *
         * @param message
         */
        private void SafeHandleMessage(Message message)
        {
            Bundle data = message.Data;

            // A message with no type field is only logged. Nothing is replied.
            if (!data.ContainsKey(FoundationServiceConstants.MESSAGE_TYPE_FIELD))
            {
                Logger.GetLogger().Log($"Unknown message type detected from client. {_service.PackageName}");
                return;
            }

            // The type is compared by Equals against the constants, so the match is exact and
            // case-sensitive.
            if (data.Get(FoundationServiceConstants.MESSAGE_TYPE_FIELD).Equals(FoundationServiceConstants.MESSAGE_TYPE_REPLY))
            {
                // The whole Message is passed here because ReplyTo is needed, not just the Bundle.
                HandleReplyMessage(message);
            }
            else if (data.Get(FoundationServiceConstants.MESSAGE_TYPE_FIELD).Equals(FoundationServiceConstants.MESSAGE_TYPE_MESSAGE))
            {
                HandleDataMessage(data);
            }
            else if (data.Get(FoundationServiceConstants.MESSAGE_TYPE_FIELD).Equals(FoundationServiceConstants.MESSAGE_TYPE_EVENT))
            {
                HandleEventMessage(data);
            }
            else if (data.Get(FoundationServiceConstants.MESSAGE_TYPE_FIELD).Equals(FoundationServiceConstants.MESSAGE_TYPE_UNBIND))
            {
                HandleUnbindMessage(data);
            }
            else
            {
                Logger.GetLogger().Log($"Unknown message type detected from client. {_service.PackageName}");
            }
        }

        /**
         * @brief Helper method to handle Unbind Messages received from the messaging lane.
         *
         * @param data
         */
        private void HandleUnbindMessage(Bundle data)
        {
            // The Bundle is not read. Any unbind message triggers OnServiceStop.
            _service.OnServiceStop();
        }

        /**
         * @brief Helper method to handle Event Messages received from the messaging lane.
         *
         * @param data
         */
        private void HandleEventMessage(Bundle data)
        {
            string eventId = data.GetString(FoundationServiceConstants.MESSAGE_EVENT_ID_FIELD);
            string destinationAddress = data.GetString(FoundationServiceConstants.MESSAGE_ADDRESS_FIELD);
            // GetInt returns 0 when the port key is absent, so events without a port arrive as
            // port 0.
            int destinationPort = data.GetInt(FoundationServiceConstants.MESSAGE_PORT_FIELD);
            byte[] messageData = data.GetByteArray(FoundationServiceConstants.MESSAGE_DATA_FIELD);

            // A null eventId would throw in ContainsKey. The top-level catch in HandleMessage
            // absorbs it.
            if (!_events.ContainsKey(eventId))
            {
                Logger.GetLogger().Log("Event received in services was never registered.");
                return;
            }

            // The exact-key lookup above guarantees that the indexer finds an entry.
            _events[eventId].Invoke(eventId, destinationAddress, destinationPort, messageData);
        }

        /**
         * @brief Helper method to handle Reply Messages received from the messaging lane.
         *
         * @param message
         */
        private void HandleReplyMessage(Message message)
        {
            // The latest reply wins. Each later reply replaces the target Messenger and calls
            // OnServiceStart again.
            _outGoingMessenger = message.ReplyTo;
            _service.OnServiceStart();
        }

        /**
         * @brief Helper method to handle Data Messages received from the messaging lane.
         *
         * @param data
         */
        private void HandleDataMessage(Bundle data)
        {
            if (data == null)
            {
                throw new NullReferenceException(FoundationServiceConstants.MESSAGE_DATA_FIELD);
            }

            if (_service == null)
            {
                throw new InvalidOperationException("_service");
            }

            // The address, port and data fields are all required. If any is missing, the message
            // is dropped with a log entry and OnDataReceived is not called.
            if (!data.ContainsKey(FoundationServiceConstants.MESSAGE_ADDRESS_FIELD))
            {
                Logger.GetLogger().Log(
                        $"FoundationServiceClient: Data message is missing '{FoundationServiceConstants.MESSAGE_ADDRESS_FIELD}' field.");
                return;
            }

            if (!data.ContainsKey(FoundationServiceConstants.MESSAGE_PORT_FIELD))
            {
                Logger.GetLogger().Log(
                        $"FoundationServiceClient: Data message is missing '{FoundationServiceConstants.MESSAGE_PORT_FIELD}' field.");
                return;
            }

            if (!data.ContainsKey(FoundationServiceConstants.MESSAGE_DATA_FIELD))
            {
                Logger.GetLogger().Log(
                        $"FoundationServiceClient: Data message is missing '{FoundationServiceConstants.MESSAGE_DATA_FIELD}' field.");
                return;
            }

            // interface_id is optional. The callback receives null when it is absent.
            string sourceInterfaceId = null;

            if (data.ContainsKey(FoundationServiceConstants.MESSAGE_INTERFACE_ID_FIELD))
            {
                sourceInterfaceId = data.GetString(FoundationServiceConstants.MESSAGE_INTERFACE_ID_FIELD);
            }

            string sourceAddress = data.GetString(FoundationServiceConstants.MESSAGE_ADDRESS_FIELD);
            int sourcePort = data.GetInt(FoundationServiceConstants.MESSAGE_PORT_FIELD);
            byte[] messageData = data.GetByteArray(FoundationServiceConstants.MESSAGE_DATA_FIELD);
            _service.OnDataReceived(sourceAddress, sourcePort, messageData, sourceInterfaceId);
        }
    }
}
