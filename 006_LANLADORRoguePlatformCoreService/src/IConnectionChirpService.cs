namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a cross platform service used to chirp if a HID connection has been established
    /// </summary>
    public interface IConnectionChirpService
    {
        /// <summary>
        /// Call to initiate a connection chirp
        /// </summary>
        /// <returns>True if the attempt to chirp out if a connection has been established was successful</returns>
        bool Chirp();
    }
}
