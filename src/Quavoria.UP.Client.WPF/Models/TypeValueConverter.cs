using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;
using System.ComponentModel;

namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// A WPF value converter that XAML can also use as a markup extension returning itself; both
    /// binding directions parse the value's string form with the target type's TypeDescriptor
    /// converter.
    /// </summary>
    public class TypeValueConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertToType(value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertToType(value, targetType);
        }

        private static object ConvertToType(object value, Type targetType)
        {
            try
            {
                // Object targets receive the value untouched.
                if (targetType == typeof(object))
                    return value;

                // A null value throws in ToString; for example "True" to bool gives true, while 42
                // to bool fails parsing.
                return TypeDescriptor.GetConverter(targetType).ConvertFrom(value.ToString());
            }
            catch
            {
                // Any failure is replaced by this Exception, which keeps no inner exception.
                throw new Exception(
                    String.Format(
                        "Failed in attempt to convert {0} to type {1} using TypeConverter in class TrueFalseValues",
                        value,
                        targetType.Name
                        )
                    );
            }
        }
    }
}
