/*
 * Turns a JSON ticket result into a grid model: ticket IDs and total prize, a flat row-major array
 * of symbol types and values, win lines, bonus index, and substitution, collectable, pick-event,
 * instant-win and free-play data, plus expectation records that mark partly completed line
 * combinations and scatter sets. The constructor runs ConfigGridData, which deserializes the JSON,
 * passes the play object to SetPlayValues and ParseFreeplaysValues, builds expectations from the
 * active game's definitions, and finally hands the play object to the game controller.
 * SetPlayValues has to set symbols and bounds before prizes and expectations are read, because
 * GetCoords, GetIndex and the expectation search all index the flat symbols array through
 * bounds.x. Free plays are further instances of this class that, by default, are filled by
 * SetPlayValues alone and skip the constructor path. Most protected methods are virtual hooks that
 * subclasses override to parse extra features or change how parsing is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using com.telbeno.common.log;
using core.models;
using System.Text.Json.Nodes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SlotsGame.SharedResources;
using PassKit;

[Serializable]
public class AbstractGridData
{
    /// <summary>
    /// Shared by every instance; it records the raw JSON, expectation decisions and symbol names
    /// that could not be mapped.
    /// </summary>
    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(AbstractGridData));

    //Symbols data for the sub-combination
    public WinlineData[] winlinesData;
    public SubstitutionData substitutionData;
    public ExpectationData[] expectationsData;
    public CollectablesData collectablesData;
    public InstantWinData instantWinData;
    public TicketPickEventModel pickEventData;
    /// <summary>
    /// A new dictionary built from the play's gameplay entries, or null when the play has no
    /// gameplay key; it is rebuilt on every SetPlayValues call.
    /// </summary>
    public Dictionary<string, object> gameplayRawData;
    /// <summary>
    /// Set only when the play has a freeplays list; each entry of plays is its own grid parsed from
    /// that list.
    /// </summary>
    public FreeplaysData freeplaysData;

    //General
    public int totalPrize;
    /// <summary>
    /// The number after the 'bonus' prefix of play.bonus, or 1 when the value is exactly 'bonus';
    /// it stays 0 when the play has no bonus key, and IsBonus reads 0 as no bonus.
    /// </summary>
    public int bonusIndex;
    public string bonusName;

    /// <summary>
    /// Ticket IDs come from the nested ticket object, while prizeIndex comes from the top level of
    /// the JSON.
    /// </summary>
    [Header("IDs")] public int id;
    public int sampleId;
    public int prizeIndex;
    /// <summary>
    /// One entry per parsed cell, in the same row-major order as symbols: the digit that ends a
    /// symbol name containing 'bonus', otherwise 0.
    /// </summary>
    public int[] slotBonusIndexes;

    /// <summary>
    /// Flat row-major grid: cell (x, y) sits at x + y * bounds.x, with bounds.x columns and
    /// bounds.y rows.
    /// </summary>
    [Header("Play")] public SymbolType[] symbols;
    /// <summary>
    /// Same cell order as symbols; the values come either from play.values or from the substitution
    /// event's values.
    /// </summary>
    public int[] symbolValues;
    public Vector2Int bounds;

    /// <summary>
    /// Only stored and forwarded to the ParseWinlineDataGroupType hook. Free-play grids built by
    /// the default factory never run ConfigGridData, so for them it stays null.
    /// </summary>
    protected PaytableValues paytableValues;

    public bool hasFreeplays => freeplaysData != null && freeplaysData.plays != null && freeplaysData.plays.Length != 0;

    public bool hasExpectation => expectationsData != null && expectationsData.Length > 0;

    /// <summary>
    /// Looks only at collectablesData, which SetPlayValues fills through the coordinate-list
    /// overload of ParseCollectables.
    /// </summary>
    public bool hasCollectable => collectablesData != null && collectablesData.coordsList.Count > 0;

    /// <summary>
    /// True only when a substitution event produced data whose bonusName is not null.
    /// </summary>
    public bool hasSubstitution => substitutionData != null && substitutionData.bonusName != null;

    public bool hasPrizeOptions => pickEventData != null && pickEventData.prize_options != null
                                                         && pickEventData.prize_options.Length != 0;

    /// <summary>
    /// Becomes true once ParseInstantWin finds an instant-win prize. SetPlayValues reads this to
    /// decide whether win lines and the bonus are parsed, and subclasses can redefine the test.
    /// </summary>
    public virtual bool hasInstantWin => instantWinData != null;
    /// <summary>
    /// ParseBonus returns 1 for a bare 'bonus' value, so any bonus key with a parsable suffix
    /// counts as a bonus.
    /// </summary>
    public bool IsBonus => bonusIndex > 0;

    public bool hasSymbolValues => symbolValues != null && symbolValues.Length > 0;

    /// <summary>
    /// All parsing goes through the virtual ConfigGridData. A subclass override therefore runs
    /// before the subclass's own constructor body does.
    /// </summary>
    public AbstractGridData(string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter, bool columnReveal,
        List<SymbolType> expectationSymbols, List<SymbolType> removedSymbolsForScatterExpectations = null, PaytableValues paytableValues = null)
    {
        ConfigGridData(json, revealDirection, includeTopSymbols, useScatter, columnReveal, expectationSymbols, removedSymbolsForScatterExpectations, paytableValues);
    }

    protected virtual void ConfigGridData(string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter, bool columnReveal,
        List<SymbolType> expectationSymbols, List<SymbolType> removedSymbolsForScatterExpectations, PaytableValues paytableValues)
    {
        logger.PLAYER_DEBUG(GameLogCategory.GRID, "Creating new GridData with JSON: " + json);

        this.paytableValues = paytableValues;

        // The code below casts nested objects to Dictionary<string, object> and arrays to
        // List<object>, so the deserializer must produce those types. A missing required key such
        // as prize_index, ticket or play throws KeyNotFoundException.
        Dictionary<string, object> deserialized = PulltabsUtility.Deserialize<Dictionary<string, object>>(json, true);

        //Get IDs
        prizeIndex = ParseToInt(deserialized["prize_index"]);
        Dictionary<string, object> ticket = (Dictionary<string, object>)deserialized["ticket"];
        id = ParseToInt(ticket["id"]);
        sampleId = ParseToInt(ticket["sample_id"]);
        totalPrize = ParseToInt(ticket["total_prize"]);

        Dictionary<string, object> play = (Dictionary<string, object>)deserialized["play"];
        // Must run before the expectation search below, which reads the symbols and bounds that
        // this call sets.
        SetPlayValues(play);
        ParseFreeplaysValues(play);

        //Get expectations
        ExpectationDefinition[] symbolDefinitions = PulltabsPlayer.Instance.ActiveGameData.ExpectationDefinitions;
        List<ExpectationData> expectationDataList = new List<ExpectationData>(GetExpectations(symbolDefinitions, revealDirection, columnReveal, includeTopSymbols, useScatter, expectationSymbols));
        if (useScatter)
            expectationDataList.AddRange(columnReveal ? GetScatterExpectations_Vertical(removedSymbolsForScatterExpectations) : GetScatterExpectations_Horizontal(revealDirection, removedSymbolsForScatterExpectations));
        expectationsData = expectationDataList.ToArray();

        // Called only after every parsing step has returned, so a parse exception means the
        // controller is never notified of this play.
        AbstractGameController.Instance.OnTicketPlayProcess(play);
    }

    public virtual void SetPlayValues(Dictionary<string, object> play, bool forceInternalSymbolParse = false,
        bool bypassDefaultInstantWinParsing = false)
    {
        // Set to true when a substitution event supplies its own symbols, and a subclass hook may
        // also set it. While it is true, the plain parse of play.symbols further down is skipped
        // unless forceInternalSymbolParse is passed.
        bool customSymbolOrder = false;


        if (play.ContainsKey("gameplay"))
        {
            Dictionary<string, object> gamePlay = play["gameplay"] as Dictionary<string, object>;

            // A shallow copy: the keys are new, but the nested values are the same objects as in
            // the play.
            gameplayRawData = new Dictionary<string, object>(gamePlay) ;
            //Get coordinates for substitutions
            if (gamePlay.ContainsKey("substitution_event"))
            {
                // Stays empty when gameplay has no bonus key; a bonus value that is not a string
                // turns into null through the as cast.
                string bonus = string.Empty;
                if (gamePlay.ContainsKey("bonus"))
                {
                    bonus = gamePlay["bonus"] as string;
                }

                Dictionary<string, object> substitution =
                    gamePlay["substitution_event"] as Dictionary<string, object>;
                SymbolType[] previousSymbols = null;
                int[] substitutionValues = null;
                int[] previousValues = null;

                customSymbolOrder = substitution.ContainsKey("symbols");
                if (substitution.ContainsKey("symbols"))
                {
                    var parsedSymbols = ParseSymbols(substitution["symbols"]);
                    slotBonusIndexes = parsedSymbols.slotBonusIndexes;
                    symbols = parsedSymbols.symbols;
                    // A separate copy of the substitution symbols, so writes into the array held
                    // by the symbols field don't reach the substitution data.
                    previousSymbols = new SymbolType[parsedSymbols.symbols.Length];
                    Array.Copy(parsedSymbols.symbols, previousSymbols, parsedSymbols.symbols.Length);

                    if (substitution.ContainsKey("values"))
                    {
                        // play.values is read here without a key check, so a substitution event
                        // that carries values needs the play to carry values too.
                        previousValues = ParseSymbolValues(play["values"]);
                        substitutionValues = ParseSymbolValues(substitution["values"]);
                        symbolValues = substitutionValues;
                    }
                    else if (play.ContainsKey("values"))
                    {
                        previousValues = ParseSymbolValues(play["values"]);
                        symbolValues = previousValues;
                    }
                }

                // Stays null when the event has no substitution_coordinates.
                List<(int, int)> subCoords = null;
                if (substitution.ContainsKey("substitution_coordinates"))
                {
                    List<object> serializedCoordinates =
                        substitution["substitution_coordinates"] as List<object>;
                    subCoords = ParseSubstituteCoordinates(serializedCoordinates);
                }

                (SymbolType[] symbols, int[] slotBonusIndexes, Vector2Int bounds) mappedPreSubSymbolIndicies =
                    ParseSymbols(play["symbols"]);
                // Bounds come from the pre-substitution grid in play.symbols. When
                // customSymbolOrder stays true and the internal parse is skipped, this is the only
                // place bounds get set.
                bounds = mappedPreSubSymbolIndicies.bounds;
                // Receives the pre-substitution symbols from play.symbols, the copied substitution
                // symbols, the 0-based coordinates and both value arrays, any of which may be
                // null.
                substitutionData = new SubstitutionData(bonus, mappedPreSubSymbolIndicies.symbols,
                    previousSymbols,
                    subCoords, previousValues, substitutionValues);
            }

            if (gamePlay.ContainsKey("collectable_event"))
            {
                Dictionary<string, object> collectableEvent =
                    gamePlay["collectable_event"] as Dictionary<string, object>;
                // Replaces collectablesData with 0-based coordinates; the event must contain
                // collectable_coordinates.
                ParseCollectables(collectableEvent["collectable_coordinates"]);
            }

            // Pick events and the subclass hook run after substitution and collectables but before
            // the internal symbol parse, so the hook can still change customSymbolOrder through
            // its ref argument.
            ParsePickEvent(gamePlay);
            ParseAdditionalGameplayFeatures(gamePlay, ref customSymbolOrder);
        }
        else
        {
            gameplayRawData = null;
        }

        // With no substitution symbols this is the normal path: play.symbols sets symbols,
        // slotBonusIndexes and bounds, and play.values, if present, sets symbolValues.
        if (!customSymbolOrder || forceInternalSymbolParse)
        {
            ParseSymbolsInternal(play["symbols"]);

            if (play.ContainsKey("values"))
            {
                ParseSymbolValuesInternal(play["values"]);
            }
        }

        //Parse optional Instant-Win data
        ParseInstantWin(play);

        // An instant win suppresses line parsing: winlinesData becomes empty, and bonusIndex,
        // bonusName and ParseAdditionalPlayFeatures are skipped unless
        // bypassDefaultInstantWinParsing is true.
        if (!bypassDefaultInstantWinParsing && hasInstantWin)
        {
            winlinesData = new WinlineData[0];
        }
        else
        {
            //Get bonus index
            if (play.ContainsKey("bonus"))
            {
                bonusIndex = ParseBonus(play["bonus"]);
                // Keeps the raw text, for example 'bonus2', next to the parsed index 2.
                bonusName = play["bonus"].ToString();
            }

            //Get paylines
            if (play.ContainsKey("prizes"))
            {
                // Win-line cells are resolved against the substitution's prizeSymbols when a
                // substitution event exists, and otherwise against the grid that was just parsed.
                winlinesData = ParsePrizes(play["prizes"],
                    (substitutionData != null) ? substitutionData.prizeSymbols : symbols);
            }

            ParseAdditionalPlayFeatures(play);
        }
    }

    /// <summary>
    /// Empty hook for subclass-specific gameplay keys; setting customSymbolOrder to true here skips
    /// the plain symbol parse.
    /// </summary>
    protected virtual void ParseAdditionalGameplayFeatures(Dictionary<string, object> gamePlay, ref bool customSymbolOrder)
    {
    }

    /// <summary>
    /// Runs only on the path where win lines are parsed, so it is not reached for an instant win
    /// unless the bypass flag is set.
    /// </summary>
    protected virtual void ParseAdditionalPlayFeatures(Dictionary<string, object> play)
    {
    }

    /// <summary>
    /// Rebuilds expectationsData with the same steps ConfigGridData uses, for example after reveal
    /// settings change; the array is replaced, not appended to.
    /// </summary>
    public virtual void SetExpectations(Vector2Int revealDirection, bool includeTopSymbols, bool useScatter,
        bool columnReveal,
        List<SymbolType> expectationSymbols, List<SymbolType> removedSymbolsForScatterExpectations = null)
    {
        List<ExpectationData> expectationDataList = new List<ExpectationData>();
        ExpectationDefinition[] symbolDefinitions = PulltabsPlayer.Instance.ActiveGameData.ExpectationDefinitions;
        expectationDataList.AddRange(GetExpectations(symbolDefinitions, revealDirection, columnReveal, includeTopSymbols,
            useScatter,
            expectationSymbols));
        if (useScatter)
            expectationDataList.AddRange(columnReveal
                ? GetScatterExpectations_Vertical(removedSymbolsForScatterExpectations)
                : GetScatterExpectations_Horizontal(revealDirection, removedSymbolsForScatterExpectations));

        expectationsData = expectationDataList.ToArray();
    }

    protected virtual void ParseFreeplaysValues(Dictionary<string, object> play)
    {
        // Without a freeplays list, freeplaysData keeps whatever value it already had.
        if (!play.ContainsKey("freeplays")) return;

        List<object> serializedPlays = play["freeplays"] as List<object>;
        // Every per-play array has this length, so entry i of resetValues, bounds and multipliers
        // belongs to plays[i]. Each entry stays 0 or a zero vector when its key is absent.
        int serializedPlaysLen = serializedPlays.Count;
        freeplaysData = new FreeplaysData();
        freeplaysData.plays = CreateFreeplaysPlaysGridData(serializedPlaysLen);
        freeplaysData.resetValues = new int[serializedPlaysLen];
        freeplaysData.bounds = new Vector2Int[serializedPlaysLen];
        freeplaysData.multipliers = new int[serializedPlaysLen];
        // -1 marks that the gameplay gave no freeplays_initial_count.
        freeplaysData.initialPlays = -1;

        if (play.ContainsKey("gameplay"))
        {
            Dictionary<string, object> gamePlay = (play["gameplay"] as Dictionary<string, object>);
            if (gamePlay.ContainsKey("freeplays_initial_count"))
            {
                freeplaysData.initialPlays = ParseToInt((gamePlay["freeplays_initial_count"]));
            }
        }

        for (int i = 0; i < serializedPlaysLen; i++)
        {
            // Each list entry is an object whose 'play' member has the same shape as the main
            // play.
            Dictionary<string, object> serializedGridData =
                ((serializedPlays[i] as Dictionary<string, object>)["play"] as Dictionary<string, object>);

            var localFreePlay = freeplaysData.plays[i];
            // Only SetPlayValues runs on a free play, so no expectations are computed for it; the
            // empty array keeps hasExpectation false.
            SetFreePlaysValues(localFreePlay, serializedGridData);
            localFreePlay.expectationsData = new ExpectationData[0];
            // The free play's prize is the sum of its win lines, so lines paying 5 and 20 give a
            // totalPrize of 25, and a play with no lines gives 0.
            int accPrize = 0;

            if (localFreePlay.winlinesData == null)
            {
                localFreePlay.winlinesData = new WinlineData[0];
            }

            for (int j = 0; j < localFreePlay.winlinesData.Length; j++)
            {
                WinlineData localPrizeData = localFreePlay.winlinesData[j];
                accPrize += localPrizeData.prize;
            }

            localFreePlay.totalPrize = accPrize;

            if (serializedGridData.ContainsKey("gameplay"))
            {
                Dictionary<string, object> localGamePlayData =
                    (serializedGridData["gameplay"] as Dictionary<string, object>);

                if (localGamePlayData.ContainsKey("freeplays_reset"))
                {
                    freeplaysData.resetValues[i] = ParseToInt(localGamePlayData["freeplays_reset"]);
                }

                if (localGamePlayData.ContainsKey("columns") && localGamePlayData.ContainsKey("rows"))
                {
                    // Both keys must be present: columns becomes x and rows becomes y, so columns
                    // 5 and rows 3 give (5, 3).
                    freeplaysData.bounds[i] = new Vector2Int(ParseToInt(localGamePlayData["columns"]),
                        ParseToInt(localGamePlayData["rows"]));
                }

                if (localGamePlayData.ContainsKey("multiplier"))
                {
                    freeplaysData.multipliers[i] = ParseToInt(localGamePlayData["multiplier"]);
                }
            }
        }
    }

    /// <summary>
    /// The target grid's own SetPlayValues runs, so any subclass overrides of that grid type apply
    /// to the free play.
    /// </summary>
    protected virtual void SetFreePlaysValues(AbstractGridData gridDataPlay,
        Dictionary<string, object> fpPlay)
    {
        gridDataPlay.SetPlayValues(fpPlay); 
    }

    /// <summary>
    /// Subclasses override this to create their own grid type for free plays; the default creates
    /// plain instances through the parameterless constructor.
    /// </summary>
    protected virtual AbstractGridData[] CreateFreeplaysPlaysGridData(int plays)
    {
        var freePlays = new AbstractGridData[plays];
        for (int i = 0; i < freePlays.Length; i++)
        {
            freePlays[i] = new AbstractGridData();
        }

        return freePlays;
    }

    /// <summary>
    /// Leaves every field at its default; free-play grids built this way are filled later by
    /// SetPlayValues.
    /// </summary>
    public AbstractGridData()
    {
    }

    /// <summary>
    /// Needs a List&lt;object&gt;; each element goes through ParseToInt, so ['3', 4] gives [3, 4].
    /// </summary>
    public int[] ParseIntArray(System.Object serialized)
    {
        var intsObj = (List<System.Object>)serialized;
        int[] ints = new int[intsObj.Count];

        for (int x = 0; x < intsObj.Count; x++)
        {
            ints[x] = ParseToInt(intsObj[x]);
        }

        return ints;
    }
    
    /// <summary>
    /// Each count is null when its key is missing, which keeps 'absent' apart from 0. Option arrays
    /// stay unset when missing, and without a pick_event key pickEventData is left as it was.
    /// </summary>
    protected void ParsePickEvent(Dictionary<string, object> gamePlay)
    {
        if (gamePlay.ContainsKey("pick_event"))
        {
            pickEventData = new TicketPickEventModel();
            Dictionary<string, object> localPickEvent = (gamePlay["pick_event"] as Dictionary<string, object>);
            pickEventData.init_picks = (!localPickEvent.ContainsKey("init_picks"))
                ? null
                : (int?)ParseToInt(localPickEvent["init_picks"]);
            pickEventData.end_picks = (!localPickEvent.ContainsKey("end_picks"))
                ? null
                : (int?)ParseToInt(localPickEvent["end_picks"]);
            pickEventData.init_slots = (!localPickEvent.ContainsKey("init_slots"))
                ? null
                : (int?)ParseToInt(localPickEvent["init_slots"]);
            pickEventData.end_slots = (!localPickEvent.ContainsKey("end_slots"))
                ? null
                : (int?)ParseToInt(localPickEvent["end_slots"]);

            if (localPickEvent.ContainsKey("prize_options"))
            {
                pickEventData.prize_options = ParseIntArray(localPickEvent["prize_options"]);
            }

            if (localPickEvent.ContainsKey("extra_pick_options"))
            {
                pickEventData.extra_pick_options = ParseIntArray(localPickEvent["extra_pick_options"]);
            }

            if (localPickEvent.ContainsKey("extra_slot_options"))
            {
                pickEventData.extra_slot_options = ParseIntArray(localPickEvent["extra_slot_options"]);
            }
        }
    }

    /// <summary>
    /// The input is a list of columns, each a list of cell names from top to bottom. It is
    /// flattened row by row, so with 3 columns the cell in column 2, row 1 lands at index 2 + 1 * 3
    /// = 5.
    /// </summary>
    public virtual (SymbolType[] symbols, int[] slotBonusIndexes, Vector2Int bounds) ParseSymbols(System.Object serialized)
    {
        var columnsObj = (List<System.Object>)serialized;
        List<System.Object>[] columns = new List<System.Object>[columnsObj.Count];

        for (int x = 0; x < columnsObj.Count; x++)
        {
            columns[x] = (List<System.Object>)columnsObj[x];
        }

        // The row count is taken from the first column, so every column is assumed to be the same
        // height.
        Vector2Int bounds = new Vector2Int(columns.Length, columns[0].Count);
        var symbols = new List<SymbolType>();
        var cols = columns.Length;
        var rows = columns.Length == 0 ? 0 : columns[0].Count;
        var slotBonusIndexes = new List<int>();
        for (int y = 0; y < rows; y++)
        {
            for (int x = 0; x < cols; x++)
            {
                int bonusIndex = 0;
                // Names are lower-cased before bonus detection and mapping, so 'Bonus3' and
                // 'bonus3' are treated the same.
                var processedSymbol = columns[x][y].ToString().ToLower();


                // Only the final character is parsed: 'bonus3' gives 3, while a bare 'bonus' ends
                // in 's', TryParse fails and the index becomes 0.
                if (processedSymbol.Contains("bonus"))
                {
                    var bonusNumber = processedSymbol.Last();
                    int.TryParse(bonusNumber.ToString(), out bonusIndex);
                }

                // Added for every cell, even when the symbol below fails to map.
                slotBonusIndexes.Add(bonusIndex);
                SymbolType mappedSymbol = SymbolType.p1;

                // p1 is only a placeholder; the value is used only when the mapper reports
                // success.
                if (SymbolParser(processedSymbol, ref mappedSymbol))
                {
                    symbols.Add(mappedSymbol);
                }
                else
                {
                    // An unmapped name is logged and left out of symbols, while slotBonusIndexes
                    // keeps an entry for that cell.
                    logger.ERROR(GameLogCategory.INFRA, "Impossible to map symbol type: ", processedSymbol);
                }
            }
        }

        return (symbols.ToArray(), slotBonusIndexes.ToArray(), bounds);
    }

    protected virtual bool SymbolParser(string serializedType, ref SymbolType mappedSymbol)
    {
        return SymbolTypeMapper.MapNameToType(serializedType, ref mappedSymbol);
    }

    /// <summary>
    /// For each row, the symbol in column 0 is tested against every definition shape placed at that
    /// row. The matched cells, in reveal order, become an expectation when there are enough of
    /// them, they are not already covered, and CheckForExpectation accepts them.
    /// </summary>
    protected virtual ExpectationData[] GetExpectations(ExpectationDefinition[] definitions, Vector2Int revealDirection,
        bool revealByColumn, bool includeTopSymbols, bool useScatter, List<SymbolType> expectationSymbols)
    {
        List<ExpectationData> output = new List<ExpectationData>();

        //Determine combinations
        for (int y = 0; y < bounds.y; y++)
        {
            // Only the first column of each row is a starting point; every cell in the combination
            // must match the symbol found there.
            Vector2Int coords = new Vector2Int(0, y); //Ignore x-axis
            int index = GetIndex(coords);

            for (int i = 0; i < definitions.Length; i++)
            {
                List<int> slotIndexes = new List<int>();

                Vector2Int[] definitionCoords = definitions[i].SymbolCoords;
                Vector2Int[] combination = new Vector2Int[definitionCoords.Length];
                for (int j = 0; j < definitionCoords.Length; j++)
                {
                    // Definition coordinates are relative offsets, so an offset of (2, 1) at row 3
                    // points to cell (2, 4).
                    combination[j] = coords + definitionCoords[j];
                }

                // Collects the combination cells holding the start symbol, in reveal order, and
                // stops at the first cell that does not match.
                GetMatchingIndexes(combination, symbols[index], revealDirection, revealByColumn, slotIndexes);
                // Matching cells are counted from the start of the reveal order; a single mismatch
                // ends the count.
                if (slotIndexes.Count >= definitions[i].ExpectationMin)
                {
                    // Skips matches already inside an earlier expectation from another row or
                    // definition before running the more expensive symbol checks.
                    if (output.FirstOrDefault(e => e.ContainsCoords(slotIndexes)) == null
                        && CheckForExpectation(slotIndexes, symbols, definitions[i], includeTopSymbols, useScatter, expectationSymbols))
                    {
                        // Three or more matches make a completed expectation. With exactly two,
                        // the last offset of the definition is appended as the cell still to be
                        // revealed, so the record is marked not valid.
                        bool valid = slotIndexes.Count > 2;
                        if (!valid) slotIndexes.Add(GetIndex(coords + definitionCoords.Last()));

                        logger.PLAYER_DEBUG(LogCategory.GAMEPLAY, "Adding expectation (", valid, ") for ", symbols[index]);
                        // slotIndexes keeps at most the first three cells, while rawSlotIndexes
                        // keeps every cell for the overlap cleanup below.
                        output.Add(new ExpectationData
                        {
                            valid = valid, slotIndexes = slotIndexes.Take(3).ToArray(),
                            rawSlotIndexes = slotIndexes.ToArray(), symbol = symbols[index]
                        });
                    }
                }
            }
        }

        //Cleanup double expectations
        for (int i = 0; i < output.Count; i++)
        {
            // Drops an expectation when another one's raw cells cover all of its raw cells. Of two
            // identical entries, the first is removed and the second survives, because once the
            // first is gone no twin remains to match it.
            if (output.FirstOrDefault(e =>
                {
                    if (e == output[i]) return false;
                    int[] contained = e.rawSlotIndexes.Where(index => output[i].rawSlotIndexes.Contains(index))
                        .ToArray();
                    return contained.Length >= output[i].rawSlotIndexes.Length;
                }) != null)
            {
                // Decrementing i makes the loop re-test the entry that shifts into the freed
                // position.
                output.RemoveAt(i--);
            }
        }

        return output.ToArray();
    }

    /// <summary>
    /// Uses the same column-list input and row-major flattening as ParseSymbols, so the values line
    /// up with symbols cell by cell.
    /// </summary>
    public virtual int[] ParseSymbolValues(System.Object serialized)
    {
        var columnsObj = (List<System.Object>)serialized;
        List<System.Object>[] columns = new List<System.Object>[columnsObj.Count];

        for (int x = 0; x < columnsObj.Count; x++)
        {
            columns[x] = (List<System.Object>)columnsObj[x];
        }

        var symbolValues = new List<int>();
        var cols = columns.Length;
        var rows = columns.Length == 0 ? 0 : columns[0].Count;
        for (int j = 0; j < rows; j++)
        {
            for (int i = 0; i < cols; i++)
            {
                // int.Parse throws FormatException on any non-integer cell.
                symbolValues.Add(int.Parse(columns[i][j].ToString()));
            }
        }


        return symbolValues.ToArray();
    }

    /// <summary>
    /// Each entry is a 1-based pair that becomes a 0-based tuple in the given order, so [3, 2]
    /// becomes (2, 1).
    /// </summary>
    protected virtual List<(int, int)> ParseSubstituteCoordinates(System.Object serialized)
    {
        var columnsObj = (List<System.Object>)serialized;
        var y = new List<(int, int)>();

        for (int i = 0; i < columnsObj.Count; i++)
        {
            var coordinatesObj = (List<object>)columnsObj[i];

            y.Add((ParseToInt(coordinatesObj[0]) - 1, ParseToInt(coordinatesObj[1]) - 1));
        }

        return y;
    }

    /// <summary>
    /// Replaces collectablesData, turning each 1-based [x, y] pair into a 0-based vector, so [1, 4]
    /// becomes (0, 3).
    /// </summary>
    protected virtual void ParseCollectables(System.Object serialized)
    {
        List<System.Object> columnsObj = (List<System.Object>)serialized;

        this.collectablesData = new CollectablesData() { coordsList = new List<Vector2Int>() };
        foreach (var subList in columnsObj)
        {
            Vector2Int coordinatesObj = new Vector2Int(
                int.Parse(((List<System.Object>)subList)[0].ToString()) - 1,
                int.Parse(((List<System.Object>)subList)[1].ToString()) - 1);
            this.collectablesData.coordsList.Add(coordinatesObj);
        }
    }

    /// <summary>
    /// Returns a new result and leaves collectablesData untouched. The play must have a gameplay
    /// key, and the result has an empty list when there is no collectable_event.
    /// </summary>
    protected virtual CollectablesData ParseCollectables(Dictionary<string, object> play)
    {
        Dictionary<string, object> play_gameplay = (play["gameplay"] as Dictionary<string, object>);
        CollectablesData parsedCollcatblesData = new CollectablesData() { coordsList = new List<Vector2Int>() };
        if (play_gameplay.ContainsKey("collectable_event"))
        {
            var collectableEvent = play_gameplay["collectable_event"] as Dictionary<string, object>;
            var coordinatesObj = collectableEvent["collectable_coordinates"] as List<object>;
            foreach (var subList in coordinatesObj)
            {
                Vector2Int coordinatesObjN = new Vector2Int(
                    int.Parse(((List<object>)subList)[0].ToString()) - 1,
                    int.Parse(((List<object>)subList)[1].ToString()) - 1);
                parsedCollcatblesData.coordsList.Add(coordinatesObjN);
            }
        }

        return parsedCollcatblesData;
    }

    /// <summary>
    /// Every instant-win prize creates a new record, so when there are several, the last one wins.
    /// Its prize stays 0 if the entry has no 'prize' key.
    /// </summary>
    protected virtual void ParseInstantWin(Dictionary<string, object> play)
    {
        if (play.ContainsKey("prizes"))
        {
            List<object> prizes = (List<object>)play["prizes"];
            for (int i = 0; i < prizes.Count; i++)
            {
                Dictionary<string, object> prize = (Dictionary<string, object>)prizes[i];
                // The kind must equal 'instant-win' exactly, including case.
                if (prize.ContainsKey("kind") && prize["kind"].ToString() == "instant-win")
                {
                    instantWinData = new InstantWinData();
                    if (prize.ContainsKey("prize"))
                    {
                        instantWinData.prize = int.Parse(prize["prize"].ToString());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each prize entry becomes a win line whose cells come from a boolean grid. Its symbol is the
    /// first non-wild symbol along the line, and its direction is the step from the first to the
    /// second cell. The lines are then sorted for display order.
    /// </summary>
    protected virtual WinlineData[] ParsePrizes(object serialized, SymbolType[] symbols)
    {
        List<object> prizes = (List<object>)serialized;

        List<WinlineData> winlinesDatas = new List<WinlineData>();

        for (int i = 0; i < prizes.Count; i++)
        {
            Dictionary<string, object> prize = (Dictionary<string, object>)prizes[i];

            // Null entries are logged and skipped rather than stopping the parse.
            if (prize == null)
            {
                Debug.LogError("Winline values null received!");
                continue;
            }

            WinlineData data = new WinlineData();
            if (prize.ContainsKey("paytable"))
            {
                data.paytable = ParseToInt(prize["paytable"]);
            }

            if (prize.ContainsKey("line"))
            {
                data.line = ParseToInt(prize["line"]);
            }

            if (prize.ContainsKey("prize"))
            {
                data.prize = ParseToInt(prize["prize"]);
            }

            if (prize.ContainsKey("symbols"))
            {
                data.slotIndexes = ParseSymbolIndexes(prize["symbols"]);
            }

            if (prize.ContainsKey("kind"))
            {
                data.kind = prize["kind"] as string;
            }
            else
            {
                data.kind = string.Empty;
            }

            // Only prizes with a 'symbols' grid are kept; the other entries are dropped from the
            // result.
            if (data.slotIndexes != null)
            {
                // Starts as wild, so a line made only of wilds stays wild. The first non-wild cell
                // fixes the symbol.
                data.symbol = SymbolType.wild;

                for (int j = 0; j < data.slotIndexes.Count; j++)
                {
                    SymbolType slotSymbol = symbols[data.slotIndexes[j]];

                    if (slotSymbol != SymbolType.wild)
                    {
                        if (data.symbol == SymbolType.wild)
                        {
                            data.symbol = symbols[data.slotIndexes[j]];
                        }
                        else if (slotSymbol != data.symbol)
                        {
                            // A second, different non-wild symbol means a mixed line. The subclass
                            // hook may then reclassify it, and the scan stops.
                            ParseWinlineDataGroupType(paytableValues, symbols, ref data);
                            break;
                        }
                    }
                }

                if (data.slotIndexes.Count > 1)
                {
                    // The y component is negated so that a step to a lower row (higher y index)
                    // gives a negative y. On a 3-wide grid, cells 0 and 4 are (0, 0) and (1, 1),
                    // giving direction (1, -1).
                    Vector2Int delta = GetCoords(data.slotIndexes[1]) - GetCoords(data.slotIndexes[0]);
                    delta.y *= -1;
                    data.direction = delta;
                }

                winlinesDatas.Add(data);
            }
        }

        // Sort groups: horizontal lines first, then vertical, then lines whose direction y is
        // negative, then all others, including single-cell lines with direction (0, 0). Within a
        // group, lines are ordered by the first cell's row and then its column.
        return winlinesDatas.OrderBy(w => w.direction.x != 0 && w.direction.y == 0 ? 0
                : w.direction.x == 0 && w.direction.y != 0 ? 1
                : w.direction.y < 0 ? 2 : 3)
            .ThenBy(w => GetCoords(w.slotIndexes[0]).y)
            .ThenBy(w => GetCoords(w.slotIndexes[0]).x).ToArray();
    }

    protected virtual int ParseBonus(System.Object serialized)
    {
        // Strips the first five characters, the length of 'bonus'. 'bonus4' gives 4, a bare
        // 'bonus' keeps the default 1, a non-numeric suffix makes TryParse write 0, and text
        // shorter than five characters makes Remove throw.
        string serializedType = serialized.ToString().Remove(0, "bonus".Length);
        int bonus = 1;
        if (serializedType.Length > 0)
        {
            int.TryParse(serializedType, out bonus);
        }

        return bonus;
    }

    /// <summary>
    /// Empty hook called by ParsePrizes for lines that mix different non-wild symbols; the win line
    /// is passed by ref so it can be changed.
    /// </summary>
    protected virtual void ParseWinlineDataGroupType(PaytableValues paytableValues, SymbolType[] symbols,
        ref WinlineData winlineData)
    {
    }
    
    /// <summary>
    /// Goes through the text form, so boxed numbers and numeric strings both work, while anything
    /// else throws FormatException.
    /// </summary>
    protected virtual int ParseToInt(System.Object serialized)
    {
        string serializedType = serialized.ToString();
        return int.Parse(serializedType);
    }

    protected virtual bool ParseToBool(System.Object serialized)
    {
        string serializedType = serialized.ToString();
        // Compares with bool.TrueString ('True'), which a boxed true produces; the lower-case
        // string 'true' gives false.
        return (serializedType == bool.TrueString);
    }

    /// <summary>
    /// Sets bounds together with symbols, which the index helpers and the expectation search depend
    /// on.
    /// </summary>
    protected virtual void ParseSymbolsInternal(System.Object serialized)
    {
        (SymbolType[] symbols, int[] slotBonusIndexes, Vector2Int bounds) parsedData = ParseSymbols(serialized);
        slotBonusIndexes = parsedData.slotBonusIndexes;
        symbols = parsedData.symbols;
        bounds = parsedData.bounds;
    }
    
    protected virtual void ParseSymbolValuesInternal(System.Object serialized)
    {
        symbolValues = ParseSymbolValues(serialized);
    }

    /// <summary>
    /// Reads a grid of booleans laid out as columns, like play.symbols, and returns the indexes of
    /// true cells in row-major order.
    /// </summary>
    protected virtual List<int> ParseSymbolIndexes(System.Object serialized)
    {
        var columnsObj = (List<System.Object>)serialized;
        List<object>[] columns = new List<System.Object>[columnsObj.Count];

        for (int x = 0; x < columnsObj.Count; x++)
        {
            columns[x] = (List<System.Object>)columnsObj[x];
        }

        List<int> slotIndexes = new List<int>();

        int rows = (columns.Length > 0) ? columns[0].Count : 0;
        for (int col = 0; col < rows; col++)
        {
            for (int row = 0; row < columns.Length; row++)
            {
                if (ParseToBool(columns[row][col]))
                {
                    // The index is column + row * columnCount: with 5 columns, a true cell in
                    // column 2, row 1 gives 7, the same numbering ParseSymbols uses.
                    slotIndexes.Add(row + col * columns.Length);
                }
            }
        }

        return slotIndexes;
    }

    /// <summary>
    /// Walks the whole grid from the corner that revealDirection points away from and visits only
    /// the cells listed in coords. Each visited cell that holds the given type is appended to
    /// output, and the walk returns at the first one that doesn't.
    /// </summary>
    protected virtual void GetMatchingIndexes(Vector2Int[] coords, SymbolType type, Vector2Int revealDirection,
        bool revealByColumn, List<int> output)
    {
        int index;
        Func<int, int, bool> match = (x, y) =>
        {
            // index is a captured local, shared across calls of this lambda.
            index = GetIndex(x, y);
            if (symbols[index] != type) return false;

            output.Add(index);

            return true;
        };

        // Despite its name, this returns true only for a cell inside the grid that is also one of
        // coords, and the loops skip every other cell.
        Func<int, int, bool> outOfBounds = (x, y) =>
        {
            if (x < 0 || x >= bounds.x)
                return false;
            if (y < 0 || y >= bounds.y)
                return false;

            for (int i = 0; i < coords.Length; i++)
            {
                Vector2Int currentCoord = coords[i];

                if (currentCoord.x == x && currentCoord.y == y)
                {
                    return true;
                }
            }

            return false;
        };

        // A positive component starts the walk at 0, otherwise at the far edge; each loop then
        // steps by that component of revealDirection.
        int x = revealDirection.x > 0 ? 0 : bounds.x - 1;
        int y = revealDirection.y > 0 ? 0 : bounds.y - 1;

        // Column reveal runs down each column before moving to the next column, while row reveal
        // finishes each row first, so the two modes can stop at different mismatches.
        if (revealByColumn)
        {
            for (int i = x; i >= 0 && i < bounds.x; i += revealDirection.x)
            {
                for (int j = y; j >= 0 && j < bounds.y; j += revealDirection.y)
                {
                    if (!outOfBounds(i, j)) continue;
                    if (!match(i, j))
                    {
                        //Exit because no match on the current axis
                        return;
                    }
                }
            }
        }
        else
        {
            for (int j = y; j >= 0 && j < bounds.y; j += revealDirection.y)
            {
                for (int i = x; i >= 0 && i < bounds.x; i += revealDirection.x)
                {
                    if (!outOfBounds(i, j)) continue;
                    if (!match(i, j))
                    {
                        //Exit because no match on the current axis
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Accepts a match set whose leading non-wild symbol is allowed. It needs more matches than the
    /// definition's minimum, or exactly one cell fewer than the full shape with the missing cell
    /// still inside the grid.
    /// </summary>
    protected virtual bool CheckForExpectation(List<int> indexes, SymbolType[] symbols, ExpectationDefinition definition,
        bool includeTopSymbols, bool useScatter, List<SymbolType> expectationSymbols)
    {
        // Stays wild only when every matched cell is wild; otherwise it takes the first non-wild
        // symbol.
        SymbolType expectationSymbol = SymbolType.wild;
        for (int k = 0; k < indexes.Count; k++)
        {
            if (symbols[indexes[k]] == SymbolType.wild) continue;
            expectationSymbol = symbols[indexes[k]];
            break;
        }

        // These edits change the caller's list itself, so the clearing and the added bonus symbols
        // remain in place for later calls and for the caller.
        if (!includeTopSymbols) expectationSymbols.Clear();
        if (!useScatter) expectationSymbols.AddRange(PulltabsUtility.BonusSymbols);

        //Stop because the expectation does not contain the current symbol
        if (!expectationSymbols.Contains(expectationSymbol))
        {
            // The symbol is not one that expectations are wanted for, so the match set is
            // rejected.
            logger.PLAYER_DEBUG(GameLogCategory.INFRA, "Expectation does not contain", expectationSymbol);
            return false;
        }

        logger.PLAYER_DEBUG(GameLogCategory.INFRA, "Generating expectations for ", expectationSymbol, " ", expectationSymbols.Count);

        Vector2Int[] definitionCoords = definition.SymbolCoords;

        //Found expectation
        if (indexes.Count > definition.ExpectationMin)
        {
            // More matches than the minimum already count as a found expectation.
            return true;
        }

        //See if expectation can be valid
        if (indexes.Count == definitionCoords.Length - 1)
        {
            // The missing cell is the definition offset at position indexes.Count, applied from
            // the first matched cell. For example, a 3-cell shape with two matches starting at (0,
            // 1) and a third offset of (2, 0) checks (2, 1) against bounds.
            Vector2Int coord = (indexes.Count < definitionCoords.Length)
                ? definitionCoords[indexes.Count]
                : definitionCoords.Last();
            Vector2Int startCoord = GetCoords(indexes[0]);
            Vector2Int finalCoord = startCoord + coord;
            return (finalCoord.x >= 0 && finalCoord.x < bounds.x && finalCoord.y >= 0 && finalCoord.y < bounds.y);
        }

        return false;
    }

    /// <summary>
    /// Returns a new list, so removing symbols from it leaves the shared bonus-symbol list
    /// unchanged.
    /// </summary>
    protected virtual List<SymbolType> GetScatterExpectationsSymbols()
    {
        return new List<SymbolType>(PulltabsUtility.BonusSymbols);
    }

    /// <summary>
    /// For each scatter symbol, counts the columns that contain it, scanning left to right and
    /// taking the topmost hit in each column. Two columns make a pending expectation, and more make
    /// a valid one.
    /// </summary>
    protected virtual ExpectationData[] GetScatterExpectations_Vertical(List<SymbolType> removedSymbols)
    {
        List<ExpectationData> expectationDataList = new List<ExpectationData>();
        List<SymbolType> scatterSymbols;
        int i;
        int cOuts;
        List<int> slotIndexes;
        int expectationMin;

        scatterSymbols = GetScatterExpectationsSymbols();
        //Remove scatters symbols that require a different expectation
        if (removedSymbols != null)
        {
            for (int i2 = 0; i2 < removedSymbols.Count; i2++)
            {
                scatterSymbols.Remove(removedSymbols[i2]);
            }
        }

        // Two scatter columns are the least that can signal an expectation.
        expectationMin = 2;
        for (int j = 0; j < scatterSymbols.Count; j++)
        {
            cOuts = 0;
            slotIndexes = new List<int>();
            for (int x = 0; x < bounds.x; x++)
            {
                // The last column is scanned only if two columns already matched, since a single
                // earlier hit plus the last column would leave no column to wait for.
                if (x + 1 == bounds.x && cOuts < expectationMin) break;
                for (int y = 0; y < bounds.y; y++)
                {
                    i = GetIndex(new Vector2Int(x, y));
                    if (symbols[i] == scatterSymbols[j])
                    {
                        slotIndexes.Add(i);
                        cOuts++;
                        // Only the first hit per column is recorded, so cOuts counts columns, not
                        // symbols.
                        break;
                    }
                }
            }

            if (cOuts >= expectationMin)
            {
                // For example, on a 5-wide grid, hits in columns 0 and 2 give cOuts 2: the list
                // keeps both and adds the next column, and the record is not valid.
                ManageExpectationIndexes(ref slotIndexes, expectationMin, scatterSymbols[j]);


                ExpectationData expectData =
                    CreateScatterExpectationData(slotIndexes, scatterSymbols[j], (cOuts > expectationMin));
                expectationDataList.Add(expectData);
            }
        }

        FilterExpectationOutput(expectationDataList);
        return expectationDataList.ToArray();
    }

    /// <summary>
    /// Keeps the first expectationMin indexes and appends lastX + 1. Read as a flat index, that is
    /// the top-row cell of the next column: hits at (0, 1) and (2, 1) add index 3, which is (3, 0).
    /// Nothing is added when the last hit is already in the final column.
    /// </summary>
    protected virtual void ManageExpectationIndexes(ref List<int> indexes, int expectationMin,
        SymbolType expectationSymbol)
    {
        indexes = indexes.Take(expectationMin).ToList();
        //Add an additional index in the next column
        int lastIndex = indexes[indexes.Count - 1];
        int lastX = GetCoords(lastIndex).x;
        if (lastX + 1 < bounds.x)
        {
            indexes.Add(lastX + 1);
        }
    }

    /// <summary>
    /// slotIndexes holds at most three cells and rawSlotIndexes holds all of them; every record
    /// made here is flagged as a scatter expectation.
    /// </summary>
    protected virtual ExpectationData CreateScatterExpectationData(List<int> indexes, SymbolType expectationSymbol, bool isValid)
    {
        ExpectationData expectData = new ExpectationData()
        {
            slotIndexes = indexes.Take(3).ToArray(),
            rawSlotIndexes = indexes.ToArray(),
            symbol = expectationSymbol,
            valid = isValid,
            scatterExpectation = true
        };
        return expectData;
    }

    /// <summary>
    /// For each scatter symbol, walks the rows in reveal order, counting every hit and the rows
    /// that contain a hit. Hits spread over at least two rows with a count of two or more yield an
    /// expectation.
    /// </summary>
    protected virtual ExpectationData[] GetScatterExpectations_Horizontal(Vector2Int revealDirection,
        List<SymbolType> removedSymbols)
    {
        List<ExpectationData> expectationDataList = new List<ExpectationData>();
        List<SymbolType> scatterSymbols;
        int i;
        int cOuts;
        int cMatches;
        List<int> slotIndexes;
        int expectationMin;
        int xMin;
        int yMin;
        int outMatches;

        // Unlike the vertical version, this list does not come from GetScatterExpectationsSymbols,
        // so overriding that hook doesn't change it.
        scatterSymbols = new List<SymbolType>(PulltabsUtility.BonusSymbols);
        //Remove scatters symbols that require a different expectation
        if (removedSymbols != null)
        {
            for (int i2 = 0; i2 < removedSymbols.Count; i2++)
            {
                scatterSymbols.Remove(removedSymbols[i2]);
            }
        }

        expectationMin = 2;

        // The scan starts at the edge opposite to revealDirection in each axis, the same way
        // GetMatchingIndexes starts.
        xMin = (revealDirection.x > 0) ? 0 : bounds.x - 1;
        yMin = (revealDirection.y > 0) ? 0 : bounds.y - 1;

        Debug.Log($"{xMin}, {yMin} -> {revealDirection}");
        for (int j = 0; j < scatterSymbols.Count; j++)
        {
            cMatches = 0;
            slotIndexes = new List<int>();
            outMatches = 0;

            // Cells are visited in reveal order, so slotIndexes.Last() below is the most recently
            // revealed hit.
            for (int y = yMin; y >= 0 && y < bounds.y; y += revealDirection.y)
            {
                cOuts = 0;

                for (int x = xMin; x >= 0 && x < bounds.x; x += revealDirection.x)
                {
                    i = GetIndex(new Vector2Int(x, y));
                    if (symbols[i] == scatterSymbols[j])
                    {
                        slotIndexes.Add(i);
                        cMatches++;
                        cOuts++;
                    }
                }

                // outMatches counts the rows that contain at least one hit.
                if (cOuts > 0) outMatches++;
            }

            // Hits that all lie in one row, or fewer than two hits in total, produce nothing.
            if (outMatches == 1 || cMatches < expectationMin) continue;
            if (cMatches == expectationMin)
            {
                // With exactly two hits, the pending cell is in the row after the last hit along
                // revealDirection.y; if that row is outside the grid, the symbol is skipped.
                int slotYReference = GetCoords(slotIndexes.Last()).y + (revealDirection.y);
                if (slotYReference < 0 || slotYReference >= bounds.y) continue;
                // UnityEngine.Random.Range with ints excludes the upper bound, so the added cell
                // is a random column from 0 to bounds.x - 1 in that row.
                slotIndexes.Add(GetIndex(new Vector2Int(UnityEngine.Random.Range(0, bounds.x), slotYReference)));
            }

            ExpectationData expectData =
                CreateScatterExpectationData(slotIndexes, scatterSymbols[j], (cMatches > expectationMin));
            expectationDataList.Add(expectData);
        }

        FilterExpectationOutput(expectationDataList);
        return expectationDataList.ToArray();
    }

    /// <summary>
    /// Empty hook that lets subclasses prune scatter expectations in place before they are
    /// returned.
    /// </summary>
    protected virtual void FilterExpectationOutput(List<ExpectationData> expectationDataList)
    {
    }

    /// <summary>
    /// Inverse of GetIndex for a row-major grid: with bounds.x = 5, index 7 gives (2, 1). It needs
    /// bounds set to a non-zero width.
    /// </summary>
    protected Vector2Int GetCoords(int index)
    {
        return new Vector2Int(index % bounds.x, index / bounds.x);
    }

    /// <summary>
    /// Row-major index: with bounds.x = 5, (2, 1) gives 2 + 1 * 5 = 7.
    /// </summary>
    protected int GetIndex(Vector2Int coords)
    {
        return coords.x + coords.y * bounds.x;
    }

    protected int GetIndex(int x, int y)
    {
        return x + y * bounds.x;
    }
}
