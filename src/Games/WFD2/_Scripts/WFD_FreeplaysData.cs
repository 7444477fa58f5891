/*
 * Extends the shared free-play data with nested prize lists and a raw prize.
 */
using System.Collections.Generic;
using SlotsGame.SharedResources;

namespace Games.WFD2._Scripts
{
    public class WFD_FreeplaysData : FreeplaysData
    {
        public List<List<List<int>>> prizes;
        public int rawPlayPrize;
    }
    
}
