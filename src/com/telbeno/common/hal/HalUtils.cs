/*
 * Helpers for HAL configuration: converting between DoorType and lowercase text, testing bits in a
 * byte, and finding a type by name across loaded assemblies.
 */
using System;
using com.telbeno.common.model;

namespace com.telbeno.common.hal
{
    public static class HalUtils
    {
        
        /// <summary>
        /// Upper-cases the text before Enum.Parse, so input case does not matter; text naming no
        /// member throws ArgumentException.
        /// </summary>
        public static DoorType toPortEnum(string typeString)
        {
            return (DoorType) Enum.Parse(typeof(DoorType), typeString.ToUpper());
        }

        public static string toString(DoorType type)
        {
            return type.ToString().ToLower();
        }

        /// <summary>
        /// Bit 0 is the lowest bit. For val 5 (binary 101), bit 2 gives 5 &amp; 4 = 4, true, and
        /// bit 1 gives 5 &amp; 2 = 0, false.
        /// </summary>
        public static bool isBitOn(byte val, int bit)
        {
            return ((val & (1 << bit)) != 0);
        }

        /// <summary>
        /// Drops any assembly part after the first comma, then qualifies the bare name with each
        /// loaded assembly's full name in turn. It returns the first type that resolves, or null if
        /// none does.
        /// </summary>
        public static Type GetGlobalType(string typeName)
        {
            Type type = null;
            if (typeName.Contains(","))
            {
                typeName = typeName.Split(',')[0].Trim();
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = Type.GetType(typeName + "," + assembly.GetName());
                if (type != null)
                {
                    break;
                }
            }

            return type;
        }
    }
}
