/*
 * Messenger payload naming a Bluetooth device and its address. Both properties stay publicly
 * settable after construction.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared.Messages
{
    public class BluetoothDeviceBaseMessage : MessageBase
    {
        public BluetoothDeviceBaseMessage(string deviceName, string address)
        {
            DeviceName = deviceName;
            Address = address;
        }
        public string DeviceName { get; set; }
        public string Address { get; set; }
    }
}
