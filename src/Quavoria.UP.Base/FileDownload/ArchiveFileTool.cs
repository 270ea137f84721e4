using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Quavoria.UP.Base.FileDownload
{
    /// <summary>
    /// Writes the chunks of an archive download (.rdt).
    /// </summary>
    public static class ArchiveFileTool
    {
        #region Public Members

        /// <summary>
        /// Identifier of the info chunk that heads an archive, 8 ASCII bytes.
        /// </summary>
        public const string PinfListIdent = "PINFLIST";

        public const uint PinfListVersion = 1;

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the info chunk: a <see cref="ChunkHeader"/> (Ident "PINFLIST", Version, Offset of
        /// the data = header size, Length of the data), then per entry the key and the value, each
        /// as a 32-bit byte count followed by its UTF-8 bytes. Returns the number of bytes written.
        /// </summary>
        public static unsafe long WritePinfListChunk(List<InfoChunkEntry> infoChunkEntries, Stream rs)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(data);
            foreach (InfoChunkEntry entry in infoChunkEntries ?? new List<InfoChunkEntry>())
            {
                WriteString(bw, entry.Key);
                WriteString(bw, entry.Value);
            }
            bw.Flush();

            ChunkHeader header = new ChunkHeader
            {
                Version = PinfListVersion,
                Offset = (uint)sizeof(ChunkHeader),
                Length = (uint)data.Length
            };
            byte[] ident = Encoding.ASCII.GetBytes(PinfListIdent);
            for (int i = 0; i < 8; i++)
            {
                header.Ident[i] = ident[i];
            }

            byte[] headerBytes = new byte[sizeof(ChunkHeader)];
            fixed (byte* p = headerBytes)
            {
                *(ChunkHeader*)p = header;
            }
            rs.Write(headerBytes, 0, headerBytes.Length);
            data.WriteTo(rs);

            return headerBytes.Length + data.Length;
        }

        #endregion

        #region Private Methods

        private static void WriteString(BinaryWriter bw, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            bw.Write((uint)bytes.Length);
            bw.Write(bytes);
        }

        #endregion
    }
}
