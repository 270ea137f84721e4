using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Input;
using Quavoria.UP.Base;
using Quavoria.UP.Base.ApiVersion;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    /// <summary>
    /// Acts as base class for all thematic view models.
    /// </summary>
    public class ThematicViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Backing field for "AddToFavoritesCommand" property.
        /// </summary>
        private RelayCommand _addToFavoritesCommand = null;

        /// <summary>
        /// Backing field for "RemoveFromFavoritesCommand" property.
        /// </summary>
        private RelayCommand _removeFromFavoritesCommand = null;

        /// <summary>
        /// The underlying thematic model.
        /// </summary>
        public readonly ThematicModel ThematicModel;

        /// <summary>
        /// Backing field for "QueryObjectViewModels".
        /// </summary>
        private ObservableCollection<QueryObjectViewModel> queryObjectViewModels;

        #endregion



        #region Constructors, Destructor, Cloners

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="thematicModel"></param>
        public ThematicViewModel(ThematicModel thematicModel)
        {
            ThematicModel = thematicModel;
        }

        #endregion



        #region Properties

        /// <summary>
        /// Gets the name (multilingual name identifier).
        /// </summary>
        public string Name
        {
            get
            {
                return ThematicModel.Name;
            }
        }

        /// <summary>
        /// Gets or sets the affiliated line.
        /// </summary>
        public FMLine Line
        {
            get
            {
                return ThematicModel.Line;
            }
            set
            {
                if (value == ThematicModel.Line)
                {
                    return;
                }
                ThematicModel.Line = value;
                base.OnPropertyChanged(nameof(Line));
            }
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return ThematicModel.DisplayName;
            }
            set
            {
                if (value != ThematicModel.DisplayName)
                {
                    ThematicModel.DisplayName = value;
                    base.OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        /// <summary>
        /// Gets or sets the data target addressed.
        /// </summary>
        public QuavoriaDbType Target
        {
            get
            {
                return ThematicModel.Target;
            }
            set
            {
                if (value != ThematicModel.Target)
                {
                    ThematicModel.Target = value;
                    base.OnPropertyChanged(nameof(Target));
                }
            }
        }

        /// <summary>
        /// Gets or sets the WebApi return type.
        /// </summary>
        public WebApiReturnType ReturnType
        {
            get
            {
                return ThematicModel.ReturnType;
            }
            set
            {
                if (value != ThematicModel.ReturnType)
                {
                    ThematicModel.ReturnType = value;
                    base.OnPropertyChanged(nameof(ReturnType));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected WebApi command.
        /// </summary>
        public WebApiCommand SelectedCommand
        {
            get
            {
                return ThematicModel.SelectedCommand;
            }
            set
            {
                if (value != ThematicModel.SelectedCommand)
                {
                    ThematicModel.SelectedCommand = value;
                    base.OnPropertyChanged(nameof(SelectedCommand));
                }
            }
        }

        /// <summary>
        /// Gets or sets if this selection has been stored last.
        /// </summary>
        public bool IsStoredLast
        {
            get
            {
                return ThematicModel.IsStoredLast;
            }
            set
            {
                if (value != ThematicModel.IsStoredLast)
                {
                    ThematicModel.IsStoredLast = value;
                    base.OnPropertyChanged(nameof(IsStoredLast));
                }
            }
        }

        /// <summary>
        /// Gets or sets if this selection has been stored as fovorite.
        /// </summary>
        public bool IsFavourite
        {
            get
            {
                return ThematicModel.IsFavourite;
            }
            set
            {
                if (value != ThematicModel.IsFavourite)
                {
                    ThematicModel.IsFavourite = value;
                    base.OnPropertyChanged(nameof(IsFavourite));
                }
            }
        }

        /// <summary>
        /// Gets the underlaying object which indicates wether it is allowed to trigger
        /// the current selection using the WebApi service or not.
        /// </summary>
        public bool ToBeTriggered
        {
            get
            {
                return ThematicModel.ToBeTriggered;
            }
            set
            {
                if (value != ThematicModel.ToBeTriggered)
                {
                    ThematicModel.ToBeTriggered = value;
                    base.OnPropertyChanged(nameof(ToBeTriggered));
                }
            }
        }

        /// <summary>
        /// Gets or sets the indicator whether this is a callback generated instance.
        /// </summary>
        public bool IsCallback
        {
            get
            {
                return ThematicModel.IsCallback;
            }
            set
            {
                if (value != ThematicModel.IsCallback)
                {
                    ThematicModel.IsCallback = value;
                    base.OnPropertyChanged(nameof(IsCallback));
                }
            }
        }

        /// <summary>
        /// Gets the collection of view models encapsulating the QueryObjects associated with the underlaying thematic model.
        /// </summary>
        public ObservableCollection<QueryObjectViewModel> QueryObjectViewModels
        {
            get
            {
                return queryObjectViewModels;
            }
        }

        /// <summary>
        /// Gets or sets the indicator whether to ignore property changes.
        /// </summary>
        public bool IgnorePropertyChanged { get; set; }

        /// <summary>
        /// Gets a command for adding this thematic selection to the favourites.
        /// </summary>
        public ICommand AddToFavoritesCommand
        {
            get
            {
                if (_addToFavoritesCommand == null)
                {
                    _addToFavoritesCommand = new RelayCommand(param =>
                    {
                        this.ChangeFavoriteStatus(true);
                    }
                    );
                }

                return _addToFavoritesCommand;
            }
        }

        /// <summary>
        /// Gets a command for removing this thematic selection from the favourites.
        /// </summary>
        public ICommand RemoveFromFavoritesCommand
        {
            get
            {
                if (_removeFromFavoritesCommand == null)
                {
                    _removeFromFavoritesCommand = new RelayCommand(param =>
                    {
                        this.ChangeFavoriteStatus(false);
                    }
                    );
                }

                return _removeFromFavoritesCommand;
            }
        }

        #endregion



        #region Public Functions, Public Event Invocation

        /// <summary>
        /// Setts the favorite flag and triggers the callback delegates.
        /// </summary>
        /// <param name="add">True to add to favorites, false to remove.</param>
        public void ChangeFavoriteStatus(bool add)
        {
            // Callback instances never change favourite state, so no favourite callbacks are
            // raised for them.
            if (IsCallback)
            { //no favoriting of calback instances.
                return;
            }

            if (add)
            {
                // The callback is raised only on a real change, so adding twice does not notify
                // listeners twice.
                if (!IsFavourite)
                {
                    IsFavourite = true;
                    Quavoria.Project.ApplicationCallback.CallDelegates("AddSelectionToFavourites", ThematicModel);
                }
            }
            else
            {
                if (IsFavourite)
                {
                    IsFavourite = false;
                    Quavoria.Project.ApplicationCallback.CallDelegates("RemoveSelectionFromFavourites", ThematicModel);
                }
            }
        }

        /// <summary>
        /// Regenerates the collection of corresponding view-models belonging to the QueryObjects of the underlaying thematic model.
        /// </summary>
        public void CreateViewModels()
        {
            // A new collection is created on each call, so handlers attached to the old editors do
            // not move over to the new ones.
            this.queryObjectViewModels = new ObservableCollection<QueryObjectViewModel>();

            // overhaul to include queryobjects with wrapinviewmodelcontainers=true into containers
            if (ThematicModel.QueryObjectList.QueryObjects.Any(i => i.WrapInViewModelContainer))
            {
                foreach (IGrouping<string, QueryObject> queryObjectContainer in ThematicModel.QueryObjectList.QueryObjects.Where(i => i.WrapInViewModelContainer).GroupBy(i => i.ViewModelContainerKey))
                {
                    var queryObjectContainerVM = new QueryObjectContainerViewModel(queryObjectContainer.Key);
                    // The container only takes over the Target of its content when it holds
                    // exactly one filter; with more it keeps the target it got from its key.
                    if (queryObjectContainer.Count() == 1)
                    {
                        queryObjectContainerVM.SetValue(nameof(QueryObjectViewModel.Target), queryObjectContainer.First().Target, true);
                    }
                    // A container counts as active when at least one of its filters is active.
                    if (queryObjectContainer.Any(i => i.IsActive))
                    {
                        queryObjectContainerVM.IsActive = true;
                    }
                    foreach (QueryObject queryObject in queryObjectContainer)
                    {
                        queryObjectContainerVM.AddToList(queryObject, ParameterItem_PropertyChanged);
                    }
                    this.QueryObjectViewModels.Add(queryObjectContainerVM);
                }
            }

            // Each unwrapped filter type is tested separately, and a filter of a type not listed
            // here gets no editor at all.
            foreach (QueryObject queryObject in ThematicModel.QueryObjectList.QueryObjects.Where(i => !i.WrapInViewModelContainer))
            {
                if (queryObject is IdNameTableQueryObject)
                {
                    var viewModel = new IdNameTableQueryObjectViewModel(queryObject as IdNameTableQueryObject);
                    // Only id-name and value-list editors forward parameter changes, which is how
                    // a UseShiftOffset toggle reaches ParameterItem_PropertyChanged.
                    foreach (var item in viewModel.Parameters)
                    {
                        item.PropertyChanged += ParameterItem_PropertyChanged;
                    }
                    this.QueryObjectViewModels.Add(viewModel);
                }
                if (queryObject is BooleanQueryObject)
                {
                    this.QueryObjectViewModels.Add(new BooleanQueryObjectViewModel(queryObject as BooleanQueryObject));
                }
                if (queryObject is DateTimeQueryObject)
                {
                    this.QueryObjectViewModels.Add(new DateTimeQueryObjectViewModel(queryObject as DateTimeQueryObject));
                }
                if (queryObject is ValueRangeQueryObject)
                {
                    this.QueryObjectViewModels.Add(new ValueRangeQueryObjectViewModel(queryObject as ValueRangeQueryObject));
                }
                if (queryObject is ValueListQueryObject)
                {
                    var viewModel = new ValueListQueryObjectViewModel(queryObject as ValueListQueryObject);
                    foreach (var item in viewModel.Parameters)
                    {
                        item.PropertyChanged += ParameterItem_PropertyChanged;
                    }
                    this.QueryObjectViewModels.Add(viewModel);
                }
                if (queryObject is TopNQueryObject)
                {
                    this.QueryObjectViewModels.Add(new TopNQueryObjectViewModel(queryObject as TopNQueryObject));
                }
                if (queryObject is GroupByQueryObject)
                {
                    this.QueryObjectViewModels.Add(new GroupByQueryObjectViewModel(queryObject as GroupByQueryObject));
                }
                if (queryObject is OrderByQueryObject)
                {
                    this.QueryObjectViewModels.Add(new OrderByQueryObjectViewModel(queryObject as OrderByQueryObject));
                }
                if (queryObject is StaticSqlQueryObject)
                {
                    this.QueryObjectViewModels.Add(new StaticSqlQueryObjectViewModel(queryObject as StaticSqlQueryObject));
                }
            }

            // The platform container's first editor is watched so that picking a platform with a
            // shift offset can switch UseShiftOffset on.
            if (this.ContainsQueryObjectViewModel(QueryObjectTarget.ShiftNames))
            {
                var platformVM = this.GetQueryObjectViewModelByKey(QueryObjectTarget.ShiftNames) as QueryObjectContainerViewModel;
                if (platformVM != null && platformVM.QueryObjectViewModels.Count > 0)
                {
                    var idNameTableQoVM = platformVM.QueryObjectViewModels[0] as IdNameTableQueryObjectViewModel;
                    if (idNameTableQoVM != null)
                    {
                        idNameTableQoVM.SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Ignores property changes while restoring / creating the viewmodels.
        /// </summary>
        public void SetPropertyChangedToIgnore()
        {
            this.IgnorePropertyChanged = true;
        }

        /// <summary>
        /// Runs through the QueryObjects and restores the query object viewmodels.
        /// </summary>
        public void Restore()
        {
            //lets the QueryObjectViewModels get restored using their stored values.
            foreach (var item in QueryObjectViewModels)
            {
                item.RestoreSettings();
            }
        }

        /// <summary>
        /// Determines whether the thematic viewmodel contains active query object viewmodels that are not time-based.
        /// </summary>
        /// <returns></returns>
        public bool ContainsActiveNonTimeBasedQueryObjectViewModels()
        {
            // key list for all QueryObjectTargets that are time-based
            List<QueryObjectTarget> excludedTargets = new List<QueryObjectTarget>
            {
                QueryObjectTarget.Time
            };

            // The time editor (from and until) is left out, so a selection that has only time
            // filters counts as having no other active filters.
            if (this.QueryObjectViewModels.Any(i => !excludedTargets.Contains(i.Target) && i.IsActive))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines wether the thematic viewmodel contains a certain query object viewmodel using its db-target.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool ContainsQueryObjectViewModel(QueryObjectTarget target)
        {
            bool result = false;

            if (this.QueryObjectViewModels.Any(i => i.Target == target))
            {
                result = true;
            }
            else if (this.QueryObjectViewModels.Any(i => i is QueryObjectContainerViewModel))
            {
                foreach (QueryObjectViewModel containerViewModel in this.QueryObjectViewModels.Where(i => i is QueryObjectContainerViewModel))
                {
                    foreach (QueryObjectViewModel queryObjectViewModel in (containerViewModel as QueryObjectContainerViewModel).QueryObjectViewModels)
                    {
                        if (queryObjectViewModel.Target == target)
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines wether the thematic viewmodel contains a certain query object viewmodel using its db-target.
        /// </summary>
        /// <param name="target">The db-target.</param>
        /// <param name="returnContainerViewModel">Indicator to wether return a containing QueryObject or not.</param>
        /// <returns></returns>
        public QueryObjectViewModel GetQueryObjectViewModelByKey(QueryObjectTarget target, bool returnContainerViewModel = false)
        {
            // When no editor matches, a new empty view model is returned instead of null, so
            // callers should check with ContainsQueryObjectViewModel first.
            QueryObjectViewModel result = new QueryObjectViewModel();

            if (this.QueryObjectViewModels.Any(i => i.Target == target))
            {
                // Top-level editors are searched first; only if none matches are the containers
                // searched, and there the last match wins.
                result = this.QueryObjectViewModels.Where(i => i.Target == target).First();
            }
            else if (this.QueryObjectViewModels.Any(i => i is QueryObjectContainerViewModel))
            {
                foreach (QueryObjectViewModel containerViewModel in this.QueryObjectViewModels.Where(i => i is QueryObjectContainerViewModel))
                {
                    foreach (QueryObjectViewModel queryObjectViewModel in (containerViewModel as QueryObjectContainerViewModel).QueryObjectViewModels)
                    {
                        if (queryObjectViewModel.Target == target)
                        {
                            result = queryObjectViewModel;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines wether the thematic viewmodel model contains a certain query object using a db target.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool ContainsQueryObject(QueryObjectTarget target)
        {
            bool result = false;

            if (ThematicModel.QueryObjectList.QueryObjects.Any(i => i.Target == target))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Gets a query object from the thematic model if it is contained there.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public QueryObject GetQueryObjectByKey(QueryObjectTarget target)
        {
            // When no filter matches, a new empty QueryObject is returned rather than null.
            QueryObject result = new QueryObject();

            if (ThematicModel.QueryObjectList.QueryObjects.Any(i => i.Target == target))
            {
                result = ThematicModel.QueryObjectList.QueryObjects.Where(i => i.Target == target).First();
            }

            return result;
        }

        /// <summary>
        /// Determines whether the thematic model contains a certain query object using a key in the form of "{MainKey}-{SubKey}".
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsQueryObject(string key)
        {
            bool result = false;

            // The key must hold a '-', or indexing the second part throws; any text after a second
            // '-' is dropped.
            if (ThematicModel.QueryObjectList.QueryObjects.Any(i => i.MainKey == key.Split('-')[0] & i.SubKey == key.Split('-')[1]))
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gets a query object from the thematic model if it is contained there.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public QueryObject GetQueryObjectByKey(string key)
        {
            QueryObject result = new QueryObject();

            if (ThematicModel.QueryObjectList.QueryObjects.Any(i => i.MainKey == key.Split('-')[0] & i.SubKey == key.Split('-')[1]))
            {
                result = ThematicModel.QueryObjectList.QueryObjects.Where(i => i.MainKey == key.Split('-')[0] & i.SubKey == key.Split('-')[1]).First();
            }

            return result;
        }

        /// <summary>
        /// Sets the property value of a contained QueryObjectViewModel.
        /// </summary>
        /// <param name="queryObjectTarget">The queryObject target identifier.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="value">The value.</param>
        public void SetQueryObjectViewModelProperty(QueryObjectTarget queryObjectTarget, string propertyName, object value)
        {
            if (this.QueryObjectViewModels.Any(i => i.Target == queryObjectTarget))
            {
                // Only top-level editors are set here; a target that lives inside a container is
                // silently left alone.
                this.QueryObjectViewModels.Where(i => i.Target == queryObjectTarget).First().SetValue(propertyName, value);
            }
        }

        /// <summary>
        /// Creates a thematic view model for a new thematic model. Type is determined by the thematic model type.
        /// </summary>
        /// <param name="thematicModelType"></param>
        /// <param name="thematicModelProperties"></param>
        /// <param name="line"></param>
        /// <param name="isCallback"></param>
        public ThematicViewModel Create(ThematicModelType thematicModelType, List<KeyValueObject> thematicModelProperties, FMLine line, bool isCallback = false)
        {
            // The new model is built from this view model's own model, so the current topic is
            // handed over as the source for the new one.
            ThematicModel thematicModel = ThematicModel.Create(thematicModelType, thematicModelProperties, this.ThematicModel, line, isCallback);
            ThematicViewModel thematicVM = new ThematicViewModel(thematicModel);
            // Types not listed keep the plain ThematicViewModel made above; the three
            // reject-message types all share one view model.
            switch (thematicModelType)
            {
                case ThematicModelType.ResultHistoryCount:
                    thematicVM = new ResultHistoryCountViewModel(thematicModel as ResultHistoryCountModel);
                    break;

                case ThematicModelType.ResultHistoryRejects:
                    thematicVM = new ResultHistoryRejectsViewModel(thematicModel as ResultHistoryRejectsModel);
                    break;

                case ThematicModelType.SingleValueStatisticsTimeSeries:
                    thematicVM = new SingleValueStatisticsTimeSeriesViewModel(thematicModel as SingleValueStatisticsTimeSeriesModel);
                    break;

                case ThematicModelType.SingleValueStatisticsBoxplot:
                    thematicVM = new SingleValueStatisticsBoxplotViewModel(thematicModel as SingleValueStatisticsBoxplotModel);
                    break;

                case ThematicModelType.SingleValueStatisticsTable:
                    thematicVM = new SingleValueStatisticsTableViewModel(thematicModel as SingleValueStatisticsTableModel);
                    break;

                case ThematicModelType.SingleValuesOfSerial:
                    thematicVM = new SingleValuesOfSerialViewModel(thematicModel as SingleValuesOfSerialModel);
                    break;

                case ThematicModelType.RejectsByShift:
                    thematicVM = new RejectsByShiftViewModel(thematicModel as RejectsByShiftModel);
                    break;

                case ThematicModelType.AllSingleValues:
                    thematicVM = new AllSingleValuesViewModel(thematicModel as AllSingleValuesModel);
                    break;

                case ThematicModelType.RejectMessages:
                    thematicVM = new RejectMessagesViewModel(thematicModel as RejectMessagesModel);
                    break;

                case ThematicModelType.SerialNumber:
                    thematicVM = new RejectMessagesViewModel(thematicModel as RejectMessagesModel);
                    break;

                case ThematicModelType.AllTests:
                    thematicVM = new RejectMessagesViewModel(thematicModel as RejectMessagesModel);
                    break;

                case ThematicModelType.TopNRejects:
                    thematicVM = new TopNRejectsViewModel(thematicModel as TopNRejectsModel);
                    break;

                case ThematicModelType.TestResultCount:
                    thematicVM = new TestResultCountViewModel(thematicModel as TestResultCountModel);
                    break;

                case ThematicModelType.RepetitiveAnalysis:
                    thematicVM = new RepetitiveAnalysisViewModel(thematicModel as RepetitiveAnalysisModel);
                    break;

                case ThematicModelType.LinesActivity:
                    thematicVM = new LinesActivityViewModel(thematicModel as LinesActivityModel);
                    break;

                case ThematicModelType.ClavisIndex:
                    thematicVM = new ClavisIndexViewModel(thematicModel as ClavisIndexModel);
                    break;

                case ThematicModelType.ResamplingParameters:
                    thematicVM = new ResamplingParametersViewModel(thematicModel as ResamplingParametersModel);
                    break;

                case ThematicModelType.DatabaseMonitoring:
                    thematicVM = new DatabaseMonitoringViewModel(thematicModel as DatabaseMonitoringModel);
                    break;
            }

            // Editors must exist before Restore can load the stored values into them.
            thematicVM.CreateViewModels();
            thematicVM.Restore();

            return thematicVM;
        }

        /// <summary>
        /// Takes a dataset and if it is an id name table dataset updates the corresping ViewModels.
        /// </summary>
        /// <param name="dataSet"></param>
        public void UpdateIdNameTables(DataSet dataSet)
        {
            // update queryObject IdNameTable
            ThematicModel.QueryObjectList.UpdateIdNameTableDataSet(dataSet);
            // update int viewModel
            foreach (var item in QueryObjectViewModels.Where(i => i is IdNameTableQueryObjectViewModel))
            {
                var idViewModel = item as IdNameTableQueryObjectViewModel;
                // if updated
                if (idViewModel.IdNameTable.Items.Any(i => i.IsUpdated))
                {
                    idViewModel.UpdateItemsList();
                }
            }

            // go through inner queryobjectviewmodels
            foreach (var item in QueryObjectViewModels.Where(i => i is QueryObjectContainerViewModel))
            {
                foreach (var innerBoxItem in (item as QueryObjectContainerViewModel).QueryObjectViewModels.Where(i => i is IdNameTableQueryObjectViewModel))
                {
                    var idInnerViewModel = innerBoxItem as IdNameTableQueryObjectViewModel;
                    // if updated
                    if (idInnerViewModel.IdNameTable.Items.Any(i => i.IsUpdated))
                    {
                        idInnerViewModel.UpdateItemsList();
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the serialization flag at queryobject base model.
        /// </summary>
        /// <param name="value"></param>
        public void SetQueryObjectCollectionSerialize(bool value)
        {
            ThematicModel.QueryObjectList.Serialize = value;
        }

        /// <summary>
        /// Exports all current report data to a given file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual void ExportData(String filePath)
        {
        }

        /// <summary>
        /// Returns true if the current thematicModel can be processed while the WebPal mode is active (i.e. automatically updated and not too many datapoints => performance,
        /// which in turn also determines the condition that the thematic model cannot be used with queryObjects having the IsBatch="true" attribute set).
        /// </summary>
        /// <returns></returns>
        public virtual bool IsValid4WebPal()
        {
            return false;
        }

        /// <summary>
        /// Checks the current selection for errors.
        /// </summary>
        /// <returns></returns>
        public virtual KeyValueObject CheckSelection()
        {
            if (this.ContainsQueryObjectViewModel(QueryObjectTarget.TestRepetition))
            {
                var staticSqlVM = this.GetQueryObjectViewModelByKey(QueryObjectTarget.TestRepetition) as StaticSqlQueryObjectViewModel;

                if ((staticSqlVM is StaticSqlQueryObjectViewModel) && staticSqlVM.SelectedEnum != null)
                {
                    if (staticSqlVM.SelectedEnum.EnumName == TestRepetition.AllTests.ToString())
                    {
                        System.Version requiredVersion;
                        Quavoria.UP.Base.ApiVersion.Versions.TryGetWebServiceVersion(WebServiceType.WebApi, out requiredVersion);
                        // Only the major and minor parts of the looked-up version are compared,
                        // and a failed lookup leaves the version null so this check is skipped.
                        if (requiredVersion != null && requiredVersion.Major <= 2 & requiredVersion.Minor < 2)
                        {
                            return new KeyValueObject(staticSqlVM.Label + " (" + staticSqlVM.SelectedEnum.Name + "): " +
                                LangResource.CommandDelegation_CommandIncompatibleWithWebApi + " " + Versions.This.ToString(), Quavoria.Project.UiMessage.eType.Error);
                        }
                    }
                }
            }

            // The time checks run only when both the Time and the LastNMeasurements
            // filters exist; a topic with just one of them gets no time-range warning.
            if (this.ContainsQueryObjectViewModel(QueryObjectTarget.Time) & this.ContainsQueryObjectViewModel(QueryObjectTarget.LastNMeasurements))
            {
                var fromDatetime = this.GetQueryObjectViewModelByKey(QueryObjectTarget.Time);
                var timeSelection = this.GetQueryObjectViewModelByKey(QueryObjectTarget.LastNMeasurements);
                // With neither time filter active the query would have no time bound, so this is
                // reported before any range size is checked.
                if (!fromDatetime.IsActive & !timeSelection.IsActive)
                {
                    return new KeyValueObject(Client.WPF.LangResources.LangResources.General_NoTimeSelection, Project.UiMessage.eType.Warning);
                }
                else if (timeSelection.IsActive)
                {
                    // Example: a last-N value of 10001 is rejected as too wide, while 10000 is
                    // still accepted.
                    if (timeSelection is TopNQueryObjectViewModel && (timeSelection as TopNQueryObjectViewModel).N > 10000)
                    {
                        return new KeyValueObject(Client.WPF.LangResources.LangResources.General_ExcessiveLastNSelection, Project.UiMessage.eType.Error);
                    }
                }
                else if (fromDatetime.IsActive)
                {
                    if (fromDatetime is DateTimeQueryObjectViewModel)
                    {
                        // The span is Until minus From in whole and fractional days, so 60 days
                        // exactly passes and 60.5 days is rejected.
                        if (((fromDatetime as DateTimeQueryObjectViewModel).Until.Subtract((fromDatetime as DateTimeQueryObjectViewModel).From)).TotalDays > 60)
                        {
                            return new KeyValueObject(Client.WPF.LangResources.LangResources.General_ExcessiveTimeSelection, Project.UiMessage.eType.Error);
                        }
                    }
                }
                // This check runs after the range checks, so a range error is returned first even
                // when a direct test is also selected with a last-N time filter.
                if (this.ContainsQueryObjectViewModel(QueryObjectTarget.TestRepetition))
                {
                    var staticSqlVM = this.GetQueryObjectViewModelByKey(QueryObjectTarget.TestRepetition);
                    if (staticSqlVM.IsActive && (staticSqlVM.StaticSqlStringEnum != null))
                    {
                        // The stored enum value is cast straight to TestRepetition, so this
                        // filter's enum must hold values of that type.
                        var repetition = (TestRepetition)staticSqlVM.StaticSqlStringEnum;
                        if (timeSelection.IsActive & (repetition == TestRepetition.DirectTest))
                        {
                            return new KeyValueObject(Client.WPF.LangResources.LangResources.General_DirectTestInvalid, Project.UiMessage.eType.Warning);
                        }
                    }
                }
            }

            // Prints a warning if wildcard selections exceed some selections
            // where "Exceed" can mean: selection > * or selection > A,*
            foreach (var item in this.QueryObjectViewModels.Where(i => i is IdNameTableQueryObjectViewModel & i.IsActive & i.SqlWhereConstruction != SqlWhere.Omit))
            {
                var idVM = item as IdNameTableQueryObjectViewModel;
                // A "*" together with any other entry is reported, because the wildcard already
                // covers everything; "*" on its own passes.
                if (idVM.SelectedItems.Count > 1 & idVM.SelectedItems.Any(i => i.Name == "*"))
                {
                    return new KeyValueObject(Client.WPF.LangResources.LangResources.General_InvalidWildcardSelection, Quavoria.Project.UiMessage.eType.Warning);
                }
            }

            // An empty message with no type means the selection passed every check; callers tell
            // success from failure by this pair, not by null.
            return new KeyValueObject("", null);
        }

        public virtual void SetDefaultValues4Properties(bool triggerChangeNotification = false)
        {
        }

        /// <summary>
        /// Sets a specified property to a given value.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public virtual void SetValue(string propertyName, object value)
        {
        }

        /// <summary>
        /// Takes a dataset representing the content of a report diagram and passes the parts which are
        /// relevant for the underlaying thematic model to the querybahse model object.
        /// </summary>
        /// <param name="dataSet"></param>
        public virtual void Initialize(DataSet dataSet)
        {
            // The dataset is loaded into the model first, then the editors are rebuilt and
            // restored from it.
            ThematicModel.QueryObjectList.LoadFromDataSet(dataSet);
            this.CreateViewModels();
            this.Restore();
        }

        /// <summary>
        /// Makes the necessary change to the current filter to post-initialize associated listener / callback components.
        /// </summary>
        public virtual void PostInitialize()
        {
        }

        /// <summary>
        /// Updates the ThematicModel display name
        /// based on the currently active Client GUI language.
        /// </summary>
        public virtual void UpdateLanguage()
        {
        }

        /// <summary>
        /// Creates a thematic model copy with the supplied display name.
        /// </summary>
        /// <param name="newDisplayName">The new display name.</param>
        public virtual ThematicViewModel MakeCopy(string newDisplayName)
        {
            ThematicModel thematicModel = ThematicModel.MakeCopy(newDisplayName, false);
            // The copy is always a plain ThematicViewModel, whatever the type of this instance.
            ThematicViewModel thematicVM = new ThematicViewModel(thematicModel);
            thematicVM.CreateViewModels();
            thematicVM.Restore();
            return thematicVM;
        }

        /// <summary>
        /// Attaches property changed event handler to the specified handler
        /// </summary>
        /// <param name="eventHandler"></param>
        public virtual void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged += eventHandler;
            // Editors are null until CreateViewModels has run, so only this view model's own
            // handler is attached before then.
            if (this.QueryObjectViewModels != null)
            {
                foreach (var queryObject in this.QueryObjectViewModels)
                {
                    queryObject.AttachPropertyChangedEventHandler(eventHandler);
                }
            }
        }

        /// <summary>
        /// Detaches property changed event handler from the specified handler
        /// </summary>
        /// <param name="eventHandler"></param>
        public virtual void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged -= eventHandler;
            if (this.QueryObjectViewModels != null)
            {
                foreach (var queryObject in this.QueryObjectViewModels)
                {
                    queryObject.DetachPropertyChangedEventHandler(eventHandler);
                }
            }
        }

        /// <summary>
        /// Trigger property change notification
        /// </summary>
        public virtual void TriggerPropertyChangeNotification()
        {
        }

        /// <summary>
        /// Copies all report settings from given ThematicViewModel to current ThematicViewModel.
        /// </summary>
        /// <param name="thematicViewModel"></param>
        public virtual void CopyReportSettings(ThematicViewModel thematicViewModel)
        {
        }
        #endregion



        #region Private Functions, Event Handling

        /// <summary>
        /// Handles the KeyValueObjectViewModel.PropertyChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParameterItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the UseShiftOffset parameter matters here; all other parameter changes are
            // ignored.
            if (sender is KeyValueObjectViewModel && (sender as KeyValueObjectViewModel).Key == "UseShiftOffset")
            {
                int calenderShiftOffset = 0;
                bool isActive = false;

                var platformVM = GetQueryObjectViewModelByKey(QueryObjectTarget.ShiftNames) as QueryObjectContainerViewModel;
                if (platformVM != null)
                {
                    if (platformVM.QueryObjectViewModels.Count > 0)
                    {
                        var platform = platformVM.QueryObjectViewModels.First() as IdNameTableQueryObjectViewModel;
                        isActive = platform.IsActive;
                        // The offset is taken from the first platform item with a non-zero
                        // AddInfo; AddInfo must convert to an int or this throws.
                        if (platform.Items.Any(i => i.AddInfo != null && Convert.ToInt32(i.AddInfo) != 0))
                        {
                            calenderShiftOffset = Convert.ToInt32(platform.Items.Where(i => i.AddInfo != null && Convert.ToInt32(i.AddInfo) != 0).First().AddInfo);
                        }
                    }
                }

                // The time range is changed only if the platform filter is active, an offset was
                // found and a specific-range time editor exists.
                if (isActive && calenderShiftOffset != 0 && ContainsQueryObjectViewModel(QueryObjectTarget.Time))
                {
                    var timeSelection = GetQueryObjectViewModelByKey(QueryObjectTarget.Time) as DateTimeQueryObjectViewModel;
                    timeSelection.ShiftOffset = calenderShiftOffset;
                    // The parameter value must be a bool, since it is cast directly.
                    if ((bool)(sender as KeyValueObjectViewModel).ObjectValue)
                    {
                        if (!timeSelection.UseShiftOffset)
                        {
                            timeSelection.UseShiftOffset = true;
                        }
                    }
                    else
                    {
                        if (timeSelection.UseShiftOffset)
                        {
                            timeSelection.UseShiftOffset = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the ObservableCollection.CollectionChanged event of the platforms IdNameTableQueryObjectViewModels.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the first newly added item is checked; removals and resets carry no new items
            // and are ignored.
            if (e.NewItems != null)
            {
                var platform = e.NewItems[0] as IdNameTableItemViewModel;
                if (platform is IdNameTableItemViewModel)
                {
                    // Choosing a single platform with a non-zero offset turns UseShiftOffset on,
                    // which in turn reaches ParameterItem_PropertyChanged; "*" never does.
                    if (platform.Name != "*" && platform.AddInfo != null && Convert.ToInt32(platform.AddInfo) != 0)
                    {
                        var platformVM = GetQueryObjectViewModelByKey(QueryObjectTarget.ShiftNames) as QueryObjectContainerViewModel;
                        if (platformVM != null)
                        {
                            if (platformVM.QueryObjectViewModels.Count > 0)
                            {
                                var platformQOvm = platformVM.QueryObjectViewModels.First() as IdNameTableQueryObjectViewModel;
                                if (platformQOvm.Parameters.Any(i => i.Key == "UseShiftOffset"))
                                {
                                    // The flag is only ever switched on here, never off, so a
                                    // later selection without an offset keeps it on.
                                    if (platformQOvm.Parameters.Where(i => i.Key == "UseShiftOffset").First().ObjectValue.Equals(false))
                                    {
                                        platformQOvm.Parameters.Where(i => i.Key == "UseShiftOffset").First().ObjectValue = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
