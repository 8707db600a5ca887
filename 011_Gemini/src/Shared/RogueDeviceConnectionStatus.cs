namespace Gemini.Shared
{
    /// <summary>
    /// WARNING Keep this object in sync with the Connection.Util.RogueConnectionStatus class (they
    /// both represent the same thing, and used to be the same object, and this allows us to construct
    /// a converter if necessary with no API dependencies.
    /// </summary>
    public class RogueDeviceConnectionStatus
    {
        public bool Connected
        {
            get;
            set;
        }



        public string NotConnectedReasonDesc
        {
            get;
            set;
        }

        public int NotConnectedReasonCode
        {
            get;
            set;
        }

        public RogueDeviceConnectionStatus() { }
    }
}
