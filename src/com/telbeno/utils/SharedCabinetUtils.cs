/*
 * Writes and reads the "Profile" string in the machine-wide settings key; an unset value reads as
 * an empty string.
 */
using com.telbeno.common.utils;

namespace com.telbeno.utils
{
    public static class SharedCabinetUtils
    {
        public static void addProfile(string profile) {
            RegistryUtils.getTelbeNoSettings().SetValue("Profile", profile);
        }

        public static string getProfile() {
            return (string)RegistryUtils.getTelbeNoSettings().GetValue("Profile", "");
        }
    }
}
