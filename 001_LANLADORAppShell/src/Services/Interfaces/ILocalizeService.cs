using System.Globalization;
using System.Resources;
using LANLADOR.AppShell.AppCore;

namespace LANLADOR.AppShell.Services.Interfaces
{
    /// <summary>
    /// As with ILocalizeResourceManager, T appears in no member. The two share the GetString
    /// overloads, but this one adds locale handling instead of exposing a ResourceManager.
    /// </summary>
    public interface ILocalizeService<T>
    {
        /// <summary>
        /// Wrapper method for <see cref="CultureInfo.CurrentCulture"/>
        /// </summary>
        /// <returns>Current Locale as a <see cref="CultureInfo"/> object</returns>
        CultureInfo GetCurrentCultureInfo();

        /// <summary>
        /// Sets the current locale across the entire application. Should be called in the App
        /// constructor after the IoC container is set.
        /// </summary>
        void SetLocale();

        /// <summary>
        /// Get the localized string for the current locale
        /// </summary>
        /// <param name="key">The name or key of the string in the .resx file</param>
        /// <returns>The string for the current locale</returns>
        string GetString(string key);

        /// <summary>
        /// Get the localized string for the given <see cref="CultureInfo"/> (locale)
        /// </summary>
        /// <param name="key">The name or key of the string in the .resx file</param>
        /// <param name="culture">The <see cref="CultureInfo"/> (locale) to search for a string</param>
        /// <returns>The string for the requested locale</returns>
        string GetString(string key, CultureInfo culture);
    }
}
