using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Configuration.Application;
using JallaTiaUpdaterService.Common;
using JallaTiaUpdaterService.S2Libs;
using Microsoft.Win32;

namespace JallaTiaUpdaterService.Contract
{
    /// <summary>
    /// Carries out the pipe commands with the service's rights. A new instance is made for every
    /// message, so whatever must last (port associations) is kept in the registry or on disk.
    /// </summary>
    public class UpdaterContractService
    {
        public enum ErrorCode
        {
            FileVerificationFailed = -102
        }

        private const string CitrixInitialRefreshMs = "1";
        private const string AuthManSvrProcess = "AuthManSvr";
        private const string ExternalUpdaterVersion = "ExternalUpdaterVersion";
        private const string ExternalUpdaterInstallDir = "ExternalUpdaterInstallDir";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string JallaTiaUninstallKey = UninstallKey + @"\{16BC8577-44BE-4FD3-B2E4-AE0D855C970C}";
        private const string PortStorageFile = "PortStorage.txt";
        /// <summary>
        /// The client refreshes its association every five minutes; one not refreshed for three
        /// periods belongs to a client that is gone, and its port may be given to another user.
        /// </summary>
        private static readonly TimeSpan PortAssociationLifetime = TimeSpan.FromMinutes(15);

        public void SetupDefenderExclusionWin10()
        {
            try
            {
                object major = ReadValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber");
                string installDir = ReadValue(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.InstallDir) as string;
                if (major == null || Convert.ToInt32(major) < 10 || string.IsNullOrEmpty(installDir))
                {
                    return;
                }
                int exitCode = RunProcess("powershell.exe", "-NoProfile -NonInteractive -Command \"Add-MpPreference -ExclusionPath '" + installDir + "'\"");
                Log("Windows Defender exclusion for " + installDir + " set up, exit code " + exitCode, EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                Log("Windows Defender exclusion failed: " + e.Message, EventLogEntryType.Warning);
            }
        }

        public bool SetUpCitrixRegistry()
        {
            try
            {
                foreach (string key in new[] { RegistryConstants.CitrixRegistryRootDazzle, RegistryConstants.CitrixRegistryRootDazzle32 })
                {
                    WriteValue(key, RegistryConstants.CitrixInitialRefreshMinMs, CitrixInitialRefreshMs);
                    WriteValue(key, RegistryConstants.CitrixInitialRefreshMaxMs, CitrixInitialRefreshMs);
                }
                return true;
            }
            catch (Exception e)
            {
                Log("Writing Citrix registry failed: " + e.Message, EventLogEntryType.Error);
                return false;
            }
        }

        public bool KillAllAuthManSvr()
        {
            bool killed = true;
            foreach (var process in Process.GetProcessesByName(AuthManSvrProcess))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (Exception e)
                {
                    Log("Unable to stop " + AuthManSvrProcess + " " + process.Id + ": " + e.Message, EventLogEntryType.Warning);
                    killed = false;
                }
            }
            return killed;
        }

