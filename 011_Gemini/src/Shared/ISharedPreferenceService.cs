using System;

namespace Gemini.Shared
{
    /// <summary>
    /// Provide access to preferences shared with the launcher application. Provide sensible defaults in follow up calls
    /// to this API.
    /// </summary>
    /// <remarks>
    /// This is namespaced such that it can be moved to its own library later.
    /// </remarks>
    public interface ISharedPreferenceService
    {
        /// <summary>
        /// Sets the context for this service, this is required for retrieving the shared preferences.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <remarks>
        /// This is required or you will receive back null when
        /// attempting to retrieve a shared preference.
        /// </remarks>
        void SetContext(object context);

        /// <summary>
        /// Registers for preference changed within the launcher application.
        /// </summary>
        void RegisterForPreferenceChanged();

        /// <summary>
        /// Unregisters for preference changed within the launcher application. Be sure to call this 
        /// to avoid leaks or died activities, etc.
        /// </summary>
        void UnRegisterForPreferenceChanged();

        /// <summary>
        /// Raised only between RegisterForPreferenceChanged and UnRegisterForPreferenceChanged.
        /// </summary>
        event EventHandler SharedPreferencesChanged;
    }
}
