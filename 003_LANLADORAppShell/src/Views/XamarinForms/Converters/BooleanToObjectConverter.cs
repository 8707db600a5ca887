using System;
using System.Globalization;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Converters
{
    /// <summary>
    /// Picks TrueObject or FalseObject for a bool (for example one of two styles).
    /// </summary>
    public class BooleanToObjectConverter<T> : IValueConverter
    {
        public T FalseObject { get; set; }

        public T TrueObject { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueObject : FalseObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TrueObject);
        }
    }
}
