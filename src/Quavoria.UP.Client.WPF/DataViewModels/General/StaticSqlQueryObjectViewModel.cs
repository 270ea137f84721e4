/*
 * Lets the user pick one value of an enum named by the query object's ViewModelContainerKey, and
 * stores that pick as the object's StaticSqlStringEnum. The constructor builds the localized pick
 * list and wraps each of the model's Parameters in a KeyValueObjectViewModel. Assigning
 * SelectedEnum writes the value back through SetValues and raises a change for ParametersVisible.
 * The ParametersVisible getter decides, from the container key and the picked value, whether
 * parameters are shown and which ones. RestoreSettings and SetSelectedEnum pick an entry from a
 * stored value or a name, and FilterValue gives the picked entry's localized name.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.ViewModel;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class StaticSqlQueryObjectViewModel : QueryObjectViewModel
    {
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;
        private LocalizedEnumWrapperViewModel selectedEnum;
        /// <summary>
        /// Filled once in the constructor from a new list of wrappers. Items added to the model's
        /// Parameters afterwards do not appear here.
        /// </summary>
        private readonly ObservableCollection<KeyValueObjectViewModel> parameters;
        private KeyValueObject selectedValue;

        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValues
        {
            get
            {
                return enumValues;
            }
            set
            {
                enumValues = value;
                OnPropertyChanged();
            }
        }
        public LocalizedEnumWrapperViewModel SelectedEnum
        {
            get
            {
                return selectedEnum;
            }
            set
            {
                // There is no equality check, so every assignment runs SetValues again and
                // re-notifies. The ParametersVisible notification makes bound views read that
                // getter again, which also resets the parameters' IsVisible flags.
                selectedEnum = value;
                SetValues();
                OnPropertyChanged("ParametersVisible");
                OnPropertyChanged();
            }
        }

        protected new StaticSqlQueryObject staticSqlQueryObject => (StaticSqlQueryObject)_queryObject;

        public StaticSqlQueryObjectViewModel(StaticSqlQueryObject staticSqlQueryObject)
            : base(staticSqlQueryObject)
        {
            EnumValues = GetEnumValues();
            // Built after EnumValues. Each model parameter gets its own wrapper, kept in the
            // model's order.
            parameters = new ObservableCollection<KeyValueObjectViewModel>(staticSqlQueryObject.Parameters.Select(item => new KeyValueObjectViewModel(item)).ToList());
        }
        public ObservableCollection<KeyValueObjectViewModel> Parameters
        {
            get { return parameters; }
        }
        public KeyValueObject SelectedValue
        {
            get { return selectedValue; }
            set
            {
                selectedValue = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Gives an empty string when nothing is selected; otherwise it gives the localized Name of
        /// the selected entry.
        /// </summary>
        public override string FilterValue
        {
            get
            {
                if(SelectedEnum!=null)
                    return GetSelectedEnumName();
                return "";
            }
        }   
        /// <summary>
        /// Reading this property also sets each parameter's IsVisible flag. Example: key
        /// "TestRepetition" with "DirectTest" selected shows MaxMinutes, MaxRep and NrRep, hides
        /// every other key, and returns true.
        /// </summary>
        public bool ParametersVisible
        {
            get
            {
                bool result = false;
                if (SelectedEnum != null)
                {
                    switch (staticSqlQueryObject.ViewModelContainerKey)
                    {
                        case "TestRepetition":
                            List<string> testpars = new List<string>() { "MaxMinutes", "MaxRep", "NrRep" };
                            List<string> ntestpars = new List<string>() { "MinOrd", "MaxOrd" };
                            // Any other TestRepetition value returns false and leaves the
                            // IsVisible flags as they were.
                            if (SelectedEnum.EnumName == "DirectTest")
                            {
                                foreach (var item in Parameters)
                                {
                                    if (testpars.Contains(item.Key))
                                    {
                                        item.IsVisible = true;
                                    }
                                    else
                                    {
                                        item.IsVisible = false;
                                    }
                                }
                                result = true;
                            }
                            else if (SelectedEnum.EnumName == "NTests")
                            {
                                foreach (var item in Parameters)
                                {
                                    if (ntestpars.Contains(item.Key))
                                    {
                                        item.IsVisible = true;
                                    }
                                    else
                                    {
                                        item.IsVisible = false;
                                    }
                                }
                                result = true;
                            }
                            break;
                        case "ErrorSequence":
                            // Returns true for NErrors without touching any IsVisible flag, so the
                            // flags keep their last values.
                            if (SelectedEnum.EnumName == "NErrors")
                            {
                                result = true;
                            }
                            break;
                        default:
                            break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Unlike a sorted list, the entries keep the order Enum.GetValues returns, which is by
        /// underlying value. This makes First() the lowest value.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValues()
        {
            ObservableCollection<LocalizedEnumWrapperViewModel> enumvalues = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            if (string.IsNullOrEmpty(staticSqlQueryObject.ViewModelContainerKey))
                return enumvalues;

            Array values = null;
            // Type.GetType returns null for an unknown key. In that case values stays null and the
            // loop below yields an empty list.
            System.Type type = System.Type.GetType("Quavoria.UP.Base.Models." + staticSqlQueryObject.ViewModelContainerKey + ", Quavoria.UP.Base");
            if (type != null)
            {
                values= Enum.GetValues(type);
            }

            string enumkey = "Enum_" + staticSqlQueryObject.ViewModelContainerKey;
            foreach (var item in values ?? new object[0])
            {
                // Each entry gets the resource key "Enum_<ViewModelContainerKey>.<value>".
                enumvalues.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(item.ToString(), staticSqlQueryObject.ViewModelContainerKey, enumkey + "." + item.ToString())));
            }
            return enumvalues;
        }
        private void UpdateEnumValues()
        {
            foreach (var item in EnumValues)
            {
                item.UpdateLanguage();
            }
            if (SelectedEnum != null)
                SelectedEnum.UpdateLanguage();
        }
        private string GetSelectedEnumName()
        {
            if (SelectedEnum != null)
            {
                return SelectedEnum.Name;
            }
            return "";
        }
        /// <summary>
        /// Runs on every assignment to SelectedEnum and resolves the type again from the container
        /// key each time.
        /// </summary>
        private void SetValues()
        { 
            if (SelectedEnum != null)
            {
                Type t = System.Type.GetType("Quavoria.UP.Base.Models." + staticSqlQueryObject.ViewModelContainerKey + ", Quavoria.UP.Base");

                // t is null if the key names no type in Quavoria.UP.Base, and this line then
                // throws. Only TestRepetition and ErrorSequence are written back; any other enum
                // leaves StaticSqlStringEnum unchanged.
                if (t.IsEnum)
                {
                    if (t.Name == "TestRepetition")
                    {
                        SetTestRepetition();
                    }
                    if (t.Name == "ErrorSequence")
                    {
                        SetErrorSequence();
                    }
                }
            }
        }
        private void SetTestRepetition()
        {
            // The entries were built from this enum's own value names, so parsing the selected
            // EnumName yields the matching value. That value is stored in StaticSqlStringEnum.
            TestRepetition enumvalue = (TestRepetition)Enum.Parse(typeof(TestRepetition), SelectedEnum.EnumName);
            staticSqlQueryObject.StaticSqlStringEnum = enumvalue;
        }
        private void SetErrorSequence()
        {
            ErrorSequence enumvalue = (ErrorSequence)Enum.Parse(typeof(ErrorSequence), SelectedEnum.EnumName);
            staticSqlQueryObject.StaticSqlStringEnum = enumvalue;
        }
        public override void RestoreSettings()
        {
            // Acts only while nothing is selected, so a selection the user has already made is
            // kept.
            if (EnumValues != null && SelectedEnum == null)
            {
                if (staticSqlQueryObject.StaticSqlStringEnum != null)
                {
                    // Convert.ToInt32 takes the underlying number of the stored enum value, and
                    // the switch turns it back into a name through the key's enum type. For any
                    // other key, enumName stays "" and nothing is selected.
                    int intenumvalue = Convert.ToInt32(staticSqlQueryObject.StaticSqlStringEnum);
                    string enumName = "";
                    switch (staticSqlQueryObject.ViewModelContainerKey)
                    {
                        case "TestRepetition":
                            enumName = ((TestRepetition)intenumvalue).ToString();
                            break;
                        case "ErrorSequence":
                            enumName = ((ErrorSequence)intenumvalue).ToString();
                            break;
                        default:
                            break;
                    }
                    // The Any check comes first, so a stored value with no matching entry leaves
                    // the selection null instead of making Single throw.
                    if (EnumValues.Any(i => i.EnumName == enumName)) 
                    {
                        SelectedEnum = EnumValues.Where(i => i.EnumName == enumName).Single();
                    }
                }
                else if (EnumValues.Count > 0)
                {
                    // With no stored value, the lowest enum value is chosen, and its setter then
                    // writes it to StaticSqlStringEnum through SetValues.
                    SelectedEnum = EnumValues.First();
                }
            }
        }

        public override void UpdateLanguage()
        {
            base.UpdateLanguage();
            UpdateEnumValues();            
        }

        /// <summary>
        /// Unlike RestoreSettings, this replaces any current selection and falls back to the first
        /// entry when the name is unknown. It does nothing when the list is empty.
        /// </summary>
        public void SetSelectedEnum(string enumName)
        {
            if (EnumValues.Count > 0)
            {
                if (EnumValues.Any(i => i.EnumName == enumName))
                {
                    SelectedEnum = EnumValues.Where(i => i.EnumName == enumName).Single();
                }
                else
                {
                    SelectedEnum = EnumValues.First();
                }
            }            
        }

        /// <summary>
        /// Attach and Detach add or remove the handler on this view model's own PropertyChanged
        /// event.
        /// </summary>
        public override void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            PropertyChanged += eventHandler;
        }

        public override void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            PropertyChanged -= eventHandler;
        }
    }
}
