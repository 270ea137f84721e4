/*
 * Groups the query objects of one named view model and carries the connection strings, a SELECT
 * string and the included keys used with them. Initialize fills the list from QueryObjectInfo
 * definitions only when it is empty. LoadFromDataSet hands a DataSet to each query object. The two
 * lookups find an object by a key of the form 'MainKey-SubKey'.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace Quavoria.UP.Base.Models
{
    public class IdNameTableCollection
    {
        private List<QueryObject> queryObjects;

        public string ViewModel { get; set; }
        public string Name { get; set; }
        public string ResultDbConnectionString { get; set; }
        public string ParamDbConnectionString { get; set; }
        public string SqlSelectString { get; set; }
        public List<string> IncludedKeys { get; set; }

        public Database.Models.QuavoriaDbType QueryTarget { get; set; }

        public List<QueryObject> QueryObjects
        {
            get
            {
                return queryObjects;
            }
        }
        public IdNameTableCollection()
        {
            queryObjects = new List<QueryObject>();
        }
        public IdNameTableCollection(string name, string viewModel)
        {
            ViewModel = viewModel;
            Name = name;
            queryObjects = new List<QueryObject>();
        }
        public void Initialize(string viewModel, List<QueryObjectInfo> queryObjectsDefinitions)
        {
            ViewModel = viewModel;
            if (String.IsNullOrEmpty(Name))
                Name = "Default";
            // Skipping the fill when objects already exist keeps the previously loaded ones and
            // avoids duplicates when Initialize is called again.
            if (QueryObjects.Count == 0)
            {
                foreach (QueryObjectInfo qoInfo in queryObjectsDefinitions)
                {
                    QueryObjects.Add(qoInfo.CreateQueryObject());
                }
            }
        }

        public void LoadFromDataSet(DataSet dSet)
        {
            foreach (QueryObject query in QueryObjects)
                query.LoadFromDataSet(dSet, GetType().Name);
        }

        public bool ContainsQueryObject(string key)
        {
            bool res = false;
            // The key must contain a '-' separator: 'A-B' matches MainKey 'A' and SubKey 'B'.
            // Without a second part, indexing the split result at [1] throws.
            if (QueryObjects.Any(i => i.MainKey == key.Split('-')[0] & i.SubKey == key.Split('-')[1]))
                return true;
            return res;
        }

        public QueryObject GetQueryObjectByKey(string key)
        {
            // When no object matches, a new empty QueryObject is returned rather than null, so a
            // miss can't be detected by a null check.
            QueryObject queryObject = new QueryObject();
            if (QueryObjects.Any(i => i.MainKey == key.Split('-')[0] & i.SubKey == key.Split('-')[1]))
                queryObject = QueryObjects.Where(i => i.MainKey == key.Split('-')[0] & i.SubKey == key.Split('-')[1]).First();
            return queryObject;
        }
    }
}
