using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    // Purpose:  Sent on login.  Indicates to display a device not found page.
    public class MpoDeviceNotFoundMessage : MessageBase
    {
    }
}
