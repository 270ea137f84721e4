using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Client.WPF.Services
{
    /// <summary>
    /// Converts objects to and from JSON with Newtonsoft.Json. A member whose runtime type differs
    /// from its declared type carries its type name, so exported favourites read back as their
    /// own model types, query objects included. A type name is read only when it names the
    /// project's own types or the framework's lists and primitives that hold them.
    /// </summary>
    public class JsonObjectSerializer : IObjectSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            // Lists filled by a model's constructor are replaced, not appended to.
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ContractResolver = new AllPublicMembersResolver(),
            SerializationBinder = new OwnTypesBinder()
        };

        /// <summary>
        /// Writes all public members, also of the models marked DataContract, whose inherited
        /// members carry no DataMember. A list without a setter (such as the selected items of an
        /// IdNameTable) is filled from the file.
        /// </summary>
        private class AllPublicMembersResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                IList<JsonProperty> properties = base.CreateProperties(type, MemberSerialization.OptOut);
                foreach (JsonProperty property in properties.Where(p => !p.Writable && p.Readable && typeof(IList).IsAssignableFrom(p.PropertyType) && !p.PropertyType.IsArray))
                {
                    property.Writable = true;
                    property.ValueProvider = new ListContentValueProvider(property.ValueProvider);
                }
                return properties;
            }
        }

        /// <summary>
        /// Sets a list without a setter by replacing the content of the list its getter returns.
        /// </summary>
        private class ListContentValueProvider : IValueProvider
        {
            private readonly IValueProvider _provider;

            public ListContentValueProvider(IValueProvider provider)
            {
                _provider = provider;
            }

            public object GetValue(object target)
            {
                return _provider.GetValue(target);
            }

            public void SetValue(object target, object value)
            {
                if (_provider.GetValue(target) is IList list && value is IList items)
                {
                    list.Clear();
                    foreach (object item in items)
                    {
                        list.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves type names only to the project's own types (Quavoria.*) and to the framework's
        /// collections and primitives made of them; any other name fails the read.
        /// </summary>
        private class OwnTypesBinder : DefaultSerializationBinder
        {
            private static readonly Type[] Primitives = { typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                {
                    throw new JsonSerializationException($"The type {typeName} is not read.");
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.Assembly.GetName().Name.StartsWith("Quavoria."))
                {
                    return type.GetGenericArguments().All(IsAllowed);
                }
                if (type.IsGenericType)
                {
                    return (type.Namespace == "System.Collections.Generic" || type.Namespace == "System.Collections.ObjectModel") && type.GetGenericArguments().All(IsAllowed);
                }
                return type.IsPrimitive || Primitives.Contains(type);
            }
        }

        #region Interface Implementation

        /// <summary>
        /// The object is written with all members of its runtime type.
        /// </summary>
        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, Settings);
        }

        public string Serialize<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, typeof(T), Settings);
        }

        public object Deserialize(string s, Type t)
        {
            return JsonConvert.DeserializeObject(s, t, Settings);
        }

        public T Deserialize<T>(string s)
        {
            return JsonConvert.DeserializeObject<T>(s, Settings);
        }

        #endregion
    }
}
