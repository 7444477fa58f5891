/*
 * Prize step for this game's grid; it adds nothing to BaseModularGridPrize.
 */
namespace Grid.OldModularGrid {
    public class RTR_BaseModularGridPrize : BaseModularGridPrize {
    }
}
