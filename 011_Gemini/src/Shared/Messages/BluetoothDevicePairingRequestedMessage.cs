/*
 * Messenger payload asking to pair the named Bluetooth device at the given address. Both values
 * remain publicly settable.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared.Messages
{
    public class BluetoothDevicePairingRequestedMessage : MessageBase
    {
        public BluetoothDevicePairingRequestedMessage(string deviceName, string address)
        {
            DeviceName = deviceName;
            Address = address;
        }

        public string DeviceName { get; set; }
        public string Address { get; set; }
    }
}
