/*
 * Opens keys in the 64-bit registry view under HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE. Getters
 * built on CreateSubKey create a missing key and return it writable, while those built on
 * OpenSubKey return null when the key is absent. Callers receive open keys and dispose them, as
 * the serial-number accessors do with using.
 */
using Microsoft.Win32;

namespace com.telbeno.common.utils
{
    public static class RegistryUtils
    {
        public static RegistryKey getHydraKey() 
        {
            return RegistryKey
                .OpenBaseKey(
                    RegistryHive.CurrentUser, RegistryView.Registry64
                )
                .CreateSubKey(@"SOFTWARE\RennoLia", true);
        }

        public static RegistryKey getTelbeNoSettings()
        {
            return RegistryKey
                .OpenBaseKey(
                    RegistryHive.LocalMachine, RegistryView.Registry64
                )
                .CreateSubKey(@"SOFTWARE\TelbeNo Settings", true);
        }

        public static RegistryKey getTelbeNoHardwareSettings()
        {
            return RegistryKey
                .OpenBaseKey(
                    RegistryHive.LocalMachine, RegistryView.Registry64
                )
                .CreateSubKey(@"SOFTWARE\TelbeNo Settings\Hardware", true);
        }

        public static RegistryKey getHydraPOSQAUtilsKey(string siteServer) 
        {
            return RegistryKey
                .OpenBaseKey(
                    RegistryHive.CurrentUser, RegistryView.Registry64
                )
                .CreateSubKey(@"SOFTWARE\TelbeNo Settings\" + siteServer, true);
        }

        /// <summary>
        /// Official builds read from HKEY_LOCAL_MACHINE, others from HKEY_CURRENT_USER.
        /// </summary>
        public static RegistryHive getBaseKey(bool officialBuild = true) 
        {
            return (officialBuild ? RegistryHive.LocalMachine : RegistryHive.CurrentUser);
        }
       
        public static string subKeyPilotName(bool officialBuild = true) 
        {
            return @"SOFTWARE\TelbeNo";
        }

        /// <summary>
        /// Opened writable; null when the subkey does not exist.
        /// </summary>
        public static RegistryKey getCalsaNorKey(bool officialBuild = true)
        {
            return RegistryKey
                .OpenBaseKey(
                    getBaseKey(officialBuild), RegistryView.Registry64
                )
                 .OpenSubKey(subKeyPilotName(officialBuild), true);
        }
        /// <summary>
        /// Opens the child only to test for it and closes it again so no handle stays open.
        /// </summary>
        public static bool existsSubkey(RegistryKey key, string name)
        {
            RegistryKey subKey = key.OpenSubKey(name);
            bool result = (subKey != null);

            subKey?.Close();

            return result;
        }

        public static RegistryKey getGameTerminalKey(bool officialBuild = true) 
        {
            return RegistryKey
                .OpenBaseKey(
                    getBaseKey(officialBuild), RegistryView.Registry64
                )
                .OpenSubKey(@"SOFTWARE\TelbeNo\Game Terminal", true);
        }

        public static RegistryKey getGameKey(string keyName, bool officialBuild = true)
        {
            RegistryKey calsaNorKey = getCalsaNorKey(officialBuild);

            // Returns null instead of throwing when the base key is missing or no name is given; a
            // missing child also comes back as null from OpenSubKey.
            if (calsaNorKey == null || keyName == null)
            {
                return null;
            }

            return calsaNorKey.OpenSubKey(keyName, true);
        }

        public static string getPOSSerial(string siteServer)
        {
            using (RegistryKey hydraKey = getHydraPOSQAUtilsKey(siteServer))
            {
                // A missing SerialNumber value yields an empty string; CreateSubKey has already
                // created the key if it was absent.
                return hydraKey.GetValue("SerialNumber", "").ToString();
            }
        }

        public static void setPOSSerial(string siteServer, string serial)
        {
            using (RegistryKey hydraKey = getHydraPOSQAUtilsKey(siteServer))
            {
                hydraKey.SetValue("SerialNumber", serial);
            }
        }
    }
}
