namespace Gemini.Shared.Logger
{
    /// <summary>
    /// Logger Factory that is platform
    /// specific.
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// Each platform supplies its own logger.
        /// </summary>
        IGeminiLogger CreateDefaultLogger();
    }
}
