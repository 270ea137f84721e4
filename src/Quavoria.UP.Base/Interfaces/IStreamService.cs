/*
 * Declares a stream source: Initialize takes a path, and GetStream returns a Stream.
 */
using System.IO;
using System.Net.Http;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IStreamService
    {
        public void Initialize(string path);
        public Stream GetStream();
    }
}
