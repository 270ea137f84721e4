/*
 * Chooses a background brush for a DataGrid cell from the text in the row item one past the cell's
 * display index. Text containing "<" gives light green, otherwise ">" gives red, otherwise "-"
 * gives orange, and anything else gives white.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Quavoria.UP.Client.WPF.Models
{
    public class ValueToBrushConverter : IValueConverter
    {
        public object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            int colorIndex = 0;
            try
            {
                // Only an InvalidCastException, from a value that is not a DataGridCell or a row
                // context that is not a DataRowView, becomes UnsetValue; other exceptions
                // propagate.
                var cell = (DataGridCell)(value);
                var str = ((DataRowView)cell.DataContext).Row.ItemArray[cell.Column.DisplayIndex+1].ToString();

                // The checks run in this order, so "a<b>" comes out green and a value such as "-3"
                // comes out orange.
                if (str.Contains("<"))
                {
                    colorIndex = 1;
                }
                else if (str.Contains(">"))
                {
                    colorIndex = 3;
                }
                else if (str.Contains("-"))
                {
                    colorIndex = 2;
                } 
            }
            catch (InvalidCastException)
            {
                return DependencyProperty.UnsetValue;
            }
            switch (colorIndex)
            {
                case 0:
                    return Brushes.White;
                case 1:
                    return Brushes.LightGreen;
                case 2:
                    return Brushes.Orange;
                case 3:
                    return Brushes.Red;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
