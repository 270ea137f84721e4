using System.IO;
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Client.WPF.Services
{
    /// <summary>
    /// Opens a file for reading and writing; a missing file is created.
    /// </summary>
    public class FileStreamService : IStreamService
    {
        private string _path;

        public void Initialize(string path)
        {
            _path = path;
        }

        public Stream GetStream()
        {
            return new FileStream(_path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }
    }
}
