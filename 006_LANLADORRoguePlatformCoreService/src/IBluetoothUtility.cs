using LANLADOR.Foundation.Common;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a cross platform facade for accessing the bluetooth resources for a paired device
    /// </summary>
    public interface IBluetoothUtility
    {
        /// <summary>
        /// Contains the platform supported by the utility
        /// </summary>
        FoundationPlatforms SupportedPlatform { get; }

        /// <summary>
        /// Contains a list of paired bluetooth devices
        /// </summary>
        List<IBluetoothDevice> PairedDevices { get; }

        /// <summary>
        /// Contains the maximum amount of time, in milliseconds, allowed when attempting to determine if a bluetooth device
        /// is paired before timing out
        /// </summary>
        int PairingTimeoutMs { get; set; }

        /// <summary>
        /// Contains the maximum amount of time, in milliseconds, allowed when attempting to determine if a bluetooth device
        /// exists before timing out
        /// </summary>
        int DiscoveryTimeoutMs { get; set; }

        /// <summary>
        /// Method used to determine if a bluetooth device is paired
        /// </summary>
        /// <param name="device">Bluetooth device to check</param>
        /// <param name="token">Cancellation token to cancel the operation if it is still executing</param>
        /// <returns>True if the bluetooth device is paired</returns>
        Task<bool> IsPaired(IBluetoothDevice device, CancellationTokenSource token);

        /// <summary>
        /// Method used to get a bluetooth device using its name
        /// </summary>
        /// <param name="name">Bluetooth device name to be resolved</param>
        /// <param name="token">Cancellation token to cancel the operation if it is still executing</param>
        /// <returns>IBluetoothDevice with the matching name, else null</returns>
        Task<IBluetoothDevice> ResolveDeviceFromName(string name, CancellationTokenSource token);

        /// <summary>
        /// Method used to establish a new bluetooth socket connection with a bluetooth device
        /// </summary>
        /// <param name="uuid">Universally unique identifier</param>
        /// <param name="device">Bluetooth device to open the socket on</param>
        /// <param name="token">Cancellation token to cancel the operation if it is still executing</param>
        /// <returns>IBluetoothSocket if the operation was successful, else null</returns>
        Task<IBluetoothSocket> OpenSocket(string uuid, IBluetoothDevice device, CancellationTokenSource token);

        /// <summary>
        /// Method used to pair with a bluetooth device
        /// </summary>
        /// <param name="device">Bluetooth device to pair with</param>
        /// <param name="token">Cancellation token to cancel the operation if it is still executing</param>
        Task Pair(IBluetoothDevice device, CancellationTokenSource token);

        /// <summary>
        /// Method used to unpair from a bluetooth device
        /// </summary>
        /// <param name="device">Bluetooth device to unpair from</param>
        /// <param name="token">Cancellation token to cancel the operation if it is still executing</param>
        Task RemovePair(IBluetoothDevice device, CancellationTokenSource token);
    }
}
