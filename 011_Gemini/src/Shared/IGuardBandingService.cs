/*
 * Judges a measured value against a test method, either to pass it or to reset it to zero.
 */
using Gemini.Models.Constants;

namespace Gemini.Shared
{
    public interface IGuardBandingService
    {
        bool Passes(double value, TestMethod reference);

        bool ShouldResetResultToZero(double value, TestMethod reference);
    }
}
