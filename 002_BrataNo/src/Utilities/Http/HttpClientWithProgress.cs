/*
 * Downloads a URL to a file in 8 KB chunks, raising ProgressChanged every 50 chunks and
 * DownloadCompleted once the file is closed. Each StartDownload overload reads only the response
 * headers first, so the body is streamed rather than buffered. It then checks the status and
 * passes the body stream to the copy loop. Every chunk read is raced against a two-minute delay.
 * The URL, the destination path and the delay's token source are fields shared by all calls, and
 * the token source is replaced on every read.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Utilities.Http
{
    public class HttpClientWithProgress : HttpClient
    {
        public event ProgressChangedHandler ProgressChanged;
        public event DownloadCompletedHandler DownloadCompleted;

        private string _DownloadUrl;
        private string _DestinationFilePath;
        System.Threading.CancellationTokenSource tokenSource;
        private System.Threading.CancellationToken token;

        public HttpClientWithProgress()
        {
            
        }
        public HttpClientWithProgress(string downloadUrl, string destinationFilePath) 
        {
            _DownloadUrl = downloadUrl;
            _DestinationFilePath = destinationFilePath;
        }

        public async Task StartDownload(string downloadUrl, string destinationFilePath)
        {
            _DownloadUrl = downloadUrl;
            _DestinationFilePath = destinationFilePath;

            using (var response = await GetAsync(_DownloadUrl, HttpCompletionOption.ResponseHeadersRead))
                await DownloadFileFromHttpResponseMessage(response);
        }

        /// <summary>
        /// Uses the URL and path set by the two-argument constructor or by an earlier call; the
        /// parameterless constructor leaves both null.
        /// </summary>
        public async Task StartDownload()
        {
            using (var response = await GetAsync(_DownloadUrl, HttpCompletionOption.ResponseHeadersRead))
                await DownloadFileFromHttpResponseMessage(response);
        }

        /// <summary>
        /// The token cancels only the request up to the headers; the body copy that follows never
        /// receives it.
        /// </summary>
        public async Task StartDownload(System.Threading.CancellationToken cancellationToken)
        {
            using (var response = await GetAsync(_DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                await DownloadFileFromHttpResponseMessage(response);
        }

        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            // Throws HttpRequestException for a non-success status before the destination file is
            // opened, so an existing file at that path is left untouched.
            response.EnsureSuccessStatusCode();

            // Null when the response has no Content-Length header; progress events then carry a
            // null percentage.
            var totalBytes = response.Content.Headers.ContentLength;

            using (var contentStream = await response.Content.ReadAsStreamAsync())
                await ProcessContentStream(totalBytes, contentStream);
        }

        private async Task<int> ReadAsyncWithTimeout(Stream stream, byte[] buffer, int offset, int count)
        {
            if (stream.CanRead)
            {
                tokenSource = new System.Threading.CancellationTokenSource();
                token = tokenSource.Token;
                // A stream that does not support timeouts (Mono's HTTP stream) relies on the delay
                // alone.
                int readTimeout = (int)System.TimeSpan.FromMinutes(2).TotalMilliseconds;
                if (stream.CanTimeout)
                {
                    stream.ReadTimeout = readTimeout;
                }

                // The read and the delay start together, and whichever finishes first decides the
                // outcome.
                Task<int> readTask = stream.ReadAsync(buffer, offset, count);
                var delayTask = Task.Delay(readTimeout, token);

                Task resultTask = await Task.WhenAny(readTask, delayTask);
                if (resultTask == readTask)
                {
                    // A completed read cancels the pending delay so it does not keep running. If
                    // the delay wins instead, the read stays pending and the TimeoutException ends
                    // the download.
                    tokenSource.Cancel();
                    return await readTask;
                }
                else
                    throw new TimeoutException("Operation has Timed Out");
            }
            else
                throw new NotSupportedException("Stream is not Readable");
        }

        private async Task ProcessContentStream(long? totalDownloadSize, Stream contentStream)
        {
            var totalBytesRead = 0L;
            var readCount = 0L;
            // Matches the FileStream buffer size below; that constructor's final true opens the
            // file for asynchronous I/O.
            var buffer = new byte[8192];
            var isMoreToRead = true;

            // FileMode.Create truncates any existing file at the destination before the first
            // chunk is written.
            using (var fileStream = new FileStream(_DestinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                do
                {
                    var bytesRead = await ReadAsyncWithTimeout(contentStream, buffer, 0, buffer.Length);
                    // A zero-byte read marks the end of the body; continue jumps to the while
                    // test, which now exits.
                    if (bytesRead == 0)
                    {
                        isMoreToRead = false;
                        continue;
                    }

                    await fileStream.WriteAsync(buffer, 0, bytesRead);

                    totalBytesRead += bytesRead;
                    readCount += 1;

                    // Reads can return fewer than 8192 bytes, so this fires every 50 reads rather
                    // than at fixed byte counts. A body shorter than 50 reads raises no progress,
                    // and no final 100% event is sent.
                    if (readCount % 50 == 0)
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                }
                while (isMoreToRead);
            }

            // Raised only after the file stream is disposed, so handlers can open the finished
            // file; an exception in the loop skips it.
            TriggerDownloadCompleted();
        }

        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            if (ProgressChanged == null)
                return;

            double? progressPercentage = null;
            if (totalDownloadSize.HasValue)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

            ProgressChanged(this, new HttpClientEventArgs(totalDownloadSize, totalBytesRead, progressPercentage));
        }

        private void TriggerDownloadCompleted()
        {
            if (DownloadCompleted != null)
            {
                // Handlers receive no sender and no arguments, so they get neither the path nor
                // the byte count.
                DownloadCompleted();
            }
        }
    }

}
