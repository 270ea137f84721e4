/*
 * Declares turning an object into a string and back, each direction with a Type-argument and a
 * generic overload.
 */
using System;
using System.Data.SqlTypes;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IObjectSerializer
    {
        #region Interface Implementation

        public string Serialize(object obj);
        public string Serialize<T>(T obj);
        public object Deserialize(string s, Type t);
        public T Deserialize<T>(string s);

        #endregion
    }
}
