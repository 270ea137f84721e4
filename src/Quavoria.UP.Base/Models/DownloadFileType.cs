/*
 * Download kinds, Archive (0, the default) or Wav; WebApiCommand has DownloadArchive and
 * DownloadWav.
 */
namespace Quavoria.UP.Base.Models
{
    public enum DownloadFileType
    {
        Archive,
        Wav
    }
}
