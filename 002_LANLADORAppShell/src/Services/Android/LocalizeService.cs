/*
 * Looks up localized strings in the culture of the Android default locale. SetLocale converts that
 * locale to a .NET CultureInfo, applies it to the current thread and caches it. GetString(key)
 * calls SetLocale lazily and then asks the resource manager with the cached culture.
 */
using LANLADOR.AppShell.Services.Interfaces;
using System;
using System.Globalization;
using System.Threading;

namespace LANLADOR.AppShell.Services.Android
{
    public class LocalizeService<T> : ILocalizeService<T> where T : class
    {
        CultureInfo ci;
        private readonly ILocalizeResourceManager<T> _localizationResourceManager;

        public LocalizeService(ILocalizeResourceManager<T> localizationResourceManager)
        {
            _localizationResourceManager = localizationResourceManager;
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Java.Util.Locale.Default;
            // A Java locale such as "en_US" becomes the language tag "en-US".
            var netLanguage = androidLocale.ToLanguageTag();
            // The console lines only trace the Java locale, its tag and the thread cultures; the
            // returned culture does not depend on them.
            System.Console.WriteLine("android:" + androidLocale);
            System.Console.WriteLine("net:" + netLanguage);

            System.Console.WriteLine(Thread.CurrentThread.CurrentCulture);
            System.Console.WriteLine(Thread.CurrentThread.CurrentUICulture);
            return new CultureInfo(netLanguage);
        }

        public void SetLocale()
        {
            var androidLocale = Java.Util.Locale.Default;
            var netLanguage = androidLocale.ToLanguageTag();
            ci = new CultureInfo(netLanguage);
            // Only the calling thread's cultures change.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        public string GetString(string key)
        {
            // The culture is fixed at the first lookup; a later change of the device locale is
            // seen only after SetLocale runs again.
            if (ci == null)
            {
                this.SetLocale();
            }
            return this.GetString(key, ci);
        }


        public string GetString(string key, System.Globalization.CultureInfo culture)
        {

            return _localizationResourceManager.GetString(key, culture);
        }

    }
}
