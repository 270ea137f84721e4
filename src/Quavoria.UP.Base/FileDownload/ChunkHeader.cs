/*
 * Fixed-size header: 8 inline identifier bytes, then three unsigned 32-bit fields.
 */
namespace Quavoria.UP.Base.FileDownload
{
    public unsafe struct ChunkHeader
    {
        public fixed byte Ident[8];
        public uint Version;
        public uint Offset;
        public uint Length;
    };
}
