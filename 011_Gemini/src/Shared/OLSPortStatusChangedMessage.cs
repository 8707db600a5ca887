using GalaSoft.MvvmLight.Messaging;
using Gemini.Olts;

namespace Gemini.Shared
{
    /// <summary>
    /// Message to notify that the status of a physical port has changed.
    /// </summary>
    public class OLSPortStatusChangedMessage : MessageBase
    {
        public OLSPortStatusChangedMessage(PhysicalPorts port)
        {
            // The setter is public, so a handler can change Port after the message is sent.
            this.Port = port;
        }

        public PhysicalPorts Port { get; set; }
    }
}
