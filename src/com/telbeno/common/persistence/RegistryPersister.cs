/*
 * Persists named string values under a fixed subkey of HKEY_LOCAL_MACHINE. The first call to load,
 * hasKey, save, remove or list opens the subkey with write access, creating it if missing, and
 * caches the handle. clear deletes the whole subtree and drops the cached handle, so the next call
 * creates it again.
 */
using System;
using com.telbeno.common.log;
using Microsoft.Win32;

namespace com.telbeno.common.persistence
{
    public class RegistryPersister : IPersister
    {
        readonly ILog logger = LoggerFactory.getLogger(typeof(RegistryPersister));

        readonly string gameRegistryKey = @"SOFTWARE\Pilot Games\Game Terminal";

        RegistryKey cachedKey;

        /// <summary>
        /// When the name is absent, defaultValue is written to the registry first, so a load also
        /// persists the default. The stored value is cast to string, so a value of another registry
        /// type throws InvalidCastException.
        /// </summary>
        public string load(string name, string defaultValue)
        {
            if (cachedKey == null)
            {
                cachedKey = getKeyOrCreate(gameRegistryKey);
            }

            if (!contains(cachedKey, name))
            {
                cachedKey.SetValue(name, defaultValue);
            }

            return (string) cachedKey.GetValue(name);
        }

        public bool hasKey(string name)
        {
            if (cachedKey == null)
            {
                cachedKey = getKeyOrCreate(gameRegistryKey);
            }

            return contains(cachedKey, name);
        }

        /// <summary>
        /// Scans the key's value names one by one with an exact, case-sensitive comparison.
        /// </summary>
        public bool contains(RegistryKey key, string name)
        {
            string[] registryKeys = key.GetValueNames();
            foreach (string k in registryKeys)
            {
                if (k == name)
                {
                    return true;
                }
            }

            return false;
        }

        public void save(string name, string value)
        {
            if (cachedKey == null)
            {
                cachedKey = getKeyOrCreate(gameRegistryKey);
            }

            cachedKey.SetValue(name, value);
        }

        /// <summary>
        /// Opens the subkey writable and creates it if missing; a creation failure is logged and
        /// the method returns null.
        /// </summary>
        RegistryKey getKeyOrCreate(string name)
        {
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(name, true);
            try
            {
                if (key == null)
                {
                    key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(name);
                }
            }
            catch (Exception e)
            {
                logger.ERROR(LogCategory.CORE_PERSIST, "Failed to create registry key ", name);
                logger.EXCEPTION(LogCategory.CORE_PERSIST, e);
            }

            return key;
        }

        public void remove(string name)
        {
            if (cachedKey == null)
            {
                cachedKey = getKeyOrCreate(gameRegistryKey);
            }

            if (contains(cachedKey, name))
            {
                cachedKey.DeleteValue(name);
            }
        }

        public string[] list()
        {
            if (cachedKey == null)
            {
                cachedKey = getKeyOrCreate(gameRegistryKey);
            }

            return cachedKey.GetValueNames();
        }

        /// <summary>
        /// Checks existence with its own handle, so when the subkey does not exist nothing is
        /// deleted and the cached handle is kept.
        /// </summary>
        public void clear()
        {
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(gameRegistryKey, true);
            if (key != null)
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(gameRegistryKey);
                key.Close();
                if (cachedKey != null)
                {
                    cachedKey.Close();
                    cachedKey = null;
                }
            }
        }
    }
}
