/*
 * Two payload-free messages marking the start and end of Bluetooth discovery.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared.Messages
{
    public class BluetoothDiscoveryEndedMessage : MessageBase
    {
    }

    public class BluetoothDiscoveryStartedMessage : MessageBase
    {
    }
}
