/*
 * Copies one stream into another in chunks of bufferSize bytes, passing the cancellation token to
 * every read and write and reporting the running byte total after each chunk.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Quavoria.UP.Client.WebApi
{
    public static class StreamExtensions
    {
        public static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IProgress<long> progress = null, CancellationToken cancellationToken = default)
        {

            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (!source.CanRead)
                throw new ArgumentException("Has to be readable", nameof(source));
            if (destination == null)
                throw new ArgumentNullException(nameof(destination));
            if (!destination.CanWrite)
                throw new ArgumentException("Has to be writable", nameof(destination));
            if (bufferSize < 0)
                throw new ArgumentOutOfRangeException(nameof(bufferSize));

            var buffer = new byte[bufferSize];
            long totalBytesRead = 0;
            int bytesRead;

            // The loop ends when a read returns 0; reads of 4096, 4096 and 100 bytes report 4096,
            // 8192 and 8292.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false))!= 0)
            {
                // ConfigureAwait(false) keeps the continuations off the caller's synchronization
                // context.
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalBytesRead += bytesRead;
                progress?.Report(totalBytesRead);
            }                
        }
    }
}
