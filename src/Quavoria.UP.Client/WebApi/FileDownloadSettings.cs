/*
 * Holds the user's download folders, the open-after-download flag and the average archive list,
 * persisted through ObjectSerializer. Create deserializes an instance by name and binds it to a
 * serializer context, and only such instances write themselves in Serialize. Initialize then fills
 * any empty folder with one given path and seeds a default archive entry.
 */
using Quavoria.Project;
using Quavoria.UP.Base.FileDownload;
using System.Runtime.CompilerServices;

namespace Quavoria.UP.Client.WebApi
{
    public class FileDownloadSettings : ISerializableObject
    {
        public string DownloadLocation { get; set; }
        public string DownloadedWavLocation { get; set; }
        public string DownloadedArchiveLocation { get; set; }
        public bool OpenDownloadedFile { get; set; }
        public AverageArchiveCollection AverageArchives { get; set; }

        protected ObjectSerializerContext m_objectSerializerContext;
        /// <summary>
        /// True for every instance built by the constructor, so Serialize does nothing until Create
        /// has bound a context.
        /// </summary>
        protected bool m_isUnderConstruction = true;

        public FileDownloadSettings()
        {
            AverageArchives = new AverageArchiveCollection();
            
        }

        public void Initialize(string filePath)
        {
            if (string.IsNullOrEmpty(DownloadLocation)) DownloadLocation = filePath;
            if (string.IsNullOrEmpty(DownloadedArchiveLocation)) DownloadedArchiveLocation = filePath;
            if (string.IsNullOrEmpty(DownloadedWavLocation)) DownloadedWavLocation = filePath;
            if (AverageArchives == null) AverageArchives = new AverageArchiveCollection();
            // The default entry is added only to an empty list, so a deserialized list is kept as
            // is.
            if (AverageArchives.Archives.Count == 0)
            {
                AverageArchives.Archives.Add(new AverageArchive("<5>", 10, false, 30));
            }
        }

        public string InstanceName { get; set; }


        public static FileDownloadSettings Create(string instanceName, ObjectSerializerContext sc)
        {
            var res = ObjectSerializer<FileDownloadSettings>.Deserialize(instanceName, sc);
            res.m_objectSerializerContext = sc;
            res.m_isUnderConstruction = false;
            return res;
        }

        public void Serialize()
        {
            if (m_isUnderConstruction)
            {
                return;
            }
            
            ObjectSerializer<FileDownloadSettings>.Serialize(this, m_objectSerializerContext);
        }

        public void SerializeToXml(ref string str)
        {
            // Ignores the construction flag and the bound context, and writes the XML into str.
            ObjectSerializer<FileDownloadSettings>.SerializeToXml(this, ref str);
        }
    }
}
