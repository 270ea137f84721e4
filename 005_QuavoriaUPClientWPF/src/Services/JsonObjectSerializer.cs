using System;
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Client.WPF.Services
{
    /// <summary>
    /// Converts objects to and from JSON through the project's static JSON serializer.
    /// </summary>
    public class JsonObjectSerializer : IObjectSerializer
    {
        #region Interface Implementation

        /// <summary>
        /// The object is written with all members of its runtime type.
        /// </summary>
        public string Serialize(object obj)
        {
            return Quavoria.Project.Json.JsonObjectSerializer.Serialize(obj);
        }

        public string Serialize<T>(T obj)
        {
            return Quavoria.Project.Json.JsonObjectSerializer.Serialize(obj);
        }

        public object Deserialize(string s, Type t)
        {
            return typeof(Quavoria.Project.Json.JsonObjectSerializer).GetMethod(nameof(Quavoria.Project.Json.JsonObjectSerializer.DeSerialize))
                .MakeGenericMethod(t)
                .Invoke(null, new object[] { s });
        }

        public T Deserialize<T>(string s)
        {
            return Quavoria.Project.Json.JsonObjectSerializer.DeSerialize<T>(s);
        }

        #endregion
    }
}
