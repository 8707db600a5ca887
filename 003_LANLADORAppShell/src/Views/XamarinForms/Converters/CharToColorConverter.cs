/*
 * One-way XAML converter that colours a pass/fail value by its first character, ignoring case.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Converters
{
    /// <summary>
    /// A pass/fail character to a colour: 'P' green, 'F' red, anything else gray.
    /// </summary>
    public class CharToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToString lets both a char and a string work. For example, "pass" starts with 'p' and
            // turns green once upper-cased, while null or empty text is gray.
            var text = value?.ToString();
            if (string.IsNullOrEmpty(text))
                return Color.Gray;
            switch (char.ToUpperInvariant(text[0]))
            {
                case 'P':
                    return Color.Green;
                case 'F':
                    return Color.Red;
                default:
                    return Color.Gray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }
}
