// Stands in for the Com.Elbetor.Nativeutil binding (the carrier's native USB helper): granting a device
// permission without asking the user, through the USB manager.
using Android.Content;
using Android.Hardware.Usb;

namespace Com.Elbetor.Nativeutil
{
    public class UsbUtil : Java.Lang.Object
    {
        public static void GrantPermission(Context context, UsbDevice device)
        {
            var manager = (UsbManager)context.GetSystemService(Context.UsbService);
            if (manager == null)
            {
                throw new Java.Lang.RuntimeException("No USB service.");
            }
            manager.GrantPermission(device);
        }
    }
}
