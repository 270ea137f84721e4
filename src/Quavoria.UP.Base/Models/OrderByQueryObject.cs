/*
 * Describes an ORDER BY part of a query as an ordered list of sort keys, each with a direction.
 * Every constructor marks the object for the Order SQL part, and GetOrderByString turns
 * OrderByItems into the clause text.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Quavoria.UP.Base.Models
{
    public class OrderByQueryObject : QueryObject
    {
        public string OrderByEnumName { get; set; }
        public string SortBy { get; set; }
        public ListSortDirection SortDirection { get; set; }
        /// <summary>
        /// Starts as an empty collection, so GetOrderByString yields an empty string until an item
        /// is added.
        /// </summary>
        public ObservableCollection<SortObject> OrderByItems { get; set; } = new ObservableCollection<SortObject>();

        public OrderByQueryObject() : base()
        {
            this.SqlConstruction = SqlPart.Order;
        }
        public OrderByQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.SqlConstruction = SqlPart.Order;
        }
        public OrderByQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties,
        string groupByTarget,
        string groupBy) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.SqlConstruction = SqlPart.Order;
        }

        public override QueryObject MakeCopy()
        {
            // OrderByItems gets a new collection filled from the original, so adding or removing
            // entries on the copy leaves the source list unchanged.
            OrderByQueryObject newObject = new OrderByQueryObject(this.Target, this.MainKey, this.SubKey,
                this.Source, this.QueryTarget, this.ChildClassProperties)
            {
                Target = this.Target,
                OrderByEnumName = this.OrderByEnumName,
                OrderByItems = new ObservableCollection<SortObject>(this.OrderByItems),
                SortBy = this.SortBy,
                SortDirection = this.SortDirection
            };
            this.CopyBaseProperties(newObject);
            return newObject;
        }

        public string GetOrderByString()
        {
            // Joins each key and its direction with commas and no spaces: items Date descending
            // and Id ascending give "Date DESC,Id ASC". Any direction other than Ascending is
            // written as DESC.
            return string.Join(",", this.OrderByItems.Select(i => i.Key + (i.Direction == ListSortDirection.Ascending ? " ASC" : " DESC")));
        }
    }
}
