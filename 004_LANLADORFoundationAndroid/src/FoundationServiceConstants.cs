using System;

namespace LANLADOR.Foundation.Android
{
    /**
     * @brief Class defines constant variables
     */
    public class FoundationServiceConstants
    {
        /**
         * @brief Type field for data message, which is used to write data across the Foundation.
         */
        public static readonly String MESSAGE_TYPE_MESSAGE = "message";

        /**
         * @brief Type field for error message.
         */
        public static readonly String MESSAGE_TYPE_ERROR = "error";

        /**
         * @brief Type field for reply from service to client.
         */
        public static readonly String MESSAGE_TYPE_REPLY = "reply";

        /**
         * @brief Type field for event register message, which
         * is used to register an event listener by client.
         */
        public static readonly String MESSAGE_TYPE_EVENT_REGISTER = "register";

        /**
         * @brief Type field for event de-register message, which
         * is used to remove an event listener by client.
         */
        public static readonly String MESSAGE_TYPE_EVENT_DE_REGISTER = "unregister";

        /**
         * @brief Type field for event messages, which is written to the
         * Foundation by client.
         */
        public static readonly String MESSAGE_TYPE_EVENT = "event";

        /**
         * @brief Type field for unbind message, which is used by
         * client to let service know that it is unbinding.
         */
        public static readonly String MESSAGE_TYPE_UNBIND = "unbind";

        /**
         * @brief Type field string used when creating an interface.
         */
        public static readonly String MESSAGE_TYPE_CREATE_INTERFACE = "create_interface";

        /**
         * @brief Type field string used when adding version information.
         */
        public static readonly String MESSAGE_TYPE_ADD_VERSION = "add_version";

        /**
         * @brief Versioning information.
         */
        public static readonly String MESSAGE_VERSIONED_ITEM = "versioned_item";

        /**
         * @brief Versioning number.
         */
        public static readonly String MESSAGE_VERSION = "version";

        /**
         * @brief Type field string used when removing an interface.
         */
        public static readonly String MESSAGE_TYPE_REMOVE_INTERFACE = "remove_interface";

        /**
         * @brief Type field for the message.
         */
        public static readonly String MESSAGE_TYPE_FIELD = "type";

        /**
         * @brief Data field for message.
         */
        public static readonly String MESSAGE_DATA_FIELD = "data";

        /**
         * @brief Destination address field for data message. Provides
         * service with information on where to route the message.
         */
        public static readonly String MESSAGE_ADDRESS_FIELD = "destination";

        /**
         * @brief Destination port field for data message. Provides
         * service with information on where to route the message.
         */
        public static readonly String MESSAGE_PORT_FIELD = "port";

        /**
         * @brief Event id field for event message, which is used
         * during registration and writing of events.
         */
        public static readonly String MESSAGE_EVENT_ID_FIELD = "event_id";

        /**
         * @brief Interface id field for service certification on messaging receive paths.
         *
         * This field is used by the client to provide the service the interface
         * that the message destination is expecting to receive. Failure to specify
         * the proper interface will result in failed delivery.
         */
        public static readonly String MESSAGE_INTERFACE_ID_FIELD = "interface_id";

        /**
         * @brief Optional Client Hash. This will help determine the package access list on the service.
         */
        public static readonly String MESSAGE_CLIENT_ADDRESS = "service_client";
    }
}
