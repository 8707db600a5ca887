/*
 * Turns a bool into one of two colours for XAML bindings and back; both colours can be set from
 * XAML.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Converters
{
    /// <summary>
    /// True to TrueColor (green by default), false to FalseColor (red by default).
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; } = Color.Green;

        public Color FalseColor { get; set; } = Color.Red;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool value gets FalseColor.
            return value is bool b && b ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a colour equal to TrueColor maps back to true; every other value gives false.
            return value is Color c && c == TrueColor;
        }
    }
}
