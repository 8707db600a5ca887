/*
 * Reports whether emulation mode is on by reading GeminiEnvironment.EmulationMode on each call.
 */
using Gemini.Shared;

namespace Gemini.Services
{
    public class EmulationModeService : IEmulationModeService
    {
        public bool IsEmulationModeEnabled()
        {
            return GeminiEnvironment.EmulationMode;
        }
    }
}
