/*
 * Converts a DataSet to and from a JSON object that holds a DataSetName string and a Tables array,
 * handing each table to DataTableJsonConverter in both directions.
 */
using System;
using System.Data;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Quavoria.Project.Json
{

    public class DataSetJsonConverter : JsonConverter<DataSet>
    {
        public override DataSet Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var c = new DataTableJsonConverter();
            var ds = new DataSet();
            // Entered with the reader on the DataSet's StartObject, and returns at its matching
            // EndObject. Any property other than DataSetName or Tables throws, because its value
            // token is then met where a property name is expected.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                    return ds;

                if (reader.TokenType != JsonTokenType.PropertyName)
                    throw new JsonException();

                var propertyName = reader.GetString();

                if (propertyName == "DataSetName")
                    ds.DataSetName = JsonSerializer.Deserialize<string>(ref reader, options);
                else if (propertyName == "Tables")
                {
                    // Each array element reaches DataTableJsonConverter.Read positioned on its
                    // StartObject. That call consumes tokens up to the table's EndObject, so the
                    // next Read lands on the next table or on the EndArray.
                    if (reader.Read() && reader.TokenType == JsonTokenType.StartArray)
                    {
                        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                        {
                            var dt = c.Read(ref reader, null, options);
                            ds.Tables.Add(dt);
                        }
                    }
                    else
                        throw new JsonException();
                }
            }
            // Input that ends before the closing EndObject is rejected.
            throw new JsonException();
        }

        public override void Write(Utf8JsonWriter writer, DataSet ds, JsonSerializerOptions options)
        {
            var c = new DataTableJsonConverter();
            writer.WriteStartObject();
            // These names are written literally rather than through the naming policy, which is
            // why Read can match them case-sensitively.
            writer.WritePropertyName("DataSetName");
            writer.WriteStringValue(ds.DataSetName);
            writer.WritePropertyName("Tables");

            writer.WriteStartArray();
            foreach (DataTable dt in ds.Tables)
            {
                c.Write(writer, dt, options);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
    }
}
