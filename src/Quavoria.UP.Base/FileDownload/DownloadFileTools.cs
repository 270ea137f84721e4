/*
 * Builds archive files and copies raw file bytes into streams. DownloadArchive has LoadArchive
 * fill a memory stream: first the info list chunk from ArchiveFileTool.WritePinfListChunk, then
 * each entry's length-prefixed chunk read from its source file. It then saves the buffer under a
 * cleaned-up name ending in ".rdt" in the target folder. Results and failures are reported through
 * UiMessage, and DownloadArchive returns the saved path, or an empty string on failure. LoadWav
 * copies a whole file into a caller's stream.
 */
using Quavoria.UP.Base.FileDownload;
using Quavoria.UP.Base.Utility;
using Quavoria.Project;
using System;
using System.Collections.Generic;
using System.IO;



namespace Quavoria.UP.Base.FileDownload
{
    public static class DownLoadFileTools
    {
        public static long LoadWav(Stream rs, string wavUrl)
        {
            FileInfo fi = new FileInfo(wavUrl);
            // A missing file is only reported here; execution still continues into
            // WriteFileContent.
            if (!fi.Exists)
            {
                string uiMessage = $"The file path '{wavUrl}' does not exist or could not be resolved.";
                UiMessage.Display(uiMessage, uiMessage, UiMessage.eType.Warning);
            }
            // Offset 0 copies the file from its start; the returned count is the file length.
            return WriteFileContent(rs, fi, 0);
        }

        public static string DownloadArchive(ArchiveDownloadParameters adp, string downloadedArchiveLocation)
        {
            // Stays empty unless the archive was both built and saved; callers treat empty as
            // failure.
            string location = "";
            using (MemoryStream ms = new MemoryStream())
            {
                try
                {

                    // Only a positive byte total from LoadArchive leads to saving. A missing
                    // source file throws instead and is handled by the catch below.
                    if (LoadArchive(ms, adp.InfoChunkEntries, adp.ArchiveFileInfos, adp.BasePath, adp.AlternativPath ) > 0)
                    {
                        string adjustedFileName = Util.ReplaceSpecialCharacters(adp.FileName);

                        // Joins with exactly one backslash, e.g. "C:\\out" plus "run.rdt" gives
                        // "C:\\out\\run.rdt".
                        location = downloadedArchiveLocation.EndsWith("\\")
                            ? downloadedArchiveLocation + adjustedFileName
                            : downloadedArchiveLocation + "\\" + adjustedFileName;

                        // The extension is added only when the name does not already end in
                        // ".rdt".
                        location += location.EndsWith(".rdt") ? "" : ".rdt";

                        using (FileStream xFileToCreate = File.Create(location))
                        {
                            // Writing left the position at the end, and CopyTo starts from the
                            // current position, so without this rewind the file would be empty.
                            ms.Seek(0, SeekOrigin.Begin);
                            ms.CopyTo(xFileToCreate);
                        }

                        string sSummary = $"Archive '{adp.FileName}' successfully downloaded to {downloadedArchiveLocation}";
                        UiMessage.Display(sSummary, sSummary, UiMessage.eType.Success);
                    }
                    else
                    {
                        string sSummary = $"DownloadFileTool.DownloadArchive(): Archive '{adp.FileName}'" +
                            $" could not be downloaded to {downloadedArchiveLocation}";
                        UiMessage.Display(sSummary, sSummary, UiMessage.eType.Error);
                    }
                }
                catch (Exception e)
                {
                    // Cleared so an exception after the path was set, e.g. from File.Create, still
                    // returns the failure value.
                    location = "";
                    string uiMessage = $"DownloadFileTool.DownloadArchive() threw the following exception: {e.Message}";
                    UiMessage.Display(uiMessage, uiMessage, UiMessage.eType.Error);
                }
            }

            return location;
        }

