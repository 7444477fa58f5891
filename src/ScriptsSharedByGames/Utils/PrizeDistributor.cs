/*
 * Splits a total win into a number of picks. Each pick starts at the threshold, then random
 * amounts are added to random picks until the sum equals the total, and the values are returned
 * sorted ascending. If the threshold, or threshold × picks, exceeds the total, the single total is
 * returned instead. The same list instance is returned and refilled on every call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScriptsSharedByGames.Utils
{

	public class PrizeDistributor : MonoBehaviour
	{
		readonly List<int> distributedPrizes = new List<int>();
		int totalWin;
		int threshold;
		int picks;
		int totalThreshold;
		int remainingTotal;
		int randomValue;
		int randomIndex;
		int arraySum;


		/// <summary>
		/// Without includeCents each value is multiplied by 100. For example, total 10 over 3 picks
		/// with threshold 2 starts at [2,2,2] and might end at 200, 300, 500.
		/// </summary>
		public List<int> StartDistribution(int totalWin, int threshold, int picks, bool includeCents = false)
		{
			this.totalWin = totalWin;
			this.threshold = threshold;
			this.picks = picks;

			distributedPrizes.Clear();
			DefineThreshold();

			if (!includeCents)
			{
				for (int i = 0; i < distributedPrizes.Count; i++)
				{
					distributedPrizes[i] *= 100;
				}
			}

			distributedPrizes.Sort();
			return distributedPrizes;
		}

		void DefineThreshold()
		{
			if (threshold > this.totalWin || (threshold * this.picks) > this.totalWin)
			{
				distributedPrizes.Add(this.totalWin);
				return;
			}

			DistributeWin();
		}

		void DistributeWin()
		{
			for (int i = 0; i < picks; i++)
			{
				distributedPrizes.Add(threshold);
			}

			totalThreshold = threshold * picks;
			remainingTotal = totalWin - totalThreshold;
			arraySum = SumArray();
			while (arraySum != totalWin && arraySum < totalWin)
			{
				// Each addition is at most the current remainder, so the sum reaches totalWin
				// exactly.
				randomValue = Random.Range(1, remainingTotal + 1);
				randomIndex = Random.Range(0, picks);
				distributedPrizes[randomIndex] += randomValue;
				arraySum = SumArray();
				remainingTotal = totalWin - arraySum;
			}
			DisplayArray();
		}

		int SumArray()
		{
			int sum = 0;
			for (int i = 0; i < picks; i++)
			{
				sum += distributedPrizes[i];
			}
			return sum;
		}

		void DisplayArray()
		{
			int total = 0;
			for (int i = 0; i < picks; i++)
			{
				total += distributedPrizes[i];
			}
		}
	}
}
