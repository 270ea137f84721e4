using Quavoria.UP.Client.WPF.DataViewModels.General;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// Gives the items of the id/name table that belongs to a column: the value is the
    /// IdNameTableCollectionViewModel, the parameter the column name. A column without such a
    /// table gets null.
    /// </summary>
    public class IdNameTableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetQueryObjectViewModel(value, parameter)?.Items;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The column name is the query object key, "MainKey-SubKey" or the target name.
        /// </summary>
        internal static IdNameTableQueryObjectViewModel GetQueryObjectViewModel(object value, object parameter)
        {
            if (value is IdNameTableCollectionViewModel collection && collection.QueryObjectViewModels != null && parameter != null)
            {
                return collection.GetQueryObjectViewModelByKey(parameter.ToString()) as IdNameTableQueryObjectViewModel;
            }
            return null;
        }
    }
}
