/*
 * Adapts a query-definition model for WPF binding: IdNameTableCollectionViewModel forwards the
 * properties of a Base.Models.IdNameTableCollection and raises PropertyChanged only when a value
 * actually changes. It also builds one QueryObjectViewModel per query object. Data flows from a
 * DataSet into the model; CreateViewModels then turns the model's query objects into an observable
 * list, grouping flagged objects into container view models, and RestoreSettings lets each item
 * apply its saved state. Key lookups accept either "MainKey-SubKey" or the text of a Target, and
 * return empty placeholder objects instead of null when nothing matches. QueryObjectViewModel is
 * the shared base that wraps one query object, ties menu expansion to activity and label
 * visibility, and can set properties by name through reflection.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    /// <summary>
    /// Every forwarding property writes straight into the wrapped model, so the model is the single
    /// store and this class adds change notifications, view-model creation and key lookup.
    /// QueryObjectViewModels stays null until CreateViewModels runs. RestoreSettings,
    /// UpdateLanguage and the view-model lookups need it to have run first, while the event-handler
    /// methods check for null.
    /// </summary>
    public class IdNameTableCollectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the model that every property reads and writes; the second constructor stores the
        /// instance it is given rather than creating one.
        /// </summary>
        public readonly Base.Models.IdNameTableCollection IdNameTableCollection;

        public IdNameTableCollectionViewModel()
        {
            IdNameTableCollection = new Base.Models.IdNameTableCollection();
        }

        public IdNameTableCollectionViewModel(Base.Models.IdNameTableCollection idNameTableCollection)
        {
            IdNameTableCollection = idNameTableCollection;
        }

        public string ViewModel
        {
            get => IdNameTableCollection.ViewModel;
            set
            {
                // Equal values return early, so re-assigning the current text raises no
                // notification; every forwarding setter below uses the same guard.
                if (value == IdNameTableCollection.ViewModel) return;
                IdNameTableCollection.ViewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public string ParamDbConnectionString
        {
            get => IdNameTableCollection.ParamDbConnectionString;
            set
            {
                if (value == IdNameTableCollection.ParamDbConnectionString) return;
                IdNameTableCollection.ParamDbConnectionString = value;
                OnPropertyChanged(nameof(ParamDbConnectionString));
            }
        }

        public string ResultDbConnectionString
        {
            get => IdNameTableCollection.ResultDbConnectionString;
            set
            {
                if (value == IdNameTableCollection.ResultDbConnectionString) return;
                IdNameTableCollection.ResultDbConnectionString = value;
                OnPropertyChanged(nameof(ResultDbConnectionString));
            }
        }

        public Base.Database.Models.QuavoriaDbType QueryTarget
        {
            get => IdNameTableCollection.QueryTarget;
            set
            {
                if (value == IdNameTableCollection.QueryTarget) return;
                IdNameTableCollection.QueryTarget = value;
                OnPropertyChanged(nameof(QueryTarget));
            }
        }

        /// <summary>
        /// Assigned only by CreateViewModels, which replaces the whole collection; the property
        /// exposes this field directly and has no setter.
        /// </summary>
        private ObservableCollection<QueryObjectViewModel> queryObjectViewModels;

        public ObservableCollection<QueryObjectViewModel> QueryObjectViewModels => queryObjectViewModels;

        /// <summary>
        /// Tells whether the column named by columnName has anything other than a single concrete
        /// selection. With no selected items the count test gives true, and with one item named "*"
        /// the wildcard test gives true. With exactly one item named "North" both tests fail and
        /// the result is false. A columnName matching no query object's SubKey also yields false.
        /// </summary>
        public bool MultipleSelection(string columnName)
        {
            var multipleSelection = false;
            if (IdNameTableCollection.QueryObjects.Any(i => i.SubKey == columnName))
            {
                // The matched object is cast to IdNameTableQueryObject with "as"; if the first
                // object with this SubKey is another kind, queryObject is null and the result
                // stays false.
                var queryObject = IdNameTableCollection.QueryObjects.Where(i => i.SubKey == columnName).First() as IdNameTableQueryObject;
                // The single | evaluates both sides, so the wildcard scan runs even when the count
                // alone already decides the result.
                if (queryObject != null && (!(queryObject.IdNameTable.SelectedItems.Count == 1) | queryObject.IdNameTable.SelectedItems.Any(i => i.Name == "*")))
                {
                    multipleSelection = true;
                }
            }
            return multipleSelection;
        }

        /// <summary>
        /// Sets the ViewModel property first, which notifies bindings if the name changed, then
        /// hands the same name and definitions to the model's own Initialize.
        /// </summary>
        public void Initialize(string viewModel, List<QueryObjectInfo> queryObjectsDefinitions)
        {
            ViewModel = viewModel;
            IdNameTableCollection.Initialize(viewModel, queryObjectsDefinitions);
        }

        /// <summary>
        /// Only the model is loaded; the view-model list is not rebuilt here.
        /// </summary>
        public void LoadFromDataSet(DataSet dSet)
        {
            IdNameTableCollection.LoadFromDataSet(dSet);
        }

        /// <summary>
        /// Every call starts a new collection, so view models built by an earlier call are dropped
        /// from this object. Flagged objects go first, one container per distinct
        /// ViewModelContainerKey in order of first appearance, and the unflagged objects follow in
        /// their original order.
        /// </summary>
        public void CreateViewModels()
        {
            queryObjectViewModels = new ObservableCollection<QueryObjectViewModel>();

            if (IdNameTableCollection.QueryObjects.Any(i => i.WrapInViewModelContainer))
            {
                foreach (var grouping in IdNameTableCollection.QueryObjects.Where(i => i.WrapInViewModelContainer).GroupBy(i => i.ViewModelContainerKey))
                {
                    var containerVM = new QueryObjectContainerViewModel(grouping.Key);
                    // A container takes its Target from its member only when the group has exactly
                    // one member; with two or more members the Target is left as created.
                    // baseProperty true writes into the container's wrapped query object, since
                    // Target on QueryObjectViewModel has no setter.
                    if (grouping.Count() == 1)
                    {
                        containerVM.SetValue(nameof(QueryObjectContainerViewModel.Target), grouping.First().Target, true);
                    }
                    // The container is marked active when at least one member is active; otherwise
                    // its IsActive is not touched here.
                    if (grouping.Any(i => i.IsActive))
                    {
                        containerVM.IsActive = true;
                    }
                    foreach (var item in grouping)
                    {
                        containerVM.AddToList(item);
                    }
                    QueryObjectViewModels.Add(containerVM);
                }
            }
            // Each unflagged object is matched against the listed types with separate checks; an
            // object of none of these types gets no view model, so the view-model lookups below
            // cannot find it.
            foreach (var queryObject in IdNameTableCollection.QueryObjects.Where(i => !i.WrapInViewModelContainer))
            {
                if (queryObject is IdNameTableQueryObject)
                {
                    QueryObjectViewModels.Add(new IdNameTableQueryObjectViewModel(queryObject as IdNameTableQueryObject));
                }
                if (queryObject is BooleanQueryObject)
                {
                    QueryObjectViewModels.Add(new BooleanQueryObjectViewModel(queryObject as BooleanQueryObject));
                }
                if (queryObject is DateTimeQueryObject)
                {
                    QueryObjectViewModels.Add(new DateTimeQueryObjectViewModel(queryObject as DateTimeQueryObject));
                }
                if (queryObject is ValueRangeQueryObject)
                {
                    QueryObjectViewModels.Add(new ValueRangeQueryObjectViewModel(queryObject as ValueRangeQueryObject));
                }
                if (queryObject is ValueListQueryObject)
                {
                    QueryObjectViewModels.Add(new ValueListQueryObjectViewModel(queryObject as ValueListQueryObject));
                }
                if (queryObject is TopNQueryObject)
                {
                    QueryObjectViewModels.Add(new TopNQueryObjectViewModel(queryObject as TopNQueryObject));
                }
                if (queryObject is GroupByQueryObject)
                {
                    QueryObjectViewModels.Add(new GroupByQueryObjectViewModel(queryObject as GroupByQueryObject));
                }
                if (queryObject is StaticSqlQueryObject)
                {
                    QueryObjectViewModels.Add(new StaticSqlQueryObjectViewModel(queryObject as StaticSqlQueryObject));
                }
            }
        }

        /// <summary>
        /// Calls each item's RestoreSettings; it throws if CreateViewModels has not run, since the
        /// collection is still null.
        /// </summary>
        public void RestoreSettings()
        {
            foreach (var viewModel in QueryObjectViewModels)
            {
                viewModel.RestoreSettings();
            }
        }

        public void UpdateLanguage()
        {
            foreach (var viewModel in QueryObjectViewModels)
            {
                viewModel.UpdateLanguage();
            }
        }

        /// <summary>
        /// A key containing '-' must split into exactly two parts, which are compared with MainKey
        /// and SubKey. "Sales-Region" matches MainKey "Sales" and SubKey "Region", while "A-B-C"
        /// gives false without falling back to Target. A key without '-' is compared with
        /// Target.ToString(), and a null key throws at the Contains call.
        /// </summary>
        public bool ContainsQueryObjectViewModel(string key)
        {
            if (key.Contains('-'))
            {
                var keys = key.Split('-');
                if (keys.Length == 2)
                {
                    if (QueryObjectViewModels.Any(i => i.MainKey == keys[0] & i.SubKey == keys[1]))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (QueryObjectViewModels.Any(i => i.Target.ToString() == key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same key rules as ContainsQueryObjectViewModel and returns the first match.
        /// With no match it returns a fresh QueryObjectViewModel around an empty QueryObject, never
        /// null, so callers that must tell the cases apart check ContainsQueryObjectViewModel
        /// first.
        /// </summary>
        public QueryObjectViewModel GetQueryObjectViewModelByKey(string key)
        {
            var returnValue = new QueryObjectViewModel();
            if (key.Contains('-'))
            {
                var keys = key.Split('-');
                if (keys.Length == 2)
                {
                    if (QueryObjectViewModels.Any(i => i.MainKey == keys[0] & i.SubKey == keys[1]))
                    {
                        return QueryObjectViewModels.Where(i => i.MainKey == keys[0] & i.SubKey == keys[1]).First();
                    }
                }
            }
            else
            {
                if (QueryObjectViewModels.Any(i => i.Target.ToString() == key))
                {
                    return QueryObjectViewModels.Where(i => i.Target.ToString() == key).First();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Applies the same key rules to the model's query objects instead of the view models, so
        /// it works before CreateViewModels has run and sees every object, including those wrapped
        /// in containers.
        /// </summary>
        public bool ContainsQueryObject(string key)
        {
            if (key.Contains('-'))
            {
                var keys = key.Split('-');
                if (keys.Length == 2)
                {
                    if (IdNameTableCollection.QueryObjects.Any(i => i.MainKey == keys[0] & i.SubKey == keys[1]))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (IdNameTableCollection.QueryObjects.Any(i => i.Target.ToString() == key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first matching model object, or a new empty QueryObject when none matches.
        /// </summary>
        public Base.Models.QueryObject GetQueryObjectByKey(string key)
        {
            if (key.Contains('-'))
            {
                var keys = key.Split('-');
                if (keys.Length == 2)
                {
                    if (IdNameTableCollection.QueryObjects.Any(i => i.MainKey == keys[0] & i.SubKey == keys[1]))
                    {
                        return IdNameTableCollection.QueryObjects.Where(i => i.MainKey == keys[0] & i.SubKey == keys[1]).First();
                    }
                }
            }
            else
            {
                if (IdNameTableCollection.QueryObjects.Any(i => i.Target.ToString() == key))
                {
                    return IdNameTableCollection.QueryObjects.Where(i => i.Target.ToString() == key).First();
                }
            }
            return new QueryObject();
        }

        /// <summary>
        /// The order matters: the model must be loaded before CreateViewModels reads its query
        /// objects, and RestoreSettings can only reach view models once they exist.
        /// </summary>
        public virtual void Initialize(DataSet dataSet)
        {
            IdNameTableCollection.LoadFromDataSet(dataSet);
            CreateViewModels();
            foreach (var viewModel in QueryObjectViewModels)
            {
                viewModel.RestoreSettings();
            }
        }

        /// <summary>
        /// The null check lets this be called before CreateViewModels without effect; each item
        /// decides what to attach, and the base QueryObjectViewModel does nothing.
        /// </summary>
        public virtual void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            if (QueryObjectViewModels != null)
            {
                foreach (var gvm in QueryObjectViewModels)
                {
                    gvm.AttachPropertyChangedEventHandler(eventHandler);
                }
            }
        }

        /// <summary>
        /// Forwards only to items in the current collection, so items from an earlier
        /// CreateViewModels call are not reached.
        /// </summary>
        public virtual void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            if (QueryObjectViewModels != null)
            {
                foreach (var gvm in QueryObjectViewModels)
                {
                    gvm.DetachPropertyChangedEventHandler(eventHandler);
                }
            }
        }
    }

    /// <summary>
    /// Base view model for one query object; all its state except isLabelVisible lives in the
    /// wrapped _queryObject. The parameterless constructor wraps a new empty QueryObject and is
    /// what the key lookups return when nothing matches.
    /// </summary>
    public class QueryObjectViewModel : ViewModelBase
    {
        public readonly Base.Models.QueryObject _queryObject;

        public QueryObjectViewModel()
        {
            _queryObject = new Base.Models.QueryObject();
        }

        public QueryObjectViewModel(Base.Models.QueryObject queryObject)
        {
            _queryObject = queryObject;
        }

        /// <summary>
        /// These keys have no setters, so this class never raises PropertyChanged for them.
        /// </summary>
        public Base.Models.QueryObjectTarget Target => _queryObject.Target;
        public string QueryKey => _queryObject.QueryKey;
        public string MainKey => _queryObject.MainKey;
        public string SubKey => _queryObject.SubKey;


        public int DisplayIndex
        {
            get => _queryObject.DisplayIndex;
            set
            {
                if (value == _queryObject.DisplayIndex) return;
                _queryObject.DisplayIndex = value;
                OnPropertyChanged(nameof(DisplayIndex));
            }
        }

        public bool IsVisible
        {
            get => _queryObject.IsVisible;
            set
            {
                if (value == _queryObject.IsVisible) return;
                _queryObject.IsVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public Base.Models.SqlPart SqlConstruction
        {
            get => _queryObject.SqlConstruction;
            set
            {
                if (value == _queryObject.SqlConstruction) return;
                _queryObject.SqlConstruction = value;
                OnPropertyChanged(nameof(SqlConstruction));
            }
        }

        public Base.Models.SqlWhere SqlWhereConstruction
        {
            get => _queryObject.SqlWhereConstruction;
            set
            {
                if (value == _queryObject.SqlWhereConstruction) return;
                _queryObject.SqlWhereConstruction = value;
                OnPropertyChanged(nameof(SqlWhereConstruction));
            }
        }

        public bool IsMenuExpanded
        {
            get => _queryObject.IsMenuExpanded;
            set
            {
                if (value == _queryObject.IsMenuExpanded) return;
                _queryObject.IsMenuExpanded = value;
                OnPropertyChanged(nameof(IsMenuExpanded));
            }
        }

        private RelayCommand _toggleMenuCommand;

        /// <summary>
        /// The command is created on first access and cached; its parameter is ignored.
        /// </summary>
        public ICommand ToggleMenuCommand => _toggleMenuCommand ?? (_toggleMenuCommand = new RelayCommand(param => { ToggleMenu(); }));

        public bool GetStaticSqlString
        {
            get => _queryObject.GetStaticSqlString;
            set
            {
                if (value == _queryObject.GetStaticSqlString) return;
                _queryObject.GetStaticSqlString = value;
                OnPropertyChanged(nameof(GetStaticSqlString));
            }
        }

        /// <summary>
        /// Because the property is typed object, == compares references, so an equal but separately
        /// boxed enum value still passes the guard and raises a notification.
        /// </summary>
        public object StaticSqlStringEnum
        {
            get => _queryObject.StaticSqlStringEnum;
            set
            {
                if (value == _queryObject.StaticSqlStringEnum) return;
                _queryObject.StaticSqlStringEnum = value;
                OnPropertyChanged(nameof(StaticSqlStringEnum));
            }
        }

        public virtual string Label => _queryObject.Label;
        public virtual string Info => _queryObject.Info;
        public virtual string FilterValue => _queryObject.FilterValue;
        public virtual bool IsActive
        {
            get => _queryObject.IsActive;
            set
            {
                if (value == _queryObject.IsActive) return;
                _queryObject.IsActive = value;
                // The discard exists only to run the conditional. Activating expands the menu and
                // deactivating collapses it through the IsMenuExpanded setter, so that
                // notification fires before the one for IsActive.
                _ = value ? IsMenuExpanded = true : IsMenuExpanded = false;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Held only in this view model, not in _queryObject, and starts as true.
        /// </summary>
        bool isLabelVisible = true;
        public bool IsLabelVisible
        {
            get => isLabelVisible;
            set
            {
                if (value == isLabelVisible) return;
                isLabelVisible = value;
                // Hiding the label forces the menu open; showing it leaves the menu as it is,
                // since the true branch assigns nothing.
                _ = value ? true : IsMenuExpanded = true;
                OnPropertyChanged(nameof(IsLabelVisible));
            }
        }

        /// <summary>
        /// Goes through the property so the change notification is raised.
        /// </summary>
        private void ToggleMenu()
        {
            IsMenuExpanded = !IsMenuExpanded;
        }


        /// <summary>
        /// Empty here; subclasses override it to apply saved state, and the collection view model
        /// calls it only after CreateViewModels has built the items.
        /// </summary>
        public virtual void RestoreSettings()
        {
        }

        public virtual void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
        }

        public virtual void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
        }

        /// <summary>
        /// Label and Info are read from _queryObject on each access, so raising these two
        /// notifications makes bindings fetch them again after a language change.
        /// </summary>
        public virtual void UpdateLanguage()
        {
            OnPropertyChanged(nameof(Label));
            OnPropertyChanged(nameof(Info));
        }

        /// <summary>
        /// Looks up a public property by name on the runtime type; if there is none, nothing
        /// happens, even with baseProperty true. With baseProperty the value goes to
        /// _queryObject.SetValue unconverted. Otherwise it is first converted to the property's
        /// type, so SetValue("DisplayIndex", "3") sets DisplayIndex to 3 through its setter and
        /// raises its notification. A value that cannot be converted, or a property without a
        /// setter, makes the call throw.
        /// </summary>
        public void SetValue(string propertyName, object value, bool baseProperty = false)
        {
            var prop = GetType().GetProperty(propertyName);
            if (prop != null)
            {
                if (baseProperty)
                {
                    _queryObject.SetValue(propertyName, value);
                }
                else
                {
                    prop.SetValue(this, Convert.ChangeType(value, prop.PropertyType), null);
                }
            }
        }
    }
}
