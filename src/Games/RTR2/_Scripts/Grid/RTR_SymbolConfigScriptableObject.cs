/*
 * Asset holding the symbol timeline list that RTR_GridSlotSymbol searches by symbol type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Games.RTR2._Scripts.Grid
{
    public class RTR_SymbolConfigScriptableObject : ScriptableObject
    {
        [field: SerializeField] public List<SymbolConfig> SymbolConfigs { get; private set; }
    }
}
