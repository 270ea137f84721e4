/*
 * Edits a ValueListQueryObject, which holds a list of values to include or exclude, flags for
 * parsing serial numbers, and a set of key/value parameters. Values enter the list from NewValue
 * through AddCommand, from a picked text file through LoadCommand, or from the clipboard through
 * CopyFromClipboardCommand. Each route skips duplicates and checks EvaluateValue; for Add, that
 * check is made through the command's CanAdd gate. For an ApplicantId target, EvaluateValue admits
 * only values that convert to non-negative integers. Items are added to the model's
 * ObservableCollection directly, and FilterValue joins the list into a comma-separated summary.
 */
using Quavoria.Project;
using Quavoria.UP.Base;
using Quavoria.UP.Base.ApiVersion;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class ValueListQueryObjectViewModel : QueryObjectViewModel
    {
        /// <summary>
        /// Created in the constructor and used only to show the warning raised by ParseSerial.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;

        protected ValueListQueryObject valueListQueryObject { get { return (ValueListQueryObject)_queryObject; } }

        public ValueListQueryObjectViewModel(ValueListQueryObject valueListQueryObject)
            : base(valueListQueryObject)
        {
            messageWindowFactory = new MessageWindowFactory();
            // Built once here, wrapping each model parameter. Parameters returns this same
            // collection for the life of the object.
            parameters = new ObservableCollection<KeyValueObjectViewModel>(valueListQueryObject.Parameters.Select(item => new KeyValueObjectViewModel(item)).ToList());
        }

        #region Public Properties

        public ObservableCollection<object> ValueList
        {
            get { return valueListQueryObject.ValueList; }
            set
            {
                // Compares references, so assigning a different collection that holds the same
                // items still replaces the list and raises the notification.
                if (value == valueListQueryObject.ValueList)
                    return;
                valueListQueryObject.ValueList = value;
                OnPropertyChanged("ValueList");
            }
        }

        public bool Exclude
        {
            get { return valueListQueryObject.Exclude; }
            set
            {
                if (value == valueListQueryObject.Exclude)
                    return;
                valueListQueryObject.Exclude = value;
                OnPropertyChanged("Exclude");
            }
        }

        public bool ShowExclude
        {
            get { return valueListQueryObject.ShowExclude; }
            set
            {
                if (value == valueListQueryObject.ShowExclude)
                    return;
                valueListQueryObject.ShowExclude = value;
                OnPropertyChanged("ShowExclude");
            }
        }

        public bool ShowParse
        {
            get { return valueListQueryObject.ShowParse; }
            set
            {
                if (value == valueListQueryObject.ShowParse)
                    return;
                valueListQueryObject.ShowParse = value;
                OnPropertyChanged("ShowParse");
            }
        }

        public bool ParseSerial
        {
            get { return valueListQueryObject.ParseSerial; }
            set
            {
                if (value == valueListQueryObject.ParseSerial) return;
                // Switching parsing off is always allowed. Only switching it on is checked against
                // the features of the current web API.
                if (value && !Features.AvailableForCurrentWebApi(GenericFeature.ParseSerialNumber)) //Do not allow parsing serial numbers when API version is not available
                {
                    var version = Features.GetVersionByFeature(GenericFeature.ParseSerialNumber);
                    // When no version comes back for the feature, the message ends with the
                    // separating space and no version text.
                    string message = LangResource.CommandDelegation_CommandIncompatibleWithWebApi + " " + (version == null ? "" : version.ToString());
                    var options = new SortedList<string, object> { { "Msg", message }, { "MsgType", UiMessage.eType.Warning }, { "MsgBoxType", MessageBoxType.Ok } };
                    // On this branch the model keeps its old value and no change notification is
                    // raised.
                    messageWindowFactory.CreateNewWindow(options);
                }
                else
                {
                    valueListQueryObject.ParseSerial = value;
                    OnPropertyChanged("ParseSerial");
                }
            }
        }

        public int ParseSerialStart
        {
            get { return valueListQueryObject.ParseSerialStart; }
            set
            {
                if (value == valueListQueryObject.ParseSerialStart)
                    return;
                valueListQueryObject.ParseSerialStart = value;
                OnPropertyChanged("ParseSerialStart");
            }
        }

        public int ParseSerialLength
        {
            get { return valueListQueryObject.ParseSerialLength; }
            set
            {
                if (value == valueListQueryObject.ParseSerialLength)
                    return;
                valueListQueryObject.ParseSerialLength = value;
                OnPropertyChanged("ParseSerialLength");
            }
        }

        private readonly ObservableCollection<KeyValueObjectViewModel> parameters;
        public ObservableCollection<KeyValueObjectViewModel> Parameters { get { return parameters; } }
        #endregion

        #region Commands

        private RelayCommand _addCommand;
        public ICommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                {
                    // Created on first access and cached afterwards. CanAdd is passed as the
                    // can-execute predicate, so the command is only enabled for an acceptable
                    // NewValue.
                    _addCommand = new RelayCommand(param => this.Add(), param => this.CanAdd);
                }

                return _addCommand;
            }
        }

        private RelayCommand _removeCommand;
        public ICommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null)
                {
                    // CanRemove needs only a non-empty list, not a selection. With no selection,
                    // Remove clears the whole list.
                    _removeCommand = new RelayCommand(param => this.Remove(), param => this.CanRemove);
                }

                return _removeCommand;
            }
        }

        private RelayCommand _loadCommand;
        public ICommand LoadCommand
        {
            get
            {
                if (_loadCommand == null)
                {
                    _loadCommand = new RelayCommand(param => this.Load());
                }

                return _loadCommand;
            }
        }

        private RelayCommand _copyFromClipboardCommand;
        public ICommand CopyFromClipboardCommand
        {
            get
            {
                if (_copyFromClipboardCommand == null)
                {
                    _copyFromClipboardCommand = new RelayCommand(param => this.CopyFromClipboard());
                }

                return _copyFromClipboardCommand;
            }
        }
        #endregion

        private object selectedValue;
        public object SelectedValue
        {
            get { return selectedValue; }
            set
            {
                // Copying the selection into NewValue pre-fills the entry value with the picked
                // item. Both setters have no equality check, so they raise notifications even when
                // the value is unchanged.
                selectedValue = value;
                NewValue = value;
                OnPropertyChanged("SelectedValue");
            }
        }

        private object newValue;
        public object NewValue
        {
            get { return newValue; }
            set
            {
                newValue = value;
                OnPropertyChanged("NewValue");
            }
        }

        public bool CanAdd
        {
            // For example, with an ApplicantId target, NewValue "42" passes, while "-5" or "abc"
            // fails. For other targets, any non-null value passes.
            get { if (NewValue != null && EvaluateValue(NewValue)) { return true; } return false; }
        }

        public bool CanRemove
        {
            get { if (ValueList.Count > 0) { return true; } return false; }
        }

        public override string FilterValue
        {
            get
            {
                if (ValueList != null && ValueList.Count > 0)
                {
                    // For example, items 3, 7 and 12 give "3,7,12". A null or empty list gives "".
                    return String.Join(",", ValueList.Select(i => i.ToString()));
                }
                return "";
            }
        }

        public bool ParametersVisible
        {
            get
            {
                if (Parameters != null && Parameters.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        private void Add()
        {
            // Contains uses each item's Equals, so a boxed int 5 and the string "5" count as
            // different values. File and clipboard input always adds strings.
            if (!ValueList.Contains(NewValue))
                ValueList.Add(NewValue);
        }

        private void Remove()
        {
            // With a selection, only that item is removed. With no selection, the whole list is
            // cleared.
            if (SelectedValue != null)
            {
                if (ValueList.Contains(SelectedValue))
                {
                    ValueList.Remove(SelectedValue);
                }
            }
            else
            {
                ValueList.Clear();
            }
        }

        private void Load()
        {
            // Nothing is read when no path comes back from the picker.
            string filePath = Utility.PickFile(".txt", "Text files (*.csv, *.txt)|*.csv;*.txt");
            if (!string.IsNullOrEmpty(filePath))
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        // Only the first semicolon-separated field of a line is used; for example,
                        // "1001;Smith" adds "1001". A line without a semicolon is taken whole, so
                        // an empty line is added as an empty string for targets other than
                        // ApplicantId.
                        if (line.Contains(';'))
                        {
                            string[] values = line.Split(';');
                            if (EvaluateValue(values[0]) && !ValueList.Contains(values[0]))
                            {
                                ValueList.Add(values[0]);
                            }
                        }
                        else
                        {
                            if (EvaluateValue(line) && !ValueList.Contains(line))
                            {
                                ValueList.Add(line);
                            }
                        }
                    }
                }
            }
        }

        private void CopyFromClipboard()
        {
            if (Clipboard.ContainsText())
            {
                string clipText = Clipboard.GetText();

                // Semicolons take priority. Text that holds both semicolons and line breaks is
                // split on semicolons only, and the line breaks stay inside the values.
                if (clipText.Contains(';'))
                {
                    string[] values = clipText.Split(';');
                    foreach (var value in values)
                    {
                        if (!string.IsNullOrEmpty(value) && EvaluateValue(value) && !ValueList.Contains(value))
                            ValueList.Add(value);
                    }
                }
                else if (clipText.Contains(Environment.NewLine))
                {
                    // Splitting on each character of the newline sequence leaves empty entries
                    // between the two characters. For example, "1\r\n2" gives "1", "" and "2"; the
                    // empty-string check drops the empty entry, so 1 and 2 are added.
                    string[] values = clipText.Split(Environment.NewLine.ToCharArray());
                    foreach (var value in values)
                    {
                        if (!string.IsNullOrEmpty(value) && EvaluateValue(value) && !ValueList.Contains(value))
                            ValueList.Add(value);
                    }
                    // The loop has already added values[0] if it was valid, so the Contains check
                    // keeps this second pass from adding it twice.
                    if (EvaluateValue(values[0]) && !ValueList.Contains(values[0]))
                        ValueList.Add(values[0]);
                }
                else
                {
                    // Text that has neither separator is taken as a single value.
                    if (!string.IsNullOrEmpty(clipText) && EvaluateValue(clipText) && !ValueList.Contains(clipText))
                        ValueList.Add(clipText);
                }
            }
        }

        #region Private methods
        /// <summary>
        /// Targets other than ApplicantId accept any value.
        /// </summary>
        private bool EvaluateValue(object newValue)
        {
            bool retVal = true;

            //Positive applicant ID list should not have negative applicant IDs added to it.
            if (valueListQueryObject.Target == QueryObjectTarget.ApplicantId)
                retVal = EvaluateInt(newValue);

            return retVal;
        }

        private bool EvaluateInt(object newValue)
        {
            try
            {
                // Conversion failures and overflow are caught and reported as false. For example,
                // "12" passes, "-3" fails the sign test, and "abc" or "2147483648" throws inside
                // the try and returns false.
                int intVal = Convert.ToInt32(newValue);
                if (intVal < 0) return false;
                else return true;
            }
            catch (Exception) { return false; }
        }
        #endregion

        public override void RestoreSettings()
        {
        }

        public override void UpdateLanguage()
        {
            base.UpdateLanguage();
        }

        public override void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged += eventHandler;
        }

        public override void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged -= eventHandler;
        }
    }
}
