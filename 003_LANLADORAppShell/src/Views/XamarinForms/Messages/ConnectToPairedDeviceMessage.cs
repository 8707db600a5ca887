namespace LANLADOR.AppShell.Views.XamarinForms.Messages
{
    // Keeping this one simple instead of basing it on MessageBase just to show 
    // that they don't all have to be derived from MessageBase.

    public class ConnectToPairedDeviceMessage
    {
        /// <summary>
        /// Sent as a plain object rather than a MessageBase; the name identifies which paired
        /// device to connect to.
        /// </summary>
        public ConnectToPairedDeviceMessage(string deviceName)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; private set; }
    }
}
