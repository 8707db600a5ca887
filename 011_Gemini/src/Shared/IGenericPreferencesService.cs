namespace Gemini.Shared
{
    /// <summary>
    /// Stores string values by key.
    /// </summary>
    public interface IGenericPreferencesService
    {
        /// <summary>
        /// The default is returned when the key has no stored value.
        /// </summary>
        string GetValueForKey(string key, string defaultValue);

        void SetValueForKey(string key, string value);
    }
}
