namespace Gemini.Services
{
    /// <summary>
    /// Interface for an Audio service.
    /// </summary>
    public interface IAudioService
    {
        /// <summary>
        /// Plays a success or fail noise based on the provided boolean.
        /// </summary>
        /// <param name="success">A boolean where false plays a fail noise.</param>
        void PlaySuccessOrFail(bool success);
    }
}
