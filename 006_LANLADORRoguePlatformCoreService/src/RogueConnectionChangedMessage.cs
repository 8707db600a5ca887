namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Sent when the monitored connection to a rogue device comes up or goes down.
    /// </summary>
    public class RogueConnectionChangedMessage
    {
        public RogueConnectionChangedMessage(bool connected, string serialNumber)
        {
            Connected = connected;
            SerialNumber = serialNumber;
        }

        public bool Connected { get; private set; }

        public string SerialNumber { get; private set; }
    }
}
