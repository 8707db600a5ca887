/*
 * Returns a new GeminiLogger on every CreateDefaultLogger call.
 */
namespace Gemini.Shared.Logger
{
    public class LoggerFactory : ILoggerFactory
    {
        public IGeminiLogger CreateDefaultLogger()
        {
            return new GeminiLogger();
        }
    }
}
