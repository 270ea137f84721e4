/*
 * Converts a DataTable to and from JSON holding its name, a column list with type names and
 * maximum lengths, and rows as arrays of cell values. Write copies the table into the nested
 * JsonDataTable shape and lets the serializer emit it with the given options. Read walks the
 * tokens by hand: it builds the columns first, then parses each row cell according to its column's
 * type. Rows are matched to columns by position, so the Columns property must come before Rows in
 * the input, or the rows are added with no values.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Quavoria.Project.Json
{
    public class DataTableJsonConverter : JsonConverter<DataTable>
    {
        /// <summary>
        /// Shape of the JSON written for one table; Read expects the same three properties.
        /// </summary>
        public class JsonDataTable
        {
            public string TableName { get; set; }
            public JsonDataColumn[] Columns { get; set; }
            public object[][] Rows { get; set; }
        }

        public class JsonDataColumn
        {
            public string ColumnName { get; set; }

            public string DataType { get; set; }

            public int MaxLength { get; set; }
        }

        public override DataTable Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var table = new DataTable();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                    return table;

                if (reader.TokenType != JsonTokenType.PropertyName)
                    throw new JsonException();

                // Write follows the options' naming policy (camelCase from JsonObjectSerializer),
                // so the names are matched regardless of case.
                var propertyName = reader.GetString();

                if (string.Equals(propertyName, "TableName", StringComparison.OrdinalIgnoreCase))
                    table.TableName = JsonSerializer.Deserialize<string>(ref reader, options);
                else if (string.Equals(propertyName, "Columns", StringComparison.OrdinalIgnoreCase))
                {
                    var columns = JsonSerializer.Deserialize<JsonDataColumn[]>(ref reader, options);

                    foreach (var item in columns)
                    {
                        // DataType holds the type name that Write produced with Type.ToString, for
                        // example "System.Int32", and Type.GetType resolves it back.
                        var type = Type.GetType(item.DataType);

                        table.Columns.Add(item.ColumnName, type);

                        // Only positive lengths are applied, so the default of -1 (no limit)
                        // written for most columns leaves the new column unchanged.
                        if (item.MaxLength > 0)
                            table.Columns[table.Columns.Count - 1].MaxLength = item.MaxLength;
                    }
                }
                else if (string.Equals(propertyName, "Rows", StringComparison.OrdinalIgnoreCase))
                {
                    // Cells are kept as JsonElement so that each one can be read with the getter
                    // that fits its column's type.
                    var rows = JsonSerializer.Deserialize<JsonElement[][]>(ref reader, options);

                    foreach (var row in rows)
                    {
                        var r = table.NewRow();

                        // index walks the row array in column order. A row with fewer cells than
                        // there are columns throws, and extra cells are ignored.
                        var index = -1;
                        foreach (DataColumn column in table.Columns)
                        {
                            index++;
                            // A cell written as an empty object is skipped, so that column keeps
                            // the new row's default value.
                            if ((row[index].ToString() == "{}"))
                            {
                                continue;
                            }

                            // Picks the getter by column type. For example, an Int32 column with
                            // cell 42 uses GetInt32, a Guid column parses a GUID string and a
                            // byte[] column decodes base64. A cell whose JSON kind doesn't suit
                            // the getter makes it throw, and any other column type is rejected.
                            if (column.DataType == typeof(string))
                                r[column] = row[index].GetString();
                            else if (column.DataType == typeof(Boolean))
                                r[column] = row[index].GetBoolean();
                            else if (column.DataType == typeof(DateTime))
                                r[column] = row[index].GetDateTime();
                            else if (column.DataType == typeof(Int64))
                                r[column] = row[index].GetInt64();
                            else if (column.DataType == typeof(Int32))
                                r[column] = row[index].GetInt32();
                            else if (column.DataType == typeof(Int16))
                                r[column] = row[index].GetInt16();
                            else if (column.DataType == typeof(UInt64))
                                r[column] = row[index].GetUInt64();
                            else if (column.DataType == typeof(UInt32))
                                r[column] = row[index].GetUInt32();
                            else if (column.DataType == typeof(UInt16))
                                r[column] = row[index].GetUInt16();
                            else if (column.DataType == typeof(Byte))
                                r[column] = row[index].GetByte();
                            else if (column.DataType == typeof(SByte))
                                r[column] = row[index].GetSByte();
                            else if (column.DataType == typeof(Single))
                                r[column] = row[index].GetSingle();
                            else if (column.DataType == typeof(Double))
                                r[column] = row[index].GetDouble();
                            else if (column.DataType == typeof(Decimal))
                                r[column] = row[index].GetDecimal();
                            else if (column.DataType == typeof(Guid))
                                r[column] = row[index].GetGuid();
                            else if (column.DataType == typeof(byte[]))
                                r[column] = row[index].GetBytesFromBase64();
                            else
                                throw new JsonException("Column data type not supported in DataTableJsonConverter: " + column.DataType);
                        }

                        table.Rows.Add(r);
                    }
                }
            }

            // Reached only when the input ends before the table's EndObject.
            throw new System.Text.Json.JsonException();
        }

        public override void Write(Utf8JsonWriter writer, DataTable dt, JsonSerializerOptions options)
        {
            var table = new JsonDataTable
            {
                TableName = dt.TableName,
                Columns = dt.Columns.Cast<System.Data.DataColumn>().Select(c => new JsonDataColumn
                {
                    ColumnName = c.ColumnName,
                    DataType = c.DataType.ToString(),
                    MaxLength = c.MaxLength
                }).ToArray(),
                Rows = dt.Rows.Cast<System.Data.DataRow>().Select(dr => dr.ItemArray).ToArray()
            };

            // Serializing with the caller's options applies their naming policy to the property
            // names. byte[] cells come out as base64 strings, which Read decodes again.
            System.Text.Json.JsonSerializer.Serialize(writer, table, options);
        }
    }
}