        public static long LoadArchive(Stream rs, List<InfoChunkEntry> infoChunkEntries, List<ArchiveFileInfo> archiveFileInfoList, string basePath, string alternativePath )
        {
            // The info chunk goes first, and its byte count seeds the total.
            long length = ArchiveFileTool.WritePinfListChunk(infoChunkEntries, rs);

            foreach (ArchiveFileInfo afi in archiveFileInfoList)
            {
                string relativeFilePath = basePath.EndsWith("\\")
                        ? basePath + afi.RelativeFilePath
                        : basePath + "\\" + afi.RelativeFilePath;

                FileInfo fi = new FileInfo(relativeFilePath);

                // The fallback is tried only when the primary file is missing and a fallback
                // directory is given. If both are missing, fi stays the primary one, and the
                // message names the primary path.
                if (!fi.Exists && !string.IsNullOrEmpty(alternativePath))
                {
                    string alternativeFilePath = alternativePath.EndsWith("\\")
                            ? alternativePath + afi.RelativeFilePath
                            : alternativePath + "\\" + afi.RelativeFilePath;
                    FileInfo alternativeFi = new FileInfo(alternativeFilePath);
                    if (alternativeFi.Exists)
                    {
                        fi = alternativeFi;
                    }
                }

                if (!fi.Exists)
                {
                    string uiMessage = $"DownloadFileTool.LoadArchive(): The file path '{relativeFilePath}' does not exist or could not be resolved.";
                    UiMessage.Display(uiMessage, uiMessage, UiMessage.eType.Warning);
                    // One missing source aborts the whole archive; chunks already written stay in
                    // the stream.
                    throw new FileNotFoundException(uiMessage);
                }

                // Chunks are appended in list order, and each chunk's length prefix value is added
                // to the total.
                length += WriteArchiveContent(rs, fi, afi.Offset);
            }
            return length;
        }

        /// <summary>
        /// Copies in 1024-byte blocks plus a remainder, e.g. 2500 bytes is 2 blocks and 452 bytes.
        /// The count copied and returned is always fi.Length, whatever the offset.
        /// </summary>
        public static long WriteFileContent(Stream rs, FileInfo fi, long offset)
        {
            FileStream fs = fi.OpenRead();
            fs.Seek(offset, SeekOrigin.Begin);
            BinaryReader br = new BinaryReader(fs);
            long length = fi.Length;
            long result = fi.Length;
            byte[] bytes = new byte[1024];
            for (int i = 0; i < (length / 1024); i++)
            {
                fs.Read(bytes, 0, 1024);
                rs.Write(bytes, 0, 1024);
            }
            int residue = (int)(length % 1024);
            if (residue > 0)
            {
                fs.Read(bytes, 0, residue);
                rs.Write(bytes, 0, residue);
            }

            fs.Close();

            return result;
        }

        /// <summary>
        /// The chunk starts with a little-endian uint whose value counts the 4 prefix bytes too.
        /// That prefix is copied, followed by value minus 4 content bytes. For example, 3000 gives
        /// a 4-byte prefix plus 2996 bytes: 2 blocks of 1024 and 948. The returned value 3000
        /// equals the bytes written.
        /// </summary>
        public static long WriteArchiveContent(Stream rs, FileInfo fi, long offset)
        {
            FileStream fs = fi.OpenRead();
            fs.Seek(offset, SeekOrigin.Begin);
            BinaryReader br = new BinaryReader(fs);
            uint length = br.ReadUInt32();
            uint lengthOfContent = length - 4;
            BinaryWriter bw = new BinaryWriter(rs);
            bw.Write(length);
            byte[] bytes = new byte[1024];
            for (int i = 0; i < (lengthOfContent / 1024); i++)
            {
                fs.Read(bytes, 0, 1024);
                rs.Write(bytes, 0, 1024);
            }
            int residue = (int)(lengthOfContent % 1024);
            if (residue > 0)
            {
                fs.Read(bytes, 0, residue);
                rs.Write(bytes, 0, residue);
            }

            fs.Close();

            return length;
        }
    }
}
