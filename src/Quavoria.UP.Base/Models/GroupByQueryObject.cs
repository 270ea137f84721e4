/*
 * Describes a GROUP BY part of a query. Each constructor marks the object as belonging to the
 * Group SQL part, as active, and as taking a static SQL string. The widest constructor also stores
 * the groupByTarget and groupBy strings. MakeCopy reproduces that setup for duplicates.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Models
{
    public class GroupByQueryObject : QueryObject
    {
        public string GroupByTarget { get; set; }
        public string GroupBy { get; set; }
        public GroupByQueryObject() : base()
        {
            // The same three settings are repeated in every constructor, so a new constructor
            // needs them too if it is to behave like the others.
            this.SqlConstruction = SqlPart.Group;
            this.GetStaticSqlString = true;
            this.IsActive = true;
        }
        public GroupByQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.SqlConstruction = SqlPart.Group;
            this.GetStaticSqlString = true;
            this.IsActive = true;
        }
        /// <summary>
        /// Only this constructor fills GroupByTarget and GroupBy; the others leave them null until
        /// they are assigned.
        /// </summary>
        public GroupByQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties,
        string groupByTarget,
        string groupBy) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.SqlConstruction = SqlPart.Group;
            this.GetStaticSqlString = true;
            this.IsActive = true;
            this.GroupByTarget = groupByTarget;
            this.GroupBy = groupBy;
        }

        public override QueryObject MakeCopy()
        {
            // GroupByTarget is carried into the copy. GetStaticSqlString is reassigned after
            // the constructor sets it to true, so the copy keeps the source's value.
            GroupByQueryObject newObject = new GroupByQueryObject(this.Target, this.MainKey, this.SubKey, 
                this.Source, this.QueryTarget, this.ChildClassProperties)
            {
                Target = this.Target,
                GroupByTarget = this.GroupByTarget,
                GroupBy = this.GroupBy,
                GetStaticSqlString = this.GetStaticSqlString
            };
            // CopyBaseProperties runs after the initializer, so anything it assigns overrides the
            // values set above.
            this.CopyBaseProperties(newObject);
            return newObject;
        }
    }
}
