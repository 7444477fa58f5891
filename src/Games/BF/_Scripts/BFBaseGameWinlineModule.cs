/*
 * Binds the shared winline module to this game's grid slot and symbol types.
 */
namespace Games.BF._Scripts
{
    public class BFBaseGameWinlineModule : BFWinlineModuleBase<BFGridSlotBase, BFGridSlotSymbol>
    {
    }
}
