/*
 * Holds base and referenced table and column names, bitmask and localization flags, Id and Name
 * aliases, and lists of filter values, excluded ids and default-selected ids. Items holds the
 * entries and is left out of XML serialization. SelectedItems is kept free of repeated Ids by
 * AddToSelectedItems and RemoveFromSelectedItems, which both match on Id. MakeCopy rebuilds both
 * item lists as new objects but shares every other list with the original.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Quavoria.UP.Base.Models
{
    public class IdNameTableData
    {
        public string BaseTable { get; set; }
        public string BaseColumn { get; set; }
        public string ReferencedTable { get; set; }
        public string ReferencedColumn { get; set; }
        public string StringResourceKey { get; set; }
        public bool BaseColumnBitmask { get; set; }
        public bool ReferencedColumnBitmask { get; set; }
        public bool ReferenceOrBase { get; set; } //Reference or Base
        public bool LocalizedString { get; set; }

        /// <summary>
        /// The aliases default to "Id" and "Name" until they are set.
        /// </summary>
        private string idAlias = "Id";
        private string nameAlias = "Name";

        public string IdAlias
        {
            get => idAlias;
            set
            {
                idAlias = value;
            }
        }

        public string NameAlias
        {
            get => nameAlias;
            set
            {
                nameAlias = value;
            }
        }

        public string FilterColumn { get; set; }

        public string FilterColumnReference { get; set; }

        /// <summary>
        /// These lists start empty rather than null; MakeCopy hands the same list objects to the
        /// copy.
        /// </summary>
        public List<int> FilterColumnValues { get; set; } = new List<int>();

        public List<int> ExcludedIdValues { get; set; } = new List<int>();

        public List<int> DefaultSelectedIds { get; set; } = new List<int>();

        public bool UseFilterId { get; set; }

        [XmlIgnore]
        public List<IdNameTableItem> Items { get; set; } = new List<IdNameTableItem>();

        /// <summary>
        /// Exposed only through a getter; AddToSelectedItems and RemoveFromSelectedItems are the
        /// paths that keep its Ids unique.
        /// </summary>
        private readonly List<IdNameTableItem> selectedItems = new List<IdNameTableItem>();
        public List<IdNameTableItem> SelectedItems
        {
            get => selectedItems;
        }

        public List<BaseTableObject> BaseTables { get; set; } = new List<BaseTableObject>();

        public IdNameTableData()
        {

        }

        public IdNameTableData(string baseTable)
        {
            BaseTable = baseTable;
        }

        public IdNameTableData(string baseTable, string baseColumn)
        {
            BaseTable = baseTable;
            BaseColumn = baseColumn;
        }

        /// <summary>
        /// Stores the given list itself as Items, not a copy.
        /// </summary>
        public IdNameTableData(string referencedTable, List<IdNameTableItem> items)
        {
            ReferencedTable = referencedTable;
            Items = items;
        }

        public IdNameTableData(string baseTable, string baseColumn, string referencedTable, string referencedColumn, string stringResourceKey = null)
        {
            BaseTable = baseTable;
            BaseColumn = baseColumn;
            ReferencedTable = referencedTable;
            ReferencedColumn = referencedColumn;
            StringResourceKey = stringResourceKey;
        }

        /// <summary>
        /// Scalar values are copied, but BaseTables, ExcludedIdValues, FilterColumnValues and
        /// DefaultSelectedIds end up as the same list objects in both instances, so changing one
        /// instance's list changes the other's.
        /// </summary>
        public IdNameTableData MakeCopy()
        {
            var copy = new IdNameTableData
            {
                BaseColumn = BaseColumn,
                BaseColumnBitmask = BaseColumnBitmask,
                BaseTable = BaseTable,
                BaseTables = BaseTables,
                ExcludedIdValues = ExcludedIdValues,
                FilterColumn = FilterColumn,
                FilterColumnReference = FilterColumnReference,
                FilterColumnValues = FilterColumnValues,
                IdAlias = IdAlias,
                LocalizedString = LocalizedString,
                NameAlias = NameAlias,
                ReferencedColumn = ReferencedColumn,
                ReferencedColumnBitmask = ReferencedColumnBitmask,
                ReferencedTable = ReferencedTable,
                ReferenceOrBase = ReferenceOrBase,
                StringResourceKey = StringResourceKey,
                UseFilterId = UseFilterId,
                DefaultSelectedIds = DefaultSelectedIds,
            };

            foreach (IdNameTableItem item in Items)
            {
                // The null third argument binds to the three-parameter overload, so it sets
                // ParentObject, which the initializer then overwrites. IsEnabled and IsUpdated are
                // not carried over, so every copied item has IsEnabled true and IsUpdated false.
                var itemcopy = new IdNameTableItem(item.Id, item.Name, null)
                {
                    IsAvailable = item.IsAvailable,
                    ParentObject = item.ParentObject,
                    FilterId = item.FilterId,
                    FilterName = item.FilterName,
                };

                if (item.AddInfo != null)
                {
                    // The AddInfo object is shared with the original item, not duplicated.
                    itemcopy.AddInfo = item.AddInfo;
                }

                itemcopy.ParentObject = item.ParentObject;
                itemcopy.ResourceKey = item.ResourceKey;
                copy.Items.Add(itemcopy);
            }

            foreach (IdNameTableItem item in SelectedItems)
            {
                // Selected entries are built as objects separate from the copied Items, even when
                // they have the same Id.
                var itemcopy = new IdNameTableItem(item.Id, item.Name, null)
                {
                    IsAvailable = item.IsAvailable,
                    ParentObject = item.ParentObject,
                    FilterId = item.FilterId,
                    FilterName = item.FilterName,
                };

                if (item.AddInfo != null)
                {
                    itemcopy.AddInfo = item.AddInfo;
                }

                itemcopy.ParentObject = item.ParentObject;
                itemcopy.ResourceKey = item.ResourceKey;
                // Going through AddToSelectedItems drops any entry whose Id is already in the
                // copy's selection.
                copy.AddToSelectedItems(itemcopy);
            }

            return copy;
        }

        /// <summary>
        /// An item whose Id is already selected is ignored even if its other fields differ, so the
        /// first one added stays.
        /// </summary>
        public void AddToSelectedItems(IdNameTableItem item)
        {
            if (!SelectedItems.Any(i => i.Id == item.Id))
            {
                selectedItems.Add(item);
            }
        }

        /// <summary>
        /// Matching is by Id rather than by reference, so any object with the same Id removes the
        /// first selected entry with that Id; if no Id matches, nothing is removed.
        /// </summary>
        public void RemoveFromSelectedItems(IdNameTableItem item)
        {
            if (SelectedItems.Any(i => i.Id == item.Id))
            {
                int position = this.selectedItems.IndexOf(selectedItems.Where(i => i.Id == item.Id).First());
                this.selectedItems.RemoveAt(position);
            }
        }
    }
}
