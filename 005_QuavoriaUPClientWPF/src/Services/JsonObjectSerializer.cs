using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Client.WPF.Services
{
    /// <summary>
    /// Converts objects to and from JSON with Newtonsoft.Json. A member whose runtime type differs
    /// from its declared type carries its type name, so exported favourites read back as their
    /// own model types, query objects included. The files are the user's own exports.
    /// </summary>
    public class JsonObjectSerializer : IObjectSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            // Lists filled by a model's constructor are replaced, not appended to.
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ContractResolver = new AllPublicMembersResolver()
        };

        /// <summary>
        /// Writes all public members, also of the models marked DataContract, whose inherited
        /// members carry no DataMember.
        /// </summary>
        private class AllPublicMembersResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, MemberSerialization.OptOut);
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
