/*
 * Converts an object to JSON tagged with its runtime type name, and parses JSON back into a
 * requested type; library errors are rethrown wrapped in a plain Exception.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quavoria.UP.Client.WPF.Models
{
    public static class JsonExtension
    {
        public static string Serialize<T>(this T value)
        {
            if (value == null)
                return string.Empty;
            try
            {
                var result = JObject.FromObject(value);
                // Add throws if the JSON already has an objectName property, and the catch then
                // wraps that error.
                result.Add("objectName", value.GetType().Name);
                return result.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred in Serialize", ex);
            }
        }

        public static T Deserialize<T>(string json)
        {
            // This check sits outside the try, so its exception is not wrapped.
            if (string.IsNullOrEmpty(json))
                throw new NotSupportedException("ERROR: input string cannot be null.");
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred in Deserialize", ex);
            }
        }
    }
}
