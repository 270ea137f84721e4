/*
 * Defines the base query object that the typed filters derive from: a target, a MainKey/SubKey
 * pair, a source, a database target, and display and SQL construction settings. The attribute list
 * lets XML and data contract serializers recognise the derived types behind a base-typed
 * reference. Derived classes override the virtual members for text, copying and value handling.
 * SetChildClassProperties and SetValue assign properties by name through reflection on the runtime
 * type. Derived MakeCopy methods build a new instance and then call CopyBaseProperties to carry
 * over the shared settings.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Quavoria.UP.Base.Models
{
    [XmlInclude(typeof(DateTimeQueryObject)),
    XmlInclude(typeof(IdNameTableQueryObject)),
    XmlInclude(typeof(BooleanQueryObject)),
    XmlInclude(typeof(ValueRangeQueryObject)),
    XmlInclude(typeof(ValueListQueryObject)),
    XmlInclude(typeof(TopNQueryObject)),
    XmlInclude(typeof(GroupByQueryObject)),
    XmlInclude(typeof(OrderByQueryObject)),
    XmlInclude(typeof(StaticSqlQueryObject)),
    XmlInclude(typeof(TopNGroupBy)),
    XmlInclude(typeof(TestRepetition)),
    XmlInclude(typeof(ShiftNames)),
    XmlInclude(typeof(ReferenceUnits)),
    XmlInclude(typeof(ErrorSequence)),
    XmlInclude(typeof(AdditionalInfo)),
    XmlInclude(typeof(BaseTypeOrType)),
    XmlInclude(typeof(ErrorGroups)),
    KnownType(typeof(DateTimeQueryObject)),
    KnownType(typeof(IdNameTableQueryObject)),
    KnownType(typeof(BooleanQueryObject)),
    KnownType(typeof(ValueRangeQueryObject)),
    KnownType(typeof(ValueListQueryObject)),
    KnownType(typeof(TopNQueryObject)),
    KnownType(typeof(GroupByQueryObject)),
    KnownType(typeof(OrderByQueryObject)),
    KnownType(typeof(StaticSqlQueryObject)),
    KnownType(typeof(TopNGroupBy)),
    KnownType(typeof(TestRepetition)),
    KnownType(typeof(ShiftNames)),
    KnownType(typeof(ReferenceUnits)),
    KnownType(typeof(ErrorSequence)),
    KnownType(typeof(AdditionalInfo)),
    KnownType(typeof(BaseTypeOrType)),
    KnownType(typeof(ErrorGroups))]
    public class QueryObject
    {
        public QueryObjectTarget Target { get; set; }
        public string MainKey { get; set; }
        public string SubKey { get; set; }
        public QueryObjectSource Source { get; set; }
        /// <summary>
        /// The collection is initialized inline, so every instance starts with an empty collection,
        /// including ones built by the parameterless constructor.
        /// </summary>
        public ObservableCollection<KeyValueObject> Parameters { get; set; } = new ObservableCollection<KeyValueObject>();
        /// <summary>
        /// The parts are joined with '.', the same separator QueryObjectInfo splits on when it
        /// builds MainKey and SubKey.
        /// </summary>
        public string QueryKey { get { return MainKey + "." + SubKey; } }
        public int DisplayIndex { get; set; }
        public bool IsVisible { get; set; }
        public bool IsMenuExpanded { get; set; }
        public SqlWhere SqlWhereConstruction { get; set; }
        public SqlPart SqlConstruction { get; set; }
        public QuavoriaDbType QueryTarget { get; set; }
        public bool WrapInViewModelContainer { get; set; }
        public string ViewModelContainerKey { get; set; }
        public bool GetStaticSqlString { get; set; }
        public object StaticSqlStringEnum { get; set; }
        /// <summary>
        /// This property is excluded from XML and data contract serialization. A deserialized
        /// object therefore has it null, and SetChildClassProperties then does nothing.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public List<KeyValueObject> ChildClassProperties { get; set; }

        public QueryObject()
        {
            IsVisible = true;
            IsMenuExpanded = false;
        }
        public QueryObject(QueryObjectTarget target, string mainKey, string subKey, QueryObjectSource source, QuavoriaDbType queryTarget, List<KeyValueObject> childClassProperties)
        {
            Target = target;
            MainKey = mainKey;
            SubKey = subKey;
            Source = source;
            QueryTarget = queryTarget;
            ChildClassProperties = childClassProperties;
            IsVisible = true;
            IsMenuExpanded = false;
        }

        #region Virtual functions and properties

        public virtual string Label
        {
            get
            {
                // A non-empty ViewModelContainerKey replaces the target name in the resource key.
                // If no localized text is found, the resource key itself is shown.
                string retString = "QueryObject_" + Target.ToString();
                if (!string.IsNullOrEmpty(ViewModelContainerKey))
                    retString = "QueryObject_" + ViewModelContainerKey;
                string localizedRetString = Util.GetLocalizedString(retString);
                if (string.IsNullOrEmpty(localizedRetString))
                    return retString;
                return localizedRetString;
            }
        }
        [IgnoreDataMember, XmlIgnore]
        public virtual string Info
        {
            get
            {
                string retString = "QueryObject_" + Target.ToString() + "_Info";
                if (!string.IsNullOrEmpty(ViewModelContainerKey))
                    retString = "QueryObject_" + ViewModelContainerKey + "_Info";
                string localizedRetString = Util.GetLocalizedString(retString);
                // Unlike Label, a missing localization falls back to the fixed text 'Info'.
                if (string.IsNullOrEmpty(localizedRetString))
                    return "Info";
                return localizedRetString;
            }
        }
        /// <summary>
        /// The base versions return default values: ValueSet is false and FilterValue is null.
        /// </summary>
        public virtual bool ValueSet { get; }
        public virtual string FilterValue { get; }
        public virtual bool IsActive { get; set; }

        public virtual void LoadFromDataSet(DataSet dSet, string collectionName)
        { }
        /// <summary>
        /// The base copy carries only the constructor fields; derived overrides also call
        /// CopyBaseProperties.
        /// </summary>
        public virtual QueryObject MakeCopy()
        {
            return new QueryObject(Target, MainKey, SubKey, Source, QueryTarget, ChildClassProperties);
        }
        /// <summary>
        /// Copies the shared settings onto qo. Parameters is assigned by reference, so the copy and
        /// this object share one collection, and edits to it show in both.
        /// </summary>
        public void CopyBaseProperties(QueryObject qo)
        {
            qo.DisplayIndex = DisplayIndex;
            qo.SqlConstruction = SqlConstruction;
            qo.SqlWhereConstruction = SqlWhereConstruction;
            qo.ViewModelContainerKey = ViewModelContainerKey;
            qo.WrapInViewModelContainer = WrapInViewModelContainer;
            qo.GetStaticSqlString = GetStaticSqlString;
            qo.IsMenuExpanded = IsMenuExpanded;
            qo.IsVisible = IsVisible;
            qo.StaticSqlStringEnum = StaticSqlStringEnum;
            qo.IsActive = IsActive;
            qo.Parameters = Parameters;
        }
        /// <summary>
        /// Applies ChildClassProperties by name onto the runtime type, so it must run after the
        /// object has its final derived type, as CreateQueryObject does. Keys containing '.' are
        /// skipped, and keys with no matching property are ignored.
        /// </summary>
        public virtual void SetChildClassProperties()
        {
            if (ChildClassProperties != null)
            {
                foreach (var item in ChildClassProperties)
                {
                    if (!item.Key.Contains("."))
                    {
                        var p = this.GetType().GetProperty(item.Key);
                        if (p != null)
                        {
                            if (p.Name == "Parameters")
                            {
                                // The Parameters entry is merged rather than assigned. Its value
                                // is read as a List<KeyValueObject>, and each item is added only
                                // if no existing parameter has the same Key, so existing entries
                                // win.
                                foreach (var propItem in item.ObjectValue as List<KeyValueObject>)
                                {
                                    if (!Parameters.Any(i => i.Key == propItem.Key))
                                    {
                                        Parameters.Add(propItem);
                                    }
                                }
                                continue;
                            }
                            // Convert.ChangeType converts the stored value to the property's type,
                            // e.g. the string "5" to the int 5 for an int property. A value it
                            // can't convert throws.
                            p.SetValue(this, Convert.ChangeType(item.ObjectValue, p.PropertyType), null);
                        }
                    }
                }
            }
        }

        public virtual void TransferValues(QueryObject qo)
        {
            // to be overridden as needed
        }
        public virtual object GetSelectedValue()
        {
            // to be overridden
            return null;
        }
        public virtual void SetSelectedValue(object value)
        {
            // to be overridden
        }
        public virtual bool VerifySelection()
        {
            // to be overridden
            return false;
        }
        #endregion

        /// <summary>
        /// Sets one property by name with the same conversion as SetChildClassProperties; an
        /// unknown name is ignored without error.
        /// </summary>
        public void SetValue(string propertyName, object value)
        {
            var p = this.GetType().GetProperty(propertyName);
            if (p != null)
            {
                p.SetValue(this, Convert.ChangeType(value, p.PropertyType), null);
            }
        }
    }
}
