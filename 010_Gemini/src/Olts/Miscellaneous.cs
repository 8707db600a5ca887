/*
 * Shared ORL thresholds, limits and offsets, held as public static fields that any code can read
 * or reassign at run time.
 */
namespace Gemini.Olts
{
    public static class Miscellaneous
    {
        public static double ORLREFMAXTHRESHOLDVALUE = -24.5;
        public static double ORLREFMINTHRESHOLDVALUE = -46;
        public static double MAXORLUPPERLIMIT = 70;
        public static double MINORLLOWERLIMIT = 0;
        public static double REFERENCEJUMPERINTERNALREFLECTANCE = 14.6;
        public static double INTERNALORLOFFSET = 11.2;
    }
}
