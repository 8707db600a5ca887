namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a cross platform bluetooth device
    /// </summary>
    public interface IBluetoothDevice
    {
        /// <summary>
        /// Contains the bluetooth device name
        /// </summary>
        string Name { get; }
    }
}
