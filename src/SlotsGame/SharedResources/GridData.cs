/*
 * Concrete AbstractGridData that parses a "moving_event" block into symbols, bounds, and per-entry
 * start coordinates and paths. Its helpers rewrite the symbol array in place. RemoveSymbols and
 * RemoveWildSymbols replace chosen symbols with types drawn from GetNonAwardingSymbols, which
 * lists types whose grid count is not exactly three, and they update the winlines to match.
 * ManageExpectationForColumns135 trims an expectation index list using a reusable two-slot buffer.
 * symbols, bounds, slotBonusIndexes and winlinesData come from the base class.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using SlotsGame.Utility;
using System;

namespace SlotsGame.SharedResources
{
    [System.Serializable]
    public class GridData : AbstractGridData
    {
        /// <summary>
        /// A symbol type and how many grid cells hold it. The removal helpers raise count as they
        /// place replacements.
        /// </summary>
        public class SymbolDataBlock
        {
            public SymbolType type;
            public int count;
        }

        [Header("Play")]
        public List<List<Vector2Int>> movingPathCoords; // this all for the "moving_event" data Used in FirelinkGame
        /// <summary>
        /// Parallel to movingPathCoords: entry i starts at movingStartCoords[i] and follows
        /// movingPathCoords[i].
        /// </summary>
        public List<Vector2Int> movingStartCoords;


        #region Properties
        /// <summary>
        /// Expects a list of dictionaries with "start_coordinate" and "moving_coordinates" keys.
        /// Both lists are replaced on each call, and a non-dictionary element throws an invalid
        /// cast in the foreach.
        /// </summary>
        protected void ParseMovingElement(object serialized)
        {
            var listOfData = (List<object>)serialized;
            movingStartCoords = new List<Vector2Int>();
            movingPathCoords = new List<List<Vector2Int>>();

            foreach (Dictionary<string, object> move in listOfData)
            {
                //Start Coords
                var startCoordsData = (List<object>)move["start_coordinate"];
                // Values are parsed through ToString and shifted from one-based to zero-based, so
                // [3, 1] becomes (2, 0). Non-integer text throws FormatException.
                Vector2Int startCoord = new Vector2Int(int.Parse(startCoordsData[0].ToString()) - 1, int.Parse(startCoordsData[1].ToString()) - 1);

                movingStartCoords.Add(startCoord);

                //Moving Path
                var movingPathCoordsData = (List<object>)move["moving_coordinates"];
                List<Vector2Int> pathCoords = new List<Vector2Int>();
                foreach (List<object> path in movingPathCoordsData)
                {
                    Vector2Int pathCoord = new Vector2Int(int.Parse(path[0].ToString()) - 1, int.Parse(path[1].ToString()) - 1);
                    pathCoords.Add(pathCoord);
                }
                movingPathCoords.Add(pathCoords);
            }
        }
        #endregion

        // for only reusing 2 length list
        private readonly List<int> expectationAuxiliarList = new List<int>(2);

        public GridData() : base()
        {
        }

        public GridData(string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter, bool columnReveal, List<SymbolType> expectationSymbols, List<SymbolType> removedSymbolsForScatterExpectations = null) :
                        base(json, revealDirection, includeTopSymbols, useScatter, columnReveal, expectationSymbols, removedSymbolsForScatterExpectations, null)
        {

        }

        /// <summary>
        /// Enumerates SymbolType by casting 0 to (name count - 1), which matches the enum only if
        /// its values run contiguously from 0.
        /// </summary>
        public SymbolDataBlock[] GetNonAwardingSymbols(params SymbolType[] ignoredSymbols)
        {
            List<SymbolDataBlock> nonWinningSymbols = new List<SymbolDataBlock>();

            for (int i = 0; i < Enum.GetNames(typeof(SymbolType)).Length; i++)
            {
                SymbolType currentSymbol = (SymbolType)i;
                if (PulltabsUtility.IsBonusSymbol(currentSymbol))
                {
                    continue;
                }
                else if (currentSymbol == SymbolType.wild)
                {
                    continue;
                }
                else if (ignoredSymbols.Contains(currentSymbol))
                {
                    continue;
                }

                // Keeps every eligible type whose count is not exactly 3, including types at 0.
                // For example, a grid with three A and two B returns B with count 2 and the other
                // eligible types with count 0.
                int count = symbols.Where(s => s == currentSymbol).Count();
                if (count != 3)
                {
                    nonWinningSymbols.Add(new SymbolDataBlock() { type = currentSymbol, count = count });
                }
            }
            return nonWinningSymbols.ToArray();
        }

        protected override void ParseAdditionalGameplayFeatures(Dictionary<string, object> gamePlay, ref bool customSymbolOrder)
        {
            // Acts only when "moving_event" is present. It sets the by-ref flag to true and
            // overwrites symbols, bonus indexes and bounds with the parsed moving-event values.
            if (gamePlay.ContainsKey("moving_event"))
            {
                //moving_event is the one with the wilds also where the sasolutions on classics coming from
                customSymbolOrder = true;
                Dictionary<string, object> movingElement = gamePlay["moving_event"] as Dictionary<string, object>;
                (SymbolType[] symbols, int[] slotBonusIndexes, Vector2Int bounds) parsedSymbols = ParseSymbols(movingElement["symbols"]);
                slotBonusIndexes = parsedSymbols.slotBonusIndexes;
                symbols = parsedSymbols.symbols;
                bounds = parsedSymbols.bounds;
                ParseMovingElement(movingElement["entries"]);
            }
        }

        public void RemoveSymbols(SymbolType[] excludedSymbols)
        {
            // newSymbols is the same array as symbols, so replacements change the grid directly.
            SymbolType[] newSymbols = symbols;
            var nonWinningSymbols = GetNonAwardingSymbols(excludedSymbols);
            for (int i = 0; i < newSymbols.Length; i++)
            {
                if (excludedSymbols.Contains(newSymbols[i]))
                {
                    // Ordering by random keys shuffles the candidates. The first candidate of a
                    // different type with a count below 2 is taken and its count raised, so a type
                    // at 0 can absorb two replacements and a type at 1 only one.
                    var replacementData = nonWinningSymbols.OrderBy(r => UnityEngine.Random.Range(0f, 1f)).FirstOrDefault(r => r.type != newSymbols[i] && r.count < 2);
                    if (replacementData == null)
                    {
                        Debug.LogError("Ran out of replacements!");
                        // Breaking leaves any later excluded symbols unchanged, but winlines are
                        // still filtered below.
                        break;
                    }
                    newSymbols[i] = replacementData.type;
                    replacementData.count++;
                }
            }

            var newWinlines = new List<WinlineData>();
            if (winlinesData != null)
            {
                // Drops winlines whose symbol is excluded; i-- rechecks the element that shifted
                // into the removed slot. A null winlinesData yields an empty array.
                newWinlines = new List<WinlineData>(winlinesData);
                for (int i = 0; i < newWinlines.Count; i++)
                {
                    if (excludedSymbols.Contains(newWinlines[i].symbol))
                    {
                        newWinlines.RemoveAt(i);
                        i--;
                    }
                }
            }

            this.symbols = newSymbols;
            this.winlinesData = newWinlines.ToArray();

        }

        public void RemoveWildSymbols(SymbolType[] excludedSymbols)
        {
            // Also works in place, and the winlines array is kept as it is.
            SymbolType[] newSymbols = symbols;
            var newWinlines = winlinesData;

            var theRealExcludedSymbols = new List<SymbolType>(excludedSymbols);
            theRealExcludedSymbols.Add(SymbolType.wild);

            // Wild is added to the ignore list so that the spare pool never offers wild.
            var nonWinningSymbols = GetNonAwardingSymbols(theRealExcludedSymbols.ToArray());

            var relatedWinlines = new List<WinlineData>();
            //find wild symbols
            for (int i = 0; i < newSymbols.Length; i++)
            {
                if (newSymbols[i] == SymbolType.wild)
                {
                    relatedWinlines.Clear();
                    //SET WINLINES RELATED
                    for (int j = 0; j < newWinlines.Length; j++)
                    {
                        // Requires winlinesData to be non-null whenever a wild is present.
                        // Collects the winlines that include this cell.
                        if (newWinlines[j].slotIndexes.Contains(i))
                        {
                            relatedWinlines.Add(newWinlines[j]);
                        }
                    }

                    if (relatedWinlines.Count > 0)
                    {
                        if (relatedWinlines.Count > 1) Debug.LogError($"Attempting to remove wild symbol necessary for {relatedWinlines.Count} winlines!");
                        // A wild inside a winline becomes that line's symbol, taken from the first
                        // line when several share the cell.
                        newSymbols[i] = relatedWinlines[0].symbol;
                        continue;
                    }
                    else
                    {
                        // Spare types are taken from the front in enum order, and a type is
                        // filtered out once its count reaches 3. For example, a type at count 2
                        // takes one wild and then drops out.
                        if (nonWinningSymbols.Length > 0)
                        {
                            //No related winline, replace with a spare symbol
                            newSymbols[i] = nonWinningSymbols[0].type;
                            nonWinningSymbols[0].count++;
                            nonWinningSymbols = nonWinningSymbols.Where(r => r.count < 3).ToArray();
                            continue;
                        }
                        else
                        {
                            Debug.LogError("No replacements available for wild replacement!");
                            continue;
                        }
                    }

                }
            }

            this.winlinesData = newWinlines;
            this.symbols = newSymbols;
        }

        /// <summary>
        /// If the list holds expectationMin entries or fewer, it appends bounds.x - 1, the last
        /// column of row 0. Otherwise it keeps the first expectationMin entries in columns 0 to 3
        /// and adds the index with the highest column.
        /// </summary>
        protected void ManageExpectationForColumns135(List<int> indexes, int expectationMin)
        {
            if (indexes.Count <= expectationMin)
            {
                indexes.Add(this.bounds.x - 1);
                return;
            }

            int maxX = -1;
            int lastIndex = -1;
            for (int i = 0; i < indexes.Count; i++)
            {
                var index = indexes[i];
                var column = index % this.bounds.x;

                // For example, with bounds.x 5, expectationMin 2 and indexes [0,6,12,4], the
                // columns are 0,1,2,4 and the result is [0,6,4]. With [3,1,2] the result is
                // [3,1,3].
                if (i < expectationMin && column <= 3)
                {
                    expectationAuxiliarList.Add(index);
                }

                // Strict comparison, so among indexes with equal columns the first one wins.
                if (column > maxX)
                {
                    lastIndex = index;
                    maxX = column;
                }
            }

            indexes.Clear();
            indexes.AddRange(expectationAuxiliarList);
            indexes.Add(lastIndex);
            // Cleared after copying so that the shared buffer starts empty on the next call.
            expectationAuxiliarList.Clear();
        }
    }
}
