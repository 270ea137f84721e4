/*
 * Groups several query-object view models under one filter entry, with an optional enum selector
 * that decides how those children filter. AddToList wraps each QueryObject in the view model that
 * matches its runtime type, keeps at most one child per Target, and on the first successful add
 * fills EnumValues from the enum named by ViewModelContainerKey. Setting SelectedEnum runs
 * SetValues, which pushes the chosen enum value into the matching child as StaticSqlStringEnum,
 * together with a static-SQL flag, visibility, a WHERE mode or GROUP BY columns. FilterValue
 * builds summary text from the selected enum and that child's current selection. RestoreSettings
 * reverses the flow by reading a child's stored StaticSqlStringEnum back into SelectedEnum, and
 * IsActive and UpdateLanguage pass down to every child.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.ViewModel;
using Quavoria.UP.Mvvm.WPF;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    /// <summary>
    /// Shows its children as one QueryObjectViewModel and takes Label and Info from the first child
    /// that was added.
    /// </summary>
    public class QueryObjectContainerViewModel : QueryObjectViewModel
    {
        /// <summary>
        /// Created in both constructors and never replaced, so bindings to QueryObjectViewModels
        /// stay valid. Only AddToList fills it, with one child per Target.
        /// </summary>
        private readonly ObservableCollection<QueryObjectViewModel> queryObjectViewModels;

        /// <summary>
        /// Null until AddToList assigns it from GetEnumValues. It is empty when the key names no
        /// type in the models assembly.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;

        /// <summary>
        /// FilterValue and RestoreSettings read the field directly to test whether a choice has
        /// been made yet.
        /// </summary>
        private LocalizedEnumWrapperViewModel selectedEnum;

        public ObservableCollection<QueryObjectViewModel> QueryObjectViewModels => queryObjectViewModels;

        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValues
        {
            get => enumValues;
            // Raises the notification on every assignment, even for the same reference. Replacing
            // the list does not clear SelectedEnum.
            set
            {
                enumValues = value;

                this.OnPropertyChanged(nameof(EnumValues));
            }
        }

        public LocalizedEnumWrapperViewModel SelectedEnum
        {
            get => selectedEnum;
            // SetValues runs before the notification, so SelectedEnum listeners already see the
            // updated children. A null value skips SetValues, because SetValues checks the field,
            // but the notification is still raised.
            set
            {
                selectedEnum = value;

                SetValues();

                OnPropertyChanged(nameof(SelectedEnum));
            }
        }

        /// <summary>
        /// Leaves ViewModelContainerKey null. AddToList later sets it from the query object.
        /// </summary>
        public QueryObjectContainerViewModel()
        {
            this.queryObjectViewModels = new ObservableCollection<QueryObjectViewModel>();
        }

        /// <summary>
        /// AddToList overwrites this key with qo.ViewModelContainerKey, so the value given here
        /// lasts only until the first successful add.
        /// </summary>
        public QueryObjectContainerViewModel(string viewModelContainerKey)
        {
            ViewModelContainerKey = viewModelContainerKey;

            this.queryObjectViewModels = new ObservableCollection<QueryObjectViewModel>();
        }

        /// <summary>
        /// Serves three purposes: the simple enum type name for reflection, the suffix of the
        /// "Enum_" localization prefix, and the selector of the switch in RestoreSettings.
        /// </summary>
        public string ViewModelContainerKey { get; set; }

        /// <summary>
        /// Returns an empty string while no enum is selected. Otherwise GetSelectedEnumName
        /// decides, and it can also return an empty string.
        /// </summary>
        public override string FilterValue
        {
            get
            {
                if (selectedEnum != null)
                {
                    return this.GetSelectedEnumName();
                }

                return "";
            }
        }

        public override bool IsActive
        {
            get
            {
                return this._queryObject.IsActive;
            }
            // The early return stops repeated notifications and the cascade to children when
            // nothing changes. Menu expansion follows the new state, and each child, including
            // hidden ones, takes the same IsActive value.
            set
            {
                if (value == this._queryObject.IsActive)
                {
                    return;
                }

                this._queryObject.IsActive = value;

                if (value)
                {
                    IsMenuExpanded = true;
                }
                else
                {
                    IsMenuExpanded = false;
                }

                foreach (var item in QueryObjectViewModels)
                {
                    item.IsActive = value;
                }

                this.OnPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// First() throws while the collection is empty, so Label and Info can be read only after
        /// at least one AddToList.
        /// </summary>
        public override string Label => QueryObjectViewModels.First().Label;

        public override string Info => QueryObjectViewModels.First().Info;

        /// <summary>
        /// Restores only visible children. The enum is then chosen only when EnumValues exists and
        /// nothing is selected yet, so an existing choice is kept.
        /// </summary>
        public override void RestoreSettings()
        {
            foreach (var vm in queryObjectViewModels.Where(i => i.IsVisible))
            {
                vm.RestoreSettings();
            }

            //Enum
            if (EnumValues != null && selectedEnum == null)
            {
                // The first child that carries a StaticSqlStringEnum supplies the choice.
                // Convert.ToInt32 gives the enum's underlying integer, which the switch casts back
                // to the enum named by the key to get its member name. For example, a stored
                // BaseTypeOrType.Type becomes its integer, is cast back, and yields the name
                // "Type".
                if (queryObjectViewModels.Any(i => i.StaticSqlStringEnum != null))
                {
                    var enumValue = Convert.ToInt32(queryObjectViewModels.Where(j => j.StaticSqlStringEnum != null)
                                                                         .First()
                                                                         .StaticSqlStringEnum);

                    var enumName = "";

                    // A key with no case here leaves enumName empty, so normally no entry matches
                    // and SelectedEnum stays unchanged.
                    switch (this.ViewModelContainerKey)
                    {
                        case nameof(TestRepetition):
                            enumName = ((TestRepetition)enumValue).ToString();
                            break;

                        case nameof(ErrorGroups):
                            enumName = ((ErrorGroups)enumValue).ToString();
                            break;

                        case nameof(AdditionalInfo):
                            enumName = ((AdditionalInfo)enumValue).ToString();
                            break;

                        case nameof(ReferenceUnits):
                            enumName = ((ReferenceUnits)enumValue).ToString();
                            break;

                        case nameof(BaseTypeOrType):
                            enumName = ((BaseTypeOrType)enumValue).ToString();
                            break;

                        case nameof(TopNGroupBy):
                            enumName = ((TopNGroupBy)enumValue).ToString();
                            break;
                        case nameof(ShiftNames):
                            enumName = ((ShiftNames)enumValue).ToString();
                            break;

                        case nameof(ErrorSequence):
                            enumName = ((ErrorSequence)enumValue).ToString();
                            break;

                        default:
                            break;
                    }

                    // Any guards against a missing name. Selection goes through the SelectedEnum
                    // setter, so SetValues runs and writes the value back to the children.
                    if (EnumValues.Any(i => i.EnumName == enumName))
                    {
                        SelectedEnum = EnumValues.Where(i => i.EnumName == enumName).Single();
                    }
                }
                else
                {
                    // When no child holds a stored value, the first entry is used. That is the
                    // first value Enum.GetValues returned in GetEnumValues.
                    SelectedEnum = EnumValues.First();
                }
            }
        }

        /// <summary>
        /// Label and Info are raised again so bindings re-read the first child's text. The enum
        /// wrappers are refreshed before the children. UpdateEnumValues walks EnumValues, so this
        /// must run only after AddToList has filled it.
        /// </summary>
        public override void UpdateLanguage()
        {
            this.OnPropertyChanged(nameof(Label));
            this.OnPropertyChanged(nameof(Info));

            UpdateEnumValues();

            foreach (var item in QueryObjectViewModels)
            {
                item.UpdateLanguage();
            }
        }

        /// <summary>
        /// A query object whose Target is already present is ignored completely, including its
        /// handler and settings. The type checks are separate ifs, not else-ifs, and the optional
        /// handler is attached only to the Parameters of an IdNameTable child.
        /// </summary>
        public void AddToList(QueryObject qo, PropertyChangedEventHandler eventHandler = null)
        {
            if (!queryObjectViewModels.Any(i => i.Target == qo.Target))
            {
                if (qo is IdNameTableQueryObject)
                {
                    var idNameTableQueryObject = new IdNameTableQueryObjectViewModel(qo as IdNameTableQueryObject);

                    foreach (var keyValueObjectViewModel in idNameTableQueryObject.Parameters)
                    {
                        if (eventHandler != null)
                        {
                            keyValueObjectViewModel.PropertyChanged += eventHandler;
                        }
                    }

                    QueryObjectViewModels.Add(idNameTableQueryObject);
                }
                if (qo is BooleanQueryObject)
                {
                    QueryObjectViewModels.Add(new BooleanQueryObjectViewModel(qo as BooleanQueryObject));
                }
                if (qo is DateTimeQueryObject)
                {
                    QueryObjectViewModels.Add(new DateTimeQueryObjectViewModel(qo as DateTimeQueryObject));
                }
                if (qo is ValueRangeQueryObject)
                {
                    QueryObjectViewModels.Add(new ValueRangeQueryObjectViewModel(qo as ValueRangeQueryObject));
                }
                if (qo is ValueListQueryObject)
                {
                    QueryObjectViewModels.Add(new ValueListQueryObjectViewModel(qo as ValueListQueryObject));
                }
                if (qo is TopNQueryObject)
                {
                    QueryObjectViewModels.Add(new TopNQueryObjectViewModel(qo as TopNQueryObject));
                }
                if (qo is GroupByQueryObject)
                {
                    QueryObjectViewModels.Add(new GroupByQueryObjectViewModel(qo as GroupByQueryObject));
                }
                if (qo is OrderByQueryObject)
                {
                    QueryObjectViewModels.Add(new OrderByQueryObjectViewModel(qo as OrderByQueryObject));
                }

                // The new child is found again by Target. Its own label is hidden because the
                // container shows the label. The container's DisplayIndex, ViewModelContainerKey
                // and SqlConstruction take the values of the most recently added query object.
                var addedItem = queryObjectViewModels.Where(i => i.Target == qo.Target).First();

                addedItem.IsLabelVisible = false;
                addedItem.IsActive = qo.IsActive;
                addedItem.IsVisible = qo.IsVisible;
                addedItem.DisplayIndex = qo.DisplayIndex;
                DisplayIndex = qo.DisplayIndex;

                ViewModelContainerKey = qo.ViewModelContainerKey;

                SqlConstruction = qo.SqlConstruction;

                // The enum list is built once. It uses the key of the first add that produces
                // values, and an empty result is retried on later adds.
                if (EnumValues == null || EnumValues.Count == 0)
                {
                    EnumValues = GetEnumValues();
                }
            }
        }

        /// <summary>
        /// An unknown name falls back to the first entry, and an empty list changes nothing.
        /// EnumValues must already be assigned by AddToList.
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
        /// Builds a new list on every call. It is empty when the key is null or empty, or when no
        /// type resolves for it.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValues()
        {
            var enumValues = new ObservableCollection<LocalizedEnumWrapperViewModel>();

            if (!string.IsNullOrEmpty(ViewModelContainerKey))
            {
                Array values = null;

                // The container key doubles as the simple name of an enum in
                // Quavoria.UP.Base.Models, loaded by assembly-qualified name. For a key of
                // "ErrorGroups" this resolves "Quavoria.UP.Base.Models.ErrorGroups,
                // Quavoria.UP.Base". Renaming an enum or a key breaks the lookup.
                var type = Type.GetType("Quavoria.UP.Base.Models." + ViewModelContainerKey + ", Quavoria.UP.Base");

                if (type != null)
                {
                    // The enum must be declared in the models assembly under the exact key name,
                    // otherwise type stays null and the list stays empty.
                    values = Enum.GetValues(type);
                }

                // Each wrapper gets the member name, the key as its base name, and a localization
                // key of the form "Enum_" + key + "." + member name.
                var localizationKeyBase = "Enum_" + ViewModelContainerKey;

                // When no type was found, values is null and the empty array makes the loop run
                // zero times.
                foreach (var value in values ?? new object[0])
                {
                    enumValues.Add(new LocalizedEnumWrapperViewModel(
                        new LocalizedEnumWrapper(
                            value.ToString(),
                            ViewModelContainerKey,
                            localizationKeyBase + "." + value.ToString())
                        ));
                }
            }

            return enumValues;
        }

        /// <summary>
        /// The selected wrapper is also refreshed on its own, in addition to the loop over
        /// EnumValues.
        /// </summary>
        private void UpdateEnumValues()
        {
            foreach (var item in EnumValues)
            {
                item.UpdateLanguage();
            }
            if (this.selectedEnum != null)
            {
                this.selectedEnum.UpdateLanguage();
            }
        }

        /// <summary>
        /// Builds the filter text as the selected entry's Name followed by ": " and the related
        /// child's items joined by commas. For example, Name "Groups" with items A and B gives
        /// "Groups: A,B". If that child has no selection, or its selection contains "*", enumName
        /// is cleared and the result is empty. If the child is missing, only the Name is returned.
        /// </summary>
        private string GetSelectedEnumName()
        {
            if (this.selectedEnum != null)
            {
                var enumBaseName = this.selectedEnum.EnumBaseName;
                var enumName = this.selectedEnum.Name;
                var itemsString = "";

                // Each branch pairs an enum base name with the child whose Target lists the actual
                // values to show.
                if (enumBaseName == nameof(ErrorGroups))
                {
                    if (QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.ErrorGroups))
                    {
                        var queryObject = QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.ErrorGroups).First() as IdNameTableQueryObjectViewModel;

                        if (queryObject.SelectedItems.Count > 0 && !queryObject.SelectedItems.Any(i => i.Name == "*"))
                        {
                            itemsString = ": " + string.Join(",", queryObject.SelectedItems.Select(i => i.Name));
                        }
                        else
                        {
                            enumName = "";
                        }
                    }
                }
                else if (enumBaseName == nameof(ReferenceUnits))
                {
                    if (QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.ReferenceUnits))
                    {
                        var queryObject = QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.ReferenceUnits).First() as IdNameTableQueryObjectViewModel;

                        if (queryObject.SelectedItems.Count > 0 && !queryObject.SelectedItems.Any(i => i.Name == "*"))
                        {
                            itemsString = ": " + string.Join(",", queryObject.SelectedItems.Select(i => i.Name));
                        }
                        else
                        {
                            enumName = "";
                        }
                    }
                }
                else if (enumBaseName == nameof(BaseTypeOrType))
                {
                    // EnumName holds the member name, so Enum.Parse recovers the value. BaseType
                    // reads the BaseType child, and any other value reads the Type child.
                    var btot = (BaseTypeOrType)Enum.Parse(typeof(BaseTypeOrType), SelectedEnum.EnumName);

                    if (btot == BaseTypeOrType.BaseType)
                    {
                        if (QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.BaseType))
                        {
                            var queryObject = QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.BaseType).First() as IdNameTableQueryObjectViewModel;

                            if (queryObject.SelectedItems.Count > 0 && !queryObject.SelectedItems.Any(i => i.Name == "*"))
                            {
                                itemsString = ": " + string.Join(",", queryObject.SelectedItems.Select(i => i.Name));
                            }
                            else
                            {
                                enumName = "";
                            }
                        }
                    }
                    else
                    {
                        if (QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.Type))
                        {
                            var queryObject = QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.Type).First() as IdNameTableQueryObjectViewModel;

                            if (queryObject.SelectedItems.Count > 0 && !queryObject.SelectedItems.Any(i => i.Name == "*"))
                            {
                                itemsString = ": " + string.Join(",", queryObject.SelectedItems.Select(i => i.Name));
                            }
                            else
                            {
                                enumName = "";
                            }
                        }
                    }
                }
                else if (enumBaseName == nameof(AdditionalInfo))
                {
                    // The AdditionalInfo child is a value list, so it has no "*" check. Any
                    // non-empty ValueList is shown through ToString on each entry.
                    if (QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.AdditionalInfo))
                    {
                        var queryObject = QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.AdditionalInfo).First() as ValueListQueryObjectViewModel;

                        if (queryObject.ValueList.Count > 0)
                        {
                            itemsString = ": " + string.Join(",", queryObject.ValueList.Select(i => i.ToString()));
                        }
                        else
                        {
                            enumName = "";
                        }
                    }
                }
                else if (enumBaseName == nameof(ShiftNames))
                {
                    if (QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.ShiftNames))
                    {
                        var queryObject = QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.ShiftNames).First() as IdNameTableQueryObjectViewModel;

                        if (queryObject.SelectedItems.Count > 0 && !queryObject.SelectedItems.Any(i => i.Name == "*"))
                        {
                            itemsString = ": " + string.Join(",", queryObject.SelectedItems.Select(i => i.Name));
                        }
                        else
                        {
                            enumName = "";
                        }
                    }
                }

                // Base names with no branch above keep their Name and add no items.
                if (!string.IsNullOrEmpty(enumName))
                {
                    return enumName + itemsString;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Resolves the type from the key again and dispatches by its simple name. Enums with no
        /// branch here, such as TestRepetition or ErrorSequence, leave the children unchanged.
        /// </summary>
        private void SetValues()
        {
            if (selectedEnum != null)
            {
                var type = Type.GetType("Quavoria.UP.Base.Models." + ViewModelContainerKey + ", Quavoria.UP.Base");

                if (type.IsEnum)
                {
                    if (type.Name == nameof(ErrorGroups))
                    {
                        SetErrorGroups();
                    }
                    else if (type.Name == nameof(ErrorCategories))
                    {
                        SetErrorCategories();
                    }
                    else if (type.Name == nameof(TopNGroupBy))
                    {
                        SetTopNGroupBy();
                    }
                    else if (type.Name == nameof(ReferenceUnits))
                    {
                        SetReferenceUnits();
                    }
                    else if (type.Name == nameof(BaseTypeOrType))
                    {
                        SetBaseTypeOrType();
                    }
                    else if (type.Name == nameof(AdditionalInfo))
                    {
                        SetAdditionalInfo();
                    }
                    else if (type.Name == nameof(ShiftNames))
                    {
                        SetShiftNames();
                    }
                }
            }
        }

        /// <summary>
        /// Only one of the two type members filters at a time: the chosen one is joined with AND and
        /// shown, the other takes no part in the WHERE clause and is hidden.
        /// </summary>
        private void SetBaseTypeOrType()
        {
            IdNameTableQueryObjectViewModel queryObjectBaseType = null;
            IdNameTableQueryObjectViewModel queryObjectType = null;

            if (this.QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.BaseType))
            {
                queryObjectBaseType = this.QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.BaseType).First() as IdNameTableQueryObjectViewModel;
            }

            if (this.QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.Type))
            {
                queryObjectType = this.QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.Type).First() as IdNameTableQueryObjectViewModel;
            }

            // Both children receive the same value, so RestoreSettings can recover the choice from
            // whichever child it finds first.
            var enumValue = (BaseTypeOrType)Enum.Parse(typeof(BaseTypeOrType), this.SelectedEnum.EnumName);
            queryObjectBaseType.StaticSqlStringEnum = enumValue;
            queryObjectType.StaticSqlStringEnum = enumValue;

            // Switching back and forth also swaps visibility. RestoreSettings restores only the
            // child that is visible at that moment.
            switch (enumValue)
            {
                case BaseTypeOrType.BaseType:
                    queryObjectBaseType.SqlWhereConstruction = SqlWhere.AndConcatenation;
                    queryObjectBaseType.IsVisible = true;
                    queryObjectType.SqlWhereConstruction = SqlWhere.Omit;
                    queryObjectType.IsVisible = false;
                    break;

                case BaseTypeOrType.Type:
                    queryObjectType.SqlWhereConstruction = SqlWhere.AndConcatenation;
                    queryObjectType.IsVisible = true;
                    queryObjectBaseType.SqlWhereConstruction = SqlWhere.Omit;
                    queryObjectBaseType.IsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Parsing needs SelectedEnum.EnumName to be a member name of ReferenceUnits. GetEnumValues
        /// guarantees that when the key matches. Without a ReferenceUnits child nothing is set.
        /// </summary>
        private void SetReferenceUnits()
        {
            if (this.QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.ReferenceUnits))
            {
                var queryObject = this.QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.ReferenceUnits).First() as IdNameTableQueryObjectViewModel;

                // The flag and the stored enum value are always set together.
                queryObject.GetStaticSqlString = true;
                queryObject.StaticSqlStringEnum = (ReferenceUnits)Enum.Parse(typeof(ReferenceUnits), this.SelectedEnum.EnumName);
            }
        }

        /// <summary>
        /// Same pattern for the ErrorCategories child. This enum is handled in SetValues but has no
        /// case in the RestoreSettings switch.
        /// </summary>
        private void SetErrorCategories()
        {
            if (this.QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.ErrorCategories))
            {
                var queryObject = this.QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.ErrorCategories).First() as IdNameTableQueryObjectViewModel;

                queryObject.GetStaticSqlString = true;
                queryObject.StaticSqlStringEnum = (ErrorCategories)Enum.Parse(typeof(ErrorCategories), this.SelectedEnum.EnumName);
            }
        }

        /// <summary>
        /// Marks the ErrorGroups child to use its static SQL and stores the chosen ErrorGroups
        /// value, which RestoreSettings later reads back.
        /// </summary>
        private void SetErrorGroups()
        {
            if (this.QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.ErrorGroups))
            {
                var queryObject = this.QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.ErrorGroups).First() as IdNameTableQueryObjectViewModel;

                queryObject.GetStaticSqlString = true;
                queryObject.StaticSqlStringEnum = (ErrorGroups)Enum.Parse(typeof(ErrorGroups), this.SelectedEnum.EnumName);
            }
        }

        /// <summary>
        /// Same pattern for the ShiftNames child. Nothing is set when no child has that Target.
        /// </summary>
        private void SetShiftNames()
        {
            if (this.QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.ShiftNames))
            {
                var queryObject = this.QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.ShiftNames).First() as IdNameTableQueryObjectViewModel;

                queryObject.GetStaticSqlString = true;
                queryObject.StaticSqlStringEnum = (ShiftNames)Enum.Parse(typeof(ShiftNames), this.SelectedEnum.EnumName);
            }
        }

        /// <summary>
        /// Same pattern, but the AdditionalInfo child is a ValueListQueryObjectViewModel rather
        /// than an IdNameTable child.
        /// </summary>
        private void SetAdditionalInfo()
        {
            if (this.QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.AdditionalInfo))
            {
                var queryObject = this.QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.AdditionalInfo).First() as ValueListQueryObjectViewModel;

                queryObject.GetStaticSqlString = true;
                queryObject.StaticSqlStringEnum = (AdditionalInfo)Enum.Parse(typeof(AdditionalInfo), this.SelectedEnum.EnumName);
            }
        }

        /// <summary>
        /// Stores the enum and sets both the selected columns (GroupByTarget) and the GROUP BY
        /// list, which must name the same columns. A value without a case keeps the previous
        /// strings.
        /// </summary>
        private void SetTopNGroupBy()
        {
            GroupByQueryObjectViewModel queryObject = null;

            if (this.QueryObjectViewModels.Any(i => i.Target == QueryObjectTarget.TopNGroupBy))
            {
                queryObject = this.QueryObjectViewModels.Where(i => i.Target == QueryObjectTarget.TopNGroupBy).First() as GroupByQueryObjectViewModel;
            }

            var topNGroupBy = (TopNGroupBy)Enum.Parse(typeof(TopNGroupBy), this.SelectedEnum.EnumName);
            queryObject.StaticSqlStringEnum = topNGroupBy;

            switch (topNGroupBy)
            {
                // ErrorCode is the only case that groups by two columns and selects both of them.
                // Every other case aliases one column as Name.
                case TopNGroupBy.ErrorCode:
                    queryObject.GroupByTarget = "ErrorData.FkInternCode AS ErrorCode, ErrorCodes.Text as RejectMessage";
                    queryObject.GroupBy = "ErrorData.FkInternCode, ErrorCodes.Text";
                    break;

                case TopNGroupBy.Type:
                    queryObject.GroupByTarget = "TypeId.Name AS Name";
                    queryObject.GroupBy = "TypeId.Name";
                    break;

                case TopNGroupBy.TestBench:
                    queryObject.GroupByTarget = "BenchId.Name AS Name";
                    queryObject.GroupBy = "BenchId.Name";
                    break;

                case TopNGroupBy.Instrument:
                    queryObject.GroupByTarget = "InstrumentId.Text AS Name";
                    queryObject.GroupBy = "InstrumentId.Text";
                    break;

                case TopNGroupBy.Parameter:
                    queryObject.GroupByTarget = "InstrParamId.Text AS Name";
                    queryObject.GroupBy = "InstrParamId.Text";
                    break;

                case TopNGroupBy.Mode:
                    queryObject.GroupByTarget = "ModeId.Text AS Name";
                    queryObject.GroupBy = "ModeId.Text";
                    break;

                case TopNGroupBy.Location:
                    queryObject.GroupByTarget = "LocationId.Text AS Name";
                    queryObject.GroupBy = "LocationId.Text";
                    break;

                case TopNGroupBy.Channel:
                    queryObject.GroupByTarget = "InstanceId.Text AS Name";
                    queryObject.GroupBy = "InstanceId.Text";
                    break;
            }
        }

        /// <summary>
        /// Subscribes to the container's own PropertyChanged only. Children get handlers only
        /// through AddToList.
        /// </summary>
        public override void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged += eventHandler;
        }

        /// <summary>
        /// Removes the same delegate from the container's event, so pass the instance given to
        /// AttachPropertyChangedEventHandler.
        /// </summary>
        public override void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged -= eventHandler;
        }
    }
}
