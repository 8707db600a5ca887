/*
 * Parses a license string into one of the Licenses values.
 */
using Gemini.Shared.Licensing;

namespace Gemini.Shared
{
    public interface ILicenseUtility
    {
        Licenses Parse(string license);
    }
}
