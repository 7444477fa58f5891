/*
 * Parses one game play's JSON into grid state: the visible symbols and values, any server-side
 * symbol substitution, collectables, bonus and instant-win data, winlines, and free-play rounds
 * with their linked prizes. SetPlayValues is the entry point. It reads the optional "gameplay"
 * block first, because a substitution event there can supply the grid and skip the default symbol
 * parse. It then parses instant wins, the bonus, prizes and, last, free-play features. The
 * bonusIndex set during that pass decides which linked-prize data the free-play parsers keep.
 * Scatter expectations are found column by column and cut to three slot indexes per symbol.
 */
using System.Collections.Generic;
using System.Linq;
using com.telbeno.common.log;
using com.telbeno.utils;
using core.models;
using UnityEngine;
using Debug = UnityEngine.Debug;
using SlotsGame.SharedResources;

namespace Games.WFD2._Scripts
{
    /// <summary>
    /// Grid data that adds this game's rules to the shared parser: scatter expectations,
    /// substitution and collectable handling, and two free-play models. WFDfreeplaysData is filled
    /// from play features, and freeplaysData is filled by ParseFreeplaysValues.
    /// </summary>
    public class WFD_GridData : AbstractGridData
    {
        private readonly Vector2Int freeplaysGridBounds = new Vector2Int(5, 9);
        private static readonly ILog log = LoggerFactory.getLogger(typeof(WFD_GridData));

        public WildFreeplaysData WFDfreeplaysData;
        /// <summary>
        /// Ticket model deserialized from the same JSON the constructor receives; only the
        /// constructor sets it.
        /// </summary>
        public SampleTicketModel currentTicket { get; private set; }

        /// <summary>
        /// Stored by reference as passed in, so later changes to the caller's list show through;
        /// GetScatterExpectationsSymbols hands out copies instead.
        /// </summary>
        private readonly List<SymbolType> expectationSymbols;

        public SymbolType bonusType;
        
        public WFD_GridData(string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter, bool columnReveal, List<SymbolType> expectationSymbolsParam, List<SymbolType> removedSymbolsForScatterExpectations = null, PaytableValues paytableValues = null)
        {
            // Assigned before ConfigGridData runs, so GetScatterExpectationsSymbols already has
            // the list if base configuration asks for it.
            expectationSymbols = expectationSymbolsParam;
            ConfigGridData(json, revealDirection, includeTopSymbols, useScatter, columnReveal, expectationSymbolsParam, removedSymbolsForScatterExpectations, paytableValues);

            currentTicket = PulltabsUtility.Deserialize<SampleTicketModel>(json, true);
        }

        protected override List<SymbolType> GetScatterExpectationsSymbols()
        {
            // Returns a fresh copy, so GetScatterExpectations_Vertical can remove symbols from it
            // without shrinking expectationSymbols for later calls.
            return new List<SymbolType>(expectationSymbols);
        }

        /// <summary>
        /// Left empty so the virtual call in GetScatterExpectations_Vertical leaves the index list
        /// whole. CreateScatterExpectationData calls the base version explicitly after it has saved
        /// the untrimmed indexes.
        /// </summary>
        protected override void ManageExpectationIndexes(ref List<int> indexes, int expectationMin, SymbolType expectationSymbol)
        {
        }

        /// <summary>
        /// Builds one expectation per listed symbol that appears at least three times, scanning
        /// columns left to right and rows within each column, so indexes are collected in column
        /// order.
        /// </summary>
        protected override ExpectationData[] GetScatterExpectations_Vertical(List<SymbolType> removedSymbols)
        {
            List<ExpectationData> expectationOutput = new List<ExpectationData>();

            List<SymbolType> expectationsSymbols = GetScatterExpectationsSymbols();
            if (removedSymbols != null)
            {
                for (int j = 0; j < removedSymbols.Count; j++)
                {
                    // List.Remove drops only the first match, so a symbol listed twice in
                    // expectationSymbols needs to be removed twice.
                    expectationsSymbols.Remove(removedSymbols[j]);
                }
            }

            int expectationMin = 3;
            for (int iS = 0; iS < expectationsSymbols.Count; iS++)
            {
                int expectationCount = 0;
                List<int> indexes = new List<int>();
                for (int x = 0; x < bounds.x; x++)
                {
                    // The last column is scanned only if the earlier columns already hold three
                    // matches. Example: with 5 columns and two matches in columns 0–3, the loop
                    // stops at x = 4 and the symbol yields nothing, even if column 4 holds a
                    // third.
                    if (x + 1 == bounds.x && expectationCount < expectationMin)
                    {
                        break;
                    }

                    for (int y = 0; y < bounds.y; y++)
                    {
                        int i = GetIndex(new Vector2Int(x, y));
                        if (symbols[i] == expectationsSymbols[iS])
                        {
                            indexes.Add(i);
                            expectationCount++;                                    
                        }
                    }
                }

                // At exactly three matches the expectation is created but marked not valid; four
                // or more make it valid. For example, 3 gives valid = false and 5 gives valid =
                // true.
                if (expectationCount >= expectationMin)
                {
                    ManageExpectationIndexes(ref indexes, expectationMin, expectationsSymbols[iS]);
                    ExpectationData expectationData = CreateScatterExpectationData(indexes, expectationsSymbols[iS], (expectationCount > expectationMin));

                    expectationOutput.Add(expectationData);
                }
            }
            
            FilterExpectationOutput(expectationOutput);
            return expectationOutput.ToArray();
        }
        
