/*
 * Collectables data that also records which symbol type is being collected.
 */
using PassKit;

namespace Games.WFD2._Scripts
{
    public class WFD_CollectablesData : CollectablesData
    {
        public SymbolType CollectableType;
    }
}
