/*
 * Extends the shared free-plays data with awards, a three-level nested prize list and a raw play
 * prize, and adds all three to its debug string.
 */
using System.Collections.Generic;
using SlotsGame.SharedResources;
using ScriptsSharedByGames.Utils;
using UnityEngine;

namespace Games.BF._Scripts
{
	public class BFFreeplaysData : FreeplaysData
	{
		public int[] awards;
		public List<List<List<int>>> prizes;
		public int rawPlayPrize;

		public override string ToString()
		{
			return string.Format("{0}\nrawPlayPrize: {1}\nawards: {2}\nprizes: {3}", base.ToString(), this.rawPlayPrize, this.awards.Print(), this.prizes.Print());
		}
    }
}
