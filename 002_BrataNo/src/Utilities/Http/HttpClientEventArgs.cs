/*
 * Carries download progress to event handlers: the size the server reported, if any, the bytes
 * written so far, and a percentage that is null when no size was reported.
 */
using System;

namespace Utilities.Http
{
    public class HttpClientEventArgs : EventArgs
    {
        public HttpClientEventArgs(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage)
        {
            TotalFileSize = totalFileSize;
            TotalBytesDownloaded = totalBytesDownloaded;
            ProgressPercentage = progressPercentage;
        }

        public long? TotalFileSize { get; private set; }
        public long TotalBytesDownloaded { get; private set; }
        public double? ProgressPercentage { get; private set; }
    }
}
