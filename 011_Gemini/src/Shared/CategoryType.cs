/*
 * Category types: None is zero, and the rest count up from one.
 */
namespace Gemini.Shared
{
    public enum CategoryType
    {
        None = 0,
        Other,
        User,
        TIA,
        ISO,
        EN,
        Ethernet,
        FDDIPMD,
        FibreChannel
    }
}