        /// <summary>
        /// rawSlotIndexes keeps every matching index, while slotIndexes holds at most three after
        /// base processing.
        /// </summary>
        protected override ExpectationData CreateScatterExpectationData(List<int> indexes, SymbolType expectationSymbol, bool isValid)
        {
            ExpectationData expectationData = new ExpectationData
            {
                rawSlotIndexes = indexes.ToArray()
            };
            int expectationMin = 3;
            // Calls the base version directly, because this class overrides
            // ManageExpectationIndexes with an empty body.
            base.ManageExpectationIndexes(ref indexes, expectationMin, expectationSymbol);
            expectationData.slotIndexes = indexes
                .Take(3)
                .ToArray();
            expectationData.symbol = expectationSymbol;
            expectationData.valid = isValid;
            expectationData.scatterExpectation = true;
            return expectationData;
        }

        /// <summary>
        /// Fills the grid from one play. Substitution, collectable and pick data come from
        /// "gameplay" first; the symbols then fall back to the play's own list. Instant wins can
        /// end parsing early. Otherwise the bonus, prizes and extra play features follow, in that
        /// order.
        /// </summary>
        public override void SetPlayValues(Dictionary<string, object> play, bool forceInternalSymbolParse = false, bool bypassDefaultInstantWinParsing = false)
        {
            bool customSymbolOrder = false;

            // Gamplay features and custom symbol order will be parsed from within the gameplay feature instead
            if (play.ContainsKey("gameplay"))
            {
                Dictionary<string, object> gamePlay = play["gameplay"] as Dictionary<string, object>;
                gameplayRawData = new Dictionary<string, object>(gamePlay);

                // Whatever the caller passed is replaced here: when "gameplay" exists, only its
                // "bonus" key decides whether default instant-win and prize parsing are skipped.
                bypassDefaultInstantWinParsing = gamePlay.ContainsKey("bonus");

                if (gamePlay.ContainsKey("substitution_event"))
                {
                    string gameplayFeature = string.Empty;
                    if (gamePlay.ContainsKey("bonus"))
                    {
                        gameplayFeature = gamePlay["bonus"] as string;
                    }

                    Dictionary<string, object> substitutionEvent = gamePlay["substitution_event"] as Dictionary<string, object>;

                    SymbolType[] serverSymbols = null;
                    int[] serverSymbolValues = null;
                    int[] substituteSymbolValues = null;

                    // When the event carries its own symbols, those become the live grid and the
                    // internal symbol parse below is skipped.
                    customSymbolOrder = substitutionEvent.ContainsKey("symbols");
                    if (substitutionEvent.ContainsKey("symbols"))
                    {
                        (SymbolType[], int[], Vector2Int) symbolsData = ParseSymbols(substitutionEvent["symbols"]);
                        slotBonusIndexes = symbolsData.Item2;
                        symbols = symbolsData.Item1;

                        // Do not mix this up with substitution symbols
                        serverSymbols = new SymbolType[symbolsData.Item1.Length];
                        // Copied so serverSymbols does not share the array now held in symbols.
                        System.Array.Copy(symbolsData.Item1, serverSymbols, symbolsData.Item1.Length);

                        if (substitutionEvent.ContainsKey("values"))
                        {
                            // With event values, the live values come from the event and the
                            // play's top-level "values" are kept as the substitute set, so both
                            // keys are read here.
                            substituteSymbolValues = ParseSymbolValues(play["values"]);
                            serverSymbolValues = ParseSymbolValues(substitutionEvent["values"]);
                            symbolValues = serverSymbolValues;
                        }
                        else if (play.ContainsKey("values"))
                        {
                            substituteSymbolValues = ParseSymbolValues(play["values"]);
                            symbolValues = substituteSymbolValues;
                        }
                    }

                    List<(int, int)> substituteCoordinates = null;
                    if (substitutionEvent.ContainsKey("substitution_coordinates"))
                    {
                        List<object> coordinateList = substitutionEvent["substitution_coordinates"] as List<object>;
                        substituteCoordinates = ParseSubstituteCoordinates(coordinateList);
                    }

                    (SymbolType[], int[], Vector2Int) substituteSymbols = ParseSymbols(play["symbols"]);
                    // Bounds come from the play's top-level symbols, not from the event's grid.
                    bounds = substituteSymbols.Item3;

                    substitutionData = new SubstitutionData(gameplayFeature, substituteSymbols.Item1, serverSymbols, substituteCoordinates, substituteSymbolValues, serverSymbolValues);
                }

                if (gamePlay.ContainsKey("collectable_event"))
                {
                    Dictionary<string, object> collectableEvent = gamePlay["collectable_event"] as Dictionary<string, object>;
                    ParseCollectables(collectableEvent["collectable_coordinates"]);

                    if (gamePlay.ContainsKey("bonus"))
                    {

                        // Set proper symbol type in collectables
                        ((WFD_CollectablesData)collectablesData).CollectableType = (SymbolType)System.Enum.Parse(typeof(SymbolType), gamePlay["bonus"].ToString());
                    }
                }
                ParsePickEvent(gamePlay);

                // Parse game specific features
                ParseAdditionalGameplayFeatures(gamePlay, ref customSymbolOrder);
            }
            else
            {
                gameplayRawData = null;
            }

            // Runs when no substitution event supplied symbols, or when the caller forces it.
            if (!customSymbolOrder | forceInternalSymbolParse)
            {
                ParseSymbolsInternal(play["symbols"]);
                if (play.ContainsKey("values"))
                {
                    ParseSymbolValuesInternal(play["values"]);
                }
            }

            ParseInstantWin(play);
            // An instant win, unless bypassed, leaves no winlines and returns before the bonus,
            // prizes and free-play features are parsed.
            if (!bypassDefaultInstantWinParsing && hasInstantWin)
            {
                winlinesData = new WinlineData[0];
                return;
            }

            // bonusIndex must be set before ParseAdditionalPlayFeatures below, which keeps linked
            // prizes only when it equals 3.
            if (play.ContainsKey("bonus"))
            {
                bonusIndex = ParseBonus(play["bonus"]);
                bonusName = play["bonus"].ToString();
            }
            
            // With a gameplay bonus, bypass is true, so prizes are not parsed here and
            // winlinesData keeps its earlier value.
            if (play.ContainsKey("prizes") && !bypassDefaultInstantWinParsing)
            {
                // Here we force WinlineData to use original symbol positions if substitution event is active
                winlinesData = ParsePrizes(play["prizes"], substitutionData != null ? substitutionData.prizeSymbols : symbols);
            }

            // Parse game specific features
            ParseAdditionalPlayFeatures(play);
        }

