/*
 * The static constructor builds three lookup tables once: between SymbolType values and their enum
 * names, and from each value to the Animator hash of its name. The Map methods return false and
 * leave the ref argument unchanged when a key is absent. The Get methods index the dictionaries
 * directly and throw KeyNotFoundException instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SymbolTypeMapper
{
    private static readonly Dictionary<string, SymbolType> stringToTypeDictionary;
    private static readonly Dictionary<SymbolType, string> typeToStringDictionary;
    private static readonly Dictionary<SymbolType, int> typeToHashDicitionary;

    static SymbolTypeMapper()
    {
        var names = Enum.GetNames(typeof(SymbolType));
        int count = names.Length;

        // Names match in any case: AbstractGridData lowercases the names a play sends, and the
        // games name their symbols in upper case too (RND_1, SU_BLANK), so no two names may
        // differ by case alone.
        stringToTypeDictionary = new Dictionary<string, SymbolType>(count, StringComparer.OrdinalIgnoreCase);
        typeToStringDictionary = new Dictionary<SymbolType, string>(count);
        typeToHashDicitionary = new Dictionary<SymbolType, int>(count);

        for (int i = 0; i < names.Length; i++)
        {
            // Pairs the i-th declared name with the value i, so the tables are right only while
            // SymbolType's values run 0, 1, 2 and so on in declaration order.
            var type = (SymbolType)i;
            var name = names.GetValue(i).ToString();
            stringToTypeDictionary.Add(name, type);
            typeToStringDictionary.Add(type, name);
            // The hash is taken from the exact-case enum name, so it matches an Animator parameter
            // or state spelled the same way.
            typeToHashDicitionary.Add(type, UnityEngine.Animator.StringToHash(name));
        }
    }

    /// <summary>
    /// The lookup ignores case because of the comparer given to this table.
    /// </summary>
    public static bool MapNameToType(string name, ref SymbolType type)
    {
        if (stringToTypeDictionary.ContainsKey(name))
        {
            type = stringToTypeDictionary[name];
            return true;
        }
        return false;
    }

    public static bool MapTypeToName(SymbolType type, ref string name)
    {
        if (typeToStringDictionary.ContainsKey(type))
        {
            name = typeToStringDictionary[type];
            return true;
        }
        return false;
    }

    public static bool MapTypeToHash(SymbolType type, ref int hash)
    {
        if(typeToHashDicitionary.ContainsKey(type))
        {
            hash = typeToHashDicitionary[type];
            return true;
        }
        return false;
    }

    /// <summary>
    /// Throws for any value that is not in the table, such as an integer cast to SymbolType outside
    /// the declared range.
    /// </summary>
    public static string GetNameFromType(SymbolType type)
    {
        return typeToStringDictionary[type];
    }

    public static SymbolType GetTypeFromName(string name)
    {
        return stringToTypeDictionary[name];
    }

    public static int GetHashFromType(SymbolType type)
    {
        return typeToHashDicitionary[type];
    }
}
