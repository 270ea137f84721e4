/*
 * Wraps a ClavisIndexLimitInfo model for binding. Most properties read and write straight through
 * to the model and raise PropertyChanged. EvalEnum, StoreLimit and OverrideProtected also record
 * their new value in EditedColumns, as a SQL-ready literal keyed by database column name.
 * Validation is delegated to the model through IDataErrorInfo, and Compare matches two rows on the
 * properties a filter turns on. The UI flags for selection, filtering, enabled and visible state
 * live in this object, not in the model.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ParameterDatabase;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Reflection;
using System.ComponentModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ParamDb
{
    public class ClavisIndexLimitInfoViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Never null: the default constructor creates an empty model and the other constructor
        /// rejects null.
        /// </summary>
        private readonly ClavisIndexLimitInfo _clavisIndexLimitInfo;

        private bool isSelected;
        private bool _isFiltered;
        private bool _isVisible;
        /// <summary>
        /// Maps a database column name to the value to write for it. AddEditedColumn adds or
        /// overwrites each entry, so the list holds at most one pending value per column.
        /// </summary>
        private SortedList<string, object> editedColumns = new SortedList<string, object>();
        /// <summary>
        /// Rows start enabled; the other flags start false.
        /// </summary>
        private bool _isEnabled = true;

        public ClavisIndexLimitInfoViewModel()
        {
            _clavisIndexLimitInfo = new ClavisIndexLimitInfo();
        }

        public ClavisIndexLimitInfoViewModel(ClavisIndexLimitInfo clavisIndexLimitInfo)
        {
            if (clavisIndexLimitInfo == null) throw new ArgumentNullException("clavisIndexLimitInfo");

            _clavisIndexLimitInfo = clavisIndexLimitInfo;
        }

        public int Id
        {
            get { return _clavisIndexLimitInfo.Id; }
            set
            {
                if (value == _clavisIndexLimitInfo.Id) return;
                _clavisIndexLimitInfo.Id = value;
                OnPropertyChanged("Id");
            }
        }

        public int ExtClavisId
        {
            get
            {
                return _clavisIndexLimitInfo.ExtClavisId;
                
            }

            set
            {
                if (value == _clavisIndexLimitInfo.ExtClavisId) return;
                _clavisIndexLimitInfo.ExtClavisId = value;
                OnPropertyChanged("ExtClavisId");
            }
        }

        public IdNameItem LimitType 
        {
            get
            {
                return _clavisIndexLimitInfo.LimitType;
            }
            set
            {
                if (value == _clavisIndexLimitInfo.LimitType) return;
                _clavisIndexLimitInfo.LimitType = value;
                OnPropertyChanged("LimitType");
            }
        }

        public IdNameItem Evaluation
        {
            get
            {
                return _clavisIndexLimitInfo.Evaluation;
            }
            set
            {
                if (value == _clavisIndexLimitInfo.Evaluation) return;
                _clavisIndexLimitInfo.Evaluation = value;
                OnPropertyChanged("Evaluation");
            }
        }

        public IdNameItem EvalEnum
        {
            get
            {
                return _clavisIndexLimitInfo.EvalEnum;
            }
            set
            {
                if (value == _clavisIndexLimitInfo.EvalEnum) return;
                _clavisIndexLimitInfo.EvalEnum = value;
                // The edit is recorded under column EvalEnumId with the item's Id, so value must
                // be non-null here. Because the property type is IdNameItem, AddEditedColumn
                // stores the Id as given: choosing an item with Id 4 gives
                // EditedColumns["EvalEnumId"] = 4.
                AddEditedColumn("EvalEnum", "EvalEnumId", value.Id);
                OnPropertyChanged("EvalEnum");
            }
        }

        public bool StoreLimit
        {
            get
            {
                return _clavisIndexLimitInfo.StoreLimit;
            }
            set
            {
                if (value == _clavisIndexLimitInfo.StoreLimit) return;
                _clavisIndexLimitInfo.StoreLimit = value;
                // The Boolean branch stores text, so setting true gives
                // EditedColumns["StoreLimit"] = "1" and setting false gives "0".
                AddEditedColumn("StoreLimit", "StoreLimit", value);
                OnPropertyChanged("StoreLimit");
            }
        }

        public IdNameItem Code
        {
            get
            {
                return _clavisIndexLimitInfo.Code;
            }
            set
            {
                if (value == _clavisIndexLimitInfo.Code) return;
                _clavisIndexLimitInfo.Code = value;
                OnPropertyChanged("Code");
            }
        }

        public bool OverrideProtected
        {
            get
            {
                return _clavisIndexLimitInfo.OverrideProtected;
            }
            set
            {
                if (value == _clavisIndexLimitInfo.OverrideProtected) return;
                _clavisIndexLimitInfo.OverrideProtected = value;
                // Same handling as StoreLimit: "1" or "0" is stored under column
                // OverrideProtected.
                AddEditedColumn("OverrideProtected", "OverrideProtected", value);
                OnPropertyChanged("OverrideProtected");
            }
        }

        public string Comment
        {
            get
            {
                return _clavisIndexLimitInfo.Comment;
            }
            set
            {
                if (value == _clavisIndexLimitInfo.Comment) return;
                _clavisIndexLimitInfo.Comment = value;
                OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Replacing the list drops every recorded edit, because AddEditedColumn always writes to
        /// the current instance.
        /// </summary>
        public SortedList<string, object> EditedColumns
        {
            get { return editedColumns; }
            set
            {
                if (value == editedColumns) return;
                editedColumns = value;
                OnPropertyChanged("EditedColumns");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsFiltered
        {
            get { return _isFiltered; }
            set
            {
                if (value == _isFiltered) return;
                _isFiltered = value;
                OnPropertyChanged("IsFiltered");
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Joins two names: an Evaluation named "Max" and a LimitType named "Upper" give "Max
        /// (Upper)". Both items must be non-null.
        /// </summary>
        public string LimitEval => Evaluation.Name + " (" + LimitType.Name + ")";
        /// <summary>
        /// Returns the same text as IDataErrorInfo.Error, but as a public property that can be
        /// bound directly.
        /// </summary>
        public string ErrorMessage => ((IDataErrorInfo)_clavisIndexLimitInfo).Error;

        /// <summary>
        /// Same scheme as ClavisIndexExtendedViewModel.Compare: each true key enforces equality of
        /// one property, and a false key skips it. FilterKeys must hold all five keys (LimitType,
        /// Evaluation, StoreLimit, EvalEnum, OverrideProtected), or the SortedList indexer throws
        /// KeyNotFoundException. The items compared by Id must be non-null whenever their key is
        /// true.
        /// </summary>
        public bool Compare(ClavisIndexLimitInfoViewModel other, SortedList<string, bool> FilterKeys)
        {
            if (FilterKeys["LimitType"] ? LimitType.Id == other.LimitType.Id : true)
                if (FilterKeys["Evaluation"] ? Evaluation.Id == other.Evaluation.Id : true)
                    if (FilterKeys["StoreLimit"] ? StoreLimit == other.StoreLimit : true)
                        if (FilterKeys["EvalEnum"] ? EvalEnum.Id == other.EvalEnum.Id : true)
                            if (FilterKeys["OverrideProtected"] ? OverrideProtected == other.OverrideProtected : true)
                                return true;

            return false;
        }

        /// <summary>
        /// Converts a value into the form kept in EditedColumns. The form is chosen by the declared
        /// type of the named property on this class, not by the runtime type of value. propertyName
        /// must name a public property here, because GetProperty returns null otherwise and reading
        /// PropertyType then throws. A new column is added and an existing one is overwritten, so
        /// the last edit to a column wins.
        /// </summary>
        private void AddEditedColumn(string propertyName, string columnName, object value)
        {
            if (!EditedColumns.ContainsKey(columnName))
            {
                // Strings are quoted after passing through
                // Utility.CheckString4SQLServerCompatibility, Booleans become "1" or "0", and any
                // other type is stored as given.
                PropertyInfo pi = GetType().GetProperty(propertyName);
                if (pi.PropertyType.Name == "String")
                {
                    EditedColumns.Add(columnName, "'" + Utility.CheckString4SQLServerCompatibility(value.ToString()) + "'");
                }
                else if (pi.PropertyType.Name == "Boolean")
                {
                    if ((bool)value) { EditedColumns.Add(columnName, "1"); } else { EditedColumns.Add(columnName, "0"); }
                }
                else if (pi.PropertyType.Name == "DateTime")
                {
                    DateTime time = System.Convert.ToDateTime(value);
                    // The default DateTime marks an empty date and becomes the literal NULL. Any
                    // other date is quoted in en-US short date form, with the month before the
                    // day.
                    if (time == new DateTime())
                    {
                        EditedColumns[columnName] = "NULL";
                    }
                    else
                    {
                        EditedColumns.Add(columnName, "'" + time.ToString("d", new System.Globalization.CultureInfo("en-US")) + "'");
                    }

                }
                else
                {
                    EditedColumns.Add(columnName, value);
                }
            }
            else
            {
                // Same conversion as the branch above, but assigning through the indexer replaces
                // the earlier value for this column.
                PropertyInfo pi = GetType().GetProperty(propertyName);
                if (pi.PropertyType.Name == "String")
                {
                    EditedColumns[columnName] = "'" + Utility.CheckString4SQLServerCompatibility(value.ToString()) + "'";
                }
                else if (pi.PropertyType.Name == "Boolean")
                {
                    if ((bool)value) { EditedColumns[columnName] = "1"; } else { EditedColumns[columnName] = "0"; }
                }
                else if (pi.PropertyType.Name == "DateTime")
                {
                    DateTime time = System.Convert.ToDateTime(value);
                    if (time == new DateTime())
                    {
                        EditedColumns[columnName] = "NULL";
                    }
                    else
                    {
                        EditedColumns[columnName] = "'" + time.ToString("d", new System.Globalization.CultureInfo("en-US")) + "'";
                    }
                }
                else
                {
                    EditedColumns[columnName] = value;
                }
            }
        }

        #region IDataErrorInfo-Methoden

        /// <summary>
        /// Forwards the model's validity, so this view model keeps no validation state of its own.
        /// </summary>
        public bool IsValid => _clavisIndexLimitInfo.IsValid;

        string IDataErrorInfo.Error => ((IDataErrorInfo)_clavisIndexLimitInfo).Error;

        /// <summary>
        /// Data binding queries this per property name, and the text comes straight from the model.
        /// </summary>
        string IDataErrorInfo.this[string propertyName] => ((IDataErrorInfo)_clavisIndexLimitInfo)[propertyName];

        #endregion
    }
}
