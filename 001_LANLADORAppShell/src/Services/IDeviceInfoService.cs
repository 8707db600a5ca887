using GalaSoft.MvvmLight.Views;

namespace LANLADOR.AppShell.Services
{
    /// <summary>
    /// Only a getter is exposed, so callers cannot change the name here.
    /// </summary>
    public interface IDeviceInfoService
    {
        /// <summary>
        /// The name of the Rogue device
        /// </summary>
        string BluetoothName { get; }
    }
}
