/*
 * Announces a bonded Bluetooth device by name and address. The name is fixed at construction,
 * while the address stays settable.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared.Messages
{
    public class BluetoothDeviceBondedMessage : MessageBase
    {
        public BluetoothDeviceBondedMessage(string deviceName, string address)
        {
            DeviceName = deviceName;
            Address = address;
        }
        public string DeviceName
        {
            get; private set;
        }
        public string Address { get; set; }

        /// <summary>
        /// Joins name and address with a colon: name "Meter" and address "A1" give "Meter:A1".
        /// </summary>
        public override string ToString()
        {
            return $"{DeviceName}:{Address}";
        }
    }
}
