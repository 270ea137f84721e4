/*
 * Stores objects as text files and reads them back. The serializer turns an object into a string,
 * and the stream service supplies the stream that the string is written to or read from. Each
 * helper calls Initialize before GetStream, because the stream service keeps the path between
 * those two calls. Write returns true whenever no exception escapes, and errors from opening,
 * writing or deserializing pass straight to the caller.
 */
using System;
using System.IO;
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Client.WPF.Services
{
    /// <summary>
    /// Writes objects to files and reads them back, with the stream service opening the files and
    /// the object serializer turning objects into text and back.
    /// </summary>
    public class FileSerializationService : IFileSerializationService
    {
        private readonly IStreamService _streamService;
        private readonly IObjectSerializer _objectSerializer;

        public FileSerializationService(IStreamService streamService, IObjectSerializer objectSerializer)
        {
            _streamService = streamService;
            _objectSerializer = objectSerializer;
        }

        #region Interface Implementation

        public bool Write(object obj, string path)
        {
            return WriteText(_objectSerializer.Serialize(obj), path);
        }

        public bool Write<T>(T obj, string path)
        {
            // The generic overload hands T to the serializer, so the declared type guides
            // serialization rather than only the runtime type.
            return WriteText(_objectSerializer.Serialize(obj), path);
        }

        public object Read(Type t, string path)
        {
            return _objectSerializer.Deserialize(ReadText(path), t);
        }

        public T Read<T>(string path)
        {
            return _objectSerializer.Deserialize<T>(ReadText(path));
        }

        #endregion

        /// <summary>
        /// Replaces the file's content with the text.
        /// </summary>
        private bool WriteText(string text, string path)
        {
            _streamService.Initialize(path);
            using (Stream stream = _streamService.GetStream())
            using (var writer = new StreamWriter(stream))
            {
                // The file is truncated before writing. Otherwise, text that is shorter than the
                // old content would leave old trailing bytes behind, and the file could no longer
                // be read back.
                stream.SetLength(0);
                writer.Write(text);
            }
            return true;
        }

        private string ReadText(string path)
        {
            _streamService.Initialize(path);
            using (Stream stream = _streamService.GetStream())
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
