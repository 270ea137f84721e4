/*
 * Describes a query object to be created: its target, a dotted query key, its source, the concrete
 * type to build, the database target and extra property values. CreateQueryObject splits the key
 * and builds a plain QueryObject. It then replaces that object with the subclass chosen by
 * QueryType. Finally it applies ChildClassProperties by reflection, so properties of that subclass
 * can be set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quavoria.UP.Base.Models
{
    public class QueryObjectInfo
    {

        public QueryObjectTarget Target { get; set; }
        public string QueryKey { get; set; }
        public QueryObjectSource Source { get; set; }
        public QueryObjectType QueryType { get; set; }
        public Database.Models.QuavoriaDbType QueryTarget { get; set; }
        public List<KeyValueObject> ChildClassProperties { get; set; }

        public QueryObjectInfo()
        { }
        /// <summary>
        /// This overload leaves QueryType and QueryTarget at their enum defaults.
        /// </summary>
        public QueryObjectInfo(QueryObjectTarget target, string queryKey, QueryObjectSource source, List<KeyValueObject> childClassProperties = null)
        {
            Target = target;
            QueryKey = queryKey;
            Source = source;
            ChildClassProperties = childClassProperties;
        }
        public QueryObjectInfo(QueryObjectTarget target, string queryKey, QueryObjectSource source, QueryObjectType queryType, Database.Models.QuavoriaDbType queryTarget, List<KeyValueObject> childClassProperties = null)
        {
            Target = target;
            QueryKey = queryKey;
            Source = source;
            QueryType = queryType;
            QueryTarget = queryTarget;
            ChildClassProperties = childClassProperties;
        }
        public QueryObject CreateQueryObject()
        {
            // QueryKey must contain a '.': 'Result.Date' gives MainKey 'Result' and SubKey 'Date'.
            // For 'A.B.C', the main key is 'A', the sub key is 'B', and 'C' is dropped.
            QueryObject queryObject = new QueryObject(Target, QueryKey.Split('.')[0], QueryKey.Split('.')[1], Source, QueryTarget, ChildClassProperties);
            CastQueryObjectType(ref queryObject, QueryType, ChildClassProperties);
            // This call must come after the cast, because SetChildClassProperties looks properties
            // up on the runtime type. On the plain base object, subclass properties would not be
            // found.
            queryObject.SetChildClassProperties();
            return queryObject;
        }
        /// <summary>
        /// Replaces qo through ref with a new instance of the subclass matching QueryType, reusing
        /// the existing keys, source and database target. A type with no case falls through to
        /// default and leaves qo as the plain QueryObject.
        /// </summary>
        private void CastQueryObjectType(ref QueryObject qo, QueryObjectType queryType, List<KeyValueObject> childClassProperties = null)
        {
            switch (QueryType)
            {
                case QueryObjectType.Boolean:
                    qo = new BooleanQueryObject(Target, qo.MainKey, qo.SubKey, qo.Source, qo.QueryTarget, childClassProperties);
                    break;
                case QueryObjectType.DateTime:
                    // The DateTime constructor also sets a today window, which child properties
                    // applied afterwards can override.
                    qo = new DateTimeQueryObject(Target, qo.MainKey, qo.SubKey, qo.Source, qo.QueryTarget, childClassProperties);
                    break;
                case QueryObjectType.IdNameTable:
                    qo = new IdNameTableQueryObject(Target, qo.MainKey, qo.SubKey, qo.Source, qo.QueryTarget, childClassProperties);
                    break;
                case QueryObjectType.ValueRange:
                    qo = new ValueRangeQueryObject(Target, qo.MainKey, qo.SubKey, qo.Source, qo.QueryTarget, childClassProperties);
                    break;
                case QueryObjectType.ValueList:
                    qo = new ValueListQueryObject(Target, qo.MainKey, qo.SubKey, qo.Source, qo.QueryTarget, childClassProperties);
                    break;
                case QueryObjectType.TopN:
                    qo = new TopNQueryObject(Target, qo.MainKey, qo.SubKey, qo.Source, qo.QueryTarget, childClassProperties);
                    break;
                case QueryObjectType.GroupBy:
                    qo = new GroupByQueryObject(Target, qo.MainKey, qo.SubKey, qo.Source, qo.QueryTarget, childClassProperties);
                    break;
                case QueryObjectType.OrderBy:
                    qo = new OrderByQueryObject(Target, qo.MainKey, qo.SubKey, qo.Source, qo.QueryTarget, childClassProperties);
                    break;
                case QueryObjectType.StaticSql:
                    qo = new StaticSqlQueryObject(Target, qo.MainKey, qo.SubKey, qo.Source, qo.QueryTarget, childClassProperties);
                    break;
                default:
                    break;
            }
        }
    }
}
