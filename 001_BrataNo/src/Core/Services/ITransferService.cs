using System;
using System.Threading.Tasks;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// Downloads and applies update packages and sends validation data. Only DownloadPackage is
    /// awaitable, and every outcome is also signalled by event. PackageDownloadProgressChanged
    /// carries an int, and PackageApplyError carries a bool. Both version checks compare the given
    /// string against what is already installed.
    /// </summary>
    public interface ITransferService
    {
        /// <summary>
        /// Occurs when validation data has been sucessfully delivered to validation url.
        /// </summary>
        event EventHandler ValidationDataSent;

        /// <summary>
        /// Occurs when update archive has successfully downloaded from remote locaiton.
        /// </summary>
        event EventHandler PackageDownloaded;

        /// <summary>
        /// Occurs when downloading progress has changed.
        /// </summary>
        event EventHandler<int> PackageDownloadProgressChanged;

        /// <summary>
        /// Occurs when an error occurs during downloading or appyling update archive.
        /// </summary>
        event EventHandler PackageDownloadError;

        /// <summary>
        /// Occurs when update archive has been extracted.
        /// </summary>
        event EventHandler PackageApplied;

        /// <summary>
        /// Occurs when an error occurs during updating archive application.
        /// </summary>
        event EventHandler<bool> PackageApplyError;

        /// <summary>
        /// Sends validation request to validation server.
        /// </summary>
        /// <param name="validationUri">Url to send the request to.</param>
        /// <param name="validationData">JSON data to be sent to validation server.</param>
        void SendValidationData(Uri validationUri, JsonValidationDataRequest validationData);

        /// <summary>
        /// Checks the app manager package version.
        /// </summary>
        /// <param name="packageVersion">App manager package version to check against the existing one.</param>
        /// <returns>Result of the app manager package version check.</returns>
        bool CheckAppManagerPackageVersion(string packageVersion);

        /// <summary>
        /// Checks update archive version.
        /// </summary>
        /// <param name="packageVersion">Update archive version to check against existing one.</param>
        /// <returns>True if update archive version is newer then the current, false otherwise.</returns>
        bool CheckPackageVersion(string packageVersion);

        /// <summary>
        /// Downloads package from remote server.
        /// </summary>
        /// <param name="downloadUrl">Remote storage package url location.</param>
        /// <param name="outputLocation">Local storage package url location.</param>
        Task DownloadPackage(string downloadUrl, string outputLocation);

        /// <summary>
        /// Applies the update archive.
        /// </summary>
        /// <param name="packageLocation">Location of update archive on end user's local storage.</param>
        void ApplyDownloadedPackage(string packageLocation);

    }
}