        /// <summary>
        /// Expects a list of [x, y] pairs. Each element is read through ToString and int.Parse, so
        /// numbers and numeric strings both parse. CollectableType is set afterwards by
        /// SetPlayValues.
        /// </summary>
        protected override void ParseCollectables(object serialized)
        {
            List<object> coords = (List<object>)serialized;
            collectablesData = new WFD_CollectablesData
            {
                coordsList = new List<Vector2Int>()
            };

            foreach (List<object> c in coords)
            {
                Vector2Int coord = new Vector2Int(int.Parse(c[0].ToString()), int.Parse(c[1].ToString()));
                collectablesData.coordsList.Add(coord);
            }
        }

        protected override void ParseAdditionalGameplayFeatures(Dictionary<string, object> gamePlay, ref bool customSymbolOrder)
        {
            
            base.ParseAdditionalGameplayFeatures(gamePlay, ref customSymbolOrder);
            
            if (gamePlay.ContainsKey("freeplays_initial_count"))
            {
                // Parsed as float and truncated, so a value serialized as "10.0" becomes 10 and
                // "2.9" becomes 2.
                WFDfreeplaysData.initialPlaysCount = (int)float.Parse(gamePlay["freeplays_initial_count"].ToString());
            }
        }

        protected override void ParseAdditionalPlayFeatures(Dictionary<string, object> play)
        {
            
            base.ParseAdditionalPlayFeatures(play);
            
            if (play.ContainsKey("freeplays"))
            {
                List<object> freeplays = play["freeplays"] as List<object>;
                // Replaces any earlier plays array with one slot per free play, in server order.
                WFDfreeplaysData.plays = new WildFreeplaysData.Play[freeplays.Count];

                for (int i = 0; i < freeplays.Count; i++)
                {
                    WildFreeplaysData.Play parsedPlay = new WildFreeplaysData.Play();
                    Dictionary<string, object> item = freeplays[i] as Dictionary<string, object>;

                    // Each free-play entry wraps its data in a "play" object; only that inner
                    // object is read.
                    item = item["play"] as Dictionary<string, object>;

                    if (item.ContainsKey("symbols"))
                    {
                        (SymbolType[] symbols, int[] _, Vector2Int _) = ParseSymbols(item["symbols"]);
                        parsedPlay.symbols = symbols;
                        // True only when the free play's grid has two or more wild symbols; one
                        // wild gives false.
                        parsedPlay.expandedWild = symbols.Count(symb => symb == SymbolType.wild) > 1;
                    }

                    if (item.ContainsKey("gameplay"))
                    {
                        Dictionary<string, object> gamePlay = item["gameplay"] as Dictionary<string, object>;
                        if (gamePlay.ContainsKey("freeplays_award"))
                        {
                            parsedPlay.playsAward = (int)float.Parse(gamePlay["freeplays_award"].ToString());
                        }
                        
                        // The instant-win name comes from the outer play's "bonus", not from the
                        // free play.
                        string instantWinName = play.ContainsKey("bonus") ? play["bonus"].ToString() : string.Empty;
                        if (gamePlay.ContainsKey("substitution_event"))
                        {
                            Dictionary<string, object> substitutionEvent = gamePlay["substitution_event"] as Dictionary<string, object>;

                            List<(int, int)> coords = null;
                            if (substitutionEvent.ContainsKey("substitution_coordinates"))
                            {
                                coords = ParseSubstituteCoordinates(substitutionEvent["substitution_coordinates"]);
                            }
                            
                            SymbolType[] symbolsFinal = null;
                            if (substitutionEvent.ContainsKey("symbols"))
                            {
                                (SymbolType[] finalSymbols, int[] _, Vector2Int _) = ParseSymbols(substitutionEvent["symbols"]);
                                symbolsFinal = finalSymbols;
                            }

                            // parsedPlay.symbols stays null here when the free play had no symbols.
                            parsedPlay.SubstitutionData = new SubstitutionData(instantWinName, parsedPlay.symbols, symbolsFinal, coords);
                        }
                    }
                    
                    // Linked prizes are read only for bonusIndex 3. parsedPlay.prize is their sum.
                    if (item.ContainsKey("linked_prizes") && bonusIndex == 3)
                    {
                        // Prizes are matched against this free play's own symbols. Example:
                        // winlines paying 5 and 10 add 15 to parsedPlay.prize.
                        parsedPlay.winlinesData = ParsePrizes(item["linked_prizes"], parsedPlay.symbols);
                        for (int w = 0; w < parsedPlay.winlinesData.Length; w++)
                        {
                            parsedPlay.prize += parsedPlay.winlinesData[w].prize;
                        }
                    }
                    
                    WFDfreeplaysData.plays[i] = parsedPlay;
                }
            }
        }

