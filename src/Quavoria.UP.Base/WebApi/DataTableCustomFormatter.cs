using Quavoria.Project.Json;
using System.Data;
using System.IO;
using System.Text.Json;

namespace Quavoria.UP.Base.WebApi
{
    /// <summary>
    /// Reads the body of a <see cref="SerializationType.Custom"/> response: a DataTable or DataSet
    /// written as JSON with <see cref="DataTableJsonConverter"/> / <see cref="DataSetJsonConverter"/>.
    /// </summary>
    public static class DataTableCustomFormatter
    {
        #region Public Methods

        public static DataTable DataTableFromStream(Stream stream)
        {
            return JsonSerializer.Deserialize<DataTable>(stream, Options());
        }

        public static DataSet DataSetFromStream(Stream stream)
        {
            return JsonSerializer.Deserialize<DataSet>(stream, Options());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// No naming policy: the converters look for the property names as written (TableName, Columns, Rows).
        /// </summary>
        private static JsonSerializerOptions Options()
        {
            return new JsonSerializerOptions { Converters = { new DataTableJsonConverter(), new DataSetJsonConverter() } };
        }

        #endregion
    }
}
