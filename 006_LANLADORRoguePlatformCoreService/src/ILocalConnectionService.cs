namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a connection service over a local socket, on the carrier itself
    /// </summary>
    public interface ILocalConnectionService : IRogueConnectionService
    {
    }
}
