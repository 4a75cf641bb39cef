namespace Utilities.Http
{
    /// <summary>
    /// Raised by HttpClientWithProgress while a download is read.
    /// </summary>
    public delegate void ProgressChangedHandler(object sender, HttpClientEventArgs e);

    /// <summary>
    /// Raised by HttpClientWithProgress once the downloaded file is closed.
    /// </summary>
    public delegate void DownloadCompletedHandler();
}
