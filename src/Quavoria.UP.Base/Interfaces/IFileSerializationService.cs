/*
 * Declares saving an object to a file path and loading it back, each in Type-based and generic
 * form.
 */
using System;
using System.Collections.Concurrent;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IFileSerializationService
    {
        public bool Write(object obj, string path);
        public bool Write<T>(T obj, string path);
        public object Read(Type t, string path);
        public T Read<T>(string path);
    }
}
