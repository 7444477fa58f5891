/*
 * Maps SymbolType values to integers set in the inspector, with lookups returning -1 when nothing
 * matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class SymbolInterface : MonoBehaviour
{
    [SerializeField]
    List<SymbolTypeToCustomInt> symbolInterfaceList;

    [System.Serializable]
    public struct SymbolTypeToCustomInt
    {
        public SymbolType symbolType;
        public int customInt;
    }

    public int GetSymbolCustomIntValue(SymbolType symbol)
    {
        if(symbolInterfaceList != null && symbolInterfaceList.Count > 0)
        {
            // Linear scan that returns the first match, so if a symbol is listed twice, its
            // earlier entry wins.
            for (int i = 0; i < symbolInterfaceList.Count; i++)
            {
                if (symbolInterfaceList[i].symbolType == symbol)
                {
                    return symbolInterfaceList[i].customInt;
                }
            }
            return -1;
        }
        else
        {
            // An unset or empty list gives the same -1 as a symbol that is not listed.
            return -1;
        }
    }
}
