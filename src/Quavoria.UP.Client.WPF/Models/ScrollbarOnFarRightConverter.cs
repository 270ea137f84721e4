/*
 * Compares three bound numbers for a multi-binding: the result is true while the sum of the first
 * two, rounded to two decimals, stays below the third. So 100 + 400 against 600 gives true, and
 * 200 + 400 against 600 gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Quavoria.UP.Client.WPF.Models
{
    public class ScrollbarOnFarRightConverter : IMultiValueConverter
    {
        public object Convert(
            object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values == null) { return false; }
            // At least three values are needed; a null or NaN among them gives false, and text
            // that fails to parse counts as 0.
            if (values[0] == null || values[1] == null || values[2] == null ) { return false; }
            if (values[0].Equals(double.NaN) || values[1].Equals(double.NaN) || values[2].Equals(double.NaN)) { return false; }

            double ofst = 0, vw = 0, wd = 0;
            double.TryParse(values[0].ToString(), out ofst);
            double.TryParse(values[1].ToString(), out vw);
            double.TryParse(values[2].ToString(), out wd);

            return Math.Round(ofst + vw, 2) < Math.Round(wd, 2);
        }

        public object[] ConvertBack(
            object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
