/*
 * Describes a top-N restriction placed in the SELECT part of a query. Every constructor marks the
 * object for the Select SQL part, and the widest one also fills TopNTarget, N, OrderBy and
 * SortDirection. FilterValue turns N into localized display text.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Quavoria.UP.Base.Models
{
    public class TopNQueryObject : QueryObject
    {
        /// <summary>
        /// No constructor sets UseAsProxy or FromPart; they are assigned only through the
        /// properties, as MakeCopy does.
        /// </summary>
        public bool UseAsProxy { get; set; }
        public string TopNTarget { get; set; }
        /// <summary>
        /// With N at 0, FilterValue returns an empty string.
        /// </summary>
        public int N { get; set; }
        public string OrderBy { get; set; }
        public string FromPart { get; set; }
        public ListSortDirection SortDirection { get; set; }

        public TopNQueryObject(): base()
        {
            this.SqlConstruction = SqlPart.Select;
        }
        public TopNQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source, 
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.SqlConstruction = SqlPart.Select;
        }
        public TopNQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties,
        string topNTarget,
        int n,
        string orderBy,
        ListSortDirection sortDirection) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.SqlConstruction = SqlPart.Select;
            this.TopNTarget = topNTarget;
            this.N = n;
            this.OrderBy = orderBy;
            this.SortDirection = sortDirection;
        }
        public override string FilterValue
        {
            get
            {
                string result = "";
                // The count sits between two localized fragments, joined by single spaces: with N
                // = 10 the text is the first fragment, then 10, then the second fragment. Negative
                // values are not treated specially.
                if (this.N != 0)
                {
                    string n1 = Util.GetLocalizedString("QueryObject_LastNMeasurements_TopN1");
                    string n2 = Util.GetLocalizedString("QueryObject_LastNMeasurements_TopN2");
                    result = n1 + " " + this.N.ToString() + " " + n2;
                }
                return result;
            }
        }
        public override QueryObject MakeCopy()
        {
            // TopNTarget is carried into the copy.
            TopNQueryObject newObject = new TopNQueryObject(this.Target, this.MainKey, this.SubKey,
                this.Source, this.QueryTarget, this.ChildClassProperties)
            {
                UseAsProxy = this.UseAsProxy,
                Target = this.Target,
                FromPart = this.FromPart,
                TopNTarget = this.TopNTarget,
                N = this.N,
                OrderBy = this.OrderBy,
                SortDirection = this.SortDirection
            };
            // CopyBaseProperties runs after the initializer, so the fields set above are in place
            // before it is called.
            this.CopyBaseProperties(newObject);
            return newObject;
        }
    }
}
