using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Logger;
using BrataNo.Core.WinService;

namespace Utilities.MachineInfo
{
    /// <summary>
    /// Gathers what the hub is told about this device when a session is validated.
    /// </summary>
    public class MachineInfo
    {
        private const string OsCategory = "windows";
        private const string DeviceType = "desktop";
        private readonly ILogger m_logger;

        public MachineInfo(ILogger logger)
        {
            m_logger = logger;
        }

        public JsonDeviceInfo GatherMachineInfo()
        {
            return new JsonDeviceInfo
            {
                DeviceId = DeviceId(),
                DeviceName = Environment.MachineName,
                DeviceType = DeviceType,
                DeviceLocalIp = LocalIp(),
                LogonDomain = Environment.UserDomainName,
                LogonUsername = Environment.UserName,
                OsCategory = OsCategory,
                OsVersion = Environment.OSVersion.Version.ToString(),
                OsType = Environment.OSVersion.VersionString,
                OsArchitecture = Environment.Is64BitOperatingSystem ? 64 : 32,
                Hardware = Hardware(),
            };
        }

        /// <summary>
        /// The id the service keeps for this Windows installation; when it is missing, the service
        /// is asked once to create it. A failing service call leaves it empty.
        /// </summary>
        private string DeviceId()
        {
            string deviceId = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixWindowsIdKey, RegistryConstants.WindowsId);
            if (string.IsNullOrEmpty(deviceId))
            {
                try
                {
                    using (var service = new AAWinService())
                    {
                        service.GenerateAndSaveGuid();
                    }
                    deviceId = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixWindowsIdKey, RegistryConstants.WindowsId);
                }
                catch (Exception e)
                {
                    m_logger.LogWarning(this, "Unable to have the device id created by the service: " + e.Message);
                }
            }
            return deviceId;
        }

        /// <summary>
        /// Those of the given executables that exist on this machine; null when none were asked for.
        /// </summary>
        public JsonLocalApplications GetLocalApplications(List<string> fullpathExes)
        {
            if (fullpathExes == null)
            {
                return null;
            }
            return new JsonLocalApplications
            {
                FullpathExes = fullpathExes.Where(exe => File.Exists(Environment.ExpandEnvironmentVariables(exe))).ToArray()
            };
        }

        private string LocalIp()
        {
            try
            {
                return Dns.GetHostAddresses(Dns.GetHostName())
                    .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))?.ToString();
            }
            catch (Exception e)
            {
                m_logger.LogWarning(this, "Unable to read the local IP address: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Manufacturer and model come from WMI, which only Windows has.
        /// </summary>
        private JsonHardware Hardware()
        {
            var hardware = new JsonHardware { ProcessorCount = Environment.ProcessorCount };
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject system in searcher.Get())
                    {
                        hardware.Manufacturer = system["Manufacturer"] as string;
                        hardware.Model = system["Model"] as string;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.LogWarning(this, "Unable to read the hardware from WMI: " + e.Message);
            }
            return hardware;
        }
    }
}
