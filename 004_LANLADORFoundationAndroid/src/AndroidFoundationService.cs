using System;
using LANLADOR.Foundation.Common;
using Android.App;
using Android.Content;
using Android.OS;

namespace LANLADOR.Foundation.Android
{
    /**
 * @brief This class extends from Android Service. It's used on the LANLADOR Foundation.
 */

    public abstract class AndroidFoundationService : Service
    {
        /// <summary>
        /// Created in the constructor and kept for the service's lifetime. Every public operation
        /// here forwards to it, and it also owns the Messenger that OnBind returns.
        /// </summary>
        private readonly FoundationServiceHandler _handler;

        /**
         * @brief
         * Method to be customized by clients. Called when networking services
         * (e.g. AMF) are needed.
         */
        public abstract void OnServiceStart();

        /**
         * @brief
         * Method to be customized by clients. Called when we are no longer
         * and need to start cleaning up services and prepare for shutting down
         * (e.g. unbinding).
         */
        public abstract void OnServiceStop();

        /**
         * @brief
         * Method to be customized by clients. Called whenever a message is read
         * on a specific/given interface.
         * @param address
         * @param port
         * @param data
         * @param if_id
         */
        public abstract void OnDataReceived(string address, int port, byte[] data, string if_id);

        /**
         * @brief Creates the handler, which holds the independant <Messenger> for the client.
         */
        public AndroidFoundationService()
        {
            // Built before Android calls OnBind, so IncomingMessenger already exists when a client
            // binds.
            _handler = new FoundationServiceHandler(this);
        }

        /**
         * @brief This method is used to add an interface to the service.
         * @param interfaceId
         */
        public void AddInterface(string interfaceId)
        {
            _handler.AddInterface(interfaceId);
        }

        /**
         * @breif This method is used to remove an interface fromthe service.
         * @param interfaceId
         */
        public void RemoveInterface(string interfaceId)
        {
            _handler.RemoveInterface(interfaceId);
        }

        /**
         * @brief Method that allows us to add version information to the service for later publication.
         * @param item
         * @param version
         */
        public void AddVersionInformation(string item, string version)
        {
            _handler.AddVersionInformation(item, version);
        }
        /**
	 * @brief This method allows the service to write data directly to another service. The data will bypass the other
	 * services connecting the initial service to the destination service. This can be used to standardize communication.
	 * This will push if_id and ip address of local tcp server.
	 * @param data
	 * @param destinationAddress
	 * @param destinationPort
	 * @param interfaceId
	 *  @exception NullReferenceException. Exception expetcted if the given address is null.
	 *  @exception InvalidFoundationAddressException Exception expetcted if the given address is a null or malformed.
	 */
        protected void WriteData(byte[] data, string destinationAddress, int destinationPort, string interfaceId)
        {
            // Checked here because the handler puts data into a Bundle without looking at it. A
            // null payload would otherwise reach the client unnoticed.
            if (data == null)
            {
                throw new NullReferenceException("data");
            }

            // Validation runs before anything is sent, so a malformed address throws to the caller
            // and no message goes out.
            FoundationAddressValidator.ValidAddress(destinationAddress);

            // Zero is accepted and only negative ports are rejected. There is no upper bound
            // check, so any non-negative int passes.
            if (destinationPort < 0)
            {
                throw new InvalidFoundationPortException("port");
            }

            // A null interfaceId is allowed. The handler then leaves the interface_id field out of
            // the message.
            _handler.WriteData(data, destinationAddress, destinationPort, interfaceId);
        }

        /**
	 * @brief This method allows the service to write data directly to another service. The data will bypass the other
	 * services connecting the initial service to the destination service. This can be used to standardize communication.
	 * This will push if_id and ip address of local tcp server.
	 * @param data
	 * @param destinationAddress
	 * @param destinationPort
	 *  @exception NullReferenceException. Exception expetcted if the given address is null.
	 *  @exception InvalidFoundationAddressException Exception expetcted if the given address is a null or malformed.
	 */
        protected void WriteData(byte[] data, string destinationAddress, int destinationPort)
        {
            // These checks repeat the ones in the four-argument overload. That overload runs them
            // again, so each check happens twice on this path.
            if (data == null)
            {
                throw new NullReferenceException("data");
            }

            FoundationAddressValidator.ValidAddress(destinationAddress);

            if (destinationPort < 0)
            {
                throw new InvalidFoundationPortException("port");
            }

            // Passing null for interfaceId means the message carries no interface_id field at all.
            WriteData(data, destinationAddress, destinationPort, null);
        }

        /**
        * @brief Method to write events onto the Foundation Message bus.
        *
        * @param address
        * @param eventId
        * @param data
        * @param interfaceId
        */
        public void WriteEvent(string address, string eventId, byte[] data, string interfaceId)
        {
            // No validation is done on this path. Null address, eventId or data are written into
            // the Bundle as they are.
            _handler.WriteEvent(address, eventId, data, interfaceId);
        }

        /**
         * @brief Method to write events onto the Foundation Message bus.
         *
         * @param address
         * @param eventId
         * @param data
         */
        public void WriteEvent(string address, string eventId, byte[] data)
        {
            // Same as the overload above, but with no interface_id field.
            WriteEvent(address, eventId, data, null);
        }

        /**
         * @brief Method to add clients to Foundation Service Events.
         * @param eventRegex
         * @param listener
         */
        protected void AddOnFoundationEventListener(string eventRegex, OnFoundationEventReceived listener, string interfaceId)
        {
            // If this regex is already registered, the call only logs. The new listener does not
            // replace the old one.
            _handler.AddOnFoundationEventListener(eventRegex, listener, interfaceId);
        }

        /**
         * @brief Method to add clients to Foundation Service Events.
         *
         * @param eventRegex
         * @param listener
         */
        protected void AddOnFoundationEventListener(string eventRegex, OnFoundationEventReceived listener)
        {
            // Registers without an interface_id field in the register message.
            AddOnFoundationEventListener(eventRegex, listener, null);
        }

        /**
         * @brief This method allows services to remove interest from events.
         * @param eventRegex
         */
        public void RemoveOnFoundationEventListener(string eventRegex, string interfaceId)
        {
            // If the regex is not registered, nothing is sent to the client.
            _handler.RemoveOnFoundationEventListener(eventRegex, interfaceId);
        }

        /**
         * @brief This method allows services to remove interest from events.
         * @param eventRegex
         */
        public void RemoveOnFoundationEventListener(string eventRegex)
        {
            // Sends the unregister message without an interface_id field.
            RemoveOnFoundationEventListener(eventRegex, null);
        }

        /**
         * @brief Method to allow service to bind with Foundation NetworkServices.
         * @param intent
         */
        public override IBinder OnBind(Intent intent)
        {
            // All clients bind to the same Messenger. Replies reach the client only after a
            // "reply" message has set the outgoing Messenger.
            return _handler.IncomingMessenger.Binder;
        }
    }
}
