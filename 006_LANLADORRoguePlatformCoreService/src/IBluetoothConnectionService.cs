namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a connection service over Bluetooth
    /// </summary>
    public interface IBluetoothConnectionService : IRogueConnectionService
    {
    }
}
