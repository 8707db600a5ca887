namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a cross platform bluetooth socket connection with a bluetooth device
    /// </summary>
    public interface IBluetoothSocket
    {
        /// <summary>
        /// Method to close the bluetooth socket connection
        /// </summary>
        /// <returns>True if the socket was closed</returns>
        bool Close();

        /// <summary>
        /// Contains the state of the bluetooth socket connection
        /// </summary>
        bool IsConnected { get; }
    }
}
