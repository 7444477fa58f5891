/*
 * Parses a free-play ticket payload into one GridData per play, plus a parallel list of
 * FireLinkData holding prizes, symbols and grid settings. ParseFreePlayValues fills currentPlays
 * and fireLinkData at the same indexes, so entry i of each describes the same play. Subclasses can
 * swap the grid data type through InitializeCurrentPlaysData and CreatePlayData. They can also
 * hook slot resets into the end of the reveal through ResetAllSlots.
 */
using _Core._Scripts.Utility;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SlotsGame.SharedResources;

public class FireLinkBase : FreeplaysGrid
{
    private AbstractGameController gameController;
    protected List<FireLinkData> fireLinkData;
    protected int totalPlays;

    /// <summary>
    /// Looks the controller up on first use and caches it; the lookup runs again whenever the
    /// cached reference tests false.
    /// </summary>
    protected AbstractGameController GameController
    {
        get
        {
            if (!gameController) gameController = Singleton<AbstractGameController>.Instance;
            return gameController;
        }
    }

    public int InitialPlays { get; protected set; }

    /// <summary>
    /// Both output hooks are left empty, so this grid writes nothing to the plays or win outputs.
    /// </summary>
    protected override void SetPlaysOutput(int value)
    {
    }

    protected override void SetWinOutput(int value)
    {
    }

    protected virtual void InitializeCurrentPlaysData(int initialSize)
    {
        currentPlays = new GridData[initialSize];
    }

    protected virtual GridData CreatePlayData()
    {
        return new GridData();
    }

    /// <summary>
    /// The payload must hold a freeplays list whose entries each wrap a play dictionary.
    /// InitialPlays stays -1 when the top-level gameplay block or its freeplays_initial_count is
    /// absent.
    /// </summary>
    public virtual void ParseFreePlayValues(Dictionary<string, object> play)
    {
        var plays = play["freeplays"] as List<object>;

        InitializeCurrentPlaysData(plays.Count);

        totalPlays = currentPlays.Length;
        InitialPlays = -1;

        if (play.ContainsKey("gameplay"))
        {
            var gameplay = play["gameplay"] as Dictionary<string, object>;

            if (gameplay.ContainsKey("freeplays_initial_count"))
            {
                InitialPlays = ParseToInt(gameplay["freeplays_initial_count"]);
            }
        }


        fireLinkData = new List<FireLinkData>();

        for (int i = 0; i < currentPlays.Length; i++)
        {
            var playData = (plays[i] as Dictionary<string, object>)["play"] as Dictionary<string, object>;

            currentPlays[i] = CreatePlayData();
            currentPlays[i].SetPlayValues(playData);
            // Expectations are cleared and a missing winline array becomes empty, so the prize sum
            // below always has an array to loop over. totalPrize is only the sum of winline
            // prizes, e.g. prizes 20 and 5 give 25.
            currentPlays[i].expectationsData = new ExpectationData[0];

            int winlinesPrizeSum = 0;

            if (currentPlays[i].winlinesData == null)
                currentPlays[i].winlinesData = new WinlineData[0];

            for (int j = 0; j < currentPlays[i].winlinesData.Length; j++)
            {
                winlinesPrizeSum += currentPlays[i].winlinesData[j].prize;
            }

            currentPlays[i].totalPrize = winlinesPrizeSum;

            int totalPlayPrize = 0;
            List<int> linkedPrizes = new List<int>();

            // linked_prizes wins when both keys exist. Only the first prize entry is read: its
            // prize becomes TotalPlayPrize, and its nested values lists are flattened in order,
            // e.g. [[1,2],[3]] gives 1, 2, 3.
            var prizesKey = playData.ContainsKey("linked_prizes") ? "linked_prizes" : "prizes";
            if (playData.ContainsKey(prizesKey))
            {
                var prizes = playData[prizesKey] as List<object>;

                var col_prize = prizes[0] as Dictionary<string, object>;

                totalPlayPrize = ParseToInt(col_prize["prize"]);

                if (col_prize.ContainsKey("values"))
                {
                    var values = col_prize["values"] as List<object>;

                    foreach (var score in values)
                    {
                        for (int k = 0; k < (score as List<object>).Count; k++)
                        {
                            linkedPrizes.Add(ParseToInt((score as List<object>)[k]));
                        }
                    }
                }
            }

            // Each gameplay setting defaults to 0 when its key, or the whole gameplay block, is
            // missing.
            int freePlaysReset = 0;
            int columns = 0, rows = 0, multiplier = 0;

            if (playData.ContainsKey("gameplay"))
            {
                var gameplay = playData["gameplay"] as Dictionary<string, object>;

                if(gameplay.ContainsKey("freeplays_reset"))
                {
                    freePlaysReset = ParseToInt(gameplay["freeplays_reset"]);
                }

                if(gameplay.ContainsKey("columns"))
                {
                    columns = ParseToInt(gameplay["columns"]);
                }

                if (gameplay.ContainsKey("rows"))
                {
                    rows = ParseToInt(gameplay["rows"]);
                }

                if (gameplay.ContainsKey("multiplier"))
                {
                    multiplier = ParseToInt(gameplay["multiplier"]);
                }
            }

            List<SymbolType> symbols = new List<SymbolType>();

            if (playData.ContainsKey("symbols"))
            {
                // Reels are flattened in payload order. Names containing money1 or money2 become
                // collectable4 and collectable5 before the case-insensitive parse; any other name
                // not in SymbolType makes Enum.Parse throw.
                foreach (var reel in playData["symbols"] as List<object>)
                {
                    foreach (var symbol in (reel as List<object>)) 
                    {
                        string rawSymbol = symbol.ToString();
                        if (rawSymbol.Contains("money1"))
                        {
                            rawSymbol = SymbolType.collectable4.ToString();
                        }
                        else if (rawSymbol.Contains("money2"))
                        {
                            rawSymbol = SymbolType.collectable5.ToString();
                        }
                        symbols.Add((SymbolType)System.Enum.Parse(typeof(SymbolType), rawSymbol, true));
                    }
                }
            }


            fireLinkData.Add(
                new FireLinkData
                {
                    TotalPlayPrize = totalPlayPrize,
                    Symbols = symbols,
                    LinkedPrizes = linkedPrizes,
                    FreePlaysReset = freePlaysReset,
                    Columns = columns,
                    Rows = rows,
                    Multiplier = multiplier
                }
            );
        }
    }

    /// <summary>
    /// Goes through ToString so boxed numbers and numeric strings both parse; a value such as "2.5"
    /// throws a FormatException.
    /// </summary>
    protected int ParseToInt(object serialized)
    {
        return int.Parse(serialized.ToString());
    }

    /// <summary>
    /// The default reveal only waits two seconds.
    /// </summary>
    protected virtual IEnumerator RevealGrid_Routine()
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(2);
    }

    /// <summary>
    /// Slots are reset before yielding one frame, so the reset is finished before the reveal ends.
    /// </summary>
    protected override IEnumerator DelayedEndReveal()
    {
        ResetAllSlots();
        yield return null;
    }

    protected virtual void ResetAllSlots()
    {
    }


    /// <summary>
    /// Per-play values parsed next to the matching GridData; numeric fields are 0 and lists are
    /// empty when the payload omits them.
    /// </summary>
    protected struct FireLinkData
    {
        public int TotalPlayPrize;
        public List<SymbolType> Symbols;
        public List<int> LinkedPrizes;
        public int FreePlaysReset;
        public int Columns;
        public int Rows;
        public int Multiplier;
    }
}
