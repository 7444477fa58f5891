/*
 * Extends free-play data with per-play awards, nested prizes and a raw play prize, all appended by
 * ToString.
 */
using System.Collections.Generic;
using ScriptsSharedByGames.Utils;
using SlotsGame.SharedResources;

namespace DoubleEagle
{
    public class DE_FreeplaysData : FreeplaysData
    {
        public int[] awards;
        public List<List<List<int>>> prizes;
        public int rawPlayPrize;

        public override string ToString()
        {
            return $"{base.ToString()}\nrawPlayPrize: {rawPlayPrize}\nawards: {awards.Print()}\nprizes: {prizes.Print()}";
        }
    }
}
