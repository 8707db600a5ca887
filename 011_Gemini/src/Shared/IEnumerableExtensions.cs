/*
 * Helpers for sequences that may be null or short.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Shared
{
    public static class IEnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            return enumerable == null || !enumerable.Any();
        }

        /// <summary>
        /// Returns defaultValue instead of throwing for an out-of-range index, so index 3 of a
        /// three-element sequence gives the default. Count() may walk the whole sequence.
        /// </summary>
        public static T ElementAtOrDefault<T>(this IEnumerable<T> enumerable, int index, T defaultValue)
        {
            return index < 0 || index >= enumerable.Count() ? defaultValue : enumerable.ElementAt(index);
        }
    }
}
