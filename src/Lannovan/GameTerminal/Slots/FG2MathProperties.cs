using System.Collections.Generic;

namespace Lannovan.GameTerminal.Slots
{
    /// <summary>
    /// Math properties file of the FG2 slot games: grids, paytables, winlines and the pick'em
    /// feature.
    /// </summary>
    public class FG2MathProperties : IBaseMathProperties, IPickemProperties
    {
        public List<GridProperties> Grid { get; set; }
        public List<PayTableProperties> Paytable { get; set; }
        public List<List<int>> Winline { get; set; }
        public PickemProperties Pickem { get; set; }
    }
}
