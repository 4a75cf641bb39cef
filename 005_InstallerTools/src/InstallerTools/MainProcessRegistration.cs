/*
 * Prepares the machine for the main program and cleans up after it, as an installer class run by
 * the install engine. Before install, it stops and unregisters the service and kills the main and
 * updater processes. On install, it adds loopback-only inbound firewall rules for the main
 * executable found in this assembly's folder. On uninstall, it deletes *.tmp files from the
 * install folder and then kills both processes. The install folder comes from the InstallDir value
 * read by GetRegistryProperty, with the assembly's own folder as fallback.
 */
using Microsoft.Win32;
using NetFwTypeLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace InstallerTools
{
    [RunInstaller(true)]
    public class MainProcessRegistration : Installer
    {
        #region CLASS VARS
        /// <summary>
        /// Process names carry no .exe extension because Process.GetProcessesByName matches on that
        /// form; S2_PROCESS appends it to build the file name.
        /// </summary>
        private static string S2_PROCESS_NAME
        {
            get { return "JallaTia"; }
        }
        private static string S2_UPDATER_NAME
        {
            get { return "JallaTiaUpdater"; }
        }
        private static string S2_PROCESS
        {
            get { return S2_PROCESS_NAME + ".exe"; }
        }
        #endregion

        #region INSTALLER STUFF
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // assemblypath is the full path of this installer assembly, supplied by the install
            // engine. The executable is expected in the same folder. The bool result of
            // AuthorizeApplication is not checked, so a firewall failure leaves the install
            // running.
            string path = Path.GetDirectoryName(Context.Parameters["assemblypath"]);
            AuthorizeApplication(S2_PROCESS_NAME, Path.Combine(path, S2_PROCESS), NET_FW_SCOPE_.NET_FW_SCOPE_CUSTOM, NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY);    
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            // Temp file cleanup runs before base.Uninstall and both kills run after it. Each kill
            // swallows per-process errors, so uninstall continues when a process cannot be
            // stopped.
            RemoveExistingTmpFiles();
            base.Uninstall(savedState);
            KillRunningApp(S2_PROCESS_NAME);
            KillRunningApp(S2_UPDATER_NAME);
        }

        private void RemoveExistingTmpFiles()
        {
            try
            {
                // The InstallDir registry value is tried first, and an empty or missing value
                // falls back to this assembly's folder. A failure such as a missing folder ends
                // the whole sweep quietly, while a locked file only skips that one file. The *.tmp
                // search covers the top folder only.
                var directory = GetRegistryProperty("InstallDir");
                if (string.IsNullOrEmpty(directory))
                {
                    directory = Path.GetDirectoryName(Context.Parameters["assemblypath"]);
                }
                var allFiles = Directory.EnumerateFiles(directory, "*.tmp");
                foreach (var file in allFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        //nothing we can do about this, probably locked by another process
                    }
                }
            }
            catch (Exception e)
            {
                //if we can't do this, no big deal
            }
        }

        /// <summary>
        /// Returns the named value under HKLM\Software\Elmerix as a string, or null when the key or
        /// value is missing or on any error.
        /// </summary>
        public string GetRegistryProperty(string property)
        {
            try
            {
                // On a 64-bit OS the 64-bit view is opened even from a 32-bit process, so the
                // value comes from the native HKLM Software key rather than its redirected 32-bit
                // copy. RegistryWriter makes the same choice, which keeps reads and writes on one
                // key.
                RegistryView view = RegistryView.Registry32;
                if (Environment.Is64BitOperatingSystem)
                {
                    view = RegistryView.Registry64;
                }
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                {
                    using (RegistryKey subkey = localKey.OpenSubKey(@"Software\Elmerix"))
                    {
                        if (subkey != null)
                        {
                            object value = subkey.GetValue(property);
                            if (value != null)
                            {
                                return value.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //do nothing, it returns null by default
            }
            return null;
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);

            // stop s2 service if it exists
            try
            {
                // Creating the controller does not check the service; reading Status throws when
                // no such service exists. The empty catch absorbs that, and the stop and
                // unregister steps are skipped.
                using var serviceController = new ServiceController("JallaTiaService");
                if (serviceController.Status != ServiceControllerStatus.Stopped)
                {
                    serviceController.Stop();
                    // TimeSpan(0, 0, 0, 50) is days, hours, minutes, seconds, so the wait is 50
                    // seconds. If the service is still running after that, WaitForStatus throws
                    // and the unregister below is skipped.
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 0, 50));
                }

                var serviceInstaller = new ServiceInstaller { Context = Context, ServiceName = "JallaTiaService" };
                serviceInstaller.Uninstall(null);
            }
            catch { }

            // The kills sit in their own try so they still run when any service step has failed.
            try
            {
                KillRunningApp(S2_PROCESS_NAME);
                KillRunningApp(S2_UPDATER_NAME);
            }
            catch { }
        }

        #endregion

        #region FIREWALL STUFF
        private static string CLSID_FIREWALL_MANAGER { get { return "{304CE942-6E39-40D8-943A-B913C40C9CD4}"; } }
        private static string PROGID_AUTHORIZED_APPLICATION { get { return "HNetCfg.FwAuthorizedApplication"; } }

        /// <summary>
        /// Adds inbound TCP and UDP firewall rules for the specified application, limited to the local machine, unless such rules already exist. 
        /// </summary>
        /// <param name="title">The name of the client application.</param>
        /// <param name="applicationPath">The full file name of the client application.</param>
        /// <param name="scope">Not used.</param>
        /// <param name="ipVersion">Not used.</param>
        private bool AuthorizeApplication(string title, string applicationPath, NET_FW_SCOPE_ scope, NET_FW_IP_VERSION_ ipVersion)
        {
            try
            {
                INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                IEnumerable<INetFwRule> foundRules = firewallPolicy.Rules.OfType<INetFwRule>();
                List<INetFwRule> matchingRules = new List<INetFwRule>();
                // A rule matches only when both its name and its program path equal the given
                // ones, ignoring case. A rule with the same name but another path does not stop
                // new rules being added.
                foreach (INetFwRule rule in foundRules.Where(x => x.Name.Equals(title, StringComparison.CurrentCultureIgnoreCase) && x.ApplicationName.Equals(applicationPath, StringComparison.CurrentCultureIgnoreCase)))
                {
                    matchingRules.Add(rule);
                }
                // Each protocol is checked on its own. If a matching TCP rule (6) exists but no
                // UDP rule (17), only the UDP rule is added, so rerunning the install adds no
                // duplicates.
                if (matchingRules.Where(x => x.Protocol == 6).Count() <= 0)
                {
                    INetFwRule firewallRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwRule"));
                    firewallRule.Name = title;
                    firewallRule.Profiles = int.MaxValue;
                    firewallRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                    firewallRule.Protocol = 6; //TCP
                    firewallRule.ApplicationName = applicationPath;
                    // With both ends limited to loopback, the rule admits only traffic from this
                    // machine to the program.
                    firewallRule.LocalAddresses = "127.0.0.1";
                    firewallRule.RemoteAddresses = "127.0.0.1";
                    firewallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                    firewallRule.Enabled = true;
                    firewallPolicy.Rules.Add(firewallRule);
                }
                if (matchingRules.Where(x => x.Protocol == 17).Count() <= 0)
                {
                    INetFwRule firewallRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwRule"));
                    firewallRule.Name = title;
                    firewallRule.Profiles = int.MaxValue;
                    firewallRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                    firewallRule.Protocol = 17; //UDP
                    firewallRule.ApplicationName = applicationPath;
                    firewallRule.LocalAddresses = "127.0.0.1";
                    firewallRule.RemoteAddresses = "127.0.0.1";
                    firewallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                    firewallRule.Enabled = true;
                    firewallPolicy.Rules.Add(firewallRule);
                }
            }
            catch (Exception)
            {
                //there was likely an error as hnetcfg is not registered on the system, but we can do nothing about it anyway
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Kills every process with the given name and waits for each one to exit before moving on.
        /// A process that has already exited or cannot be killed is skipped, and the rest are still
        /// handled.
        /// </summary>
        public static void KillRunningApp(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (Exception ex)
                {
                    //do nothing, a hard failure here isn't ideal
                }
            }
        }
    }
}
