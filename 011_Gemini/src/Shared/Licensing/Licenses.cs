/*
 * Two license levels, Basic at zero and Full at one.
 */
namespace Gemini.Shared.Licensing
{
    public enum Licenses
    {
        Basic = 0x0,
        Full = 0x1
    }
}
