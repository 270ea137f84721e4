/*
 * Holds the reject-message report. RejectsOnly and Serial pass through to a RejectMessagesModel,
 * while the loaded rows live in Data and AdditionalInfo on the view model itself. UpdateCommand,
 * enabled once Data has rows, sets the Update flag. GetData then uses that flag once: when an
 * OrderBy query object yields an order string, it returns Data sorted by it. ExportData writes
 * Data as semicolon-separated text, and CopyReportSettings carries order-by choices over from
 * another instance.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Windows.Input;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class RejectMessagesViewModel : ThematicViewModel
    {
        /// <summary>
        /// Created on the first read of UpdateCommand and reused afterwards.
        /// </summary>
        private RelayCommand _updateCommand;
        /// <summary>
        /// Set by the command through TriggerUpdate and cleared by GetData.
        /// </summary>
        private bool update = false;

        protected new RejectMessagesModel rejectMessagesModel
        {
            get { return (RejectMessagesModel)ThematicModel; }
        }
        
        public RejectMessagesViewModel(RejectMessagesModel rejectMessagesModel) : base(rejectMessagesModel)
        {
        }

        public bool RejectsOnly
        {
            get { return rejectMessagesModel.RejectsOnly; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                rejectMessagesModel.RejectsOnly = value;
                OnPropertyChanged();
            }
        }

        public string Serial
        {
            get { return rejectMessagesModel.Serial; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                rejectMessagesModel.Serial = value;
                OnPropertyChanged();
            }
        }

        public List<RejectMessageOds_Record> Data { get; set; }

        public List<AdditionalInfoOds_Record> AdditionalInfo { get; set; }

        /// <summary>
        /// Rebuilt from the model's query-object list on every read; nothing is cached.
        /// </summary>
        public List<FilterDocOds_Record> FilterDocRecords
        {
            get
            {
                return WebPalFunctions.GetFilterDocRecords(ThematicModel.QueryObjectList);
            }
        }

        public SortedList<string, string> ReportEnvironment
        {
            get
            {
                // Also recomputed on each read, from the inherited Line and the query-object list.
                return WebPalFunctions.GetReportParameters(Line, ThematicModel.QueryObjectList);
            }
        }

        /// <summary>
        /// Serves as the command's can-execute predicate, so it is false while Data is null or
        /// empty.
        /// </summary>
        public virtual bool CanUpdate
        {
            get
            {
                if (Data != null && Data.Count > 0) return true;
                return false;
            }
        }

        public bool Update
        {
            get => update;
            set
            {
                // The equality guard means a repeated value raises no notification. For example,
                // triggering twice before GetData notifies only once.
                if (value == update) return;
                update = value;
                OnPropertyChanged();
            }
        }

        public ICommand UpdateCommand
        {
            get
            {
                if (_updateCommand == null)
                {
                    _updateCommand = new RelayCommand(param => this.TriggerUpdate(), param => this.CanUpdate);
                }

                return _updateCommand;
            }
        }

        /// <summary>
        /// Expects Data to be set. The header lists the public property names of
        /// RejectMessageOds_Record, and each row gives the values in that same order. Values become
        /// text through string concatenation, so ToString formats them; null becomes an empty
        /// field.
        /// </summary>
        public override void ExportData(string filePath)
        {
            var properties = typeof(RejectMessageOds_Record).GetProperties();
            var stringBuilder = new StringBuilder();

            foreach (var propertyInfo in properties)
            {
                stringBuilder.Append(propertyInfo.Name + ";");
            }

            // Replace is limited to the last character, so only the trailing separator turns into
            // a line break. Properties A and B give "A;B;", which becomes "A;B" plus a newline.
            stringBuilder.Replace(";", Environment.NewLine, stringBuilder.Length - 1, 1);

            var counter = 0;
            foreach (var record in Data)
            {
                foreach (var propertyInfo in properties)
                {
                    var value = propertyInfo.GetValue(record, null);
                    if (value != null) stringBuilder.Append(value + ";");
                    else stringBuilder.Append(";");
                }

                stringBuilder.Replace(";", Environment.NewLine, stringBuilder.Length - 1, 1);
                ++counter;
            }

            // WriteAllText creates the file or overwrites an existing one.
            System.IO.File.WriteAllText(filePath, stringBuilder.ToString());
        }

        /// <summary>
        /// When Update is false, Data comes back as stored. When it is true, the flag is reset
        /// first, which raises a notification. Rows are sorted only if an OrderBy query object
        /// exists and yields a non-empty string; the sort returns a new list, and Data keeps its
        /// order.
        /// </summary>
        public List<RejectMessageOds_Record> GetData()
        {
            if (Update)
            {
                Update = false;
                if (GetQueryObjectByKey(QueryObjectTarget.OrderBy) is OrderByQueryObject orderByQueryObject)
                {
                    string orderByString = orderByQueryObject.GetOrderByString();
                    if (string.IsNullOrEmpty(orderByString)) return Data;
                    // Dynamic LINQ parses the order string at run time, so it must refer to
                    // members of RejectMessageOds_Record; a string it cannot parse throws.
                    return Data.AsQueryable().OrderBy<RejectMessageOds_Record>(orderByString).ToList();
                }
                return Data;
            }
            else return Data;
        }

        public override bool IsValid4WebPal()
        {
            // && binds tighter than ||, so either list being non-empty is enough.
            if (Data != null && Data.Count > 0 || AdditionalInfo != null && AdditionalInfo.Count > 0) return true;
            return false;
        }

        public override void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);
            if (property != null) property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
        }

        public override void UpdateLanguage()
        {
            foreach (QueryObjectViewModel queryObjectViewModel in QueryObjectViewModels) queryObjectViewModel.UpdateLanguage();
        }

        public override ThematicViewModel MakeCopy(string newName)
        {
            var newReportFilter = new RejectMessagesViewModel(rejectMessagesModel.MakeCopy(newName) as RejectMessagesModel);
            newReportFilter.CreateViewModels();
            newReportFilter.Restore();

            return newReportFilter;
        }

        public override void TriggerPropertyChangeNotification()
        {
        }

        /// <summary>
        /// Acts only when the source is also a RejectMessagesViewModel and both sides have an
        /// OrderBy view model; otherwise nothing changes.
        /// </summary>
        public override void CopyReportSettings(ThematicViewModel thematicViewModel)
        {
            if (thematicViewModel is RejectMessagesViewModel rejectMessagesViewModel)
            {
                if (GetQueryObjectViewModelByKey(QueryObjectTarget.OrderBy) is OrderByQueryObjectViewModel targetOrderByQueryObjectViewModel &&
                    rejectMessagesViewModel.GetQueryObjectViewModelByKey(QueryObjectTarget.OrderBy) is OrderByQueryObjectViewModel orderByQueryObjectViewModel)
                {
                    targetOrderByQueryObjectViewModel.IsActive = orderByQueryObjectViewModel.IsActive;
                    // Target items are cleared first, so the result mirrors the source rather than
                    // merging with it.
                    if (targetOrderByQueryObjectViewModel.OrderByItems.Count > 0) targetOrderByQueryObjectViewModel.OrderByItems.Clear();
                    foreach (var item in orderByQueryObjectViewModel.OrderByItems)
                    {
                        // The check runs against items already added, so repeated source entries
                        // with equal Key, Name and Direction are copied once. New SortObject
                        // instances are created instead of sharing the source's.
                        if (!targetOrderByQueryObjectViewModel.OrderByItems.Any(i => i.Key == item.Key & i.Name == item.Name & i.Direction == item.Direction))
                        {
                            targetOrderByQueryObjectViewModel.OrderByItems.Add(new SortObject(item.Name, item.Key, item.Direction));
                        }
                    }
                }
            }
        }

        private void TriggerUpdate()
        {
            Update = true;
        }
    }
}
