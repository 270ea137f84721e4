/*
 * Picks one entry from a list of PrimitiveDataType by the key passed as the converter parameter
 * and returns its BaseObject. It returns null when the parameter is null, the value is not such a
 * list or no key matches.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Quavoria.UP.Client.WPF.Models
{
    public class ViewPropertiesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
            if (parameter == null) return null;
            var key = parameter.ToString();

            if (value is List<PrimitiveDataType>)
            {
                var lstrow = value as List<PrimitiveDataType>;
                if (lstrow.Any(i=> i.Key == key ))
                {
                    // With duplicate keys the first match wins.
                    return lstrow.Where(i => i.Key == key).First().BaseObject;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The edited value is passed back as is, not wrapped back into a list.
            return value;
        }
    }
}
