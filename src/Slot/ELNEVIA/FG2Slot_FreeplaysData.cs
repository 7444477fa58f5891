/*
 * Free-play data that adds per-play awards, nested prize lists and a raw play prize. ToString
 * appends all three after the base text.
 */
using System.Collections.Generic;
using ScriptsSharedByGames.Utils;
using UnityEngine;
using SlotsGame.SharedResources;

namespace Slot.ELNEVIA
{
    public class FG2Slot_FreeplaysData : FreeplaysData
    {
        public int[] awards;
        public List<List<List<int>>> prizes;
        public int rawPlayPrize;

        public override string ToString() => $"{base.ToString()}\nrawPlayPrize: {rawPlayPrize}\nawards: {awards.Print("\n")}\nprizes: {prizes.Print("\n")}";
    }
}
