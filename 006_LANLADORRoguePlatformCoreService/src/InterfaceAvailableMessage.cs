namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Sent when a remote interface becomes available through the interface service.
    /// </summary>
    public class InterfaceAvailableMessage
    {
        public InterfaceAvailableMessage(string interfaceId)
        {
            InterfaceId = interfaceId;
        }

        public string InterfaceId { get; private set; }
    }
}
