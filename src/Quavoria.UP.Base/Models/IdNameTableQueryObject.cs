/*
 * Lets a query filter pick one or more entries from an id/name lookup table held in IdNameTable.
 * LoadFromDataSet and UpdateFromDataSet read the matching table from a DataSet, turn rows into
 * items, drop excluded or filtered rows and merge new ids into IdNameTable.Items; LoadFromDataSet
 * also prunes selected items that no longer match. FilterValue, ValueSet, VerifySelection and
 * GetSelectedValue all read IdNameTable.SelectedItems, where an item named "*" is the wildcard.
 * SetChildClassProperties applies configured values by reflection, and MakeCopy and TransferValues
 * carry state between instances.
 */
using Quavoria.UP.Base;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Quavoria.UP.Base.Models
{
    public class IdNameTableQueryObject: QueryObject
    {
        /// <summary>
        /// Only the six- and seven-argument constructors assign this; after the other two it stays
        /// null, and members that read it without a null check, such as ValueSet and MakeCopy, then
        /// throw, while both loaders check for null first.
        /// </summary>
        public IdNameTableData IdNameTable { get; set; }
        /// <summary>
        /// With MultiSelection on and ExcludeWildcard off, the loaders put a wildcard item (Id -1,
        /// Name "*") at the head of the new items.
        /// </summary>
        public bool MultiSelection { get; set; }
        public bool ExcludeWildcard { get; set; }
        public string SortBy { get; set; }
        public override bool ValueSet
        {
            get
            {
                // True only when some selected item is not the wildcard: a selection of just "*"
                // counts as unset, while "*" plus "A" counts as set.
                if (this.IdNameTable.SelectedItems.Count > 0 & this.IdNameTable.SelectedItems.Any(i => i.Name != "*")) 
                { 
                    return true;
                }
                return false;
            }
        }
        public bool IsDropDownOpen { get; set; }
        public IdNameTableQueryObject(): base()
        {
            this.SortBy = "Name";
        }

        /// <summary>
        /// This overload assigns the keys directly and leaves IdNameTable null.
        /// </summary>
        public IdNameTableQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source) : base()
        {
            this.Target = target;
            this.MainKey = mainKey;
            this.SubKey = subKey;
            this.Source = source;
            this.SortBy = "Name";
        }

        public IdNameTableQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            // Creates an empty table keyed by the same main and sub keys, so the loaders and
            // selection members have something to work on.
            this.IdNameTable = new IdNameTableData(mainKey, subKey);
            this.SortBy = "Name";
        }

        public IdNameTableQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties,
        IdNameTableData idNameTableObject,
        bool multiSelection,
        string sortBy) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.IdNameTable = idNameTableObject;
            this.MultiSelection = multiSelection;
            this.SortBy = sortBy;
        }
        /// <summary>
        /// Fills IdNameTable.Items from the DataSet table named after the database and
        /// ReferencedTable, e.g. ParamDb.&lt;ReferencedTable&gt;. Nothing happens when IdNameTable
        /// is null, when Source is not Database or when the table is absent. Existing items are
        /// kept, so repeated calls only add ids that are not yet present.
        /// </summary>
        public override void LoadFromDataSet(DataSet dSet, string collectionName)
        {
            if (this.IdNameTable != null)
            {
                string prefix = this.Target.ToString();
                if (this.Source == QueryObjectSource.Database)
                {
                    string tableName = "";
                    // Only ParamDb and ResultDb produce a table name; for any other QueryTarget
                    // the name stays empty.
                    if (this.QueryTarget == QuavoriaDbType.ParamDb)
                    {
                        tableName = "ParamDb." + this.IdNameTable.ReferencedTable;
                    }
                    else if (this.QueryTarget == QuavoriaDbType.ResultDb)
                    {
                        tableName = "ResultDb." + this.IdNameTable.ReferencedTable;
                    }
                    if (dSet.Tables.Contains(tableName))
                    {
                        List<IdNameTableItem> idNameTableItems = new List<IdNameTableItem>();
                        if (MultiSelection & !this.ExcludeWildcard)
                        {
                            idNameTableItems.Add(new IdNameTableItem(-1, "*", "*", prefix));
                        }
                        IdNameTableItem newItem = new IdNameTableItem();
                        foreach (DataRow row in dSet.Tables[tableName].Rows)
                        {
                            // For localized tables the resource key is the name with <, >, #, $
                            // and % removed: splitting on those characters and concatenating the
                            // pieces turns "<Pos#1>" into "Pos1", giving the key
                            // IdNameTable_<ReferencedTable>.Pos1. The raw name is kept as Name.
                            if (this.IdNameTable.LocalizedString) 
                            {
                                string name = row[this.IdNameTable.NameAlias].ToString();
                                char[] charsToTrim = { '<', '>', '#', '$', '%' };
                                string resourceKeyName = string.Concat(name.Split(charsToTrim, System.StringSplitOptions.RemoveEmptyEntries));
                                string resourceKey = "IdNameTable_" + this.IdNameTable.ReferencedTable + "." + resourceKeyName;
                                string locName = Util.GetLocalizedString(resourceKey);

                                // The Id column goes through Convert.ToInt32, so it must hold a
                                // value convertible to int; DBNull there throws.
                                newItem = new IdNameTableItem(System.Convert.ToInt32(row[this.IdNameTable.IdAlias]), name, resourceKey, prefix);
                            }
                            else
                            {
                                newItem = new IdNameTableItem(System.Convert.ToInt32(row[this.IdNameTable.IdAlias]), row[this.IdNameTable.NameAlias].ToString(), prefix);
                                // IsAvailable is copied only when the column exists and is not
                                // DBNull, and the cast needs a boolean column; the localized
                                // branch does not read it at all.
                                if (row.Table.Columns.Contains("IsAvailable") && row["IsAvailable"] != System.DBNull.Value)
                                {
                                    newItem.IsAvailable = (bool)row["IsAvailable"];
                                }
                            }
                            if (row.Table.Columns.Contains("AddInfo") && row["AddInfo"] != System.DBNull.Value)
                            {
                                newItem.AddInfo = row["AddInfo"];
                            }

                            // A row is dropped when its id is in ExcludedIdValues, or when its
                            // filter column holds a value missing from a non-empty
                            // FilterColumnValues. A DBNull filter value skips that check and keeps
                            // the row, and an empty FilterColumnValues accepts every value.
                            bool include = true;
                            if (this.IdNameTable.ExcludedIdValues.Count > 0 && this.IdNameTable.ExcludedIdValues.Contains(newItem.Id))
                            {
                                include = false;
                            }
                            if (!string.IsNullOrEmpty(this.IdNameTable.FilterColumn) && row[this.IdNameTable.FilterColumn] != System.DBNull.Value)
                            {
                                newItem.FilterId = System.Convert.ToInt32(row[this.IdNameTable.FilterColumn]);
                                if (this.IdNameTable.FilterColumnValues.Count > 0 && !this.IdNameTable.FilterColumnValues.Contains(newItem.FilterId))
                                {
                                    include = false;
                                }
                            }
                            if (include)
                            {
                                idNameTableItems.Add(newItem);
                            }
                        }
                        // Merging by Id keeps Items free of duplicates across calls, the wildcard
                        // with Id -1 included, and never removes items that have vanished from the
                        // table.
                        foreach (IdNameTableItem newitem in idNameTableItems)
                        {
                            if (!IdNameTable.Items.Any(i => i.Id == newitem.Id))
                            {
                                IdNameTable.Items.Add(newitem);
                            }
                        }

                        // Selected items are matched to loaded items by Name, not by Id, and any
                        // selected item with no matching name is removed.
                        if (IdNameTable.Items.Count > 0)
                        {
                            if (this.IdNameTable.SelectedItems != null && this.IdNameTable.SelectedItems.Count > 0)
                            {
                                for (int i = 0; i < this.IdNameTable.SelectedItems.Count; i++)
                                {
                                    IdNameTableItem selectedItem = this.IdNameTable.SelectedItems[i];
                                    if (!this.IdNameTable.Items.Any(j => j.Name == selectedItem.Name))
                                    {
                                        this.IdNameTable.SelectedItems.RemoveAt(i);
                                        // Stepping back after RemoveAt keeps the next item from
                                        // being skipped: with [A, X, B] and X missing, removing at
                                        // 1 moves B to index 1, and the i-- makes the loop check
                                        // index 1 again.
                                        i--;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds rows that have appeared in the table since the last load and marks each new item
        /// IsUpdated; unlike LoadFromDataSet it neither reads AddInfo nor prunes the selection.
        /// </summary>
        public void UpdateFromDataSet(DataSet dSet, string collectionName)
        {
            if (this.IdNameTable != null)
            {
                string prefix = this.Target.ToString();
                if (this.Source == QueryObjectSource.Database)
                {
                    string tableName = "";
                    if (this.QueryTarget == QuavoriaDbType.ParamDb)
                    {
                        tableName = "ParamDb." + this.IdNameTable.ReferencedTable;
                    }
                    else if (this.QueryTarget == QuavoriaDbType.ResultDb)
                    {
                        tableName = "ResultDb." + this.IdNameTable.ReferencedTable;
                    }
                    if (dSet.Tables.Contains(tableName))
                    {
                        // The rescan runs only when the row count differs from Items.Count. Items
                        // may include the wildcard, so 5 rows against 6 items (wildcard plus 5)
                        // still trigger a rescan, which adds nothing because every id is already
                        // present. A change that leaves the counts equal is not picked up.
                        if (dSet.Tables[tableName].Rows.Count != IdNameTable.Items.Count)
                        {
                            List<IdNameTableItem> idNameTableItems = new List<IdNameTableItem>();
                            if (MultiSelection & !this.ExcludeWildcard)
                            {
                                idNameTableItems.Add(new IdNameTableItem(-1, "*", "*", prefix));
                            }
                            IdNameTableItem newItem = new IdNameTableItem();
                            foreach (DataRow row in dSet.Tables[tableName].Rows)
                            {
                                if (this.IdNameTable.LocalizedString)
                                {
                                    string name = row[this.IdNameTable.NameAlias].ToString();
                                    char[] charsToTrim = { '<', '>', '#', '$', '%' };
                                    string resourceKeyName = string.Concat(name.Split(charsToTrim, System.StringSplitOptions.RemoveEmptyEntries));
                                    string resourceKey = "IdNameTable_" + this.IdNameTable.ReferencedTable + "." + resourceKeyName;
                                    string locName = Util.GetLocalizedString(resourceKey);

                                    newItem = new IdNameTableItem(System.Convert.ToInt32(row[this.IdNameTable.IdAlias]), name, resourceKey, prefix);
                                }
                                else
                                {
                                    newItem = new IdNameTableItem(System.Convert.ToInt32(row[this.IdNameTable.IdAlias]), row[this.IdNameTable.NameAlias].ToString(), prefix);
                                    if (row.Table.Columns.Contains("IsAvailable") && row["IsAvailable"] != System.DBNull.Value)
                                    {
                                        newItem.IsAvailable = (bool)row["IsAvailable"];
                                    }
                                }
                                bool include = true;
                                if (this.IdNameTable.ExcludedIdValues.Count > 0 && this.IdNameTable.ExcludedIdValues.Contains(newItem.Id))
                                {
                                    include = false;
                                }
                                if (!string.IsNullOrEmpty(this.IdNameTable.FilterColumn) && row[this.IdNameTable.FilterColumn] != System.DBNull.Value)
                                {
                                    newItem.FilterId = System.Convert.ToInt32(row[this.IdNameTable.FilterColumn]);
                                    if (this.IdNameTable.FilterColumnValues.Count > 0 && !this.IdNameTable.FilterColumnValues.Contains(newItem.FilterId))
                                    {
                                        include = false;
                                    }
                                }
                                if (include)
                                {
                                    idNameTableItems.Add(newItem);
                                }
                            }
                            foreach (IdNameTableItem newitem in idNameTableItems)
                            {
                                // This is the same Id-based merge as in LoadFromDataSet, and only
                                // ids not already present get IsUpdated set.
                                if (IdNameTable.Items.Any(i => i.Id == newitem.Id) == false)
                                {
                                    newitem.IsUpdated = true;
                                    IdNameTable.Items.Add(newitem);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds display text from the selection. With WrapInViewModelContainer set, only the six
        /// listed targets produce text, in the form "&lt;label&gt;: &lt;names&gt;", e.g. "Shift:
        /// Early, Late", and other targets give an empty string. Without it the text is just the
        /// names. A selected wildcard turns the names into "*", and an empty selection gives an
        /// empty string.
        /// </summary>
        public override string FilterValue
        {
            get
            {
                string result = "";
                if (WrapInViewModelContainer)
                {
                    if (this.Target == QueryObjectTarget.ErrorGroups ||
                        this.Target == QueryObjectTarget.ReferenceUnits ||
                        this.Target == QueryObjectTarget.ErrorCategories ||
                        this.Target == QueryObjectTarget.Type ||
                        this.Target == QueryObjectTarget.BaseType ||
                        this.Target == QueryObjectTarget.ShiftNames)
                    {
                        // The Label is the prefix unless a static enum value is set; then the
                        // prefix becomes the localized text for
                        // Enum_<ViewModelContainerKey>.<member>, a key built only for the five
                        // enum types checked below.
                        string fvalue = this.Label;
                        string enumResourceKey = "";
                        if (this.StaticSqlStringEnum != null)
                        {
                            string typeName = this.StaticSqlStringEnum.GetType().Name;
                            if (typeName == "ErrorGroups")
                            {
                                var qoFilter = (Quavoria.UP.Base.Models.ErrorGroups)this.StaticSqlStringEnum;
                                enumResourceKey = "Enum_" + this.ViewModelContainerKey + "." + qoFilter.ToString();
                            }
                            else if (typeName == "ErrorCategories")
                            {
                                var qoFilter = (Quavoria.UP.Base.Models.ErrorCategories)this.StaticSqlStringEnum;
                                enumResourceKey = "Enum_" + this.ViewModelContainerKey + "." + qoFilter.ToString();
                            }
                            else if (typeName == "BaseTypeOrType")
                            {
                                var qoFilter = (Quavoria.UP.Base.Models.BaseTypeOrType)this.StaticSqlStringEnum;
                                enumResourceKey = "Enum_" + this.ViewModelContainerKey + "." + qoFilter.ToString();
                            }
                            else if (typeName == "ReferenceUnits")
                            {
                                var qoFilter = (Quavoria.UP.Base.Models.ReferenceUnits)this.StaticSqlStringEnum;
                                enumResourceKey = "Enum_" + this.ViewModelContainerKey + "." + qoFilter.ToString();
                            }
                            else if (typeName == "ShiftNames")
                            {
                                var qoFilter = (Quavoria.UP.Base.Models.ShiftNames)this.StaticSqlStringEnum;
                                enumResourceKey = "Enum_" + this.ViewModelContainerKey + "." + qoFilter.ToString();
                            }
                            fvalue = Util.GetLocalizedString(enumResourceKey);
                        }
                        if (this.IdNameTable.SelectedItems.Count > 0)
                        {
                            if (this.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                            {
                                result = fvalue + ": *";
                            }
                            else
                            {
                                // Items with a ResourceKey show its localized text and the rest
                                // show Name, joined with a comma and a space.
                                result = fvalue + ": " + string.Join(", ", this.IdNameTable.SelectedItems.Select(j => !string.IsNullOrEmpty(j.ResourceKey) ? Util.GetLocalizedString(j.ResourceKey) : j.Name));
                            }
                        }
                    }
                }
                else
                {
                    if (this.IdNameTable.SelectedItems.Count > 0)
                    {
                        if (this.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                        {
                            result = "*";
                        }
                        else
                        {
                            result = string.Join(", ", this.IdNameTable.SelectedItems.Select(j => !string.IsNullOrEmpty(j.ResourceKey) ? Util.GetLocalizedString(j.ResourceKey) : j.Name));
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// The copy gets IdNameTable.MakeCopy() instead of the same reference, which replaces the
        /// table the six-argument constructor creates; IdNameTable must be non-null here.
        /// </summary>
        public override QueryObject MakeCopy()
        {
            IdNameTableQueryObject newObject = new IdNameTableQueryObject(this.Target, this.MainKey, this.SubKey,
                this.Source, this.QueryTarget, this.ChildClassProperties)
            {
                MultiSelection = this.MultiSelection,
                IdNameTable = this.IdNameTable.MakeCopy(),
                ExcludeWildcard = this.ExcludeWildcard,
                SortBy = this.SortBy
            };
            this.CopyBaseProperties(newObject);
            return newObject;
        }

        /// <summary>
        /// Applies each configured key/value to this object by reflection. A dotted key such as
        /// IdNameTable.ReferencedTable resolves its first part to a property of this type and its
        /// second to a property of that property's type. The value is then always set on
        /// IdNameTable, and parts after the second are ignored. Values are converted to the
        /// property's type with Convert.ChangeType.
        /// </summary>
        public override void SetChildClassProperties()
        {
            if (this.ChildClassProperties != null)
            {
                foreach (KeyValueObject kvo in this.ChildClassProperties)
                {
                    if (kvo.Key.Contains("."))
                    {
                        PropertyInfo selectPropertyInfo = this.GetType().GetProperty(kvo.Key.Split('.')[0]);
                        if (selectPropertyInfo != null)
                        {
                            PropertyInfo propInfo = selectPropertyInfo.PropertyType.GetProperty(kvo.Key.Split('.')[1]);
                            if(propInfo != null)
                            {
                                propInfo.SetValue(this.IdNameTable, System.Convert.ChangeType(kvo.ObjectValue, propInfo.PropertyType));
                            }
                        }
                    }
                    else
                    {
                        // An undotted key must name a public property of this type, because the
                        // lookup result is used without a null check. Parameters is merged rather
                        // than replaced: each entry from the supplied list is added only when its
                        // Key is not yet present.
                        PropertyInfo propInfo = this.GetType().GetProperty(kvo.Key);
                        if(propInfo.Name == "Parameters")
                        {
                            foreach (KeyValueObject item in kvo.ObjectValue as List<KeyValueObject>)
                            {
                                if(!this.Parameters.Any(i => i.Key == item.Key))
                                {
                                    this.Parameters.Add(item);
                                }
                            }
                        }
                        else
                        {
                            propInfo.SetValue(this, System.Convert.ChangeType(kvo.ObjectValue, propInfo.PropertyType));
                        }                        
                    }
                }
            }
        }

        public override void TransferValues(QueryObject qo)
        {
            // qo must be an IdNameTableQueryObject. Its selected items are added to this selection
            // through AddToSelectedItems, and the current selection is kept.
            foreach (IdNameTableItem item in (qo as IdNameTableQueryObject).IdNameTable.SelectedItems)
            {
                this.IdNameTable.AddToSelectedItems(item);
            }
        }
        public override object GetSelectedValue()
        {
            // Enumerable.First throws on an empty selection, so call this only after
            // VerifySelection has returned true.
            return this.IdNameTable.SelectedItems.First();
        }
        public override bool VerifySelection()
        {
            // Valid only when exactly one item is selected and it is not the wildcard: no items,
            // two items or a lone "*" all fail.
            if (!(this.IdNameTable.SelectedItems.Count == 1) | this.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
            {
                return false;
            }
            return true;
        }
    }
}
