/*
 * A base-game winline module that adds nothing to the generic base and only fixes its slot and
 * symbol types.
 */
namespace Slot.ELNEVIA
{
    public class FG2Slot_BaseGameWinlineModule : FG2Slot_WinlineModuleBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol>
    {
    }
}
