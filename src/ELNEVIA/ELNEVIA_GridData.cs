/*
 * Parses one play's ticket JSON into grid data for a slot-style game by overriding hooks of
 * AbstractGridData. The JSON constructor runs the base constructor, then deserializes the ticket
 * again as SampleTicketModel and reads the anticipation flag. For a main play, instant-win parsing
 * also sets the bonus index and name, and the win lines, which are re-sorted by direction and
 * position. ParseFreeplaysValues builds one child instance per free play through the bool
 * constructor. It then fills per-play reset values, bounds, multipliers, awards and a 5x5
 * linked-prize grid. Expectations are reduced to scatter ones, and scatter expectations are found
 * by scanning the grid column by column.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using core.models;
using SlotsGame.SharedResources;

namespace ELNEVIA
{
	/// <summary>
	/// Grid data for this game. The main play parses bonus and prizes from its ticket. Each free
	/// play gets its own ELNEVIA_GridData, built with isFreeplays set.
	/// </summary>
	public class ELNEVIA_GridData : AbstractGridData
	{
		/// <summary>
		/// When true, ParseInstantWin skips bonus, prize and extra-feature parsing; only the bool
		/// constructor sets it, and CreateFreeplaysPlaysGridData passes true.
		/// </summary>
		bool isFreeplays;
		/// <summary>
		/// Filled from "freeplay_multiplier" in ParseFreeplaysValues; stays 0 when that key is
		/// absent.
		/// </summary>
		int pickMultiplier;

		public bool hasAnticipation { get; private set; }
		public bool HasCollectorFeature { get; private set; }
		public int PickMultiplier => pickMultiplier;
		public SampleTicketModel currentTicket { get; private set; }

		// Picks calculated from the first winline, 1 is a floor value
		public int PotPicks
		{
			get
			{
				if (winlinesData.Length == 0)
					return 0;

				// Only the first win line counts, so the order set in ParsePrizes decides which
				// one. Example: a 5-slot line gives 5 - 2 = 3 picks, a 3-slot line gives 1, and a
				// 2-slot line gives 0, which is raised to 1.
				int result = winlinesData[0].slotIndexes.Count - 2;
				int floorValue = 1;
				return Mathf.Max(result, floorValue);
			}
		}

		List<SymbolType> bonus2SymbolList = new() { SymbolType.pot_collector, SymbolType.pot_1, SymbolType.pot_2, SymbolType.pot_3, SymbolType.pot_4 };
		List<SymbolType> bonus3SymbolList = new() { SymbolType.pot_collector_free, SymbolType.pot_1, SymbolType.pot_2, SymbolType.pot_3, SymbolType.pot_4 };

		/// <summary>
		/// Builds a bare instance for one free play; symbols, win lines and prizes are filled later
		/// when SetPlayValues runs on it with that play's dictionary.
		/// </summary>
		public ELNEVIA_GridData(bool isFreeplays, PaytableValues paytableValues)
		{
			this.isFreeplays = isFreeplays;
			this.paytableValues = paytableValues;
		}

		public override string ToString()
		{
			// Json.NET serializes every public member, including currentTicket and the parsed grid
			// data.
			return JsonConvert.SerializeObject(this);
		}

		public ELNEVIA_GridData(string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter, bool columnReveal, List<SymbolType> expectationSymbols, List<SymbolType> removedSymbolsForScatterExpectations = null, PaytableValues paytableValues = null)
			: base(json, revealDirection, includeTopSymbols, useScatter, columnReveal, expectationSymbols, removedSymbolsForScatterExpectations, paytableValues)
		{
			// Runs after the base constructor, so this is a second parse of the same JSON into the
			// ticket model.
			currentTicket = PulltabsUtility.Deserialize<SampleTicketModel>(json);
			// If the raw data is missing or has no "anticipation" key, anticipation stays false.
			hasAnticipation = gameplayRawData != null && gameplayRawData.ContainsKey("anticipation") ? ParseToBool(gameplayRawData["anticipation"]) : false;
		}

		protected override void ConfigGridData(string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter, bool columnReveal, List<SymbolType> expectationSymbols,
			List<SymbolType> removedSymbolsForScatterExpectations, PaytableValues paytableValues)
		{
			base.ConfigGridData(json, revealDirection, includeTopSymbols, useScatter, columnReveal, expectationSymbols, removedSymbolsForScatterExpectations, paytableValues);

			// Reset expectations to only keep scatter expectations from base method.
			expectationsData = expectationsData.Where(expec => expec.scatterExpectation).ToArray();
		}

		protected override ExpectationData[] GetScatterExpectations_Vertical(List<SymbolType> removedSymbols)
		{
			List<ExpectationData> output = new List<ExpectationData>();
			// Removed symbols are taken out before the scan, so they can never produce an
			// expectation.
			List<SymbolType> scatterSymbols = GetScatterExpectationsSymbols();

			if (removedSymbols != null)
			{
				for(int removeIndex = 0; removeIndex < removedSymbols.Count; removeIndex++)
				{
					scatterSymbols.Remove(removedSymbols[removeIndex]);
				}
			}

			int slotIndex = 0;
			// At least two columns must hold the symbol before an expectation is created.
			int expectationScatterCount = 2;
			for (int sym_index = 0; sym_index < scatterSymbols.Count; sym_index++)
			{
				int symbolColumnCount = 0;
				List<int> slotIndexes = new List<int>();
				// Each column counts at most once because of the inner break, so the count is the
				// number of columns that hold the symbol.
				for (int x = 0; x < bounds.x; x++)
				{
					// The last column is only scanned when two columns already match. Example on a
					// 5-column grid: matches in columns 0 and 4 only leave the count at 1, so no
					// expectation is made.
					if (x + 1 == bounds.x && symbolColumnCount < expectationScatterCount) //stop checking slots if less than previous scatter count
						break;

					for (int y = 0; y < bounds.y; y++)
					{
						slotIndex = GetIndex(new Vector2Int(x, y));
						if (symbols[slotIndex] == scatterSymbols[sym_index])
						{
							slotIndexes.Add(slotIndex);
							symbolColumnCount++;
							break;
						}
					}
				}

				if (symbolColumnCount >= expectationScatterCount)
				{
					ManageExpectationIndexes(ref slotIndexes, expectationScatterCount, scatterSymbols[sym_index]);
					// The last flag is true only when more than two columns matched, for example
					// three.
					output.Add(CreateScatterExpectationData(slotIndexes, scatterSymbols[sym_index], symbolColumnCount > expectationScatterCount));
				}
			}

			FilterExpectationOutput(output);

			return output.ToArray();

		}

		protected override void ParseInstantWin(Dictionary<string, object> play)
		{
			base.ParseInstantWin(play);

			// Free-play instances keep only the base instant-win parsing.
			if (hasInstantWin && !isFreeplays)
			{
				if (play.ContainsKey("bonus"))
				{
					bonusIndex = ParseBonus(play["bonus"]);
					bonusName = play["bonus"].ToString();
				}
				if (play.ContainsKey("prizes"))
				{
					// Prizes are matched against the substituted prize symbols when substitution
					// data exists; otherwise the raw grid symbols are used.
					winlinesData = ParsePrizes(play["prizes"], substitutionData != null ? substitutionData.prizeSymbols : symbols);
				}
				ParseAdditionalPlayFeatures(play);
			}
		}

		protected override WinlineData[] ParsePrizes(object serialized, SymbolType[] symbols)
		{
			// Orders lines with y == 0 first, then vertical ones, then lines with negative y, then
			// the rest, each group by the column of its first slot.
			var ret = base
				.ParsePrizes(serialized, symbols)
				.OrderBy(w =>
					w.direction.y == 0 && w.direction.x != 0 ? 0 :
					w.direction.x == 0 && w.direction.y != 0 ? 1 :
					w.direction.y < 0 ? 2 : 3)
				.ThenBy(w => GetCoords(w.slotIndexes[0]).x)
				.ToArray();

			// Sorts again by the row of each line's first slot, lower y first, so row becomes the
			// leading key over the LINQ order.
			Array.Sort(ret, (winlineA, winlineB) =>
			{
				bool lesserY = GridExtensions.OneToBiDimensionalIterator(bounds, winlineA.slotIndexes[0]).y < GridExtensions.OneToBiDimensionalIterator(bounds, winlineB.slotIndexes[0]).y;
				bool biggerY = GridExtensions.OneToBiDimensionalIterator(bounds, winlineA.slotIndexes[0]).y > GridExtensions.OneToBiDimensionalIterator(bounds, winlineB.slotIndexes[0]).y;
				if (lesserY)
					return -1;
				else if (biggerY)
					return 1;
				else
					return 0;
			});
			return ret;
		}

		protected override void SetFreePlaysValues(AbstractGridData gridDataPlay, Dictionary<string, object> fpPlay)
		{
			// Each free play parses its own dictionary through SetPlayValues on its child
			// instance.
			gridDataPlay.SetPlayValues(fpPlay, true);
		}

		protected override AbstractGridData[] CreateFreeplaysPlaysGridData(int plays)
		{
			// Every entry is a new free-play instance that shares this instance's paytable.
			ELNEVIA_GridData[] result = new ELNEVIA_GridData[plays];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new ELNEVIA_GridData(true, paytableValues);
			}
			return result;
		}

		public int[] GetCountersDataFromPlay(int playId)
		{
			// Play 0 reads counters from the game controller's current data, not from this
			// instance. Other ids index freeplaysData.plays directly, so the id must be in range
			// and the "counters" key must be present.
			if (playId == 0)
			{
				return ParseIntArray(Singleton<AbstractGameController>.Instance.currentData.gameplayRawData["counters"]);
			}
			return ParseIntArray(freeplaysData.plays[playId].gameplayRawData["counters"]);
		}

		public int GetInitialFreeplaysCount()
		{
			// Needs "freeplays_initial_count" in this play's raw gameplay data.
			return ParseToInt(gameplayRawData["freeplays_initial_count"]);
		}

		protected override void ParseFreeplaysValues(Dictionary<string, object> play)
		{

			if (play.ContainsKey("freeplay_multiplier"))
			{
				pickMultiplier = ParseToInt(play["freeplay_multiplier"]);
			}

			if (play.ContainsKey("freeplays"))
			{
				// "freeplays" must hold a list of dictionaries, each with a "play" dictionary.
				List<object> serialized = play["freeplays"] as List<object>;
				int i;
				int len = serialized.Count;

				// Each per-play array has one slot per free play, so index i below lines up across
				// plays, bounds, multipliers, awards and reset values.
				freeplaysData = new ELNEVIA_FreeplaysData();
				freeplaysData.plays = CreateFreeplaysPlaysGridData(len);
				freeplaysData.resetValues = new int[len];
				freeplaysData.bounds = new Vector2Int[len];
				freeplaysData.multipliers = new int[len];
				(freeplaysData as ELNEVIA_FreeplaysData).awards = new int[len];
				// -1 stays when there is no "gameplay" entry or no initial count inside it.
				freeplaysData.initialPlays = -1;
				if (play.ContainsKey("gameplay"))
				{
					var gameplay = play["gameplay"] as Dictionary<string, object>;
					if (gameplay.ContainsKey("freeplays_initial_count"))
					{
						freeplaysData.initialPlays = ParseToInt(gameplay["freeplays_initial_count"]);
					}
				}

				(freeplaysData as ELNEVIA_FreeplaysData).prizes = new List<List<List<int>>>();
				int accumulatedPrize;
				for (i = 0; i < len; i++)
				{
					var fpPlay = ((serialized[i] as Dictionary<string, object>)["play"] as Dictionary<string, object>);
					var gridDataPlay = freeplaysData.plays[i];
					SetFreePlaysValues(gridDataPlay, fpPlay);
					// Free plays never show expectations, whatever their own parsing produced.
					gridDataPlay.expectationsData = new ExpectationData[0];

					accumulatedPrize = 0;

					// A play without win lines gets an empty array, so its total comes out as 0.
					if (gridDataPlay.winlinesData == null)
					{
						gridDataPlay.winlinesData = new WinlineData[0];
					}

					for (int j = 0; j < gridDataPlay.winlinesData.Length; j++)
					{
						var winline = gridDataPlay.winlinesData[j];
						accumulatedPrize += winline.prize;
					}
					// Example: win lines paying 50 and 20 give a totalPrize of 70.
					gridDataPlay.totalPrize = accumulatedPrize;


					// Each missing key leaves that play's array entry at its default: 0, or zero
					// bounds.
					if (fpPlay.ContainsKey("gameplay"))
					{
						var gameplay = fpPlay["gameplay"] as Dictionary<string, object>;
						if (gameplay.ContainsKey("freeplays_reset"))
						{
							freeplaysData.resetValues[i] = ParseToInt(gameplay["freeplays_reset"]);
						}

						if (gameplay.ContainsKey("columns") && gameplay.ContainsKey("rows"))
						{
							freeplaysData.bounds[i] = new Vector2Int(ParseToInt(gameplay["columns"]), ParseToInt(gameplay["rows"]));
						}
						if (gameplay.ContainsKey("multiplier"))
						{
							freeplaysData.multipliers[i] = ParseToInt(gameplay["multiplier"]);
						}

						if (gameplay.ContainsKey("freeplays_award"))
						{
							(freeplaysData as ELNEVIA_FreeplaysData).awards[i] = ParseToInt(gameplay["freeplays_award"]);
						}
					}

					// Linked symbols
					var linkedPrizeGrid = new List<List<int>>()
					{
						new List<int>() { 0,0,0,0,0 },
						new List<int>() { 0,0,0,0,0 },
						new List<int>() { 0,0,0,0,0 },
						new List<int>() { 0,0,0,0,0 },
						new List<int>() { 0,0,0,0,0 }
					};
					// Each play starts from a fixed 5x5 grid of zeros. Cells flagged in a linked
					// prize's "symbols" take that prize, and a later entry overwrites an earlier
					// one in the same cell.
					if (fpPlay.ContainsKey("linked_prizes"))
					{
						var elneviaFreeplaysData = freeplaysData as ELNEVIA_FreeplaysData;
						if (fpPlay.ContainsKey("freeplays_raw_play_prize"))
						{
							// rawPlayPrize lives on the shared free-play data, so the last play
							// with this key sets it. The value must be boxed as a double for this
							// cast; the fraction is truncated.
							elneviaFreeplaysData.rawPlayPrize = (int)((double)fpPlay["freeplays_raw_play_prize"]);
						}
						var linkedPrizes = fpPlay["linked_prizes"] as List<object>;
						for (int k = 0; k < linkedPrizes.Count; k++)
						{
							var prize = 0;
							var linkedPrizesListPart = linkedPrizes[k] as Dictionary<string, object>;
							if (linkedPrizesListPart.ContainsKey("prize"))
							{
								// A linked prize without "prize" writes 0 into its flagged cells.
								prize = (int)((double)linkedPrizesListPart["prize"]);
							}
							if (linkedPrizesListPart.ContainsKey("symbols"))
							{
								linkedPrizeGrid = ParseBoolArray(linkedPrizesListPart["symbols"], linkedPrizeGrid, prize);
							}
						}
					}
					(freeplaysData as ELNEVIA_FreeplaysData).prizes.Add(linkedPrizeGrid);
				}
			}
		}

		/// <summary>
		/// Writes into originalList in place and returns that same list. The serialized outer index
		/// selects the grid row and the inner index the cell. Example: [[true,false],[false,true]]
		/// with prize 10 sets [0][0] and [1][1] to 10. Input larger than the grid throws.
		/// </summary>
		public List<List<int>> ParseBoolArray(object serialized, List<List<int>> originalList, int prize)
		{
			var list = (List<object>)serialized;
			for (int i = 0; i < list.Count; i++)
			{
				var listPart = (List<object>)list[i];
				for (int j = 0; j < listPart.Count; j++)
				{
					if (ParseToBool(listPart[j]))
						originalList[i][j] = prize;
				}
			}

			return originalList;
		}

		protected override void ParseAdditionalGameplayFeatures(Dictionary<string, object> gamePlay, ref bool customSymbolOrder)
		{
			base.ParseAdditionalGameplayFeatures(gamePlay, ref customSymbolOrder);

			// True only when "bonus" is exactly the string "collect". A non-string value gives
			// false, and a missing key leaves the previous value.
			if (gamePlay.ContainsKey("bonus"))
				HasCollectorFeature = gamePlay["bonus"] as string == "collect";
		}

		// 16 slots -> 4 x 4 bi-dimensional array
		private List<List<T>> UnflattenList<T>(List<T> flatList, int x, int y)
		{
			// Row-major: row i takes items i*y to i*y+y-1. Example: six items with x = 2 and y = 3
			// give [[0,1,2],[3,4,5]]. The list needs at least x*y items.
			List<List<T>> output = new List<List<T>>();

			for (int i = 0; i < x; i++)
			{
				List<T> row = new List<T>();
				for (int j = 0; j < y; j++)
				{
					row.Add(flatList[i * y + j]);
				}
				output.Add(row);
			}

			return output;
		}

		// Puts every list of the bi-dimensional array back to back into one
		private List<T> FlattenList<T>(List<List<T>> unflattenedList)
		{
			List<T> output = new List<T>();

			foreach (var l in unflattenedList)
			{
				output.AddRange(l);
			}

			return output;
		}

		protected override List<int> ParseSymbolIndexes(object serialized)
		{
			// The outer list holds columns (x) and the inner lists hold rows (y). The row count
			// comes from the first column.
			List<object> list = (List<object>)serialized;
			List<object>[] localList = new List<object>[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				localList[i] = (List<object>)list[i];
			}
			List<int> output = new List<int>();

			var listLength = localList.Length != 0 ? localList[0].Count : 0;

			for (int x = 0; x < localList.Length; x++)
			{
				for (int y = 0; y < listLength; y++)
				{
					if (ParseToBool(localList[x][y]))
					{
						// Converts to a flat index as x + y * columnCount. Example with 3 columns:
						// a true at column 2, row 1 gives 2 + 1*3 = 5.
						output.Add(x + y * (localList.Length));
					}
				}
			}

			return output;
		}

		protected override void ParseWinlineDataGroupType(PaytableValues paytableValues, SymbolType[] symbols, ref WinlineData winlineData)
		{
			// Bonus index 2 uses the first group of the first bonus logic; any other index uses
			// the main logic's first group. If the win symbol's name is listed in that group, it
			// is replaced by the group's key symbol.
			PaytableValues.Logic.Group symbolGroup = default;
			if (bonusIndex == 2)
				symbolGroup = paytableValues.BonusesLogic[0].groups[0];
			else
				symbolGroup = paytableValues.MainLogic.groups[0];
			if (symbolGroup.values.Contains(winlineData.symbol.ToString()))
				winlineData.symbol = SymbolTypeMapper.GetTypeFromName(symbolGroup.key);
		}
	}
}
