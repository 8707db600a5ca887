/*
 * XAML markup extension that turns its Text key into a localized string from an embedded resource
 * set, using the culture held in ApplicationConstants. Each ProvideValue call builds a
 * ResourceManager over this assembly, looks the key up, and falls back to the key itself when no
 * entry exists.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using LANLADOR.AppShell.AppCore;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.MarkupExtensions
{
    /// <summary>
    /// Lets XAML pass the key as the extension's positional content, as in {Translate Hello}.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "LANLADOR.AppShell.Views.XamarinForms.Resources.Translations";

        readonly CultureInfo _cultureInfo;

        public TranslateExtension()
        {
            try
            {
                // Read once per instance; this captured culture is used for every lookup.
                _cultureInfo = ApplicationConstants.CultureInfo;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string Text { get; set; }


        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null key gives an empty string without touching resources.
            if (Text == null)
                return string.Empty;

            // The resource base name plus this assembly locate the compiled resources; a new
            // manager is made on every call.
            ResourceManager resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            string translation = resmgr.GetString(Text, _cultureInfo);

            if (translation == null)
            {
                translation = Text; // returns the key
            }
            return translation;
        }
    }
}
