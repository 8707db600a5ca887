using System;
using System.Globalization;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// Shows a switch's state as text: TrueText when on, FalseText when off.
    /// </summary>
    public class BoolToStringConverter : IValueConverter
    {
        public string TrueText { get; set; } = "On";

        public string FalseText { get; set; } = "Off";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueText : FalseText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TrueText);
        }
    }
}
