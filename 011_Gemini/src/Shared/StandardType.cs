/*
 * Standard kinds: Application is zero, Cabling is one.
 */
namespace Gemini.Shared
{
    public enum StandardType
    {
        Application = 0,
        Cabling = 1
    }
}
