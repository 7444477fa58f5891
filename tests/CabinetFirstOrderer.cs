using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests
{
    /// <summary>
    /// Runs the tests of the shared cabinet (Cabinet, then the game side that joins it) before the
    /// games' tests: a game's controller, once made, stays the framework's instance in the player
    /// loop and takes part in the cabinet's events, as it does in the program.
    /// </summary>
    public class CabinetFirstOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(Rank).ThenBy(c => c.DisplayName);
        }

        static int Rank(ITestCollection collection)
        {
            if (collection.DisplayName.Contains("Program.Tests.Cabinet.")) return 0;
            if (collection.DisplayName.Contains("Program.Tests.Game.")) return 1;
            return 2;
        }
    }
}
