/*
 * Fixes the generic winline module to base-game slot and symbol types, adding nothing.
 */
using UnityEngine;

namespace DoubleEagle
{
    public class DE_BaseGameWinlineModule : DE_WinlineModuleBase<DE_GridSlotBase, DE_GridSlotSymbol>
    {
    }
}
