/*
 * Converts a bound bool for WPF bindings: it passes the value through when the converter parameter
 * reads "True" and inverts it when the parameter reads "False". ConvertBack applies the same
 * mapping, so an inverted binding stays inverted in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Quavoria.UP.Client.WPF.Models
{
    public class BoolConverter : IValueConverter
    {  
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The value must be a bool and the parameter non-null, or the cast or ToString throws;
            // any other parameter text yields false.
            bool val = (bool)value;
            var parameterString = parameter.ToString();
            if (parameterString == "True")
            {
                return val == true ? true : false;
            }
            else if (parameterString == "False")
            {
                return val == true ? false : true;
            }            
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = (bool)value;
            var parameterString = parameter.ToString();
            if (parameterString == "True")
            {
                return val == true ? true : false;

            }
            else if (parameterString == "False")
            {
                return val == true ? false : true;
            }
            return false;
        }
    }
}
