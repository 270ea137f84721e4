/*
 * StringPair holds two strings. SqlJoinRule uses one for the two tables to join and a list of them
 * for the column pairs to match, along with a join type.
 */
using System.Collections.Generic;

namespace Quavoria.UP.Base.Database.Models
{
    public class StringPair
    {
        public string Item1 { get; set; }
        public string Item2 { get; set; }

        public StringPair()
        { }

        public StringPair(string item1, string item2)
        {
            this.Item1 = item1;
            this.Item2 = item2;
        }
    }
    public class SqlJoinRule
    {
        public StringPair TablesToJoin { get; set; }
        public SqlJoin JoinType { get; set; }
        public List<StringPair> ColumnsToJoin { get; set; }

        public SqlJoinRule()
        {
        }

        /// <summary>
        /// A null columnsToJoin becomes an empty list, so ColumnsToJoin is never null after this
        /// constructor; the parameterless one leaves it null.
        /// </summary>
        public SqlJoinRule(StringPair tablesToJoin, SqlJoin joinType, List<StringPair> columnsToJoin = null)
        {
            this.TablesToJoin = tablesToJoin;
            this.JoinType = joinType;
            if (columnsToJoin != null)
            {
                ColumnsToJoin = columnsToJoin;
            }
            else
            {
                ColumnsToJoin = new List<StringPair>();
            }
        }
    }
}
