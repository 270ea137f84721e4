using System;
using System.Globalization;
using System.Windows.Data;

namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// Inverts a bool in both directions, without a converter parameter; Visuals uses it to make
    /// a column read-only while the view model is not enabled.
    /// </summary>
    public class ToggleBoolConverter : IValueConverter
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
