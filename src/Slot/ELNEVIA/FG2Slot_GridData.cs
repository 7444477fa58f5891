/*
 * Turns a server play dictionary into slot grid data by extending AbstractGridData. It keeps only
 * scatter expectations and finds them column by column, reorders prize winlines by row, and builds
 * one grid per free play. Free-play grids are made with isFreeplays true, so ParseInstantWin skips
 * bonus and prize parsing for them. Each free play also records its reset count, bounds,
 * multiplier, award and a 5x3 table of linked prizes. Counters come from the game controller's
 * current data for play 0 and from the matching free play otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using SlotsGame.SharedResources;
using _Core._Scripts.Utility;

namespace Slot.ELNEVIA
{
	public class FG2Slot_GridData : AbstractGridData
	{
		/// <summary>
		/// Set only by the two-argument constructor; when true, ParseInstantWin skips bonus, prize
		/// and additional feature parsing.
		/// </summary>
		private bool isFreeplays;

		private List<SymbolType> bonus2SymbolList = new List<SymbolType> { SymbolType.pot_collector, SymbolType.pot_1, SymbolType.pot_2, SymbolType.pot_3, SymbolType.pot_4 };
		private List<SymbolType> bonus3SymbolList = new List<SymbolType> { SymbolType.pot_collector_free, SymbolType.pot_1, SymbolType.pot_2, SymbolType.pot_3, SymbolType.pot_4 };

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// False unless gameplayRawData holds an "anticipation" entry that parses to true.
		/// </summary>
		public bool hasAnticipation { get; private set; }
		public bool HasCollectorFeature { get; private set; }

		/// <summary>
		/// Counts the slot indexes on the first winline, minus two, with a floor of one. Four
		/// indexes give 2, and two indexes give 0, raised to 1; an empty winline array gives 0.
		/// </summary>
		public int PotPicks
		{
			get
			{
				if (winlinesData.Length == 0)
					return 0;
				
				var pots = winlinesData[0].slotIndexes.Count - 2;
				var minPots = 1;
				return Mathf.Max(pots, minPots);
			}
		}
		
		/// <summary>
		/// Used for free-play grids; no JSON is parsed here, and values arrive later through
		/// SetFreePlaysValues.
		/// </summary>
		public FG2Slot_GridData(bool isFreeplays, PaytableValues paytableValues)
		{
			this.isFreeplays = isFreeplays;
			this.paytableValues = paytableValues;
		}
		
		public FG2Slot_GridData(
			string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter, bool columnReveal,
			List<SymbolType> expectationSymbols,
			List<SymbolType> removedSymbolsForScatterExpectations = null, PaytableValues paytableValues = null)
			: base(
				json, revealDirection,
				includeTopSymbols, useScatter, columnReveal, expectationSymbols,
				removedSymbolsForScatterExpectations, paytableValues)
		{
			hasAnticipation = gameplayRawData != null && gameplayRawData.ContainsKey("anticipation")
				? ParseToBool(gameplayRawData[ "anticipation" ])
				: false;
			
		}

		protected override void ConfigGridData(string json, Vector2Int revealDirection, bool includeTopSymbols,
			bool useScatter, bool columnReveal, List<SymbolType> expectationSymbols,
			List<SymbolType> removedSymbolsForScatterExpectations, PaytableValues paytableValues)
		{
			base.ConfigGridData(json, revealDirection, includeTopSymbols, useScatter, columnReveal, expectationSymbols,
				removedSymbolsForScatterExpectations, paytableValues);
			// Runs after the base config, keeping only entries flagged as scatterExpectation.
			expectationsData = expectationsData.Where(expec => expec.scatterExpectation).ToArray();
		}

		/// <summary>
		/// For each candidate symbol, scans columns left to right and records at most one index per
		/// column: the first row holding the symbol. The last column is scanned only if two earlier
		/// columns already matched. With five columns and the symbol in columns 0 and 2, the
		/// counter is 2 before column 4, so column 4 is checked; a hit there makes the count 3 and
		/// sets the third argument true. A symbol found only in column 0 stops at column 4 with a
		/// count of 1, so no expectation is made.
		/// </summary>
		protected override ExpectationData[] GetScatterExpectations_Vertical(List<SymbolType> removedSymbols)
		{
			List<ExpectationData> expectationsData = new List<ExpectationData>();
			var symbolsForExpectation = GetScatterExpectationsSymbols();

			if (removedSymbols != null)
			{
				for (int i = 0; i < removedSymbols.Count; i++)
				{
					// Removes only the first occurrence of each listed symbol.
					symbolsForExpectation.Remove(removedSymbols[ i ]);
				}
			}
			
			var expectedSymbolsCount = 2;
			for (int i = 0; i < symbolsForExpectation.Count; i++)
			{
				var symbolsAppearCounter = 0;
				List<int> symbolsIndex = new List<int>();

				for (int x = 0; x < bounds.x; x++)
				{
					if ((x+1) == bounds.x && symbolsAppearCounter < 2)
					{
						break;
					}
					
					for (int y = 0; y < bounds.y; y++)
					{
						int index = GetIndex(new Vector2Int(x, y));
						if (symbols[ index ] != symbolsForExpectation[ i ])
							continue;

						symbolsIndex.Add(index);
						symbolsAppearCounter++;
						// Stops the row loop so that a column counts at most once.
						break;
					}
				}
				
				if (symbolsAppearCounter >= expectedSymbolsCount)
				{
					ManageExpectationIndexes(ref symbolsIndex, expectedSymbolsCount, symbolsForExpectation[i]);
					expectationsData.Add(CreateScatterExpectationData(symbolsIndex, symbolsForExpectation[ i ],
						symbolsAppearCounter > expectedSymbolsCount));
				}
			}

			FilterExpectationOutput(expectationsData);
			return expectationsData.ToArray();
		}
		
		protected override void ParseInstantWin(Dictionary<string, object> play)
		{
			base.ParseInstantWin(play);

			if (hasInstantWin && !isFreeplays)
			{
				if (play.ContainsKey("bonus"))
				{
					bonusIndex = ParseBonus(play["bonus"]);
					bonusName = play["bonus"].ToString();
				}

				if (play.ContainsKey("prizes"))
				{
					// Prizes resolve against the substituted prizeSymbols when substitution data
					// exists, and against the current symbols otherwise.
					winlinesData = ParsePrizes(play["prizes"], substitutionData!=null ? substitutionData.prizeSymbols : symbols);
				}

				ParseAdditionalPlayFeatures(play);
			}
		}
		
		protected override WinlineData[] ParsePrizes(object serialized, SymbolType[] symbols)
		{
			// First orders winlines by direction: horizontal (y 0, x not 0), then vertical, then
			// negative-y, then the rest, with ties broken by the column of the first slot.
			// Array.Sort then orders the result by the row of each winline's first slot.
			var winLines =  base.ParsePrizes(serialized, symbols).OrderBy( w => w.direction.y == 0 && w.direction.x != 0 ? 0 : (w.direction.x == 0 && w.direction.y != 0 ? 1 : (w.direction.y < 0 ? 2 : 3) ) ).ThenBy( OrderWinlinesByXCoords ).ToArray();
			
			Array.Sort(winLines,OrderWinlinesByYCoords);

			return winLines;
		}
		
		protected override void SetFreePlaysValues(AbstractGridData gridDataPlay, Dictionary<string, object>  fpPlay)
        {
            // Passes the free-play dictionary to that play's SetPlayValues with both flags set.
            gridDataPlay.SetPlayValues(fpPlay, true, true);
        }

		protected override AbstractGridData[] CreateFreeplaysPlaysGridData(int plays)
        {
	        // Each element is a new grid with isFreeplays true that shares this grid's
	        // paytableValues.
	        AbstractGridData[] playsGridData = new FG2Slot_GridData[plays];
            for (int i = 0; i < playsGridData.Length; i++)
            {
				playsGridData[i] = new FG2Slot_GridData(true, paytableValues);
            }
            
			return playsGridData;
        }
		
        public int[] GetCountersDataFromPlay(int playId)
        {
            // Play 0 reads counters from the game controller's current data; any other id indexes
            // freeplaysData.plays, so it must be below the play count.
            if (playId == 0)
            
	            return ParseIntArray(Singleton<AbstractGameController>.Instance.currentData.gameplayRawData["counters"]);
            
            return ParseIntArray(freeplaysData.plays[ playId ].gameplayRawData["counters"]);
        }

        public int GetInitialFreeplaysCount()
        {
	        // Reads the key without a ContainsKey check, unlike the constructor's anticipation
	        // lookup.
	        return ParseToInt(gameplayRawData["freeplays_initial_count"]);
        }

		/// <summary>
		/// Without a "freeplays" key, returns and leaves freeplaysData as it was. Otherwise all
		/// per-play arrays are sized to the play count, and initialPlays stays -1 unless the top
		/// gameplay holds freeplays_initial_count.
		/// </summary>
		protected override void ParseFreeplaysValues(Dictionary<string, object> play)
        {
            if (!play.ContainsKey("freeplays"))
				return;
            
            List<object> objFreeplays = play["freeplays"] as List<object>;

            int plays = objFreeplays.Count;
            freeplaysData = new FG2Slot_FreeplaysData
            {
	            plays = CreateFreeplaysPlaysGridData(plays),
	            resetValues = new int[plays],
	            bounds = new Vector2Int[plays],
	            multipliers = new int[plays],
	            awards = new int[plays],
	            initialPlays = -1
            };
            
            if(play.ContainsKey("gameplay"))
            {
				Dictionary<string, object> gamePlayInfo = play["gameplay"] as Dictionary<string, object>;
                if (gamePlayInfo.ContainsKey("freeplays_initial_count"))
	                freeplaysData.initialPlays = ParseToInt(gamePlayInfo["freeplays_initial_count"]);
            }

			((FG2Slot_FreeplaysData)freeplaysData).prizes = new List<List<List<int>>>();
            for (int i = 0; i < plays; i++)
            {
				Dictionary<string, object> objPlay = (objFreeplays[ i ] as Dictionary<string, object>)["play"] as Dictionary<string, object>;
				AbstractGridData gridData = freeplaysData.plays[ i ];
                SetFreePlaysValues(gridData, objPlay);
				// Free plays carry no expectations.
				gridData.expectationsData = new ExpectationData[0];

				int prize = 0;
				// A null winline array becomes empty, so the prize sum and later readers see zero
				// winlines.
				if (gridData.winlinesData == null)
					gridData.winlinesData = new WinlineData[0];
				
				for (int j = 0; j < gridData.winlinesData.Length; ++j)
					prize += gridData.winlinesData[ j ].prize;

				gridData.totalPrize = prize;

				if (objPlay.ContainsKey("gameplay"))
				{
					Dictionary<string, object> gamePlayInfo = objPlay["gameplay"] as Dictionary<string, object>;
					if(gamePlayInfo.ContainsKey("freeplays_reset"))
						freeplaysData.resetValues[ i ] = ParseToInt(gamePlayInfo["freeplays_reset"]);

					// Bounds are written only when both columns and rows exist; otherwise they
					// stay (0,0).
					if(gamePlayInfo.ContainsKey("columns") && gamePlayInfo.ContainsKey("rows"))
						freeplaysData.bounds[ i ] = new Vector2Int( ParseToInt(gamePlayInfo["columns"]), ParseToInt(gamePlayInfo["rows"]) );

					if(gamePlayInfo.ContainsKey("multiplier"))
						freeplaysData.multipliers[ i ] = ParseToInt(gamePlayInfo["multiplier"]);
					if (gamePlayInfo.ContainsKey("freeplays_award"))
						((FG2Slot_FreeplaysData)freeplaysData).awards[ i ] = ParseToInt(gamePlayInfo["freeplays_award"]);
				}
				
                // 5 columns by 3 rows of zeros; a cell gets the prize of each linked prize whose
                // symbol flag is set there.
                List<List<int>> wildsLinkedPrizes = new List<List<int>>
                {
	                new List<int> { 0, 0, 0 },
	                new List<int> { 0, 0, 0 },
	                new List<int> { 0, 0, 0 },
	                new List<int> { 0, 0, 0 },
	                new List<int> { 0, 0, 0 }
                };

                if (objPlay.ContainsKey("linked_prizes"))
                {
                    ((FG2Slot_FreeplaysData)freeplaysData).rawPlayPrize= (int)(double)objPlay["freeplays_raw_play_prize"];

                    var linkedPrizes = objPlay["linked_prizes"] as List<object>;

                    for (int j = 0; j < linkedPrizes.Count; j++)
                    {
                        int totalPrize = 0;
                        var individualLinkedPrize = linkedPrizes[ j ] as Dictionary<string, object>;

                        if (individualLinkedPrize.ContainsKey("prize"))
                        {
                            totalPrize = (int) (double) individualLinkedPrize[ "prize" ];
                        }

                        if (individualLinkedPrize.ContainsKey("symbols"))
                        {
	                        // Later linked prizes overwrite cells already set by earlier ones.
	                        wildsLinkedPrizes = ParseBoolArray(individualLinkedPrize[ "symbols" ], wildsLinkedPrizes,totalPrize);
                        }
                    }
                }
                ((FG2Slot_FreeplaysData)freeplaysData).prizes.Add( wildsLinkedPrizes );
            }
        }
		
		/// <summary>
		/// Writes prize into originalList[x][y] for each true cell and returns the same list,
		/// changed in place. Flags [[false,true]] with prize 50 set column 0, row 1 to 50.
		/// </summary>
		public List<List<int>> ParseBoolArray(object serialized, List<List<int>> originalList, int prize)
		{
			var columns = (List<object>) serialized;
			for (var x = 0; x < columns.Count; x++)
			{
				var column = (List<object>) columns[x];
				for (var y = 0; y < column.Count; y++)
				{
					if (ParseToBool(column[y]))
					{
						originalList[x][y] = prize;
					}
				}
			}

			return originalList;
		}
		
		protected override void ParseAdditionalGameplayFeatures(Dictionary<string, object> gamePlay, ref bool customSymbolOrder)
		{
			base.ParseAdditionalGameplayFeatures(gamePlay, ref  customSymbolOrder);

			if (gamePlay.ContainsKey("bonus"))
			{
				// True only when bonus is the string "collect"; a non-string value gives null and
				// so false, and with no bonus key the value is left unchanged.
				HasCollectorFeature = gamePlay["bonus"] as string == "collect";
			}
		}

		/// <summary>
		/// Splits a row-major flat list into x lists of y items using i*y+j. For x=2, y=3,
		/// [a,b,c,d,e,f] becomes [[a,b,c],[d,e,f]].
		/// </summary>
		private List<List<T>> UnflattenList<T>(List<T> flatList, int x, int y)
		{
			var unflattenedList = new List<List<T>>();
			for (int i = 0; i < x; i++)
			{
				var row = new List<T>();
				for (int j = 0; j < y; j++)
				{
					row.Add(flatList[i*y+j]);
				}
				unflattenedList.Add(row);
			}

			return unflattenedList;
		}

		/// <summary>
		/// Concatenates the inner lists in order, which undoes UnflattenList.
		/// </summary>
		private List<T> FlattenList<T>(List<List<T>> unflattenedList)
		{
			var flatList = new List<T>();
			for (int i = 0; i < unflattenedList.Count; i++)
			{
				flatList.AddRange(unflattenedList[i]);
			}

			return flatList;
		}

		/// <summary>
		/// Reads a column-major grid of flags and returns row-major indexes w + i * columnCount.
		/// The height comes from the first column. With 5 columns, a true at column 2, row 1 gives
		/// 7. Output is ordered by column, then row.
		/// </summary>
		protected override List<int> ParseSymbolIndexes(object serialized)
		{
			var outerList = ((List<object>) serialized);
			var symbolIndexes = new List<int>();
			List<object>[] columns = new List<object>[ outerList.Count ];
			
			for (int i = 0; i < outerList.Count; i++)
			{
				columns[ i ] = (List<object>) outerList[ i ];
			}

			symbolIndexes = new List<int>();

			int h = columns.Length != 0 ? columns[ 0 ].Count : 0;
			
			for (int w = 0; w < columns.Length; w++)
			{
				for (int i = 0; i < h; i++)
				{
					if (ParseToBool(columns[ w ][ i ]))
					{
						symbolIndexes.Add(w + i * columns.Length);
					}
				}
			}
			
			return symbolIndexes;
		}
		
		/// <summary>
		/// Uses the first group of the first bonus logic when bonusIndex is 2, and the main logic's
		/// first group otherwise. If the winline symbol's name is among that group's values, the
		/// symbol is replaced by the type named by the group key.
		/// </summary>
		protected override void ParseWinlineDataGroupType(PaytableValues paytableValues, SymbolType[] symbols, ref WinlineData winlineData)
     	{
			PaytableValues.Logic.Group group = new PaytableValues.Logic.Group();
			
			if (bonusIndex == 2)
			{
				group = paytableValues.BonusesLogic[0].groups[0];	 
			}
			else
			{
				group = paytableValues.MainLogic.groups[0];
			}
     		     		         		
     		if (group.values.Contains(winlineData.symbol.ToString()))
     		{
				winlineData.symbol = SymbolTypeMapper.GetTypeFromName(group.key);
            }		
     	}
		
     	/// <summary>
     	/// ThenBy key: the column of the winline's first slot.
     	/// </summary>
     	private int OrderWinlinesByXCoords(WinlineData w)
		{
        	return GetCoords( w.slotIndexes[0] ).x;
        }
        
        /// <summary>
        /// Compares by the row of each winline's first slot: -1 when A's row is smaller, 1 when
        /// larger, 0 when equal.
        /// </summary>
        private int OrderWinlinesByYCoords( WinlineData winlineA, WinlineData winlineB)
        {	
	        bool srcWinlineIsBelow = GridExtensions.OneToBiDimensionalIterator(bounds,winlineA.slotIndexes[0]).y < GridExtensions.OneToBiDimensionalIterator(bounds,winlineB.slotIndexes[0]).y;
	        bool srcWinlineIsAbove = GridExtensions.OneToBiDimensionalIterator(bounds,winlineA.slotIndexes[0]).y > GridExtensions.OneToBiDimensionalIterator(bounds,winlineB.slotIndexes[0]).y;
	        
	        if (srcWinlineIsBelow)
	        {
	        	return -1;
	        }
	        
	        if (srcWinlineIsAbove)
	        {
	        	return 1;
	        }
	        
	        return 0;
        }
	}
}
