/*
 * Two units, DB at zero and DBM at one.
 */
namespace Gemini.Shared
{
    public enum OpmUnits
    {
        DB=0x00,
        DBM =0x01
    }    
}
