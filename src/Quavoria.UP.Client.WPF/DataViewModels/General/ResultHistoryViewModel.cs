/*
 * Wraps a ResultHistoryModel for binding. The history type is read from and written to the model.
 * The parameters are exposed through a ResultHistoryParametersViewModel built from the model's
 * Parameters. Two local flags, Update and ShowLabels, raise change notifications. UpdateCommand
 * sets Update to true, gated by the virtual CanUpdate, so a view or derived class watching the
 * flag can refresh and clear it. SetValue assigns any public property by name, and MakeCopy builds
 * a new instance from a copied model.
 */
using Quavoria.UP.Base;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Client.WPF.DataViewModels.ResultDb;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class ResultHistoryViewModel : ThematicViewModel
    {
        #region member variables
        /// <summary>
        /// Casts the base class's ThematicModel on every access; the constructor hands a
        /// ResultHistoryModel to the base.
        /// </summary>
        protected ResultHistoryModel resultHistoryModel => (ResultHistoryModel)ThematicModel;

        private RelayCommand _updateCommand;

        private ResultHistoryParametersViewModel parameters;

        private bool update = false;
        private bool showLabels = false;

        #endregion

        #region constructor
        public ResultHistoryViewModel(ResultHistoryModel resultHistoryModel) : base(resultHistoryModel)
        {
            this.parameters = new ResultHistoryParametersViewModel(resultHistoryModel.Parameters);
        }
        #endregion

        #region public properties
        public ResultHistoryType HistoryType
        {
            get => resultHistoryModel.HistoryType;
            set
            {
                // An assignment made while IgnorePropertyChanged is set is dropped: the flag is
                // cleared, the model keeps its value and no notification fires, so only the next
                // assignment takes effect.
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resultHistoryModel.HistoryType = value;
                OnPropertyChanged("HistoryType");
            }
        }

        public List<FilterDocOds_Record> FilterDocRecords => WebPalFunctions.GetFilterDocRecords(this.ThematicModel.QueryObjectList, null);

        public SortedList<string, string> ReportEnvironment => WebPalFunctions.GetReportParameters(this.Line, this.ThematicModel.QueryObjectList);

        public ResultHistoryParametersViewModel Parameters => this.parameters;

        public virtual bool CanUpdate => true;

        public bool Update
        {
            get => update;
            set
            {
                // Equal values return early, so setting true twice raises one notification.
                if (value == update)
                {
                    return;
                }
                update = value;
                OnPropertyChanged("Update");
            }
        }

        public bool ShowLabels
        {
            get => showLabels;
            set
            {
                if (value == showLabels)
                {
                    return;
                }
                showLabels = value;
                OnPropertyChanged("ShowLabels");
            }
        }

        public ICommand UpdateCommand
        {
            get
            {
                if (_updateCommand == null)
                    _updateCommand = new RelayCommand(param => this.TriggerUpdate(), param => CanUpdate);
                return _updateCommand;
            }
        }
        #endregion

        #region public methods
        public override void SetValue(string propertyName, object value)
        {
            // Looks up the property on the runtime type, so properties of derived classes are
            // found too. An unknown name is ignored, and Convert.ChangeType turns, for example,
            // the string "true" into a bool for ShowLabels.
            PropertyInfo propertyInfo = this.GetType().GetProperty(propertyName);
            if (propertyInfo != null)
                propertyInfo.SetValue(this, Convert.ChangeType(value, propertyInfo.PropertyType), null);
        }

        public override void UpdateLanguage()
        {
            foreach (QueryObjectViewModel child in this.QueryObjectViewModels)
                child.UpdateLanguage();
        }

        public override ThematicViewModel MakeCopy(string newName)
        {
            ResultHistoryViewModel result = new ResultHistoryViewModel(this.resultHistoryModel.MakeCopy(newName, false) as ResultHistoryModel);
            // Child view models are created on the copy before Restore runs.
            result.CreateViewModels();
            result.Restore();
            return result;
        }

        public override void TriggerPropertyChangeNotification()
        {
        }

        public override void CopyReportSettings(ThematicViewModel thematicViewModel)
        {
            if (thematicViewModel is ResultHistoryViewModel viewModel)
            {
                // Only the view model is swapped for a copy of the other report's parameters; a
                // source of another type leaves everything unchanged.
                this.parameters = viewModel.Parameters.MakeCopy();
            }
        }

        private void TriggerUpdate()
        {
            this.Update = true;
        }
        #endregion
    }
}
