/*
 * Maps an integer status code to and from the checked state of option controls, each bound with a
 * parameter that names one option. On is 1, Off is 0, Sample and Ref are both 2, and Audit is 4.
 * Convert reports whether the bound code equals the option's code, and ConvertBack writes the
 * option's code when that option becomes checked.
 */
using Quavoria.UP.Base.Models;
using System;
using System.Globalization;
using System.Windows.Data;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using System.Windows;


namespace Quavoria.UP.Client.WPF.Models
{
    public class IdNameItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int and the parameter non-null, otherwise the cast or
            // ToString throws.
            var check = (int)value;
            var parameterString = parameter.ToString();

            #region Guided Tests Bench Database, Injector Database, Tools Database, Plunger Database
            // A code such as 3 matches no option, so every bound control shows unchecked.
            if (parameterString == "On")
            {
                if (check == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (parameterString == "Off")
            {
                if (check == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (parameterString == "Sample")
            {
                // Sample and Ref share code 2, so a stored 2 checks both options wherever both are
                // bound.
                if (check == 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (parameterString == "Audit")
            {
                if (check == 4)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (parameterString == "Ref")
            {
                if (check == 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            #endregion
            // An unrecognised parameter never checks its control.
            return false;
        }

       
        /// <summary>
        /// Returns the code of the parameter when it is checked; when it is unchecked, or the
        /// parameter is unknown, it leaves the source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: checking the Audit option writes 4, and checking Ref writes 2, the same
            // code that Sample writes.
            var check = (bool)value;
            var parameterString = parameter.ToString();
            #region Guided Tests Bench Database, Injector Database, Tools Database, Plunger Database
            if (parameterString == "On")
            {
                if (check)
                {
                    return 1;
                }
            }
            else if(parameterString == "Off")
            {
                if (check)
                {
                    return 0;
                }
            }
            
            // These are separate if chains, but a parameter matches at most one name, so at most
            // one branch returns.
            if (parameterString == "Sample")
            {
                if (check)
                {
                    return 2;
                }
            }
            else if (parameterString == "Audit")
            {
                if (check)
                {
                    return 4;
                }
            }

            if (parameterString == "Ref")
            {
                if (check)
                {
                    return 2;
                }
            }
            #endregion
            // Unchecking an option writes nothing, so the option checked in its place keeps its
            // code.
            return Binding.DoNothing;
        }


    }
}
