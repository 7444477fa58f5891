/*
 * A prize step that adds nothing to its base class.
 */
using _Core._Scripts;

namespace Games.WFD2._Scripts
{
    public class WFD_PrizeStep : WFD_BaseModularGridPrize
    {
    }
}
