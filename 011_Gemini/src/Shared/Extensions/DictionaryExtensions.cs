using System.Collections.Generic;
using System.Linq;

namespace Gemini.Shared.Extensions
{
    /// <summary>
    /// Dictionary helpers for string-keyed lookups.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Extension method that turns a dictionary of [string, T] to an object T or a default value which is specified
        /// by the user or default(T).
        /// </summary>
        /// <typeparam name="T">Type of the value in the dictionary</typeparam>
        /// <param name="dictionary">the dictionary the extension method is acting on</param>
        /// <param name="key">the key of the value in the dictionary</param>
        /// <param name="defaultValue">the default value to return if something goes wrong</param>
        /// <returns>an object in the dictionary or default value specified by defaultValue property</returns>
        public static T GetOrDefault<T>(this IDictionary<string, T> dictionary, string key, T defaultValue = default(T))
        {
            // A null or empty dictionary returns the default instead of throwing.
            if (dictionary == null || !dictionary.Any())
            {
                return defaultValue;
            }
            // A null key still throws from ContainsKey when the dictionary is non-empty.
            if (!dictionary.ContainsKey(key))
            {
                return defaultValue;
            }
            return dictionary[key];
        }
    }
}
