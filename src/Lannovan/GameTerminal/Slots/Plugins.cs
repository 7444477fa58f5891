/*
 * Interfaces a slot math model implements to expose its data: a base set of grid, paytable and
 * winline lists, where each winline is an inner list of ints, plus separate HnR, Pickem and wheel
 * feature properties. The file also declares the GrowingWinStateKind levels from None to
 * FullPrize.
 */
using System.Collections.Generic;
using Lannovan.GameTerminal.Slots;

namespace Lannovan.GameTerminal.Slots
{
    public interface IBaseMathProperties
    {
        List<GridProperties> Grid { get; set; }
        List<PayTableProperties> Paytable { get; set; }
        List<List<int>> Winline { get; set; }
    }

    public interface IHnRProperties
    {
        HnRProperties HnR { get; set; }
    }
    
    public interface IPickemProperties
    {
        PickemProperties Pickem { get; set; }
    }

    public interface IWheelProperties
    {
        WheelProperties WheelFeature { get; set; }
    }
}

namespace _Core._Scripts.Entities
{
    public enum GrowingWinStateKind
    {
        None,
        BigWin,
        SuperWin,
        MegaWin,
        FullPrize
    }
}
