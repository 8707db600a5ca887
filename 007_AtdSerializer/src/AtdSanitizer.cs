/*
 * Rewrites report XML text so XmlSerializer can read it: space-separated date-times get a T
 * separator, and capitalised True/False values become lowercase as xs:boolean requires.
 * DesanitizeData runs the reverse substitutions.
 */
using System.Text.RegularExpressions;

namespace AtdSerializer
{
    internal static class AtdSanitizer
    {
        private const string FALSE_OLD = "False";
        private const string FALSE_NEW = "false";
        private const string TRUE_OLD = "True";
        private const string TRUE_NEW = "true";
        private const string DATE_OLD = @"([0-9]+-[0-9]+-[0-9]+)( )([0-9]+:[0-9]+[0-9]+:[0-9])";
        private const string DATE_NEW = @"([0-9]+-[0-9]+-[0-9]+)(T)([0-9]+:[0-9]+[0-9]+:[0-9]+)";

        public static string SanitizeData(string data)
        {
            // Keeps groups 1 and 3 and swaps the space for T, as xs:dateTime requires; for example
            // 12-3-4 5:67:8 becomes 12-3-4T5:67:8.
            data = Regex.Replace(data, DATE_OLD, m => $"{m.Groups[1].Value}T{m.Groups[3].Value}");
            // Matches "False" or "True" only when it is a whole attribute value or whole element
            // text, and is case-sensitive.
            data = Regex.Replace(data, @"(?<=[>""'])" + FALSE_OLD + @"(?=[<""'])", FALSE_NEW);
            data = Regex.Replace(data, @"(?<=[>""'])" + TRUE_OLD + @"(?=[<""'])", TRUE_NEW);
            return data;
        }

        public static string DesanitizeData(string data)
        {
            data = Regex.Replace(data, DATE_NEW, m => $"{m.Groups[1].Value} {m.Groups[3].Value}");
            // Unlike SanitizeData, these patterns have no boundary check, so every occurrence
            // anywhere in the text is replaced.
            data = Regex.Replace(data, FALSE_NEW, FALSE_OLD);
            data = Regex.Replace(data, TRUE_NEW, TRUE_OLD);
            return data;
        }
    }
}
