using Microsoft.Win32;

namespace BrataNo.Core.Common.RegistryAccess
{
    public class RegistryWriter
    {
        /// <summary>
        /// Writes the value under the key of the given root, creating the key when it is missing.
        /// </summary>
        public static void WriteToRegistry(RegistryKey root, string key, string name, int value, RegistryValueKind kind)
        {
            using (RegistryKey subKey = root.CreateSubKey(key))
            {
                subKey.SetValue(name, value, kind);
            }
        }
    }
}
