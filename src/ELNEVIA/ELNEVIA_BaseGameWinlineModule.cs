namespace ELNEVIA {
    /// <summary>
    /// Uses the generic winline module with the ELNEVIA slot and symbol types and nothing added.
    /// </summary>
    public class ELNEVIA_BaseGameWinlineModule : FG2WinlineModuleBase<ELNEVIA_GridSlotBase, ELNEVIA_GridSlotSymbol> {

    }
}
