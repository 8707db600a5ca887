/*
 * XAML converter that negates a bool in both directions. Null or a non-bool value is treated as
 * false and so becomes true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
