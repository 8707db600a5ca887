/*
 * Exposes the device's Bluetooth name, read from the default adapter on every access.
 */
using Android.Bluetooth;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services.Android
{
    public class AndroidDeviceInfoService : IDeviceInfoService
    {
        public string BluetoothName => BluetoothAdapter.DefaultAdapter.Name;
    }
}
