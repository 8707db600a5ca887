namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Sent when a remote interface is no longer available through the interface service.
    /// </summary>
    public class InterfaceRemovedMessage
    {
        public InterfaceRemovedMessage(string interfaceId)
        {
            InterfaceId = interfaceId;
        }

        public string InterfaceId { get; private set; }
    }
}
