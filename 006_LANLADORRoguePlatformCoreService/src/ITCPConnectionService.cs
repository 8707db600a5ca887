namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a connection service over TCP
    /// </summary>
    public interface ITCPConnectionService : IRogueConnectionService
    {
    }
}
