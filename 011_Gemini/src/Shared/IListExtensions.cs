/*
 * Safe turns a null list into a new empty list, so NotAny is true for both null and empty lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Shared
{
    public static class IListExtensions
    {
        public static IList<T> Safe<T>(this IList<T> list)
        {
            return list ?? new List<T>();
        }

        public static bool NotAny<T>(this IList<T> list)
        {
            return !list.Safe().Any();
        }
    }
}
