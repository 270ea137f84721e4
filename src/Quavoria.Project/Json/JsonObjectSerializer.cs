using System;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Quavoria.Project.Json
{
    /// <summary>
    /// A static class to avoid multiple painfull creation of Stream reader/writer setups
    /// </summary>
    public static class JsonObjectSerializer
    {
        /// <summary>
        /// Adds a string enum converter to the options and sets camelCase names. A caller's options
        /// object is copied, not modified, so it can be passed again.
        /// </summary>
        public static String Serialize<T>(T so, JsonSerializerOptions options = null)
        {
            options = options == null ? new JsonSerializerOptions() : new JsonSerializerOptions(options);

            options.Converters.Add(new JsonStringEnumConverter());
            options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;

            return JsonSerializer.Serialize(so, options);
        }



        /// <summary>
        /// Uses the same enum and naming settings as Serialize, so its output reads back.
        /// </summary>
        public static T DeSerialize<T>(string s)
        {

            var options = new JsonSerializerOptions();
            options.Converters.Add(new JsonStringEnumConverter());
            options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;

            return JsonSerializer.Deserialize<T>(s, options);
        }


    }
}
