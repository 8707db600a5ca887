/*
 * Maps a bool to a ListView's SeparatorVisibility and back for XAML bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Converters
{
    /// <summary>
    /// A bool to a list's SeparatorVisibility: true shows the default separator.
    /// </summary>
    public class SeparatorVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-bool value hides the separator.
            return value is bool b && b ? SeparatorVisibility.Default : SeparatorVisibility.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Default maps back to true; None or any other value gives false.
            return value is SeparatorVisibility v && v == SeparatorVisibility.Default;
        }
    }
}
