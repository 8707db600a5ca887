// Stands in for Mono.Android's Android.Hardware.Usb: the USB manager and devices. This host has no USB bus
// to show the app, so the device list is empty; permissions granted are remembered.
using System.Collections.Generic;
using Android.OS;

namespace Android.Hardware.Usb
{
    public sealed class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        internal static readonly UsbManager Instance = new UsbManager();

        private readonly Dictionary<string, UsbDevice> _devices = new Dictionary<string, UsbDevice>();
        private readonly HashSet<string> _permitted = new HashSet<string>();

        private UsbManager()
        {
        }

        public IDictionary<string, UsbDevice> DeviceList
        {
            get
            {
                lock (_devices)
                {
                    return new Dictionary<string, UsbDevice>(_devices);
                }
            }
        }

        public bool HasPermission(UsbDevice device)
        {
            lock (_permitted)
            {
                return _permitted.Contains(device.DeviceName);
            }
        }

        internal void GrantPermission(UsbDevice device)
        {
            lock (_permitted)
            {
                _permitted.Add(device.DeviceName);
            }
        }
    }

    public sealed class UsbDevice : Java.Lang.Object, IParcelable
    {
        public UsbDevice(string deviceName, int vendorId, int productId)
        {
            DeviceName = deviceName;
            VendorId = vendorId;
            ProductId = productId;
        }

        public string DeviceName { get; }
        public int VendorId { get; }
        public int ProductId { get; }

        public override string ToString()
        {
            // Android's own string also lists the device class, subclass, protocol, names and
            // interfaces. This one stops at the ids.
            return $"UsbDevice[mName={DeviceName},mVendorId={VendorId},mProductId={ProductId}]";
        }
    }
}
