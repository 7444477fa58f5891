/*
 * Freeplays data that adds awards, nested prize lists and a raw play prize, and appends all three
 * to the base text in ToString.
 */
using System.Collections.Generic;
using ScriptsSharedByGames.Utils;
using SlotsGame.SharedResources;

namespace ELNEVIA {
    public class ELNEVIA_FreeplaysData : FreeplaysData {
        public int[] awards;
        public List<List<List<int>>> prizes;
        public int rawPlayPrize;

        public override string ToString() {
            return $"{base.ToString()}\nrawPlayPrize: {rawPlayPrize}\nawards: {awards.Print()}\nprizes: {prizes.Print()}";
        }
    }
}
