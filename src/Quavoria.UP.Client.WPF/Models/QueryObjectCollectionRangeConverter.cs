/*
 * Filters a collection of query objects down to those whose DisplayIndex falls within ranges given
 * by the converter parameter. The parameter is one "start:end" pair or several pairs joined by
 * ";". The result is a new collection in source order, so the bound source is left unchanged, and
 * ConvertBack does nothing.
 */
using Quavoria.UP.Client.WPF.DataViewModels.General;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Quavoria.UP.Client.WPF.Models
{
    public class QueryObjectCollectionRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing parameter or one without ":" yields null, as does a value that is not an
            // ObservableCollection of QueryObjectViewModel.
            if (parameter == null) return null;
            var rangedef = parameter.ToString();
            if (!rangedef.Contains(":")) return null;

            if (value is ObservableCollection<QueryObjectViewModel>)
            {
                var ic = value as ObservableCollection<QueryObjectViewModel>;

                if (ic.Count == 0) return new ObservableCollection<QueryObjectViewModel>();
                var maxindex = ic.Max(i => i.DisplayIndex);

                List<int> includedIndexes = new List<int>();

                int start = 0;
                int end = maxindex;

                if (rangedef.Contains(";"))
                {
                    var lst = rangedef.Split(';');

                    foreach (var item in lst)
                    {
                        if (item.Contains(":"))
                        {
                            start = System.Convert.ToInt32(item.Split(':')[0]);
                            end = System.Convert.ToInt32(item.Split(':')[1]);
                            // An end of 0 means up to the highest DisplayIndex, so "0:2;5:0" with
                            // highest index 7 keeps 0, 1, 2, 5, 6 and 7. Segments without ":" are
                            // skipped, a start above its end adds nothing, and non-numeric bounds
                            // make ToInt32 throw.
                            if (end == 0) end = maxindex;
                            for (int i = start; i <= end; i++)
                            {
                                includedIndexes.Add(i);
                            }
                        }

                    }
                }
                else
                {
                    start = System.Convert.ToInt32(rangedef.Split(':')[0]);
                    end = System.Convert.ToInt32(rangedef.Split(':')[1]);
                    if (end == 0) end = maxindex;
                    for (int i = start; i <= end; i++)
                    {
                        includedIndexes.Add(i);
                    }
                }

                // Overlapping ranges only repeat numbers in the index list; each item still
                // appears once.
                return new ObservableCollection<QueryObjectViewModel>(ic.Where(i => includedIndexes.Contains(i.DisplayIndex)).ToList());
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
