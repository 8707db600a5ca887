/*
 * Carries a Bluetooth adapter state as a plain integer and does not derive from MessageBase.
 */
namespace Gemini.Shared.Messages
{
    public class BluetoothAdapterStateChangedMessage
    {
        public int AdapterState;

        public BluetoothAdapterStateChangedMessage(int adapterState)
        {
            AdapterState = adapterState;
        }
    }
}