        public bool SaveBaseUrl(string baseUrl)
        {
            try
            {
                WriteValue(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.BaseUrl, baseUrl);
                return true;
            }
            catch (Exception e)
            {
                Log("Saving base URL failed: " + e.Message, EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// True only when the institution id or the base URL differs from what was stored.
        /// </summary>
        public bool SaveInstitutionIdAndUrl(string institutionId, string baseUrl)
        {
            try
            {
                bool changed = !institutionId.Equals(ReadValue(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.InstitutionId) as string)
                    || !baseUrl.Equals(ReadValue(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.BaseUrl) as string);
                WriteValue(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.InstitutionId, institutionId);
                WriteValue(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.BaseUrl, baseUrl);
                return changed;
            }
            catch (Exception e)
            {
                Log("Saving institution id and base URL failed: " + e.Message, EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Generates the machine's id once; an id already stored is kept.
        /// </summary>
        public bool GenerateAndSaveGuid()
        {
            try
            {
                if (string.IsNullOrEmpty(ReadValue(RegistryConstants.ElmerixWindowsIdKey, RegistryConstants.WindowsId) as string))
                {
                    WriteValue(RegistryConstants.ElmerixWindowsIdKey, RegistryConstants.WindowsId, Guid.NewGuid().ToString());
                }
                return true;
            }
            catch (Exception e)
            {
                Log("Saving the Windows id failed: " + e.Message, EventLogEntryType.Error);
                return false;
            }
        }

        public void UpdateVersion(string version)
        {
            try
            {
                WriteValue(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.Version, version);
                WriteValue(JallaTiaUninstallKey, "DisplayVersion", version);
            }
            catch (Exception e)
            {
                Log("Updating the version failed: " + e.Message, EventLogEntryType.Error);
            }
        }

        public int InstallPlayer(string msiPath) => InstallMsi(msiPath);

        public int UpdatePlayer(string msiPath) => InstallMsi(msiPath);

        public int InstallRemoteDesktop(string msiPath) => InstallMsi(msiPath);

        public int InstallVmware(string msiPath) => InstallMsi(msiPath);

        public int InstallParallels(string msiPath) => InstallMsi(msiPath);

        /// <summary>
        /// Uninstalls the product whose uninstall entry has the external updater's install folder as
        /// its install location.
        /// </summary>
        public int UninstallUpgradeApp()
        {
            string installDir = ReadValue(RegistryConstants.ElmerixRegistryRoot, ExternalUpdaterInstallDir) as string;
            Log("Uninstalling external updater " + ReadValue(RegistryConstants.ElmerixRegistryRoot, ExternalUpdaterVersion) + " from " + installDir, EventLogEntryType.Information);
            if (string.IsNullOrEmpty(installDir))
            {
                return (int)ProcessCompletionStatus.ProcessFailure;
            }
            using (RegistryKey products = OpenLocalMachine().OpenSubKey(UninstallKey))
            {
                foreach (string productCode in products?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey product = products.OpenSubKey(productCode))
                    {
                        if (SamePath(product.GetValue("InstallLocation") as string, installDir))
                        {
                            return RunMsiexec("/x " + productCode + " /qn /norestart");
                        }
                    }
                }
            }
            Log("No uninstall entry found for " + installDir, EventLogEntryType.Error);
            return (int)ProcessCompletionStatus.ProcessFailure;
        }

        /// <summary>
        /// Copies the unpacked update over the installation. A file that cannot be overwritten
        /// because it is in use is renamed to "*.tmp" first; the client removes those later.
        /// </summary>
        public int InstallFilePackage(string packageFolder, string installationFolder)
        {
            if (!Directory.Exists(packageFolder) || string.IsNullOrEmpty(installationFolder))
            {
                Log("Invalid file package " + packageFolder + " for " + installationFolder, EventLogEntryType.Error);
                return StatusCommons.INVALID_STATUS;
            }
            try
            {
                string root = Path.GetFullPath(packageFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (string source in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(installationFolder, source.Substring(root.Length));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    try
                    {
                        File.Copy(source, target, true);
                    }
                    catch (IOException)
                    {
                        File.Delete(target + ".tmp");
                        File.Move(target, target + ".tmp");
                        File.Copy(source, target);
                    }
                }
                return StatusCommons.VALID_STATUS;
            }
            catch (Exception e)
            {
                Log("Installing file package failed: " + e, EventLogEntryType.Error);
                return StatusCommons.FATAL_STATUS;
            }
        }

        /// <summary>
        /// The user's loopback UDP port: the one already associated with the user, else the first
        /// free one from startPort on that no other live association holds; -1 when none is free.
        /// </summary>
        public int GenerateAndSavePort(string userSid, int startPort)
        {
            try
            {
                var associations = LoadPortAssociations();
                var own = associations.FirstOrDefault(a => a.UserSid == userSid);
                if (own == null)
                {
                    DateTime liveSince = DateTime.UtcNow - PortAssociationLifetime;
                    associations.RemoveAll(a => a.LastAccess < liveSince);
                    int port = startPort;
                    while (port <= IPEndPoint.MaxPort && (associations.Any(a => a.Port == port) || !IsPortFree(port)))
                    {
                        port++;
                    }
                    if (port > IPEndPoint.MaxPort)
                    {
                        Log("No free port from " + startPort + " for " + userSid, EventLogEntryType.Error);
                        return -1;
                    }
                    own = new PortAssociation { UserSid = userSid, Port = port };
                    associations.Add(own);
                }
                own.LastAccess = DateTime.UtcNow;
                SavePortAssociations(associations);
                return own.Port;
            }
            catch (Exception e)
            {
                Log("Generating port failed: " + e.Message, EventLogEntryType.Error);
                return -1;
            }
        }

        public void RefreshPortAssociationAccessTime(string userSid)
        {
            try
            {
                var associations = LoadPortAssociations();
                foreach (var association in associations.Where(a => a.UserSid == userSid))
                {
                    association.LastAccess = DateTime.UtcNow;
                }
                SavePortAssociations(associations);
            }
            catch (Exception e)
            {
                Log("Refreshing port association failed: " + e.Message, EventLogEntryType.Error);
            }
        }

        public void DeletePortAssociation(string userSid)
        {
            try
            {
                var associations = LoadPortAssociations();
                associations.RemoveAll(a => a.UserSid == userSid);
                SavePortAssociations(associations);
            }
            catch (Exception e)
            {
                Log("Deleting port association failed: " + e.Message, EventLogEntryType.Error);
            }
        }

        private class PortAssociation
        {
            public string UserSid;
            public int Port;
            public DateTime LastAccess;
        }

        private static string PortStoragePath => Path.Combine(ApplicationConfiguration.ProgramDataBaseFolder, PortStorageFile);

        /// <summary>
        /// One association a line: "user SID|port|last access (UTC ticks)".
        /// </summary>
        private static List<PortAssociation> LoadPortAssociations()
        {
            if (!File.Exists(PortStoragePath))
            {
                return new List<PortAssociation>();
            }
            return File.ReadAllLines(PortStoragePath)
                .Select(line => line.Split('|'))
                .Where(parts => parts.Length == 3)
                .Select(parts => new PortAssociation
                {
                    UserSid = parts[0],
                    Port = int.Parse(parts[1], CultureInfo.InvariantCulture),
                    LastAccess = new DateTime(long.Parse(parts[2], CultureInfo.InvariantCulture), DateTimeKind.Utc)
                })
                .ToList();
        }

        private static void SavePortAssociations(List<PortAssociation> associations)
        {
            Directory.CreateDirectory(ApplicationConfiguration.ProgramDataBaseFolder);
            File.WriteAllLines(PortStoragePath, associations.Select(a =>
                a.UserSid + "|" + a.Port.ToString(CultureInfo.InvariantCulture) + "|" + a.LastAccess.Ticks.ToString(CultureInfo.InvariantCulture)));
        }

        private static bool IsPortFree(int port)
        {
            try
            {
                using (new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private int InstallMsi(string msiPath)
        {
            return RunMsiexec("/i \"" + msiPath + "\" /qn /norestart");
        }

        /// <summary>
        /// msiexec's own code when it passed (0, or 3010 when a restart is needed), else
        /// ProcessFailure, which is negative so that no caller reads it as "restart needed".
        /// </summary>
        private int RunMsiexec(string arguments)
        {
            try
            {
                int exitCode = RunProcess("msiexec.exe", arguments);
                Log("msiexec " + arguments + " exited with " + exitCode, EventLogEntryType.Information);
                if (exitCode == (int)ProcessCompletionStatus.ProcessSuccessful || exitCode == (int)ProcessCompletionStatus.ProcessSuccessfulAndNeedsRestart)
                {
                    return exitCode;
                }
            }
            catch (Exception e)
            {
                Log("msiexec " + arguments + " failed: " + e.Message, EventLogEntryType.Error);
            }
            return (int)ProcessCompletionStatus.ProcessFailure;
        }

        private static int RunProcess(string fileName, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static bool SamePath(string first, string second)
        {
            return first != null && string.Equals(first.TrimEnd('\\', '/'), second.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// HKLM in the 64-bit view on a 64-bit OS, where the product's readers look first.
        /// </summary>
        private static RegistryKey OpenLocalMachine()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        private static object ReadValue(string key, string name)
        {
            using (RegistryKey localMachine = OpenLocalMachine())
            using (RegistryKey subKey = localMachine.OpenSubKey(key))
            {
                return subKey?.GetValue(name);
            }
        }

        private static void WriteValue(string key, string name, string value)
        {
            using (RegistryKey localMachine = OpenLocalMachine())
            using (RegistryKey subKey = localMachine.CreateSubKey(key))
            {
                subKey.SetValue(name, value);
            }
        }

        private static void Log(string message, EventLogEntryType type)
        {
            EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, message, type);
        }
    }
}
