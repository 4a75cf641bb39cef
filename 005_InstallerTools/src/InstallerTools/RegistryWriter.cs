/*
 * Install reads the institutionId parameter from the installer context and hands it to
 * WriteToS2Registry; Uninstall calls DeleteFromRegistry for the same value name. Both open HKLM in
 * the 64-bit view on a 64-bit OS and swallow every error, so neither one can abort the installer.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
namespace InstallerTools
{
    /// <summary>
    /// Stores the institution id passed to the installer in HKLM\Software\Elmerix, and removes it
    /// on uninstall.
    /// </summary>
    [RunInstaller(true)]
    public class RegistryWriter : Installer
    {
        private static string InstitutionId = "InstitutionId";
        private static string ElmerixRegistry = @"Software\Elmerix";

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
            // Context.Parameters yields null when no institutionId argument was given. SetValue
            // then throws on the null value, and the catch leaves the registry unchanged.
            var institutionId = Context.Parameters["institutionId"];
            WriteToS2Registry(InstitutionId, institutionId);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            DeleteFromRegistry(InstitutionId);
        }

        private void WriteToS2Registry(string registryValue, string valueToWrite)
        {
            try
            {
                RegistryView view = RegistryView.Registry32;
                if (Environment.Is64BitOperatingSystem)
                {
                    view = RegistryView.Registry64;
                }
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                {
                    // Passing true opens the key writable. OpenSubKey returns null when the key is
                    // absent, and the key is not created here, so nothing is written unless the
                    // subkey already exists.
                    using (RegistryKey subkey = localKey.OpenSubKey(ElmerixRegistry, true))
                    {
                        if (subkey != null)
                        {
                            subkey.SetValue(registryValue, valueToWrite);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //do nothing
            }
        }

        private void DeleteFromRegistry(string registryValue)
        {
            try
            {
                RegistryView view = RegistryView.Registry32;
                if (Environment.Is64BitOperatingSystem)
                {
                    view = RegistryView.Registry64;
                }
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                {
                    using (RegistryKey subkey = localKey.OpenSubKey(ElmerixRegistry, true))
                    {
                        if (subkey != null)
                        {
                            // DeleteValue throws when the value is absent, and the catch absorbs
                            // it, so a second uninstall ends quietly.
                            subkey.DeleteValue(registryValue);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //do nothing
            }
        }
    }
}
