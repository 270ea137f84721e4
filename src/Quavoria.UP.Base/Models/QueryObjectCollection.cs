/*
 * Holds the named set of query filters for one view model, keyed by their QueryObjectTarget,
 * together with the connection strings, SQL select text, extra where conditions and included keys
 * that go with them. Initialize builds or merges the filters from definitions, CopyFrom and
 * MakeCopy move settings between sets, and LoadFromDataSet and UpdateIdNameTableDataSet pass a
 * DataSet to each filter. The selection methods look only at active IdNameTable filters among the
 * given targets and multiply their selection sizes to decide whether, and into how many,
 * combinations a query splits. Warnings go out through Project.UiMessage and are also handed back
 * as strings. Every lookup matches by Target and takes the first hit.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Utility;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace Quavoria.UP.Base.Models
{
    public class QueryObjectCollection
    {
        #region Attributes
        /// <summary>
        /// Backing list for QueryObjects; the setter stores the given reference as is, so the
        /// caller's list and this one are the same object.
        /// </summary>
        private List<QueryObject> queryObjects;
        #endregion

        #region Properties
        public string ViewModel { get; set; }
        public string Name { get; set; }
        public string ResultDbConnectionString { get; set; }
        public string ParamDbConnectionString { get; set; }
        public QuavoriaDbType QueryTarget { get; set; }
        /// <summary>
        /// Not written to XML, so a deserialized collection starts with no select string until one
        /// is assigned or copied in by CopyFrom.
        /// </summary>
        [XmlIgnore]
        public string SqlSelectString { get; set; }
        public List<AdditionalWhereCondition> SqlAdditionalWhereConditions { get; set; }
        public List<QueryObjectTarget> IncludedKeys { get; set; }
        public List<QueryObject> QueryObjects
        {
            get
            {
                // With Serialize true the getter builds a new list of only the active filters, so
                // XML output leaves inactive ones out; anything added to that returned list never
                // reaches the backing list.
                return Serialize ? queryObjects.Where(i => i.IsActive).ToList() : queryObjects;
            }
            set
            {
                queryObjects = value;
            }
        }
        /// <summary>
        /// Not persisted itself; it only switches the QueryObjects getter between the full list and
        /// the active-only copy.
        /// </summary>
        [XmlIgnore]
        public bool Serialize { get; set; }
        #endregion Properties


        #region Constructor+Init
        /// <summary>
        /// Parameterless constructor, as XmlSerializer needs one; it creates empty lists so the Add
        /// and Any calls elsewhere never start on null.
        /// </summary>
        public QueryObjectCollection()
        {
            QueryObjects = new List<QueryObject>();
            SqlAdditionalWhereConditions = new List<AdditionalWhereCondition>();
            IncludedKeys = new List<QueryObjectTarget>();
        }

        public QueryObjectCollection(string name, string viewModel)
        {
            ViewModel = viewModel;
            Name = name;
            QueryObjects = new List<QueryObject>();
            SqlAdditionalWhereConditions = new List<AdditionalWhereCondition>();
            IncludedKeys = new List<QueryObjectTarget>();
        }


        /// <summary>
        /// Merges definitions into the current filters: a definition whose Target is missing
        /// becomes a new filter, while an existing one only gains IdNameTable items and parameters
        /// it lacks, and nothing already present is overwritten.
        /// </summary>
        public void Initialize(string viewModel, List<QueryObjectInfo> queryObjectsDefinitions, bool restore)
        {
            ViewModel = viewModel;
            // A blank or null Name becomes "Default"; a name that is already set is kept.
            if (string.IsNullOrEmpty(Name))
                Name = "Default";
            foreach (QueryObjectInfo qoi in queryObjectsDefinitions)
            {
                if (!QueryObjects.Any(i => i.Target == qoi.Target))
                {
                    QueryObject qo = qoi.CreateQueryObject();
                    // With restore true, a newly created filter that comes up active is switched
                    // off and its menu collapsed, so a restored set shows only the filters it
                    // actually saved.
                    if (restore && qo.IsActive)
                    {
                        qo.IsActive = false;
                        qo.IsMenuExpanded = false;
                    }
                    QueryObjects.Add(qo);
                }
                else
                {
                    QueryObject qo = QueryObjects.Where(i => i.Target == qoi.Target).First();
                    // For an existing IdNameTable filter, definition items are added only when no
                    // item with the same Id exists. Example: stored Ids 1 and 2, definition Ids 2
                    // and 3, result 1, 2, 3.
                    if (qoi.ChildClassProperties.Any(i => i.Key == "IdNameTable.Items"))
                    {
                        IdNameTableQueryObject itQo = qo as IdNameTableQueryObject;
                        if (itQo != null)
                        {
                            List<IdNameTableItem> items = qoi.ChildClassProperties.Where(i => i.Key == "IdNameTable.Items").First().ObjectValue as List<IdNameTableItem>;
                            if (items != null)
                            {
                                foreach (IdNameTableItem item in items)
                                {
                                    if (!itQo.IdNameTable.Items.Any(i => i.Id == item.Id))
                                        itQo.IdNameTable.Items.Add(item);
                                }
                            }
                        }
                    }
                    // The parameter merge also needs the filter to be an IdNameTableQueryObject;
                    // other filter types get no parameters from the definition.
                    if (qoi.ChildClassProperties.Any(i => i.Key == "Parameters"))
                    {
                        IdNameTableQueryObject paramQo = qo as IdNameTableQueryObject;
                        if (paramQo != null)
                        {
                            List<KeyValueObject> parameters = qoi.ChildClassProperties.Where(i => i.Key == "Parameters").First().ObjectValue as List<KeyValueObject>;
                            if (parameters != null)
                            {
                                foreach (KeyValueObject item in parameters)
                                {
                                    // Keys already present keep their stored value; only keys the
                                    // filter lacks are added.
                                    if (!paramQo.Parameters.Any(i => i.Key == item.Key))
                                        paramQo.Parameters.Add(item);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion Constructor+Init


        public void LoadFromDataSet(DataSet dSet)
        {
            foreach (QueryObject qo in QueryObjects)
            {
                // GetType gives the runtime type, so a class derived from this one passes its own
                // name rather than this class's name.
                qo.LoadFromDataSet(dSet, this.GetType().Name);
            }
        }


        public void UpdateIdNameTableDataSet(DataSet dSet)
        {
            // Only IdNameTable filters are updated; other filter types are left alone.
            foreach (IdNameTableQueryObject qo in QueryObjects.Where(i => i is IdNameTableQueryObject))
            {
                qo.UpdateFromDataSet(dSet, this.GetType().Name);
            }
        }


        /// <summary>
        /// The new set gets its own filter objects through each filter's MakeCopy, but IncludedKeys
        /// and SqlAdditionalWhereConditions are assigned by reference, so later changes to those
        /// lists show up in both sets.
        /// </summary>
        public QueryObjectCollection MakeCopy(string newSettingsName, string viewModel)
        {
            // The object initializer runs after the constructor, so the empty IncludedKeys and
            // condition lists the constructor creates are replaced here.
            QueryObjectCollection newQOC = new QueryObjectCollection(newSettingsName, viewModel)
            {
                IncludedKeys = this.IncludedKeys,
                ParamDbConnectionString = this.ParamDbConnectionString,
                ResultDbConnectionString = this.ResultDbConnectionString,
                QueryTarget = this.QueryTarget,
                SqlAdditionalWhereConditions = this.SqlAdditionalWhereConditions,
                SqlSelectString = this.SqlSelectString
            };
            // Goes through the QueryObjects getter, so when Serialize is true only active filters
            // are copied.
            foreach (QueryObject qo in QueryObjects)
            {
                newQOC.QueryObjects.Add(qo.MakeCopy());
            }
            return newQOC;
        }


        /// <summary>
        /// Copies settings from another set into the filters this set already has, matched by
        /// Target; source filters with no counterpart here are ignored, and no filter is added or
        /// removed.
        /// </summary>
        public void CopyFrom(QueryObjectCollection qoc)
        {
            this.IncludedKeys = qoc.IncludedKeys;
            this.ParamDbConnectionString = qoc.ParamDbConnectionString;
            this.ResultDbConnectionString = qoc.ResultDbConnectionString;
            this.QueryTarget = qoc.QueryTarget;
            this.SqlAdditionalWhereConditions = qoc.SqlAdditionalWhereConditions;
            this.SqlSelectString = qoc.SqlSelectString;

            foreach (QueryObject qo in this.QueryObjects)
            {
                if (qoc.QueryObjects.Any(i => i.Target == qo.Target))
                {
                    QueryObject copyFrom = qoc.QueryObjects.Where(i => i.Target == qo.Target).First();
                    qo.IsActive = copyFrom.IsActive;
                    qo.GetStaticSqlString = copyFrom.GetStaticSqlString;
                    qo.StaticSqlStringEnum = copyFrom.StaticSqlStringEnum;
                    qo.IsActive = copyFrom.IsActive;
                    qo.IsMenuExpanded = copyFrom.IsMenuExpanded;
                    // Parameters are merged by key: matching values are overwritten, missing keys
                    // are added as new KeyValueObjects, and keys found only here stay unchanged.
                    foreach (KeyValueObject parameter in copyFrom.Parameters)
                    {
                        if (qo.Parameters.Any(i => i.Key == parameter.Key))
                            qo.Parameters.Where(i => i.Key == parameter.Key).First().ObjectValue = parameter.ObjectValue;
                        else
                            qo.Parameters.Add(new KeyValueObject(parameter.Key, parameter.ObjectValue));
                    }
                }
                // The type-specific values are chosen by this filter's type; the source filter
                // with the same Target must be of that same type, because the cast result is used
                // without a null check.
                IdNameTableQueryObject idtqo = qo as IdNameTableQueryObject;
                if (idtqo != null)
                {
                    if (qoc.QueryObjects.Any(i => i.Target == idtqo.Target))
                    {
                        IdNameTableQueryObject copyFrom = qoc.QueryObjects.Where(i => i.Target == idtqo.Target).First() as IdNameTableQueryObject;

                        // The table comes in through MakeCopy rather than by reference, so
                        // selection changes in one set do not touch the other.
                        idtqo.IdNameTable = copyFrom.IdNameTable.MakeCopy();
                    }
                }
                else
                {
                    DateTimeQueryObject dtqo = qo as DateTimeQueryObject;
                    if (dtqo != null)
                    {
                        if (qoc.QueryObjects.Any(i => i.Target == dtqo.Target))
                        {
                            DateTimeQueryObject copyFrom = qoc.QueryObjects.Where(i => i.Target == dtqo.Target).First() as DateTimeQueryObject;

                            // Both the relative part (N and TimeBase) and the absolute From/Until
                            // bounds are copied, so whichever mode the source used carries over.
                            dtqo.N = copyFrom.N;
                            dtqo.TimeBase = copyFrom.TimeBase;
                            dtqo.From = copyFrom.From;
                            dtqo.Until = copyFrom.Until;
                        }
                    }
                    else
                    {
                        BooleanQueryObject bqo = qo as BooleanQueryObject;
                        if (bqo != null)
                        {
                            if (qoc.QueryObjects.Any(i => i.Target == bqo.Target))
                            {
                                BooleanQueryObject copyFrom = qoc.QueryObjects.Where(i => i.Target == bqo.Target).First() as BooleanQueryObject;

                                bqo.IsFalse = copyFrom.IsFalse;
                                bqo.IsTrue = copyFrom.IsTrue;
                            }
                        }
                        else
                        {
                            ValueListQueryObject vlqo = qo as ValueListQueryObject;
                            if (vlqo != null)
                            {
                                if (qoc.QueryObjects.Any(i => i.Target == vlqo.Target))
                                {
                                    ValueListQueryObject copyFrom = qoc.QueryObjects.Where(i => i.Target == vlqo.Target).First() as ValueListQueryObject;

                                    // ValueList is assigned directly, together with the parse and
                                    // exclude options that control how that list is read.
                                    vlqo.ValueList = copyFrom.ValueList;
                                    vlqo.ParseSerialLength = copyFrom.ParseSerialLength;
                                    vlqo.ParseSerialStart = copyFrom.ParseSerialStart;
                                    vlqo.ParseSerial = copyFrom.ParseSerial;
                                    vlqo.Exclude = copyFrom.Exclude;
                                    vlqo.ShowExclude = copyFrom.ShowExclude;
                                    vlqo.ShowParse = copyFrom.ShowParse;
                                }
                            }
                            else
                            {
                                ValueRangeQueryObject vrqo = qo as ValueRangeQueryObject;
                                if (vrqo != null)
                                {
                                    if (qoc.QueryObjects.Any(i => i.Target == vrqo.Target))
                                    {
                                        ValueRangeQueryObject copyFrom = qoc.QueryObjects.Where(i => i.Target == vrqo.Target).First() as ValueRangeQueryObject;
                                        vrqo.From = copyFrom.From;
                                        vrqo.To = copyFrom.To;
                                    }
                                }
                                else
                                {
                                    TopNQueryObject tnqo = qo as TopNQueryObject;
                                    if (tnqo != null)
                                    {
                                        if (qoc.QueryObjects.Any(i => i.Target == tnqo.Target))
                                        {
                                            TopNQueryObject copyFrom = qoc.QueryObjects.Where(i => i.Target == tnqo.Target).First() as TopNQueryObject;
                                            tnqo.N = copyFrom.N;
                                            // Target is reassigned from a source filter that was
                                            // found by this same Target, so its value stays the
                                            // same.
                                            tnqo.Target = copyFrom.Target;
                                            tnqo.OrderBy = copyFrom.OrderBy;
                                            tnqo.SortDirection = copyFrom.SortDirection;
                                            tnqo.UseAsProxy = copyFrom.UseAsProxy;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the first filter with the same Target, or just adds when there is none; the new
        /// filter always goes to the end of the list, so replacing one changes the order.
        /// </summary>
        public void AddToList(QueryObject qo)
        {
            if (QueryObjects.Any(i => i.Target == qo.Target))
                QueryObjects.Remove(QueryObjects.Where(i => i.Target == qo.Target).First());
            QueryObjects.Add(qo);
        }

        public void AddAdditionalWhereConditions(AdditionalWhereCondition awc)
        {
            // A condition counts as a duplicate only when both Key and ObjectValue match; because
            // Equals is called on the stored ObjectValue, stored conditions are expected to have a
            // non-null value.
            if (!SqlAdditionalWhereConditions.Any(i => i.Key == awc.Key & i.ObjectValue.Equals(awc.ObjectValue)))
                SqlAdditionalWhereConditions.Add(awc);
        }

        public void ClearIncludedKeys()
        {
            // IncludedKeys can be null after it is assigned through its public setter, so the null
            // check guards Clear.
            if (IncludedKeys != null)
                IncludedKeys.Clear();
        }

        /// <summary>
        /// Returns every combination of items across the filters that select more than one value,
        /// one list per combination, or an empty list when the product of the counts is not between
        /// 2 and 9.
        /// </summary>
        public List<List<IdNameTableItem>> GetSelectionPermutations(List<QueryObjectTarget> selectionTargets)
        {
            SortedList<string, List<IdNameTableItem>> foundItems = new SortedList<string, List<IdNameTableItem>>();
            // Running product of the choice counts; it starts at 1 so that filters contributing
            // nothing leave it unchanged.
            long count = 1;

            // Only active IdNameTable filters among the given targets take part, and a
            // SqlWhereConstruction of Omit leaves a filter out of the product entirely.
            foreach (IdNameTableQueryObject qo in QueryObjects.Where(i => (i is IdNameTableQueryObject) & selectionTargets.Contains(i.Target) & i.IsActive & i.SqlWhereConstruction != SqlWhere.Omit))
            {
                // A filter whose Concatenate parameter is true is skipped, so its selection stays
                // inside one query instead of multiplying the combinations.
                if (!qo.Parameters.Any(i => i.Key == "Concatenate" && i.ObjectValue.Equals(true)))
                {
                    if (qo.IdNameTable.SelectedItems.Count > 1)   //It's only important to browse thru selected items when
                    {
                        // The "*" entry is dropped from an explicit multi-selection. Keys are the
                        // target names, so two active IdNameTable filters with the same Target
                        // would make SortedList.Add throw.
                        foundItems.Add(qo.Target.ToString(), qo.IdNameTable.SelectedItems.Where(i => i.Name != "*").ToList());
                        count *= qo.IdNameTable.SelectedItems.Where(i => i.Name != "*").Count();
                    }
                    else if ((qo.IdNameTable.SelectedItems.Count == 1) & qo.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                    {
                        // A lone "*" selection stands for all concrete items of the table.
                        foundItems.Add(qo.Target.ToString(), qo.IdNameTable.Items.Where(i => i.Name != "*").ToList());
                        count *= qo.IdNameTable.Items.Where(i => i.Name != "*").Count();
                    }
                }
            }
            // Example: filters with 3 and 2 chosen values give count 6, so the six combinations
            // are returned; 3 and 4 give 12, and a single concrete selection gives 1, and both of
            // those return an empty list.
            return (count > 1 & count < 10) ? Util.AllCombinationsOf(foundItems) : new List<List<IdNameTableItem>>();
        }

        /// <summary>
        /// Returns true when the active IdNameTable selections among the targets would produce more
        /// than one curve, counting the same way as the other selection checks.
        /// </summary>
        public bool Check4MultipleCurve(List<QueryObjectTarget> selectionTargets)
        {
            long count = 1;

            foreach (IdNameTableQueryObject qo in QueryObjects.Where(i => (i is IdNameTableQueryObject) & selectionTargets.Contains(i.Target) & i.IsActive & i.SqlWhereConstruction != SqlWhere.Omit))
            {
                // Concatenate filters are skipped only when the parameter exists and its value
                // equals true; a stored false still counts.
                if (qo.Parameters.Any(i => i.Key == "Concatenate"))
                    if (qo.Parameters.Where(i => i.Key == "Concatenate").First().ObjectValue.Equals(true))
                        continue;
                // Unlike GetSelectionPermutations, a "*" inside a multi-selection is counted here.
                // Example: 3 selected values give count 3 and true; one concrete value leaves 1
                // and false; "*" over a table with no concrete items multiplies by 0 and gives
                // false.
                if (qo.IdNameTable.SelectedItems.Count > 1)   //It´s only important to browse thru selected items when
                    count *= qo.IdNameTable.SelectedItems.Count;
                else if ((qo.IdNameTable.SelectedItems.Count == 1) & qo.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                    count *= qo.IdNameTable.Items.Where(i => i.Name != "*").Count();
            }
            if (count > 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Limits the number of queries: computes the product of selection sizes and, when it
        /// exceeds maxCount, sets message, shows a warning and returns false.
        /// </summary>
        public bool CheckSelectionPermutations(List<QueryObjectTarget> selectionTargets, int maxCount, ref string message)
        {
            long count = 1;

            foreach (IdNameTableQueryObject qo in QueryObjects.Where(i => (i is IdNameTableQueryObject) & selectionTargets.Contains(i.Target) & i.IsActive & i.SqlWhereConstruction != SqlWhere.Omit))
            {
                if (qo.Parameters.Any(i => i.Key == "Concatenate"))
                    if (qo.Parameters.Where(i => i.Key == "Concatenate").First().ObjectValue.Equals(true))
                        continue;
                if (qo.IdNameTable.SelectedItems.Count > 1)   //It´s only important to browse thru selected items when
                    count *= qo.IdNameTable.SelectedItems.Count;
                else if ((qo.IdNameTable.SelectedItems.Count == 1) & qo.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                {
                    // For a wildcard, only enabled concrete items count, and a table with none
                    // left is skipped so it cannot force the product to 0.
                    int n = qo.IdNameTable.Items.Where(i => i.Name != "*" & i.IsEnabled).Count();
                    if (n != 0)
                        count *= n;
                }
                else if (qo.IdNameTable.SelectedItems.Count == 0)
                {
                    // An empty selection counts as all enabled concrete items, and here a count of
                    // 0 does multiply in, which brings the whole product to 0. Example: 4 selected
                    // values times 5 enabled items behind an empty selection gives 20, which fails
                    // against maxCount 10.
                    count *= qo.IdNameTable.Items.Where(i => i.Name != "*" & i.IsEnabled).Count();
                }
            }

            // The check is strictly greater than, so a product equal to maxCount passes.
            if (count > maxCount)
            {
                message = LangResource.QueryObject_CheckSelectionPermutations1 + " " + count.ToString() + " " + LangResource.QueryObject_CheckSelectionPermutations2 + " " + maxCount.ToString() + " " + LangResource.QueryObject_CheckSelectionPermutations3;
                Project.UiMessage.Display(message, message, Project.UiMessage.eType.Warning);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Same product as CheckSelectionPermutations but without the Concatenate skip and without
        /// any UI message; it returns the text only for a product above 1 and an empty string
        /// otherwise.
        /// </summary>
        public string GetSelectionPermutationsCount(List<QueryObjectTarget> selectionTargets)
        {
            long count = 1;

            foreach (IdNameTableQueryObject qo in QueryObjects.Where(i => (i is IdNameTableQueryObject) & selectionTargets.Contains(i.Target) & i.IsActive & i.SqlWhereConstruction != SqlWhere.Omit))
            {
                if (qo.IdNameTable.SelectedItems.Count > 1)   //It´s only important to browse thru selected items when
                    count *= qo.IdNameTable.SelectedItems.Count;
                else if ((qo.IdNameTable.SelectedItems.Count == 1) & qo.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                {
                    int n = qo.IdNameTable.Items.Where(i => i.Name != "*" & i.IsEnabled).Count();
                    if (n != 0)
                        count *= n;
                }
                else if (qo.IdNameTable.SelectedItems.Count == 0)
                {
                    count *= qo.IdNameTable.Items.Where(i => i.Name != "*" & i.IsEnabled).Count();
                }
            }
            if (count > 1)
            {
                return LangResource.QueryObject_CheckSelectionPermutations1 + " " + count.ToString() + " " + LangResource.QueryObject_CheckSelectionPermutations2;
            }

            return "";
        }

        /// <summary>
        /// Requires exactly one filter with a multiple selection, which means more than one value
        /// or a lone "*"; it counts filters, not combinations, and returns true only when that
        /// count is 1.
        /// </summary>
        public bool CheckUniqueMultipleSelection(List<QueryObjectTarget> selectionTargets, ref string message)
        {
            SortedList<string, List<IdNameTableItem>> foundItems = new SortedList<string, List<IdNameTableItem>>();
            long valueCount = 0;

            foreach (IdNameTableQueryObject qo in QueryObjects.Where(i => (i is IdNameTableQueryObject) & selectionTargets.Contains(i.Target) & i.IsActive & i.SqlWhereConstruction != SqlWhere.Omit))
            {
                if (qo.IdNameTable.SelectedItems.Count > 1)   //It´s only important to browse thru selected items when
                {
                    // The item lists are gathered but only the keys are used, to name the
                    // offending targets in the message, sorted by name through SortedList.
                    foundItems.Add(qo.Target.ToString(), qo.IdNameTable.SelectedItems);
                    valueCount++;
                }
                else if ((qo.IdNameTable.SelectedItems.Count == 1) & qo.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                {
                    foundItems.Add(qo.Target.ToString(), qo.IdNameTable.Items.Where(i => i.Name != "*" & i.IsEnabled).ToList());
                    valueCount++;
                }
            }
            // Two or more multi-selecting filters produce a message listing their target names;
            // none at all produces a different warning. Both return false.
            if (valueCount > 1)
            {
                message = LangResource.QueryObject_CheckUniqueMultipleSelection1 + " " + valueCount.ToString() + " " + LangResource.QueryObject_CheckUniqueMultipleSelection2 + string.Join(",", foundItems.Keys) + LangResource.QueryObject_CheckUniqueMultipleSelection3;
                Project.UiMessage.Display(message, message, Project.UiMessage.eType.Warning);
                return false;
            }
            else if (valueCount == 0)
            {
                message = LangResource.QueryObject_CheckUniqueMultipleSelection;
                Project.UiMessage.Display(message, message, Project.UiMessage.eType.Warning);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Counts multi-selecting filters without showing anything; the caller decides what to do
        /// with the number and the message.
        /// </summary>
        public int CheckMultipleSelection(List<QueryObjectTarget> selectionTargets, ref string message)
        {
            int valueCount = 0;

            foreach (IdNameTableQueryObject qo in QueryObjects.Where(i => (i is IdNameTableQueryObject) & selectionTargets.Contains(i.Target) & i.IsActive & i.SqlWhereConstruction != SqlWhere.Omit))
            {
                // Since & binds more tightly than |, this reads as Count > 1 or (Count == 1 and
                // that item is "*").
                if (qo.IdNameTable.SelectedItems.Count > 1 | (qo.IdNameTable.SelectedItems.Count == 1) & qo.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                {
                    valueCount++;
                }
            }
            if (valueCount == 0)
            {
                // The message is set only when the count is zero; for any other count the incoming
                // message is left as it was.
                message = LangResource.QueryObject_CheckUniqueMultipleSelection;
            }
            return valueCount;
        }

        /// <summary>
        /// Check if QueryObject prerequisites are met
        /// </summary>
        /// <param name="selectionTargets">QueryObjects to be checked</param>
        /// <returns>empty string if no missing prerequisite, else string contains a message</returns>
        public string CheckSelectionPrerequisite(IEnumerable<QueryObjectTarget> selectionTargets)
        {
            // Filters are checked in collection order, and targets with no filter in this set are
            // silently ignored.
            List<QueryObjectTarget> missingPrerequisites = new List<QueryObjectTarget>();
            bool ok = true;

            foreach (QueryObject qo in QueryObjects.Where(i => selectionTargets.Contains(i.Target)))
            {
                if (!qo.IsActive)
                {
                    ok = false;
                    missingPrerequisites.Add(qo.Target);
                }
                else
                {
                    IdNameTableQueryObject qoidt = qo as IdNameTableQueryObject;
                    if (qoidt != null)
                    {
                        // The first active IdNameTable filter with nothing selected returns at
                        // once with its own message, even when inactive targets were already
                        // collected, so the missing-prerequisite message appears only when no such
                        // empty filter comes up.
                        if (qoidt.IdNameTable.SelectedItems.Count == 0)
                        {
                            string message = LangResource.QueryObject_CheckSelectionPrerequisite1 + " '" + qoidt.Label + "'";
                            Project.UiMessage.Display(message, message, Project.UiMessage.eType.Warning);
                            return message;
                        }
                    }
                }
            }
            if (!ok)
            {
                // Lists all inactive required targets together in one message.
                string message = LangResource.QueryObject_CheckSelectionPrerequisite + " " + string.Join(",", missingPrerequisites.Select(i => "'" + i.ToString() + "'")) + " " + LangResource.QueryObject_CheckSelectionPrerequisite2;
                Project.UiMessage.Display(message, message, Project.UiMessage.eType.Warning);
                return message;
            }
            return "";
        }

        /// <summary>
        /// Turns a lone "*" selection into an explicit selection of every concrete item, then
        /// removes the "*" entry. Unlike the counting methods, Omit filters are processed too.
        /// </summary>
        public void Wildcard2SelectedItems(List<QueryObjectTarget> selectionTargets)
        {
            foreach (IdNameTableQueryObject qo in QueryObjects.Where(i => (i is IdNameTableQueryObject) & selectionTargets.Contains(i.Target) & i.IsActive))
            {
                if ((qo.IdNameTable.SelectedItems.Count == 1) & qo.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                {
                    foreach (IdNameTableItem item in qo.IdNameTable.Items.Where(i => i.Name != "*"))
                    {
                        qo.IdNameTable.AddToSelectedItems(item);
                    }
                    if (qo.IdNameTable.SelectedItems.Any(i => i.Name == "*"))           //if at least one element is selected ( <> '*') remove the wildcard element
                    {
                        if (qo.IdNameTable.Items.Any(i => i.Name == "*"))
                        {
                            // The "*" instance is looked up in Items and removed by passing that
                            // item, so a table whose Items has no "*" keeps it in its selection
                            // next to the concrete items.
                            qo.IdNameTable.RemoveFromSelectedItems(qo.IdNameTable.Items.Where(i => i.Name == "*").First());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverse of Wildcard2SelectedItems: when every concrete item is selected, the selection
        /// collapses back to "*".
        /// </summary>
        public void SelectedItems2Wildcard(List<QueryObjectTarget> selectionTargets)
        {
            foreach (IdNameTableQueryObject qo in QueryObjects.Where(i => (i is IdNameTableQueryObject) & selectionTargets.Contains(i.Target) & i.IsActive))
            {
                if (qo.IdNameTable.Items.Any(i => i.Name != "*"))
                {
                    int count = qo.IdNameTable.Items.Where(i => i.Name != "*").Count();
                    // Only counts are compared, not which items are selected, and a table with a
                    // single concrete item is never collapsed. Example: 3 concrete items with 3
                    // selected collapse; 3 items with 2 selected stay as they are.
                    if ((qo.IdNameTable.SelectedItems.Count == count) & count > 1)
                    {
                        foreach (IdNameTableItem item in qo.IdNameTable.Items.Where(i => i.Name != "*"))
                        {
                            qo.IdNameTable.RemoveFromSelectedItems(item);
                        }
                        if (!qo.IdNameTable.SelectedItems.Any(i => i.Name == "*"))           //if no elements is selected ( <> '*') select the wildcard element
                        {
                            if (qo.IdNameTable.Items.Any(i => i.Name == "*"))
                            {
                                qo.IdNameTable.AddToSelectedItems(qo.IdNameTable.Items.Where(i => i.Name == "*").First());
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Does nothing when no filter has the target. Setting Omit removes the filter from every
        /// selection count above.
        /// </summary>
        public void SetSqlWhereConstruction(QueryObjectTarget queryObjectTarget, SqlWhere sqlWhereConstruction)
        {
            if (QueryObjects.Any(i => i.Target == queryObjectTarget))
            {
                QueryObject qo = QueryObjects.Where(i => i.Target == queryObjectTarget).First();
                qo.SqlWhereConstruction = sqlWhereConstruction;
            }
        }

        /// <summary>
        /// True only when a BaseType filter exists and is both active and visible; that filter is
        /// cast to IdNameTableQueryObject and used without a null check, so it must be of that
        /// type.
        /// </summary>
        public bool IsBaseType()
        {
            bool result = false;

            if (QueryObjects.Any(i => i.Target == QueryObjectTarget.BaseType))
            {
                IdNameTableQueryObject baseTypeQueryObject = QueryObjects.Where(i => i.Target == QueryObjectTarget.BaseType).First() as IdNameTableQueryObject;
                if (baseTypeQueryObject.IsActive && baseTypeQueryObject.IsVisible)
                {
                    result = true;
                }
            }

            return result;
        }


        public bool ContainsQueryObject(QueryObjectTarget target)
        {
            bool result = false;

            if (QueryObjects.Any(i => i.Target == target))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Never returns null: when no filter matches, a new empty QueryObject is returned, and it
        /// is not added to the collection, so changes made to it are lost.
        /// </summary>
        public QueryObject GetQueryObjectByKey(QueryObjectTarget target)
        {
            QueryObject result = new QueryObject();

            if (QueryObjects.Any(i => i.Target == target))
            {
                result = QueryObjects.Where(i => i.Target == target).First();
            }

            return result;
        }
    }
}
