using com.telbeno.utils;
using com.telbeno.common.lib;
using com.telbeno.common.model;
using com.telbeno.common.model.common;
using com.telbeno.common.ws.stream.message.command.settings;
using com.telbeno.common.ws.stream.message.context;
using com.telbeno.common.ws.stream.message.context.data.FirelinkConfigContextData;
using com.telbeno.common.ws.stream.message.context.data.FlootyTrailsGameContextData;
using Core._Scripts.CM;
using com.telbeno.model;

namespace Games.RTR2._Scripts
{
    public static class RTR_Utils
    {
        /// <summary>
        /// True only for the green, gold, pink and light blue symbol types. Every other symbol
        /// returns false.
        /// </summary>
        public static bool IsFirelinkSymbol(this SymbolType symbol)
        {
            if (
                symbol == SymbolType.SYMB_TYPE_GREEN
                || symbol == SymbolType.SYMB_TYPE_GOLD
                || symbol == SymbolType.SYMB_TYPE_PINK
                || symbol == SymbolType.SYMB_TYPE_LIGHT_BLUE
            )
            {
                return true;
            }
            return false;
        }
    }
}
