/*
 * Produces the label text for a DataGrid cell that shows reject statistics. From the cell's
 * TextBlock it reaches the row, reads the JSON in the row item just after the cell's display
 * position, deserializes it as RejectStatsByBench and returns its Label.
 */
using Quavoria.Project.Json;
using static Quavoria.UP.Base.Utility.WebPalFunctions;
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Quavoria.UP.Client.WPF.Models
{
    public class CurrentRejectsLabelConverter : IValueConverter
    {
        public object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var tb = value as TextBlock;
                if (tb != null)
                {
                    var cell = tb.Parent as DataGridCell;
                    if (cell != null)
                    {
                        // For DisplayIndex 2 this reads ItemArray[3]; DisplayIndex follows
                        // on-screen order, so reordering the columns changes which item is read. A
                        // DataContext that is not a DataRowView throws InvalidCastException, which
                        // the outer catch turns into UnsetValue.
                        var str = ((DataRowView)cell.DataContext).Row.ItemArray[cell.Column.DisplayIndex + 1].ToString();

                        if (!string.IsNullOrEmpty(str))
                        {
                            // A deserialization failure of any kind is swallowed here and ends as
                            // an empty label, and so does a null result.
                            try
                            {
                                RejectStatsByBench  rsb = JsonObjectSerializer.DeSerialize<RejectStatsByBench>(str);
                                if (rsb != null)
                                {
                                    return rsb.Label;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                return "";
            }
            catch (InvalidCastException)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
