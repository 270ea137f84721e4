/*
 * Supplies reject-history records to a view, narrowed by the ErrorGroups query object and by the
 * ShowOthers option. The constructor wraps the model's RejectsParameters in a view model. Its
 * ShowCount and TopNOrErrorGroups values, together with the limit from Parameters, shape what
 * GetData returns. GetData writes the limit and ShowCount onto every record in place, resets the
 * Update flag, then filters. PostInitialize chooses which of the ErrorGroups and ErrorCode filters
 * is shown. The attach and detach methods pass a property-changed handler on to the query object
 * view models and the rejects parameters, so edits there reach the same listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Client.WPF.DataViewModels.ResultDb;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class ResultHistoryRejectsViewModel : ResultHistoryViewModel
    {
        /// <summary>
        /// CopyReportSettings can reassign this field, so RejectsParameters may return a different
        /// instance after a copy.
        /// </summary>
        ResultHistoryRejectsParametersViewModel rejectsParameters;
        protected ResultHistoryRejectsModel resultHistoryRejectsModel => (ResultHistoryRejectsModel)ThematicModel;

        public ResultHistoryRejectsViewModel(ResultHistoryRejectsModel resultHistoryRejectsModel) : base(resultHistoryRejectsModel)
        {
            rejectsParameters = new ResultHistoryRejectsParametersViewModel(resultHistoryRejectsModel.RejectsParameters);
        }

        public List<ResultHistoryRejects_Record> Data { get; set; }

        public ResultHistoryRejectsParametersViewModel RejectsParameters => rejectsParameters;
        
        
        private bool propertiesWithMandatoryReloadChanged;
        public bool PropertiesWithMandatoryReloadChanged
        {
            get { return propertiesWithMandatoryReloadChanged; }
            set
            {
                // The notification is raised only when the value actually changes.
                if (value == propertiesWithMandatoryReloadChanged) return;
                propertiesWithMandatoryReloadChanged = value;
                OnPropertyChanged("PropertiesWithMandatoryReloadChanged", false);
            }

        }
        
        public override bool CanUpdate
        {
            get
            {
                // An update needs at least one record; null or empty gives false.
                if (Data != null && Data.Count > 0)
                {
                    return true;
                }
                
                return false;
            }
        }

        public List<ResultHistoryRejects_Record> GetData()
        {
            var ret = Data;
            // The stored records are mutated: each gets the current limit and ShowCount, even if
            // filtering drops it later. Data must be non-null here, since it is enumerated without
            // a check.
            foreach (var r in Data)
            {
                if(Parameters.Limit != r.LimitPPM)
                {
                    r.LimitPPM = Parameters.Limit;
                }

                r.ShowCount = RejectsParameters.ShowCount;
            }
            
            // Only the flag is reset here, because the records were already refreshed above on
            // every call.
            if(Update == true)
            {
                Update = false;
            }
            
            //Filter By: Rejects
            if (ContainsQueryObjectViewModel(QueryObjectTarget.ErrorGroups) == true)
            {
                // If the container is absent or of another type, no group filter applies and ret
                // remains all of Data.
                QueryObjectContainerViewModel queryObjectContainerViewModel = GetQueryObjectViewModelByKey(QueryObjectTarget.ErrorGroups, false) as QueryObjectContainerViewModel;
                if (queryObjectContainerViewModel != null)
                {
                    bool exclude = false;
                    // Only the enum name "Exclude" inverts the filter; any other selection
                    // includes the named groups.
                    if (queryObjectContainerViewModel.SelectedEnum.EnumName == "Exclude")
                    {
                        exclude = true;
                    }
                    
                    // First() throws when the container holds no view models. Only that first view
                    // model drives the filter, and only while it is active with at least one
                    // selection.
                    IdNameTableQueryObjectViewModel idNameTableQueryObjectViewModel = queryObjectContainerViewModel.QueryObjectViewModels.First() as IdNameTableQueryObjectViewModel;
                    if (idNameTableQueryObjectViewModel != null && idNameTableQueryObjectViewModel.IsActive == true)
                    {
                        if (idNameTableQueryObjectViewModel.SelectedItems.Count > 0)
                        {
                            // A "*" selection returns Data straight away, which also skips the
                            // ShowOthers step below, so Other records stay.
                            if (idNameTableQueryObjectViewModel.SelectedItems.Any(i => i.Name == "*") == true)
                            {

                                return Data;

                            }
                            List<string> names = idNameTableQueryObjectViewModel.SelectedItems.Select(i => i.Name).ToList();
                            // Filtering happens only if some Specific record matches a selected
                            // name; otherwise ret keeps all of Data.
                            if (Data.Any(i => names.Contains(i.ValueDescriptor) & i.ValueId == (int)ResultHistoryRejects_Record.eValueDescriptor.Specific))
                            {
                                // & binds tighter than |, so non-Specific records always pass. For
                                // example, with names {A} and Specific records A and B plus one
                                // Other record, exclude keeps B and Other, while include keeps A
                                // and Other.
                                if (exclude)
                                {
                                    ret = Data.Where(i => !names.Contains(i.ValueDescriptor) & i.ValueId == (int)ResultHistoryRejects_Record.eValueDescriptor.Specific | !(i.ValueId == (int)ResultHistoryRejects_Record.eValueDescriptor.Specific)).ToList();
                                }
                                else
                                {
                                    ret = Data.Where(i => names.Contains(i.ValueDescriptor) & i.ValueId == (int)ResultHistoryRejects_Record.eValueDescriptor.Specific | !(i.ValueId == (int)ResultHistoryRejects_Record.eValueDescriptor.Specific)).ToList();
                                }
                            }
                            
                        }
                    }
                }
            }
            
            if (RejectsParameters.ShowOthers == false)
            {
                // Removes Other records from whatever the group filter left and returns a new
                // list.
                return ret.Where(i => i.ValueId != (int)ResultHistoryRejects_Record.eValueDescriptor.Other).ToList();
            }
            
            
            return ret;
        }
        
        public override bool IsValid4WebPal()
        {
            if (Data != null && Data.Count > 0)
            {
                return true;
            }
            
            return false;
        }

        public override void SetValue(string propertyName, object value)
        {
            // Assigns by reflection on the runtime type after Convert.ChangeType; unknown names
            // are skipped and failed conversions throw.
            var propertyInfo = GetType().GetProperty(propertyName);
            if (propertyInfo != null)
            {
                propertyInfo.SetValue(this, Convert.ChangeType(value, propertyInfo.PropertyType), null);
            }
        }

        public override void UpdateLanguage()
        {
            foreach (var queryObjectViewModel in QueryObjectViewModels)
            {
                queryObjectViewModel.UpdateLanguage();
            }
        }

        public override ThematicViewModel MakeCopy(string newName)
        {
            ResultHistoryRejectsViewModel ret = new ResultHistoryRejectsViewModel(resultHistoryRejectsModel.MakeCopy(newName, false) as ResultHistoryRejectsModel);
            ret.CreateViewModels();
            ret.Restore();
            return ret;
        }

        public override void TriggerPropertyChangeNotification()
        {

        }
        
        /// <summary>
        /// Shows the ErrorGroups filter or the ErrorCode filter depending on TopNOrErrorGroups, and starts
        /// both inactive so neither narrows the data until the user turns it on.
        /// </summary>
        public override void PostInitialize()
        {
            // For example, true shows ErrorCode and hides ErrorGroups, and false does the reverse.
            bool topnOrErrorGroups = RejectsParameters.TopNOrErrorGroups;
            
            SetQueryObjectViewModelProperty(QueryObjectTarget.ErrorGroups, "IsVisible", !topnOrErrorGroups);
            SetQueryObjectViewModelProperty(QueryObjectTarget.ErrorGroups, "IsActive", false);
            
            SetQueryObjectViewModelProperty(QueryObjectTarget.ErrorCode, "IsVisible", topnOrErrorGroups);
            SetQueryObjectViewModelProperty(QueryObjectTarget.ErrorCode, "IsActive", false);
        }

        public override void AttachPropertyChangedEventHandler(System.ComponentModel.PropertyChangedEventHandler eventHandler)
        {
            // The handler is added to this object, to every query object view model and to the
            // current RejectsParameters instance.
            PropertyChanged += eventHandler;

            if (QueryObjectViewModels != null)
            {
                foreach (var queryObjectViewModel in QueryObjectViewModels)
                {
                    queryObjectViewModel.AttachPropertyChangedEventHandler(eventHandler);
                }
            }

            if (RejectsParameters != null)
            {
                RejectsParameters.PropertyChanged += eventHandler;
            }
        }

        public override void DetachPropertyChangedEventHandler(System.ComponentModel.PropertyChangedEventHandler eventHandler)
        {
            // Removes the handler from each query object view model and from the current
            // RejectsParameters.
            if (QueryObjectViewModels != null)
            {
                foreach (var queryObjectViewModel in QueryObjectViewModels)
                {
                    queryObjectViewModel.DetachPropertyChangedEventHandler(eventHandler);
                }
            }

            if (RejectsParameters != null)
            {
                RejectsParameters.PropertyChanged -= eventHandler;
            }
        }
        
        public override void CopyReportSettings(ThematicViewModel thematicViewModel)
        {
            base.CopyReportSettings(thematicViewModel);
            // Only a source of the same view type passes its rejects parameters across; any other
            // thematic view contributes only the base settings.
            if (thematicViewModel is ResultHistoryRejectsViewModel)
            {
                ResultHistoryRejectsViewModel resultHistoryRejectsViewModel =
                    thematicViewModel as ResultHistoryRejectsViewModel;
                // The field is replaced with the result of the source's MakeCopy rather than
                // pointing at the source's instance.
                rejectsParameters = resultHistoryRejectsViewModel.RejectsParameters.MakeCopy();
            }
        }
    }
}
