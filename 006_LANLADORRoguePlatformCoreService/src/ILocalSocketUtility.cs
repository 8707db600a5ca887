using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a cross platform facade for accessing local socket resources
    /// </summary>
    public interface ILocalSocketUtility
    {
        /// <summary>
        /// Contains the platform supported by the utility
        /// </summary>
        FoundationPlatforms SupportedPlatform { get; }

        /// <summary>
        /// Method used to create a new local socket
        /// </summary>
        /// <returns>ILocalSocket if the operation was successful, else null</returns>
        ILocalSocket CreateSocket();
    }
}
