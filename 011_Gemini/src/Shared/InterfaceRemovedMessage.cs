/*
 * Messenger payload built from an identifier, an address and a port.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class InterfaceRemovedMessage : MessageBase
    {
        public InterfaceRemovedMessage(string id, string address, int port)
        {
            this.Id = id;
            this.Address = address;
            this.Port = port;
        }

        /// <summary>
        /// With no access modifier these properties are private, so only this class can read them.
        /// </summary>
        string Id { get; set; }

        string Address { get; set; }

        int Port { get; set; }
    }
}
