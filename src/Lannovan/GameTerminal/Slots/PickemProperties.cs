using System.Collections.Generic;

namespace Lannovan.GameTerminal.Slots
{
    /// <summary>
    /// The pick'em feature of a game's math properties file.
    /// </summary>
    public class PickemProperties
    {
        public MultipliersProperties Multipliers { get; set; }

        public class MultipliersProperties
        {
            /// <summary>
            /// The multipliers a pick can reveal, in file order.
            /// </summary>
            public List<int> Multiplier { get; set; }
        }
    }
}
