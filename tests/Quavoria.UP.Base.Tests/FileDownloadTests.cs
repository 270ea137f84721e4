/*
 * Checks the file download helpers against files built on disk: an archive assembled from
 * length-prefixed records of a source file behind an info chunk header, the archive file name
 * derived from its file infos, and a wave file copied byte for byte into a stream. Each test makes
 * its own uniquely named folder under the temp path, writes its inputs there, and reads back what
 * the helpers produced.
 */
using Quavoria.UP.Base.FileDownload;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Quavoria.UP.Base.Tests
{
    public class FileDownloadTests
    {
        static string TempDir()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets a fresh folder
            // name; the folder is left in place after the test.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A length-prefixed record as the archive files hold them (the length counts its own 4 bytes).</summary>
        static byte[] Record(string content)
        {
            byte[] text = Encoding.ASCII.GetBytes(content);
            // Worked example: "first" is 5 ASCII bytes, so the prefix is 9 and the whole record is
            // 9 bytes; BitConverter writes the prefix in the machine's byte order.
            return BitConverter.GetBytes((uint)(text.Length + 4)).Concat(text).ToArray();
        }

        [Fact]
        public void DownloadArchive_WritesTheInfoChunkThenTheRecords()
        {
            string dir = TempDir();
            // the code joins paths with '\'; the file is made under exactly that name
            byte[] source = Encoding.ASCII.GetBytes("head").Concat(Record("first")).Concat(Record(new string('x', 2000))).ToArray();
            File.WriteAllBytes(dir + "\\rec.dat", source);
            // The offsets 4 and 13 are where the two records start in rec.dat: 4 skips "head", and
            // 13 = 4 + 9, the length of the "first" record.
            var adp = new ArchiveDownloadParameters
            {
                InfoChunkEntries = new List<InfoChunkEntry> { new InfoChunkEntry("Line", "L1"), new InfoChunkEntry("Rapport", "Prüfung") },
                ArchiveFileInfos = new List<ArchiveFileInfo> { new ArchiveFileInfo(7, 4, "rec.dat", "B1", "TB1", "S1"), new ArchiveFileInfo(8, 13, "rec.dat", "B1", "TB1", "S2") },
                BasePath = dir,
            };
            // ConstructFileName must run before DownloadArchive; the expected "TB1 B1 S1.rdt" is
            // taken from the fifth, fourth and sixth arguments of the first file info.
            adp.ConstructFileName();

            string location = DownLoadFileTools.DownloadArchive(adp, dir);

            Assert.Equal(dir + "\\TB1 B1 S1.rdt", location);
            byte[] archive = File.ReadAllBytes(location);
            var br = new BinaryReader(new MemoryStream(archive));
            Assert.Equal("PINFLIST", Encoding.ASCII.GetString(br.ReadBytes(8)));
            Assert.Equal(ArchiveFileTool.PinfListVersion, br.ReadUInt32());
            // The header is 20 bytes: 8 for the tag, 4 for the version, 4 for this value and 4 for
            // the data length that follows.
            Assert.Equal(20u, br.ReadUInt32());
            uint dataLength = br.ReadUInt32();
            var entries = new List<string>();
            // Unlike the records, each info entry's length prefix counts only its UTF-8 text, so
            // "Prüfung" reads as 8 bytes because ü takes two.
            while (br.BaseStream.Position < 20 + dataLength)
                entries.Add(Encoding.UTF8.GetString(br.ReadBytes((int)br.ReadUInt32())));
            Assert.Equal(new[] { "Line", "L1", "Rapport", "Prüfung" }, entries);
            // After the info chunk the archive holds both records unchanged, i.e. rec.dat from
            // offset 4 to its end: 9 + 2004 = 2013 bytes.
            Assert.Equal(source.Skip(4).ToArray(), br.ReadBytes(archive.Length - 20 - (int)dataLength));

            // a missing source file leaves no archive
            adp.ArchiveFileInfos.Add(new ArchiveFileInfo(9, 0, "gone.dat", "B1", "TB1", "S3"));
            // A new file name shows that no other.rdt is written even though the first two infos
            // still point at an existing file.
            adp.FileName = "other";
            Assert.Equal("", DownLoadFileTools.DownloadArchive(adp, dir));
            Assert.False(File.Exists(dir + "\\other.rdt"));
        }

        [Fact]
        public void ArchiveFileName_NamesAverageArchivesAfterTheAverage()
        {
            var adp = new ArchiveDownloadParameters { ArchiveFileInfos = new List<ArchiveFileInfo> { new ArchiveFileInfo(1, 0, "a", "B1", "TB1", "S1"), new ArchiveFileInfo(2, 0, "b", "B1", "TB1", "<5>") } };
            adp.ConstructFileName();
            Assert.Equal("TB1 B1 with average<5>.rdt", adp.FileName);
        }

        [Fact]
        public void LoadWav_StreamsTheWholeWaveFile()
        {
            string path = Path.Combine(TempDir(), "tone.wav");
            short[] samples = Enumerable.Range(0, 1500).Select(i => (short)(1000 * Math.Sin(i / 10.0))).ToArray();
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(Encoding.ASCII.GetBytes("RIFF")); bw.Write(36 + samples.Length * 2); bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // Standard 44-byte PCM header: format 1, one channel, 8000 samples per second,
                // byte rate 16000 = 8000 × 2, block align 2, 16 bits per sample.
                bw.Write(16); bw.Write((short)1); bw.Write((short)1); bw.Write(8000); bw.Write(16000); bw.Write((short)2); bw.Write((short)16);
                bw.Write(Encoding.ASCII.GetBytes("data")); bw.Write(samples.Length * 2);
                foreach (short s in samples) bw.Write(s);
            }
            var ms = new MemoryStream();

            // 1500 samples of 2 bytes give a 3000-byte data chunk, so the returned count 3044 is
            // the whole file.
            Assert.Equal(44 + 3000, DownLoadFileTools.LoadWav(ms, path));
            Assert.Equal(File.ReadAllBytes(path), ms.ToArray());
            // ThrowsAny accepts any IOException subtype for the absent file.
            Assert.ThrowsAny<IOException>(() => DownLoadFileTools.LoadWav(new MemoryStream(), path + ".missing"));
        }
    }
}