        /// <summary>
        /// Builds freeplaysData with parallel per-play arrays for grids, resets, bounds and
        /// multipliers, plus a prizes grid per play. Entries without a value keep the array default
        /// of 0.
        /// </summary>
        protected override void ParseFreeplaysValues(Dictionary<string, object> play)
        {
            if (!play.ContainsKey("freeplays"))
            {
                return;
            }

            List<object> freeplays = play["freeplays"] as List<object>;
            int i = 0;
            int length = freeplays.Count;

            freeplaysData = new WFD_FreeplaysData()
            {
                plays = CreateFreeplaysPlaysGridData(length),
                resetValues = new int[length],
                bounds =  new Vector2Int[length],
                multipliers = new int[length]
            };
            // -1 marks that the top-level gameplay gave no initial free-play count.
            freeplaysData.initialPlays = -1;
            if (play.ContainsKey("gameplay"))
            {
                Dictionary<string, object> gamePlay = play["gameplay"] as Dictionary<string, object>;
                if (gamePlay.ContainsKey("freeplays_initial_count"))
                {
                    freeplaysData.initialPlays = ParseToInt(gamePlay["freeplays_initial_count"]);
                }
            }
            ((WFD_FreeplaysData)freeplaysData).prizes = new List<List<List<int>>>();

            for (; i < length; i++)
            {
                Dictionary<string, object> item = (freeplays[i] as Dictionary<string, object>)["play"] as Dictionary<string, object>;
                AbstractGridData playGridData = freeplaysData.plays[i];

                SetFreePlaysValues(playGridData, item);
                // Free plays never carry expectations, and a missing winline list becomes empty so
                // the summing loop can run.
                playGridData.expectationsData = new ExpectationData[0];
                int freeplaysPrize = 0;

                if (playGridData.winlinesData == null)
                {
                    playGridData.winlinesData = new WinlineData[0];
                }

                for (int w = 0; w < playGridData.winlinesData.Length; w++)
                {
                    WinlineData winline = playGridData.winlinesData[w];
                    freeplaysPrize += winline.prize;
                }

                // totalPrize is the sum of this play's winline prizes; 0 when there are none.
                playGridData.totalPrize = freeplaysPrize;

                if (item.ContainsKey("gameplay"))
                {
                    Dictionary<string, object> gamePlay = item["gameplay"] as Dictionary<string, object>;
                    if (gamePlay.ContainsKey("freeplays_reset"))
                    {
                        freeplaysData.resetValues[i] = ParseToInt(gamePlay["freeplays_reset"]);
                    }

                    if (gamePlay.ContainsKey("columns") && gamePlay.ContainsKey("rows"))
                    {
                        // Set only when both columns and rows are present; otherwise this play's
                        // bounds stay (0, 0).
                        freeplaysData.bounds[i] = new Vector2Int(ParseToInt(gamePlay["columns"]), ParseToInt(gamePlay["rows"]));
                    }

                    if (gamePlay.ContainsKey("multiplier"))
                    {
                        freeplaysData.multipliers[i] = ParseToInt(gamePlay["multiplier"]);
                    }
                }
                
                // A fresh 5-by-3 zero grid for each play, so prize cells from one play never carry
                // into the next.
                List<List<int>> prizes = new List<List<int>>()
                {
                    new List<int>() { 0, 0, 0 },
                    new List<int>() { 0, 0, 0 },
                    new List<int>() { 0, 0, 0 },
                    new List<int>() { 0, 0, 0 },
                    new List<int>() { 0, 0, 0 },
                };
                if (item.ContainsKey("linked_prizes"))
                {
                    WFD_FreeplaysData wFD_FreeplaysData = (WFD_FreeplaysData)freeplaysData;
                    if (item.ContainsKey("freeplays_raw_play_prize"))
                    {
                        // rawPlayPrize is one field for the whole free-play set, so each play that
                        // has this key overwrites it and the last one wins. The value must be a
                        // boxed double for the cast to succeed.
                        wFD_FreeplaysData.rawPlayPrize = (int)(double)item["freeplays_raw_play_prize"];
                    }
                    List<object> linkedPrizes = item["linked_prizes"] as List<object>;
                    for (int w = 0; w < linkedPrizes.Count; w++)
                    {
                        int prize = 0;
                        Dictionary<string, object> linkedPrizeItem = linkedPrizes[w] as Dictionary<string, object>;
                        if (linkedPrizeItem.ContainsKey("prize"))
                        {
                            prize = (int)(double)linkedPrizeItem["prize"];
                        }
                        // Prize cells are marked only when bonusIndex is 1; otherwise the grid
                        // added below stays all zeros.
                        if (linkedPrizeItem.ContainsKey("symbols") && 1 == bonusIndex)
                        {
                            prizes = ParseBoolArray(linkedPrizeItem["symbols"], prizes, prize);
                        }
                    }
                }
                ((WFD_FreeplaysData)freeplaysData).prizes.Add(prizes);
            }
        }

        /// <summary>
        /// Writes prize into every cell of originalList whose flag in the serialized grid is true,
        /// changes the list in place and returns it. A later call overwrites earlier values: if 50
        /// and then 20 both mark [0][1], the cell ends at 20. The serialized grid must fit inside
        /// originalList's shape, which is 5 by 3 from ParseFreeplaysValues, or indexing throws.
        /// </summary>
        public List<List<int>> ParseBoolArray(object serialized, List<List<int>> originalList, int prize)
        {
            List<object> serializedList = (List<object>)serialized;
            for (int i = 0; i < serializedList.Count; i++)
            {
                List<object> infoList = (List<object>)serializedList[i];
                for (int j = 0; j < infoList.Count; j++)
                {
                    if (ParseToBool(infoList[j]))
                    {
                        originalList[i][j] = prize;
                    }
                }
            }
            return originalList;
        }


    }
}
