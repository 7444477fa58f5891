/*
 * Static helpers for a game: currency formatting, flat-to-grid index maths, win-tier
 * classification, random prize splitting, and JSON serialization behind a single switch. Prize
 * splitting has two paths. SplitValue and SplitValueLimited cut a value into parts and round them
 * to fixed denominations. SplitByWeight, GetSplitDistribution and ProcessWeightTable hand out
 * whole units of a minimum part prize, rounded by the thresholds in GetPartRangeMod. Both paths
 * reshape a randomly chosen weight row to the requested part count, and both draw from one shared
 * System.Random. The grid helpers treat the flat array as rows of gridBounds.x entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;
using System;
using System.Globalization;

using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Utf8Json;
using Utf8Json.Resolvers;

public static class PulltabsUtility
{
    /// <summary>
    /// Chooses the JSON library used by Serialize and Deserialize; any value other than the first
    /// two falls through to Unity's JsonUtility.
    /// </summary>
    public enum ESerializer
    {
        UnityBuiltIn,
        Newtonsoft,
        UTF8Json
    }

	/// <summary>
	/// Thresholds for CalculateBigWinLevel, as multiples of the wager; they must stay ascending
	/// because that loop stops at the first tier that is not reached.
	/// </summary>
	public static readonly int[] BetMultiplierTiers = new int[] { 20, 60, 100 };

	#region Value Split
		/// <summary>
		/// Each row is in ascending order and sums to 1, and the splitting code relies on both.
		/// SplitValue draws one of these four rows at random when no custom weights are given.
		/// </summary>
		public static readonly float[][] StandardWeightTable5 = new float[][]
		{
			new float[] { 0.02f, 0.08f, 0.15f, 0.3f, 0.45f },
			new float[] { 0.05f, 0.1f, 0.2f, 0.25f, 0.4f },
			new float[] { 0.05f, 0.18f, 0.22f, 0.25f, 0.3f },
			new float[] { 0.1f, 0.15f, 0.2f, 0.25f, 0.3f }
		};

		/// <summary>
		/// These rows are also ascending and sum to 1; they are handed to SplitByWeight as its
		/// weightTable.
		/// </summary>
		public static readonly float[][] VolatileWeightTable5 = new float[][]
		{
			new float[] { 0.01f, 0.05f, 0.12f, 0.22f, 0.6f },
            new float[] { 0.02f, 0.08f, 0.15f, 0.25f, 0.5f },
			new float[] { 0.04f, 0.06f, 0.15f, 0.3f, 0.45f },
			new float[] { 0.05f, 0.08f, 0.12f, 0.35f, 0.4f }
		};

		public static readonly float[][] VolatileWeightTable3 = new float[][]
		{
			new float[] { 0.05f, 0.2f, 0.75f },
			new float[] { 0.05f, 0.3f, 0.65f },
			new float[] { 0.1f, 0.3f, 0.6f },
			new float[] { 0.1f, 0.35f, 0.55f }
		};
	#endregion

	private static List<SymbolType> bonusSymbols;
	public static List<SymbolType> BonusSymbols
	{
		get
		{
			// The list is rebuilt if it is null or has been emptied. Because the same shared
			// instance is returned, a caller that edits it also changes what IsBonusSymbol
			// reports.
			if (bonusSymbols == null || bonusSymbols.Count <= 0)
			{
				bonusSymbols = new List<SymbolType>()
				{
					SymbolType.freeplays,
					SymbolType.bonus,
					SymbolType.bonus1,
					SymbolType.bonus2,
					SymbolType.bonus3
				};
			}
			return bonusSymbols;
		}
	}

	public static int MaxLegalPrizePerEvent
	{
		get
		{
			return 50000;
		}
	}

	/// <summary>
	/// Logs an error on every call, then formats the value as currency in pt-BR culture; whole
	/// values drop their decimals when asked.
	/// </summary>
	public static string FormatCash(float value, bool hideDecimalsIfViable = false)
	{
		Debug.LogError($"Formatting float value ({value}) into string [DEPRECATED]");
		string format = "{0:C2}";
		if (hideDecimalsIfViable && Mathf.Floor(value) == value)
			format = "{0:C0}";

		return string.Format(new CultureInfo("pt-BR"), format, value);
	}

	/// <summary>
	/// The last three characters of the MoneyFormatter text are cut only when hiding is requested
	/// and the value is a positive multiple of 100; zero and negative values keep theirs.
	/// </summary>
	public static string FormatCash(this int value, bool hideDecimalsIfViable = false)
	{
		string ret = MoneyFormatter.formatWithoutSpace(value, true);

		if (hideDecimalsIfViable && value > 0 && value % 100 == 0)
			ret = ret.Substring(0, ret.Length - 3);

		return ret;
	}

	public static string FormatCashWithSpace(int value, bool hideDecimalsIfViable = false)
	{
		string ret = MoneyFormatter.FormatWithSpace(value, true);

		if (hideDecimalsIfViable && value > 0 && value % 100 == 0)
			ret = ret.Substring(0, ret.Length - 3);

		return ret;
	}

	public static string FormatCashWithoutDollar(int value, bool hideDecimalsIfViable = false)
	{
		string ret = MoneyFormatter.formatWithoutSpaceAndDollar(value, true);

		if (hideDecimalsIfViable && value > 0 && value % 100 == 0)
			ret = ret.Substring(0, ret.Length - 3);

		return ret;
	}

	/// <summary>
	/// Unlike the overloads above, this always removes the last three characters, whatever the
	/// value.
	/// </summary>
	public static string FormatCashNoCents(int value)
	{
		string ret = MoneyFormatter.formatWithoutSpace(value, true);

		ret = ret.Substring(0, ret.Length - 3);
		
		return ret;
	}

	/// <summary>
	/// Row-major lookup: with index 7 and a row length of 3, the result is (7 % 3, 7 / 3) = (1, 2).
	/// </summary>
	public static Vector2Int GetCoordsInGrid(int gridSlotIndex, Vector2Int gridBounds)
	{
		return new Vector2Int(gridSlotIndex % gridBounds.x, gridSlotIndex / gridBounds.x);
	}

	/// <summary>
	/// Inverse of GetCoordsInGrid: (1, 2) with a row length of 3 gives 1 + 2 * 3 = 7.
	/// </summary>
	public static int GetIndexInGrid(Vector2Int coords, Vector2Int gridBounds)
	{
		return coords.x + (coords.y * gridBounds.x);
	}

	public static bool IsBonusSymbol(this SymbolType symbol)
	{
		return BonusSymbols.Contains(symbol);
	}

	/// <summary>
	/// A single generator shared by SplitValue and ProcessWeightTable.
	/// </summary>
	static System.Random rnd = new System.Random();

	/// <summary>
	/// Returns null when the value gives less than 1 per part. Otherwise the parts always sum to
	/// (int)value.
	/// </summary>
	public static List<int> SplitValue(float value, int partsCount, bool randomize = true, List<float> customWeights = null)
	{
		if (value / partsCount < 1)
		{
			return null;
		}

		int[] possibleSplits = new int[] { 500, 100, 25, 5 }; // from highest to lowest value

		List<float> weights = new List<float>();

		if (customWeights != null && customWeights.Count > 0)
		{
			// The caller's list is used directly rather than copied, so the trimming, growing and
			// adjusting below change that list.
			weights = customWeights;
		}
		else
		{
			float[][] weightArray = { StandardWeightTable5[0], StandardWeightTable5[3], StandardWeightTable5[1], StandardWeightTable5[2] };
			weights.AddRange(weightArray[rnd.Next(0, weightArray.Length)]);
		}

		// Trimming keeps the first weights and rescales them to sum to 1. With partsCount 3 and
		// the row {0.02, 0.08, 0.15, 0.3, 0.45}, the kept weights sum to 0.25 and become {0.08,
		// 0.32, 0.6}.
		if (partsCount < weights.Count)
		{
			int removeQt = weights.Count - partsCount;
			weights.RemoveRange(weights.Count - removeQt, removeQt);
			float total = weights.Sum() * 100;
			for (int b = 0; b < partsCount; b++)
			{
				weights[b] = (100 * weights[b]) / total;
			}
		}
		else if (partsCount > weights.Count)
		{
			// Each added part copies a random weight w, and every existing weight is scaled by (1
			// - w), so a total of 1 stays 1. For example, {0.4, 0.6} with w = 0.4 becomes {0.24,
			// 0.36, 0.4}.
			int addQt = partsCount - weights.Count;
			for (int b = 0; b < addQt; b++)
			{
				int n = rnd.Next(0, weights.Count);
				float addend = weights[n];
				float ratio = addend;
				for (int j = 0; j < weights.Count; j++)
				{
					weights[j] -= weights[j] * ratio;
				}
				weights.Add(addend);
			}

			float total = 0;
			for (int m = 0; m < weights.Count; m++)
			{
				total += weights[m];
			}
			// The last weight absorbs any float drift before the list is sorted ascending.
			float leftover = 1 - total;
			weights[weights.Count - 1] += leftover;
			weights.Sort();
		}

		// If the smallest part would fall below 1, each low weight is raised to 1/value, and the
		// amount is taken from its mirror weight at the other end. With value 40 and weight 0.02,
		// the target is 0.025, so 0.005 moves from the largest weight.
		if (weights.Count > 0 && value * weights[0] < 1)
		{
			float diff = 1 / value;

			for (int j = 0; j < weights.Count; j++)
			{
				if (weights[j] >= diff)
				{
					break;
				}

				float add = diff - weights[j];
				weights[j] += add;
				weights[weights.Count - (j + 1)] -= add;
			}
		}

		float leftOverValue = 0;
		int leftOverReceived = 0;
		List<int> result = new List<int>();
		// Walks from the largest weight down. The result list therefore starts with the largest
		// part, and its last entry belongs to the smallest weight.
		for (int d = weights.Count - 1; d > -1; d--)
		{
			float amount = value * weights[d];
			int floorAmount = Mathf.FloorToInt(amount);
			if (amount > floorAmount)
			{
				leftOverValue += amount - floorAmount;
				// Fractional remainders accumulate across parts; once they reach almost a whole
				// unit, the current part takes one extra unit.
				if (leftOverValue >= 0.999f)
				{
					floorAmount++;
					leftOverValue--;
				}
			}
			int possibleSplitIndex = 0;
			// Chooses the largest denomination the amount reaches, stopping at 5 even for smaller
			// amounts.
			while (floorAmount < possibleSplits[possibleSplitIndex] && possibleSplitIndex < possibleSplits.Length - 1)
			{
				possibleSplitIndex++;
			}

			int possibleSplitsValue = possibleSplits[possibleSplitIndex];
			// Amounts above the denomination are rounded down to a multiple of it. For value 1000
			// split {0.6, 0.32, 0.08}, the amounts 600, 320 and 80 become 500, 300 and 75, and 125
			// is set aside.
			if (floorAmount > possibleSplitsValue)
			{
				int leftOver = floorAmount % possibleSplitsValue;
				if (leftOver > 0)
				{
					floorAmount = floorAmount - leftOver;
					leftOverReceived += leftOver;
				}
			}
			result.Add(floorAmount);
		}

		if (result.Count > 0)
		{
			// The set-aside remainder goes to the smallest part (75 + 125 = 200). The checker then
			// covers any rounding gap, so the sum equals (int)value.
			result[result.Count - 1] += leftOverReceived;

			int checker = (int)value - result.Sum();
			result[result.Count - 1] += checker;
		}

		if (randomize)
		{
			// The comparer returns -1 or 1 at random, which reorders the parts unpredictably.
			result.Sort(new RandomSortFilter<int>());
		}

		return result;
	}

	/// <summary>
	/// Returns false, with result left null, when SplitValue fails or when every part already sits
	/// at splitLimit while some excess is still unplaced.
	/// </summary>
	public static bool SplitValueLimited(float value, int splitLimit, int partsCount, bool randomize, out List<int> result, List<float> customWeights = null)
	{
		result = null;
		
		List<int> split = PulltabsUtility.SplitValue(value, partsCount, randomize, customWeights);
		if (split == null)
		{
			return false;
		}
		int leftOver = 0;
		
		//remove any splits that are above the split limit
		for (int i = 0; i < split.Count; ++i)
		{
			if (split[i] > splitLimit)
			{
				leftOver += split[i] - splitLimit;
				split[i] = splitLimit;
			}
		}
		
		//redistribute the leftovers from biggest to smallest
		while (leftOver > 0)
		{
			// Each pass over the list moves one unit of excess into each part below the limit. The
			// fail count restarts every pass and reaches split.Count only when no part had room.
			int fails = 0;
			for (int i = 0; i < split.Count; ++i)
			{
				if (split[i] < splitLimit)
				{
					split[i]++;
					leftOver--;

					if (leftOver == 0)
					{
						break;
					}
				}
				else
				{
					fails++;
					
					//we failed to redistribute the values into the splits possible
					//this is probably caused by a wager too small for the amount of parts (might need a revision when we allow more lines to be played at a time)
					if (fails == split.Count)
					{
						UnityEngine.Debug.LogWarning("Failed to split values. You should use a small total prize or increase the number of splits");
						return false;
					}
				}
			}
		}
		
		result = split;
		return true;
	}

	/// <summary>
	/// Picks the winline whose symbol has the lowest enum value, keeping the first on ties. An
	/// empty array fails when it indexes element 0.
	/// </summary>
	public static WinlineData GetWinlineWithBiggestSymbolValue(WinlineData[] winlines)
	{
		WinlineData winlineReward;
		if (winlines.Length == 1)
		{
			winlineReward = winlines[0];
		}
		else
		{
			int indexSelected = 0;
			int valueSelected = int.MaxValue;
			for (int i = 0; i < winlines.Length; ++i)
			{
				if ((int)winlines[i].symbol < valueSelected)
				{
					valueSelected = (int)winlines[i].symbol;
					indexSelected = i;
				}
			}
			winlineReward = winlines[indexSelected];
		}
		return winlineReward;
	}

	/// <summary>
	/// The flat index i * gridBounds.x + j is stored at [j, i] by default and at [i, j] when
	/// horizontalAxisFirst is set. In a 3x3 grid, symbols[5] (i = 1, j = 2) lands at [2, 1] by
	/// default.
	/// </summary>
	public static T[,] ConvertToBidimensional<T>(T[] symbols, Vector2Int gridBounds, bool horizontalAxisFirst = false)
	{
		T[,] result = new T[gridBounds.x, gridBounds.y];

		for (int i = 0; i < gridBounds.x; i++)
		{
			for (int j = 0; j < gridBounds.y; j++)
			{
				if (!horizontalAxisFirst)
				{
					result[j, i] = symbols[(i * gridBounds.x) + j];
				}
				else
				{
					result[i, j] = symbols[(i * gridBounds.x) + j];
				}
			}
		}

		return result;
	}

	public static SymbolType[] GetColumnFromSymbolList(int col, SymbolType[] symbols, Vector2Int gridBounds)
	{
		SymbolType[,] symbolArr = PulltabsUtility.ConvertToBidimensional(symbols, gridBounds);
		SymbolType[] columnArr = new SymbolType[gridBounds.y];
		for (int j = 0; j < gridBounds.y; j++)
			columnArr[j] = symbolArr[j, col];
		
		return columnArr;
	}

	public static SymbolType[] GetLineFromSymbolList(int line, SymbolType[] symbols, Vector2Int gridBounds)
	{
		SymbolType[,] symbolArr = PulltabsUtility.ConvertToBidimensional(symbols, gridBounds);
		SymbolType[] lineArr = new SymbolType[gridBounds.x];
		for (int j = 0; j < gridBounds.x; j++)
			lineArr[j] = symbolArr[line, j];

		return lineArr;
	}

	/// <summary>
	/// Reads the 2D array with its second index in the outer loop. A 2x2 input [a, b, c, d] comes
	/// back unchanged by default and as [a, c, b, d] when horizontalAxisFirst is set.
	/// </summary>
	public static T[] Transpose<T>(T[] symbols, Vector2Int gridBounds, bool horizontalAxisFirst = false)
	{
		List<T> returnArr = new List<T>();
		T[,] conv = PulltabsUtility.ConvertToBidimensional<T>(symbols, gridBounds, horizontalAxisFirst);
		for (int i = 0; i < conv.GetLength(1); i++)
		{
			for (int j = 0; j < conv.GetLength(0); j++)
			{
				returnArr.Add(conv[j, i]);
			}
		}

		return returnArr.ToArray();
	}

	//this function returns -1 for no reward
	public static int CalculateBigWinLevel(int wager, int prize)
	{
		// Each tier the prize reaches raises the level. With wager 10 and prize 700, it reaches
		// 200 and 600 but not 1000, so the result is 1.
		int bigWinLevel = -1;
		for (int i = 0; i < PulltabsUtility.BetMultiplierTiers.Length; ++i)
		{
			if (prize >= wager * PulltabsUtility.BetMultiplierTiers[i])
			{
				bigWinLevel = i;
				continue;
			}
			break;
		}
		return bigWinLevel;
	}

	/// <summary>
	/// Determines what level of celebration fits to event. Can overlap with CalculateBigWinLevel()'s result.
	/// </summary>
	/// <returns>0 - Win or Bonus | 1 - Big Win | 2 - Jackpot</returns>
	public static int CalculatePrizeLevel(int wager, int prize)
	{
		// With wager 10, a prize of 10 gives 0, a prize of 60 gives 1, and a prize of 61 gives 2.
		int level = 2;
		if(prize <= wager)
		{
			level = 0;
		}
		else if(prize <= wager * 6)
		{
			level = 1;
		}

		return level;
	}

	/// <summary>
	/// Result entries are whole multiples of the minimum part prize, plus the division leftover on
	/// the last entry, so together they equal the prize.
	/// </summary>
	public static int[] SplitByWeight(int prize, int splitsCount, int minPartPrize, int[] partRangeQt, int[] partRangeMod, float[][] weightTable)
	{
		// selects min split value based on prize amount;
		int partsCount = prize / minPartPrize;
		// Too few parts shrink the unit to 10, 5 or 1. For prize 60, 5 splits and minPartPrize 25,
		// only 2 parts fit; 60 / 5 = 12 snaps to 10, which gives 6 parts.
		if (partsCount < splitsCount)
		{
			minPartPrize = prize / splitsCount;

			if (minPartPrize > 10)
				minPartPrize = 10;
			else if (minPartPrize > 5)
				minPartPrize = 5;
			else
				minPartPrize = 1;
		}

		int leftover = prize % minPartPrize;
		partsCount = (prize - leftover) / minPartPrize;

		int[] distribution = GetSplitDistribution(splitsCount, partsCount, partRangeQt, partRangeMod, weightTable);
		int[] result = new int[splitsCount];

		for (int i = 0; i < splitsCount; ++i)
		{
			result[i] = minPartPrize * distribution[i];
		}

		result[result.Length - 1] += leftover;

		return result;
	}

	/// <summary>
	/// Spreads maxParts units over the splits so that each entry is a multiple of its range mod,
	/// then lets the last entry absorb whatever is left.
	/// </summary>
	static int[] GetSplitDistribution(int splitsCount, int maxParts, int[] partRangeQt, int[] partRangeMod, float[][] weightTable)
	{
		List<float> newWeightTable = ProcessWeightTable(splitsCount, weightTable);

		int[] result = new int[splitsCount];
		int totalParts = 0;
		// Each split first gets 1 unit, and only the remaining units are weighted.
		int minParts = maxParts - splitsCount;

		int leftOver = 0;
		for (int i = splitsCount - 1; i >= 0; i--)
		{
			// Works from the last split backwards, carrying each rounding remainder to the next
			// split. With 6 parts, 5 splits and mod 1, every entry gets 1 + floor(1 * w) = 1.
			int value = 1 + (int)Math.Floor(minParts * newWeightTable[i]);
			value += leftOver;

			int rangeMod = GetPartRangeMod(value, partRangeQt, partRangeMod);
			leftOver = value % rangeMod;
			result[i] = value - leftOver;
			totalParts += result[i];
		}

		// The second pass pushes the shortfall through the entries again. In the example, the last
		// entry becomes 2 and the total reaches 6.
		leftOver = (maxParts - totalParts);
		if (leftOver != 0)
		{
			totalParts = 0;

			for (int i = splitsCount - 1; i >= 0; i--)
			{
				int value = result[i];
				value += leftOver;

				int rangeMod = GetPartRangeMod(value, partRangeQt, partRangeMod);
				leftOver = value % rangeMod;
				result[i] = value - leftOver;
				totalParts += result[i];
			}
		}

		result[result.Length - 1] += (maxParts - totalParts);

		return result;

	}

	//Ceiling measures the min viable prize based on the storeA table's weight system
	//Since the tables are random, this result can be slightly different on each roll
	public static int Ceiling(int prize, int minPartPrize, int[] partsRangeQt, int[] partsRangeMod)
	{
		// Rounds the part count up to a multiple of its mod. With prize 101 and minPartPrize 25,
		// that is 5 parts; with a mod of 2 it becomes 3 groups, giving 3 * 2 * 25 = 150.
		int maxParts = (int)Math.Ceiling((double)prize / minPartPrize);

		int partsMod = GetPartRangeMod(maxParts, partsRangeQt, partsRangeMod);

		double modGroups = (int)Math.Ceiling((double)maxParts / partsMod);
		return (int)(modGroups * partsMod * minPartPrize);

	}

	/// <summary>
	/// The thresholds must be ascending. The result is the mod of the last threshold that qt
	/// reaches, or 1 if none is reached; with thresholds {5, 10, 20}, mods {2, 5, 10} and qt 12, it
	/// is 5.
	/// </summary>
	public static int GetPartRangeMod(int qt, int[] partRangeQt, int[] partRangeMod)
	{
		int mod = 1;
		for (int i = 0; i < partRangeQt.Length; ++i)
		{
			if (qt >= partRangeQt[i])
			{
				mod = partRangeMod[i];
				continue;
			}
			break;
		}

		return mod;
	}

	static List<float> ProcessWeightTable(int splitsCount, float[][] weightTable)
	{
		// Copies a random row into a new list, so the tables themselves are never changed;
		// trimming and growing then work as in SplitValue.
		List<float> result = new List<float>(weightTable[rnd.Next(0, weightTable.Length)]);

		if (splitsCount < result.Count)
		{
			int removeQt = result.Count - splitsCount;
			result.RemoveRange(result.Count - removeQt, removeQt);
			float total = result.Sum() * 100;
			for (int b = 0; b < splitsCount; b++)
			{
				result[b] = (100 * result[b]) / total;
			}
		}
		else if (splitsCount > result.Count)
		{
			int addQt = splitsCount - result.Count;
			for (int b = 0; b < addQt; b++)
			{
				int n = rnd.Next(0, result.Count);
				float addend = result[n];
				float ratio = addend;
				for (int j = 0; j < result.Count; j++)
				{
					result[j] -= result[j] * ratio;
				}
				result.Add(addend);
			}

			float total = 0;
			for (int m = 0; m < result.Count; m++)
			{
				total += result[m];
			}
			float leftover = 1 - total;
			result[result.Count - 1] += leftover;
			result.Sort();
		}
		return result;
	}

	/// <summary>
	/// For the UTF8Json and Newtonsoft branches, ignoreNull selects the settings that skip nulls.
	/// JsonUtility ignores the flag.
	/// </summary>
	public static T Deserialize<T>(string json, bool ignoreNull, ESerializer serializer)
	{
		if (serializer == ESerializer.UTF8Json)
		{
			if(!ignoreNull)
				return Utf8Json.JsonSerializer.Deserialize<T>(json);
			else
				return Utf8Json.JsonSerializer.Deserialize<T>(json, jsonResolver);
		}
		else if (serializer == ESerializer.Newtonsoft)
		{
			if(!ignoreNull)
				return JsonConvert.DeserializeObject<T>(json);
			else
				return JsonConvert.DeserializeObject<T>(json, jsonSettings);
		}
		else
		{
			return JsonUtility.FromJson<T>(json);
		}
	}

	public static string Serialize<T>(T target, bool ignoreNull, ESerializer serializer)
	{
		if (serializer == ESerializer.UTF8Json)
		{
			// Both branches use the ExcludeNull resolver, so UTF8Json output always leaves out
			// null members.
			if (!ignoreNull)
				return Utf8Json.JsonSerializer.ToJsonString(target, jsonResolver);
			else
				return Utf8Json.JsonSerializer.ToJsonString(target, jsonResolver);
		}
		else if (serializer == ESerializer.Newtonsoft)
		{
			if (!ignoreNull)
				return JsonConvert.SerializeObject(target);
			else
				return JsonConvert.SerializeObject(target, jsonSettings);
		}
		else
		{
			return JsonUtility.ToJson(target);
		}	
	}

	/// <summary>
	/// These overloads default to UTF8Json with nulls ignored.
	/// </summary>
	public static T Deserialize<T>(string json, bool ignoreNull = true)
	{
		return Deserialize<T>(json, ignoreNull, ESerializer.UTF8Json);
	}

	public static string Serialize<T>(T target, bool ignoreNull = true)
	{
		return Serialize<T>(target, ignoreNull, ESerializer.UTF8Json);
	}

	/// <summary>
	/// Used only by the Newtonsoft branches when ignoreNull is true.
	/// </summary>
	static JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
	{
		MaxDepth = 20,
		NullValueHandling = NullValueHandling.Ignore
	};

	static IJsonFormatterResolver jsonResolver = StandardResolver.ExcludeNull;
	
	/// <summary>
	/// Compare never returns 0 and does not depend on x or y, so it works only as a random shuffle
	/// key.
	/// </summary>
	private class RandomSortFilter<T> : IComparer<T>
	{
		private System.Random rnd = new System.Random();
		public int Compare(T x, T y)
		{
			if (rnd.Next() <= rnd.Next())
				return -1;
			return 1;
		}
	}
}
