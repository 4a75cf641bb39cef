using System;
using System.Diagnostics;
using System.IO;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Logger;

namespace Utilities.LocalApplicationLauncher
{
    /// <summary>
    /// Starts an application installed on this machine, found the way the request's application
    /// type says: a full path ("local"), an executable registered under App Paths
    /// ("local-app-path"), or the install location of an installed product ("local-installer-key").
    /// </summary>
    public class LocalApplicationLauncher
    {
        private const string AppPathsKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths\";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        private readonly ILogger m_logger;

        public event EventHandler ApplicationLaunchSuccess;
        public event EventHandler ApplicationLaunchError;

        public LocalApplicationLauncher(ILogger logger)
        {
            m_logger = logger;
        }

        public void ExecuteLaunchRequest(JsonLocalLaunchRequest request)
        {
            try
            {
                var parameters = request.RequestBody.Parameters;
                string executable = FindExecutable(request.RequestBody.ApplicationType, parameters);
                if (string.IsNullOrEmpty(executable) || !File.Exists(executable))
                {
                    m_logger.LogError(this, "Local application not found: " + (executable ?? parameters.LaunchExe));
                    ApplicationLaunchError?.Invoke(this, EventArgs.Empty);
                    return;
                }
                m_logger.LogInformation(this, "Starting local application " + executable);
                System.Diagnostics.Process.Start(new ProcessStartInfo(executable, parameters.LaunchParameters ?? string.Empty)
                {
                    WorkingDirectory = string.IsNullOrEmpty(parameters.WorkingDirectory) ? Path.GetDirectoryName(executable) : parameters.WorkingDirectory,
                    UseShellExecute = true
                });
                ApplicationLaunchSuccess?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                m_logger.LogException(this, "Local application launch failed.", e);
                ApplicationLaunchError?.Invoke(this, EventArgs.Empty);
            }
        }

        private static string FindExecutable(string applicationType, JsonLocalLaunchParameters parameters)
        {
            if (JsonLaunchRequestTypes.LocalLaunchAppPath.Equals(applicationType))
            {
                return RegistryReader.ReadFromRegistry(AppPathsKey + parameters.LaunchExe, string.Empty);
            }
            if (JsonLaunchRequestTypes.LocalLaunchInstallerKey.Equals(applicationType))
            {
                string location = RegistryReader.ReadFromRegistry(UninstallKey + parameters.InstallerKey, "InstallLocation");
                return location == null ? null : Path.Combine(location, parameters.LaunchExe);
            }
            return Environment.ExpandEnvironmentVariables(parameters.LaunchExe);
        }
    }
}
