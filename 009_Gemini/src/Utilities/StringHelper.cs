/*
 * Shortens text longer than maxLength. A non-empty prepend keeps the tail and ignores append;
 * otherwise the head is kept and append is added. For example, "abcdef", 3, "..." gives "...def".
 */
namespace Gemini.Utilities {
    public static class StringHelper {
        public static string Truncate(string value, int maxLength, string prepend = "", string append = "") {
            if (string.IsNullOrEmpty(value))
                return value;

            if (value.Length <= maxLength)
                return value;

            string output;

            if (prepend.Length > 0) {
                output = prepend + value.Substring(value.Length - maxLength);
            }
            else {
                output = value.Substring(0, maxLength) + append;
            }

            return output;
        }
    }
}
