/*
 * Reads values and name lists from the Windows registry. ReadFromRegistry walks views and hives in
 * a fixed order through ReadFromView and Read, and it returns the first value found as a string,
 * or null when none is found.
 */
using System;
using Microsoft.Win32;

namespace BrataNo.Core.Common.RegistryAccess
{
   public class RegistryReader
    {
        /// <summary>
        /// On a 64-bit OS the order is 64-bit HKLM, 64-bit HKCU, 32-bit HKLM, then 32-bit HKCU. The
        /// first non-null value wins, so an HKLM value hides an HKCU one.
        /// </summary>
        public  static String ReadFromRegistry(String key, String value)
        {
            String val = null;

            if (Environment.Is64BitOperatingSystem)
            {
                val = ReadFromView(RegistryView.Registry64, key, value);
                if (val != null)
                    return val;

                return ReadFromView(RegistryView.Registry32, key, value);
            }
            else
            {
                return ReadFromView(RegistryView.Default, key, value);
            }
        }

        /// <summary>
        /// Reads only HKLM, opened in the process's default view. Returns null when the key is
        /// absent and an empty array when the key has no values.
        /// </summary>
        public static String[] GetAllProperties(String key)
        {
            using (RegistryKey keyMachine = Registry.LocalMachine.OpenSubKey(key))
            {
                if (keyMachine != null)
                    return keyMachine.GetValueNames();
            }

            return null;
        }

        public static String[] GetAllCurrentUserSubkeys(String key)
        {
            using (RegistryKey keyCU = Registry.CurrentUser.OpenSubKey(key))
            {
                if (keyCU != null)
                    return keyCU.GetSubKeyNames();
            }

            return null;
        }

        private static String ReadFromView(RegistryView view, String key, String property)
        {
            String propValue = null;
            propValue = Read(RegistryHive.LocalMachine, view, key, property);

            if (propValue != null)
                return propValue;

            return Read(RegistryHive.CurrentUser, view, key, property);
        }

        private static String Read(RegistryHive root, RegistryView view, String key, String property)
        {
            using (RegistryKey keyMachine = RegistryKey.OpenBaseKey(root, view))
            {
                if (keyMachine != null)
                {
                    using (RegistryKey subkey = keyMachine.OpenSubKey(key))
                    {
                        if (subkey != null)
                        {
                            Object value = subkey.GetValue(property);
                            // Non-string data is converted with ToString, so a DWORD holding 1
                            // comes back as "1".
                            return (value == null) ? null : value.ToString();
                        }
                    }
                }
            }

            return null;
        }

    }
}
