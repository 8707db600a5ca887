using System.Globalization;
using System.Resources;
using LANLADOR.AppShell.AppCore;

namespace LANLADOR.AppShell.Services.Interfaces
{
    /// <summary>
    /// T appears in no member signature, so two closed types of this interface differ only by their
    /// type argument, not by what they offer.
    /// </summary>
    public interface ILocalizeResourceManager<T>
    {
        /// <summary>
        /// Resource Manager to the localized resource (.resx) file.
        /// </summary>
        ResourceManager ResourceManager { get; }

        void SetResource(string resourceId);

        /// <summary>
        /// Get the localized string for the current locale
        /// </summary>
        /// <param name="key">The name or key of the string in the .resx file</param>
        /// <returns>The string for the current locale</returns>
        string GetString(string key);

        /// <summary>
        /// Get the localized string for the given CultureInfo/Locale
        /// </summary>
        /// <param name="key">The name or key of the string in the .resx file</param>
        /// <param name="culture">The CultureInfo/Locale to search for a string</param>
        /// <returns>The string for the requested locale</returns>
        string GetString(string key, CultureInfo culture);
    }
}
