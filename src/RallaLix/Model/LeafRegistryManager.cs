/*
 * Reads string values from one key under HKEY_LOCAL_MACHINE through a shared instance, giving null
 * when the key or the value is absent.
 */
using Microsoft.Win32;

namespace RallaLix.Model
{
    public class LeafRegistryManager
    {
        private const string leafKey = @"SOFTWARE\RallaLix\Leaf";
        private static LeafRegistryManager instance = new LeafRegistryManager();

        public static LeafRegistryManager Instance
        {
            get { return instance; }
        }

        public string CurrentVersion
        {
            // With no CurrentVersion value, the version of this assembly is used instead.
            get { return GetValue("CurrentVersion") ?? typeof(LeafRegistryManager).Assembly.GetName().Version.ToString(); }
        }

        public string HTTPSPort
        {
            get { return GetValue("HTTPSPort"); }
        }

        private string GetValue(string name)
        {
            // The key is opened read-only on each read and disposed after it.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(leafKey))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? null : value.ToString();
            }
        }
    }
}
