using System;
using System.Globalization;
using System.Windows.Data;

namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// Like IdNameTableConverter, but gives the sorted view of the items, which the column header
    /// lists for filtering.
    /// </summary>
    public class IdNameTableViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IdNameTableConverter.GetQueryObjectViewModel(value, parameter)?.ItemsView;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
