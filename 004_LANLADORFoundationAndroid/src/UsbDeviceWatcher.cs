/*
 * Watches for one USB device, matched by vendor and product ID, and reports it to a listener once
 * it is confirmed and granted permission. Start registers this receiver for attach, detach and
 * permission broadcasts, then scans the devices already connected. Later broadcasts go through
 * OnReceive to three handlers that share one lock. A device passes only if its name is among the
 * files under DEV_BUS_USB and UsbUtil.GrantPermission does not throw. Set listeners before Start,
 * since the initial scan reports only to the listener present then.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Android.Content;
using Android.Hardware.Usb;
using Android.Runtime;
using Android.Util;
using Com.Elbetor.Nativeutil;
using Java.Lang;
using String = System.String;

namespace LANLADOR.Foundation.Android
{
    public class UsbDeviceWatcher : BroadcastReceiver
    {
        public const string ANDROID_OS_SERVICE_MANAGER = "android.os.ServiceManager";
        public const string GET_SERVICE_METHOD = "getService";
        public const string ANDROID_HARDWARE_USB_MANAGER = "android.hardware.usb.IUsbManager";
        public const string ANDROID_HARDWARE_USB_MANAGER_STUB = "android.hardware.usb.IUsbManager$Stub";
        public const string GRANT_DEVICE_PERMISSION_METHOD = "grantDevicePermission";
        /// <summary>
        /// GetAllDevices lists only this one bus directory, so a device whose name lies under
        /// another bus directory fails ValidateDevice.
        /// </summary>
        public const string DEV_BUS_USB = "/dev/bus/usb/001/";

        /// <summary>
        /// _vendorId and _productId must both equal a device's IDs for any handler to act on it; a
        /// device matching only one of them is ignored.
        /// </summary>
        private int _vendorId;
        private int _productId;
        private const string TAG = "UsbDeviceWatcher";
        /// <summary>
        /// Custom action added to the filter in Start; it must be const because OnReceive uses it
        /// as a switch case label.
        /// </summary>
        private const string ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";
        private Context _context;
        private OnUsbDeviceFound _foundListener;
        private OnUsbDeviceDetached _detachedListener;
        /// <summary>
        /// Checked first in OnReceive; while true, every broadcast is logged and dropped. The
        /// constructor sets it false.
        /// </summary>
        private bool _ignoreEvents;
        /// <summary>
        /// Serializes DeviceAttached, DeviceDetached and GivenPermission, so a listener call made
        /// inside one finishes before another handler inspects a device. Start's initial scan does
        /// not take this lock.
        /// </summary>
        readonly object _usbAttachDetachLock = new object();

        /// <summary>
        /// Takes no argument, so the callee cannot tell which matching device went away when
        /// several are attached.
        /// </summary>
        public delegate void OnUsbDeviceDetached();

        /// <summary>
        /// May be called more than once for the same device: by the scan in Start, by
        /// DeviceAttached and by GivenPermission.
        /// </summary>
        public delegate void OnUsbDeviceFound(UsbDevice device);

        /// <summary>
        /// Only stores its arguments; no receiver is registered until Start.
        /// </summary>
        public UsbDeviceWatcher(Context context, int vendorId, int productId)
        {
            _context = context;
            _vendorId = vendorId;
            _productId = productId;
            _ignoreEvents = false;
        }

        public void Start()
        {
            // Registering before the scan means a device plugged in during the scan is still seen
            // through its attach broadcast, though it may then be reported twice.
            IntentFilter filter = new IntentFilter();
            filter.AddAction(UsbManager.ActionUsbDeviceAttached);
            filter.AddAction(UsbManager.ActionUsbDeviceDetached);
            filter.AddAction(ACTION_USB_PERMISSION);
            _context.RegisterReceiver(this, filter);

            UsbManager usbManager = (UsbManager)_context.GetSystemService(Context.UsbService);
            IDictionary<string, UsbDevice> deviceList = usbManager.DeviceList;
            List<UsbDevice> devicesToFind = new List<UsbDevice>();

            foreach (KeyValuePair<string, UsbDevice> dev in deviceList)
            {
                // The logs use X4 formatting, so a vendor ID of 1234 prints as 0x04D2.
                if (dev.Value.VendorId == _vendorId && dev.Value.ProductId == _productId)
                {
                    Log.Debug(TAG, "UsbDeviceWatcher: Device attached (vid=0x{0:X4},pid=0x{1:X4}).", new object[] { _vendorId, _productId });
                    Log.Debug(TAG, ">>>>dev.Key={0}, dev.Value={1}", new object[] { dev.Key, dev.Value });
                    // Short-circuit: permission is attempted only for devices whose name passed
                    // ValidateDevice.
                    if (ValidateDevice(dev.Value) && GrantPermission(dev.Value))
                    {
                        Log.Debug(TAG, "UsbDeviceWatcher: Device given permission.");
                        devicesToFind.Add(dev.Value);
                    }
                }
            }

            // Devices collected while no found listener is set are discarded, not kept for a later
            // SetOnUsbDeviceFoundListener.
            if (_foundListener != null)
            {
                foreach (var device in devicesToFind)
                {
                    _foundListener.Invoke(device);
                }
            }
            else
            {
                Log.Debug(TAG, "UsbDeviceWatcher: Started but no one is listening.");
            }
        }

        public void Stop()
        {
            // UnregisterReceiver throws IllegalArgumentException if Start was never called or Stop
            // is called twice.
            _context.UnregisterReceiver(this);
        }

        public void SetOnUsbDeviceFoundListener(OnUsbDeviceFound listener)
        {
            // Replacing the listener affects only later callbacks; passing null silences found
            // reports without stopping the receiver.
            _foundListener = listener;
        }

        public void SetOnUsbDeviceDetachedListener(OnUsbDeviceDetached listener)
        {
            _detachedListener = listener;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Log.Debug(TAG, "BroadcastReceiver Event");
            if (_ignoreEvents)
            {
                Log.Debug(TAG, "--->Ignoring events");
                return;
            }
            var action = intent.Action;
            Log.Debug(TAG, "UsbDeviceWatcher::OnReceive(): intent.Action={0}",new object[]{action});
            // Any action other than the three added in Start falls to the default branch and is
            // only logged.
            switch (action)
            {
                case UsbManager.ActionUsbDeviceAttached:
                    DeviceAttached(intent);
                    break;
                case UsbManager.ActionUsbDeviceDetached:
                    DeviceDetached(intent);
                    break;
                case ACTION_USB_PERMISSION:
                    GivenPermission(intent);
                    break;
                default:
                    Log.Debug(TAG, "Unknown broadcast event received.");
                    break;
            }
        }

        void DeviceAttached(Intent intent)
        {
            lock (_usbAttachDetachLock)
            {
                // A missing extra gives null, which is logged and skipped rather than thrown.
                UsbDevice device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);

                if (device == null)
                {
                    Log.Warn(TAG, "UsbDeviceWatcher::DeviceAttached(): method called with no device.");
                    return;
                }

                if (device.VendorId == _vendorId && device.ProductId == _productId)
                {
                    Log.Debug(TAG, "UsbDeviceWatcher::DeviceAttached(): device attached (vid=0x{0:X4},pid=0x{1:X4}).", new object[] { device.VendorId, device.ProductId });

                    try
                    {
                        // Pauses one second on the broadcast thread while holding the lock, so
                        // detach and permission broadcasts queue behind it. The validation below
                        // runs only after the pause.
                        Java.Lang.Thread.Sleep(1000);
                    }
                    catch (InterruptedException e)
                    {
                        Log.Warn(TAG, e.StackTrace);
                    }

                    // A device whose node is not listed is dropped here without logging;
                    // ValidateDevice has already logged it.
                    if (!ValidateDevice(device))
                    {
                        return;
                    }

                    // When GrantPermission fails, nothing more happens for this attach; only a
                    // later permission broadcast for the device could still report it.
                    if (GrantPermission(device))
                    {
                        if (_foundListener != null)
                        {
                            Log.Debug(TAG, "UsbDeviceWatcher::DeviceAttached(): Device given permission");
                            _foundListener.Invoke(device);
                        }
                    }
                }

                else
                    Log.Debug(TAG, "UsbDeviceWatcher::DeviceAttached(): Device attached but not the one we are looking for.");
            }
        }

        void DeviceDetached(Intent intent)
        {
            lock (_usbAttachDetachLock)
            {
#pragma warning disable
                UsbDevice device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
#pragma warning restore
                if (device == null)
                {
                    Log.Warn(TAG, "UsbDeviceWatcher::DeviceDetached(): method called with no device.");
                    return;
                }

                // Logged for every detached device, before the ID check.
                Log.Debug(TAG, "UsbDeviceWatcher::DeviceDetached(): device detached (vid=0x{0:X4},pid=0x{1:X4}).", new object[] { device.VendorId, device.ProductId });

                if (device.VendorId == _vendorId && device.ProductId == _productId)
                {
                    // A null detached listener makes a matching detach a no-op.
                    if (_detachedListener != null)
                    {
                        Log.Debug(TAG, "Device detached... calling listener callback.");
                        _detachedListener.Invoke();
                    }
                }
            }
        }

        void GivenPermission(Intent intent)
        {
            Log.Debug(TAG, "UsbDeviceWatcher::GivenPermission(): entering...");

            lock (_usbAttachDetachLock)
            {
                UsbDevice device;
                try
                {
#pragma warning disable
                    device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
#pragma warning restore
                    // If the extra is missing, reading ProductId on null throws, and the catch
                    // below logs and returns.
                    if (device.ProductId != _productId || device.VendorId != _vendorId)
                    {
                        Log.Debug(TAG, "UsbDeviceWatcher::GivenPermission(): This is not the device we're looking for ()", new object[] { device.VendorId, device.ProductId });
                        return;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Warn(TAG, "UsbDeviceWatcher::GivenPermission(): Error extracting USB Device Information from <Intent>.");
                    Log.Warn(TAG, "---> Exception: {0}", new object[] { ex.StackTrace });
                    return;
                }

                // An absent ExtraPermissionGranted counts as denied, because false is the default.
                if (intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false))
                {
                    if (_foundListener != null)
                    {
                        Log.Debug(TAG, "UsbDeviceWatcher::GivenPermission(): Device given permission");
                        _foundListener.Invoke(device);
                    }
                }

                else
                {
                    // A denial is only logged; the found listener is not told.
                    Log.Warn(TAG, "UsbDeviceWatcher::GivenPermission(): permission denied for device {0}", new object[] { device });
                }
            }
        }

        public bool ValidateDevice(UsbDevice usbDevice)
        {
            // Re-reads the directory on every call rather than caching, so the check reflects the
            // nodes present at that moment.
            List<string> devices = GetAllDevices();

            // Null means the listing failed, so every device is rejected. An empty directory also
            // rejects every device, because the loop has nothing to match.
            if (devices == null)
            {
                return false;
            }

            var validated = false;

            //validate the device is real... we are doing this because android can report fake usb devices
            foreach (var deviceName in devices)
            {
                Log.Debug(TAG, "UsbDeviceWatcher::ValidateDevice(): deviceName={0}, usbDevice.DeviceName={1}", new object[] { deviceName, usbDevice.DeviceName });
                // Full-path comparison that ignores case: a listed /dev/bus/usb/001/003 matches a
                // DeviceName of /dev/bus/usb/001/003 but not a name under another bus.
                if (deviceName.Equals(usbDevice.DeviceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    validated = true;
                    break;
                }
            }

            if (!validated)
            {
                Log.Debug(TAG, "Invalid Device Detected: {0}", new object[] { usbDevice.DeviceName });
            }

            return validated;
        }

        public bool GrantPermission(UsbDevice usbDevice)
        {
            try
            {
                // Any exception from UsbUtil.GrantPermission becomes false, so callers never see
                // it and only the log records why.
                UsbUtil.GrantPermission(_context, usbDevice);
                Log.Debug(TAG, "USB device granted permissions {0}", new object[] { usbDevice.DeviceName });

                return true;
            }
            catch (System.Exception ex)
            {
                Log.Warn(TAG, "Could not grant USB device permissions. {0}", new object[] { usbDevice.DeviceName });
                Log.Warn(TAG, ex.StackTrace);
                return false;
            }
        }

        private List<string> GetAllDevices()
        {
            List<string> devices = new List<string>();

            // Enumerates files only. If the directory does not exist or cannot be read, null is
            // returned.
            try
            {
                // EnumerateFiles yields paths built from DEV_BUS_USB plus each file name, the same
                // form that ValidateDevice compares against DeviceName.
                foreach (var file in Directory.EnumerateFiles(DEV_BUS_USB))
                {
                    devices.Add(file);
                    Log.Debug(TAG, "Valid Devices: {0}", new object[] { file });
                }
            }
            catch (System.Exception ex)
            {
                Log.Warn(TAG, "Could not enumerate USB devices. {0}", new object[] { ex.Message });
                // The catch spans the whole loop, so a failure partway through discards the names
                // already collected.
                return null;
            }

            return devices;
        }
    }
}
