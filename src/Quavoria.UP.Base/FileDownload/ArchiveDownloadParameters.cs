/*
 * Holds the inputs for building one archive download: the info-chunk key/value pairs, the source
 * file entries with their chunk offsets, a base directory, a fallback directory and the output
 * file name. ConstructFileName sets that name from the entries. The first entry whose Serial
 * contains both "<" and ">" gives "{TestBench} {BaseType} with average{Serial}.rdt". If there is
 * no such entry, the first entry's own ConstructFileName is used. With an empty list the default
 * "Archive.rdt" is kept.
 */
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.FileDownload
{
    public class ArchiveDownloadParameters
    {
        public List<InfoChunkEntry> InfoChunkEntries { get; set; }

        public List<ArchiveFileInfo> ArchiveFileInfos { get; set; }

        public string BasePath { get; set; }
        public string AlternativPath { get; set; }
        public string FileName { get; set; } = "Archive.rdt";

        public void ConstructFileName()
        {
            // Contains is called on every Serial, so each entry needs a non-null Serial here.
            if (this.ArchiveFileInfos.Any(i => i.Serial.Contains("<") && i.Serial.Contains(">")))
            {
                var aFileInfo = this.ArchiveFileInfos.Where(i => i.Serial.Contains("<") && i.Serial.Contains(">")).First();

                // No space is inserted before the serial, e.g. TestBench "TB1", BaseType "X",
                // Serial "<5>" gives "TB1 X with average<5>.rdt".
                this.FileName = $"{aFileInfo.TestBench} {aFileInfo.BaseType} with average{aFileInfo.Serial}.rdt";
            }
            else if (this.ArchiveFileInfos.Count > 0)
            {
                this.FileName = this.ArchiveFileInfos.First().ConstructFileName();
            }

        }
    }

    public class ArchiveFileInfo
    {
        public string RelativeFilePath { get; set; }

        /// <summary>
        /// Byte position in the source file where this entry's length-prefixed chunk starts;
        /// WriteArchiveContent seeks here.
        /// </summary>
        public long Offset { get; set; }

        public int PkIdent { get; set; }

        public string FileName { get; set; }

        public string TestBench { get; set; }

        public string BaseType { get; set; }

        public string Serial { get; set; }

        public ArchiveFileInfo()
        {
        }

        public ArchiveFileInfo(int pkIdent, long offset, string relativeFilePath, string baseType, string testBench, string serial)
        {
            this.PkIdent = pkIdent;
            this.Offset = offset;
            this.RelativeFilePath = relativeFilePath;
            // Directory and extension are dropped, e.g. "a\\b\\run.rdt" becomes "run".
            this.FileName = System.IO.Path.GetFileNameWithoutExtension(relativeFilePath);
            this.BaseType = baseType;
            this.TestBench = testBench;
            this.Serial = serial;
        }

        public string ConstructFileName()
        {
            // Plain entries produce e.g. "TB1 X 42.rdt", space-separated.
            return $"{this.TestBench} {this.BaseType} {this.Serial}.rdt";
        }


    }

    public class InfoChunkEntry
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public InfoChunkEntry(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
    }
}
