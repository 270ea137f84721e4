/*
 * Wraps a ClavisIndex model as a group row in the UI. Id and Clavis write through to the model.
 * The row also carries its ExtendedClavisIndices children, a CombinationsIncluded count, and its
 * own selection, filter, enabled and visible flags. The header is expanded or collapsed through
 * ToggleHeaderCommand, and the expansion state drives IsSelected. Validation comes from the model
 * through IDataErrorInfo, and every per-property query also makes WPF re-check which commands can
 * run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Quavoria.UP.Base.Models.ParameterDatabase;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.ComponentModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ParamDb
{
    public class ClavisIndexViewModel2 : ViewModelBase, IDataErrorInfo
    {
        private readonly ClavisIndex _clavisIndex;

        private bool isSelected;
        private bool _isFiltered;
        /// <summary>
        /// Starts as an empty list, so readers see no null until a caller assigns one.
        /// </summary>
        private List<ClavisIndexExtendedViewModel> extendedClavisIndices = new List<ClavisIndexExtendedViewModel>();
        private bool _isVisible;
        private SortedList<string, object> editedColumns = new SortedList<string, object>();
        private bool isHeaderExpanded;
        private bool _isEnabled = true;

        public ClavisIndexViewModel2()
        {
            _clavisIndex = new ClavisIndex();
        }

        public ClavisIndexViewModel2(ClavisIndex clavisIndex)
        {
            if (clavisIndex == null) throw new ArgumentNullException("clavisIndex");

            _clavisIndex = clavisIndex;
        }

        public int Id
        {
            get { return _clavisIndex.Id; }
            set
            {
                if (value == _clavisIndex.Id) return;
                _clavisIndex.Id = value;
                OnPropertyChanged("Id");
            }
        }

        public Clavis Clavis
        {
            get { return _clavisIndex.Clavis; }
            set
            {
                if (value == _clavisIndex.Clavis) return;
                _clavisIndex.Clavis = value;
                OnPropertyChanged("Clavis");
            }
        }

        public List<ClavisIndexExtendedViewModel> ExtendedClavisIndices
        {
            get { return extendedClavisIndices; }
            set
            {
                if (value == extendedClavisIndices) return;
                extendedClavisIndices = value;
                OnPropertyChanged("ExtendedClavisIndices");
            }
        }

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
        /// Returns the same text as IDataErrorInfo.Error, but as a public property that bindings
        /// can use.
        /// </summary>
        public string ErrorMessage => ((IDataErrorInfo)_clavisIndex).Error;

        public bool IsHeaderExpanded
        {
            get { return isHeaderExpanded; }
            set
            {
                if (value == isHeaderExpanded) return;
                isHeaderExpanded = value;
                OnPropertyChanged("IsHeaderExpanded");
                // Runs after IsHeaderExpanded's own notification. Selection follows expansion, so
                // collapsing also deselects the row, and IsSelected notifies only if it actually
                // changes.
                if (isHeaderExpanded)
                    IsSelected = true;
                else
                    IsSelected = false;
            }
        }

        /// <summary>
        /// Only stored and announced here; nothing in this class computes it.
        /// </summary>
        private int combinationsIncluded;
        public int CombinationsIncluded
        {
            get { return combinationsIncluded; }
            set
            {
                if (value == combinationsIncluded) return;
                combinationsIncluded = value;
                OnPropertyChanged("CombinationsIncluded");
            }
        }

        /// <summary>
        /// Created on first access and cached, so every binding shares one RelayCommand; the
        /// command parameter is ignored.
        /// </summary>
        public ICommand ToggleHeaderCommand
        {
            get
            {
                if (_toggleHeaderCommand == null)
                {
                    _toggleHeaderCommand = new RelayCommand(
                        param => ToggleHeader()
                    );
                }
                return _toggleHeaderCommand;
            }
        }
        private RelayCommand _toggleHeaderCommand;

        /// <summary>
        /// Goes through the IsHeaderExpanded setter, so each toggle also updates IsSelected.
        /// </summary>
        private void ToggleHeader()
        {
            IsHeaderExpanded = !IsHeaderExpanded;
        }

        #region IDataErrorInfo-Methoden

        /// <summary>
        /// Forwards the model's validity; this class holds no validation state.
        /// </summary>
        public bool IsValid => _clavisIndex.IsValid;

        string IDataErrorInfo.Error => ((IDataErrorInfo)_clavisIndex).Error;

        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                string result = ((IDataErrorInfo)_clavisIndex)[propertyName];

                // Let commands re-evaluate their state, since IsValid may have changed.
                CommandManager.InvalidateRequerySuggested();

                return result;
            }
        }

        #endregion

    }
}
