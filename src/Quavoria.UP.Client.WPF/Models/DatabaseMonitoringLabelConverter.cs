/*
 * Gives the label text for a DataGrid cell in the database monitoring view. The row item one past
 * the cell's display index holds JSON for a DatabaseSize, and that object's Label is returned.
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
    public class DatabaseMonitoringLabelConverter : IValueConverter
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
                        // A TextBlock not hosted directly in a DataGridCell, or an empty item,
                        // falls through to an empty string; only a failed DataRowView cast reaches
                        // the outer catch.
                        var str = ((DataRowView)cell.DataContext).Row.ItemArray[cell.Column.DisplayIndex + 1].ToString();

                        if (!string.IsNullOrEmpty(str))
                        {
                            // Parsing errors of any kind are discarded, so malformed JSON shows as
                            // an empty label rather than breaking the binding.
                            try
                            {
                                DatabaseSize  dbs = JsonObjectSerializer.DeSerialize<DatabaseSize>(str);
                                if (dbs != null)
                                {
                                    return dbs.Label;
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
