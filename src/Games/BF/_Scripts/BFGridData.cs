/*
 * Turns a game-result JSON into BF grid data and drives the per-cell and per-symbol visuals that
 * show it. BFGridData builds on the base grid parsing: it keeps only scatter expectations,
 * reorders parsed prizes and reads collector and anticipation flags. It also expands a free-play
 * block into a BFFreeplaysData whose per-play grids are created by CreateFreeplaysPlaysGridData
 * and then filled by SetFreePlaysValues inside ParseFreeplaysValues. BFGridSlot stores a cell's
 * prize, shows it as text, darkens or whitens the cell and scales wilds during expectations.
 * BFGridSlotSymbol plays the expectation, idle-breaker and upgrade animations on the symbol's
 * sprite animation controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using Games.BF._Scripts;
using Newtonsoft.Json;
using SlotsGame.SharedResources;
using TMPro;
using UnityEngine;

namespace Games.BF._Scripts
{
    public partial class BFGridData : AbstractGridData
    {
        /// <summary>
        /// True for the per-play grids built by CreateFreeplaysPlaysGridData; when set,
        /// ParseInstantWin skips bonus, prize and additional-feature parsing.
        /// </summary>
        private readonly bool isFreeplays;

        private readonly List<SymbolType> bonus2SymbolList;
        private readonly List<SymbolType> bonus3SymbolList;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool hasAnticipation { get; private set; }
        public bool HasCollectorFeature { get; private set; }
        /// <summary>
        /// Set only on free-play grids, from "freeplay_multiplier" in SetFreePlaysValues; it stays
        /// 0 on the main grid and when that key is missing.
        /// </summary>
        public int FreeplayMultiplier { get; private set; }

        public core.models.SampleTicketModel currentTicket { get; private set; }

        /// <summary>
        /// Used for the plays of a free-plays block, which get their values from SetFreePlaysValues.
        /// </summary>
        public BFGridData(bool isFreeplays, PaytableValues paytableValues)
        {
            this.isFreeplays = isFreeplays;
            // No parsing happens here; symbols, winlines and the other per-play values stay unset
            // until SetFreePlaysValues fills them.
            this.paytableValues = paytableValues;
        }

        public BFGridData(string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter, bool columnReveal,
            List<SymbolType> expectationSymbols, List<SymbolType> removedSymbolsForScatterExpectations = null, PaytableValues paytableValues = null)
            : base(json, revealDirection, includeTopSymbols, useScatter, columnReveal, expectationSymbols, removedSymbolsForScatterExpectations, paytableValues)
        {
            // The same JSON that the base constructor receives is deserialized a second time, into
            // the ticket model.
            currentTicket = PulltabsUtility.Deserialize<core.models.SampleTicketModel>(json);
            // gameplayRawData is checked for null and for the key first, so a result with no
            // anticipation entry gives false instead of throwing.
            hasAnticipation = gameplayRawData != null && gameplayRawData.ContainsKey("anticipation") && ParseToBool(gameplayRawData["anticipation"]);
        }

        protected override void ConfigGridData(string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter,
            bool columnReveal, List<SymbolType> expectationSymbols, List<SymbolType> removedSymbolsForScatterExpectations, PaytableValues paytableValues)
        {
            base.ConfigGridData(
                json,
                revealDirection,
                includeTopSymbols,
                useScatter,
                columnReveal,
                expectationSymbols,
                removedSymbolsForScatterExpectations,
                paytableValues);

            // Any non-scatter expectations produced by the base configuration are dropped, so only
            // scatter expectations reach the game.
            expectationsData = expectationsData.Where(expec => expec.scatterExpectation == true).ToArray();

        }
        
        /// <summary>
        /// For each candidate scatter symbol, scans the columns left to right and records at most
        /// one cell per column: the topmost row holding that symbol. An expectation is created once
        /// two columns match.
        /// </summary>
        protected override ExpectationData[] GetScatterExpectations_Vertical(List<SymbolType> removedSymbols)
        {
            var expectations = new List<ExpectationData>();
            // List.Remove deletes only the first match and ignores symbols that are not in the
            // list, so duplicates or absent entries in removedSymbols do no harm.
            var availableSymbols = this.GetScatterExpectationsSymbols();

            if (removedSymbols != null)
            {
                for (var i = 0; i < removedSymbols.Count; i++)
                {
                    availableSymbols.Remove(removedSymbols[i]);
                }
            }

            var reelsRequired = 2;
            for (var i = 0; i < availableSymbols.Count; i++)
            {
                var indexes = new List<int>();
                var reelsCount = 0;
                for (var x = 0; x < bounds.x; x++)
                {
                    // On the last column with fewer than two hits, the scan stops, so the last
                    // reel can never complete the pair. Example with 5 columns and the symbol in
                    // columns 0 and 4: at x = 4 reelsCount is 1, the loop breaks, and no
                    // expectation is made.
                    if (x + 1 == bounds.x && reelsCount < 2)
                        break;

                    for (var y = 0; y < bounds.y; y++)
                    {
                        var index = GetIndex(new Vector2Int(x, y));
                        if (symbols[index] != availableSymbols[i]) 
                            continue;

                        indexes.Add(index);
                        reelsCount++;
                        // Only the first matching row of a column counts, so reelsCount equals the
                        // number of columns that hold the symbol.
                        break;
                    }
                }

                if (reelsCount >= reelsRequired)
                {
                    ManageExpectationIndexes(ref indexes, reelsRequired, availableSymbols[i]);
                    // The last argument is true when more than the two required columns matched,
                    // for example 3 of 5.
                    var expectationData = CreateScatterExpectationData(indexes, availableSymbols[i], reelsCount > reelsRequired);
                    expectations.Add(expectationData);
                }
            }

            FilterExpectationOutput(expectations);
            
            return expectations.ToArray();
        }

        protected override void ParseInstantWin(Dictionary<string, object> play)
        {
            base.ParseInstantWin(play);

            // Free-play grids and plays without an instant win skip the bonus, prize and
            // extra-feature parsing below.
            if (hasInstantWin && !isFreeplays)
            {
                if (play.ContainsKey("bonus"))
                {
                    // bonusIndex holds the parsed value and bonusName keeps the raw text.
                    // ParseWinlineDataGroupType later reads bonusIndex to choose which paytable
                    // group applies.
                    bonusIndex = ParseBonus(play["bonus"]);
                    bonusName = play["bonus"].ToString();
                }

                if (play.ContainsKey("prizes"))
                {
                    // When a substitution exists, prizes are matched against its prize symbols
                    // rather than the raw grid symbols.
                    winlinesData = ParsePrizes(play["prizes"],
                        substitutionData != null ? substitutionData.prizeSymbols : symbols);
                }

                ParseAdditionalPlayFeatures(play);
            }
        }

        protected override WinlineData[] ParsePrizes(object serialized, SymbolType[] symbols)
        {
            var parsedPrizes = base.ParsePrizes(serialized, symbols);
            // The first key buckets winlines by direction. Horizontal (x != 0, y == 0) gives 0,
            // vertical (x == 0, y != 0) gives 1, a diagonal with negative y gives 2, and any other
            // direction, including (0,0), gives 3. Ties are then ordered by the column of the
            // first slot.
            var sortedPrizes = parsedPrizes.OrderBy(w => w.direction.x == 0 || w.direction.y != 0 ?
                w.direction.x != 0 || w.direction.y == 0 ?
                    w.direction.y < 0 ? 2 : 3 : 1
                : 0)
                .ThenBy(w =>
                {
                    var coords = GetCoords(w.slotIndexes[0]);
                    return coords.x;
                }).ToArray();

            // This second sort compares only the row (y) of each winline's first slot, putting
            // lower rows first. Winlines that start on the same row compare as equal.
            Array.Sort(sortedPrizes, (winlineA, winlineB) =>
            {
                bool winlineALessThanAnother = GridExtensions.OneToBiDimensionalIterator(bounds, winlineA.slotIndexes[0]).y <
                    GridExtensions.OneToBiDimensionalIterator(bounds, winlineB.slotIndexes[0]).y;
                bool winlineAGreaterThanAnother = GridExtensions.OneToBiDimensionalIterator(bounds, winlineA.slotIndexes[0]).y >
                    GridExtensions.OneToBiDimensionalIterator(bounds, winlineB.slotIndexes[0]).y;

                if (winlineALessThanAnother)
                {
                    return -1;
                }
                else if (winlineAGreaterThanAnother)
                {
                    return 1;
                }

                return 0;
            });

            return sortedPrizes;
        }

        protected override void SetFreePlaysValues(AbstractGridData gridDataPlay, Dictionary<string, object> fpPlay)
        {
            // The values come straight from the free-play entry, with both flags passed as true.
            gridDataPlay.SetPlayValues((fpPlay), true, true);
            if (fpPlay.ContainsKey("freeplay_multiplier"))
            {
                (gridDataPlay as BFGridData).FreeplayMultiplier = ParseToInt(fpPlay["freeplay_multiplier"]);
            }
        }

        /// <summary>
        /// Makes `plays` empty grids that are flagged as free-play and share this grid's paytable.
        /// ParseFreeplaysValues then fills each one.
        /// </summary>
        protected override AbstractGridData[] CreateFreeplaysPlaysGridData(int plays)
        {
            var newGridData = new BFGridData[plays];
            for (int i = 0; i < newGridData.Length; i++)
            {
                newGridData[i] = new BFGridData(true, paytableValues);
            }

            return newGridData;
        }

        public int[] GetCountersDataFromPlay(int playId)
        {
            // Play 0 reads counters from the controller's current data. Any other id reads the
            // free-play grid at that index, so plays[0] is never read here.
            if (playId == 0)
            {
                return ParseIntArray(
                    ((Dictionary<string, object>) Singleton<AbstractGameController>.Instance.currentData.gameplayRawData)["counters"]);
            }

            return ParseIntArray(
                ((Dictionary<string, object>) freeplaysData.plays[playId].gameplayRawData)["counters"]);
        }

        public int GetInitialFreeplaysCount()
        {
            // Throws KeyNotFoundException when "freeplays_initial_count" is missing from the raw
            // gameplay data.
            return ParseToInt(((Dictionary<string, object>) gameplayRawData)["freeplays_initial_count"]);
        }

        protected override void ParseFreeplaysValues(Dictionary<string, object> play)
        {
            // Without a "freeplays" key, freeplaysData is left exactly as it was.
            if (!play.ContainsKey("freeplays")) return;
            var plays = (play["freeplays"] as List<object>);
            // This count sets the length of every per-play array below, so index i means the same
            // play in each of them.
            var count = plays.Count;
            freeplaysData = new BFFreeplaysData
            {
                plays = CreateFreeplaysPlaysGridData(count),
                resetValues = new int[count],
                bounds = new Vector2Int[count],
                multipliers = new int[count],
                awards = new int[count],
            };
            // -1 marks "no initial count given" until the optional gameplay entry below supplies
            // one.
            freeplaysData.initialPlays = -1;

            if (play.ContainsKey("gameplay"))
            {
                var gameplay = play["gameplay"] as Dictionary<string, object>;
                if (gameplay.ContainsKey("freeplays_initial_count"))
                {
                    freeplaysData.initialPlays = ParseToInt(gameplay["freeplays_initial_count"]);
                }
            }

            (freeplaysData as BFFreeplaysData).prizes = new List<List<List<int>>>();
            for (var i = 0; i < count; i++)
            {
                // Each free-play entry wraps its real data in a "play" object.
                var currentPlay = (plays[i] as Dictionary<string, object>)["play"] as Dictionary<string, object>;
                var playGridData = freeplaysData.plays[i];

                SetFreePlaysValues(playGridData, currentPlay);

                // Free plays show no expectations, so the array is replaced with an empty one
                // whatever parsing produced.
                playGridData.expectationsData = new ExpectationData[0];
                var totalPlayPrize = 0;

                // A play with no prizes gets an empty winline array, so the sum below and later
                // readers never see null.
                if (playGridData.winlinesData == null)
                {
                    playGridData.winlinesData = new WinlineData[0];
                }

                for (var j = 0; j < playGridData.winlinesData.Length; j++)
                {
                    totalPlayPrize += playGridData.winlinesData[j].prize;
                }

                // totalPrize is the sum of the play's winline prizes. For example, winlines of 10
                // and 25 give 35.
                playGridData.totalPrize = totalPlayPrize;

                // Each key below is optional; a missing one leaves the default of 0, or (0,0) for
                // bounds.
                if (currentPlay.ContainsKey("gameplay"))
                {
                    var playGameplay = currentPlay["gameplay"] as Dictionary<string, object>;
                    if (playGameplay.ContainsKey("freeplays_reset"))
                    {
                        freeplaysData.resetValues[i] = ParseToInt(playGameplay["freeplays_reset"]);
                    }

                    if (playGameplay.ContainsKey("columns") && playGameplay.ContainsKey("rows"))
                    {
                        // "columns" maps to x and "rows" maps to y, matching how bounds is read
                        // elsewhere, with x as the column.
                        freeplaysData.bounds[i] = new Vector2Int(ParseToInt(playGameplay["columns"]),
                            ParseToInt(playGameplay["rows"]));
                    }

                    if (playGameplay.ContainsKey("multiplier"))
                    {
                        freeplaysData.multipliers[i] = ParseToInt(playGameplay["multiplier"]);
                    }

                    if (playGameplay.ContainsKey("freeplays_award"))
                    {
                        (freeplaysData as BFFreeplaysData).awards[i] = ParseToInt(playGameplay["freeplays_award"]);
                    }
                }

                // Default linked-prize grid: 5 lists of 3 zeros. Cells with no linked prize stay 0.
                var prizesList = new List<List<int>>()
                {
                    new List<int>() {0, 0, 0},
                    new List<int>() {0, 0, 0},
                    new List<int>() {0, 0, 0},
                    new List<int>() {0, 0, 0},
                    new List<int>() {0, 0, 0}
                };

                // A play with linked prizes must also carry "freeplays_raw_play_prize", or the
                // lookup throws. That one shared rawPlayPrize is overwritten on every such play,
                // so the last one's value remains.
                if (currentPlay.ContainsKey("linked_prizes"))
                {
                    (freeplaysData as BFFreeplaysData).rawPlayPrize = (int) (double) currentPlay["freeplays_raw_play_prize"];
                    
                    var linkedPrizes = (currentPlay["linked_prizes"] as List<object>);

                    for (int j = 0; j < linkedPrizes.Count; j++)
                    {
                        int prize = 0;
                        var linkedPrize = (linkedPrizes[j] as Dictionary<string, object>);

                        if (linkedPrize.ContainsKey("prize"))
                        {
                            // The boxed value is unboxed as a double and truncated toward zero;
                            // for example, 12.9 becomes 12.
                            prize = (int) (double) linkedPrize["prize"];
                        }

                        if (linkedPrize.ContainsKey("symbols"))
                        {
                            // Each linked prize writes into the same grid, so a later entry
                            // overwrites an earlier one on any cell they share.
                            prizesList = ParseBoolArray(linkedPrize["symbols"], prizesList, prize);
                        }
                    }
                }

                (freeplaysData as BFFreeplaysData).prizes.Add(prizesList);
            }
        }

        /// <summary>
        /// Writes `prize` into every cell whose flag parses to true and returns the same list,
        /// changed in place. For example, prize 50 with row 1 = [false, true, false] sets
        /// originalList[1][1] = 50. Input larger than the list, such as a sixth row against the 5×3
        /// default, throws ArgumentOutOfRangeException.
        /// </summary>
        public List<List<int>> ParseBoolArray(object serialized, List<List<int>> originalList, int prize)
        {
            var rows = (List<object>) serialized;

            for (int i = 0; i < rows.Count; i++)
            {
                var innerlist = (List<object>) rows[i];
                for (int j = 0; j < innerlist.Count; j++)
                {
                    if (ParseToBool(innerlist[j]))
                    {
                        originalList[i][j] = prize;
                    }
                }
            }

            return originalList;
        }

        protected override void ParseAdditionalGameplayFeatures(Dictionary<string, object> gamePlay, ref bool customSymbolOrder)
        {
            base.ParseAdditionalGameplayFeatures(gamePlay, ref customSymbolOrder);
            
            if (gamePlay.ContainsKey("bonus"))
            {
                // A non-string "bonus" value becomes null through `as`, which gives false. If the
                // key is absent, the flag keeps its previous value.
                HasCollectorFeature = (gamePlay["bonus"] as string) == "collect";
            }
        }
        
        /// <summary>
        /// Splits a flat list into x lists of y items each, reading position i * y + j. For
        /// example, with x = 2 and y = 3, flat item 4 lands at [1][1]. flatList needs at least x *
        /// y items.
        /// </summary>
        private List<List<T>> UnflattenList<T>(List<T> flatList, int x, int y)
        {
            List<List<T>> unflattenedFlatList = new List<List<T>>();
            for (int i = 0; i < x; i++)
            {
                var singleRowList = new List<T>();
                for (int j = 0; j < y; j++)
                {
                    singleRowList.Add(flatList[i * y + j]);
                }
                unflattenedFlatList.Add(singleRowList);
            }

            return unflattenedFlatList;
        }
        
        /// <summary>
        /// Joins the inner lists in order, which reverses UnflattenList for lists of equal length.
        /// </summary>
        private List<T> FlattenList<T>(List<List<T>> unflattenedList)
        {
            List<T> flattenList = new List<T>();
            for (int i = 0; i < unflattenedList.Count; i++)
            {
                flattenList.AddRange(unflattenedList[i]);
            }

            return flattenList;
        }

        /// <summary>
        /// The input is a list of columns, each holding one flag per row. Every true flag becomes
        /// the flat index j + k * columnCount. For example, with 5 columns, a true flag at column
        /// 2, row 1 gives 2 + 1 * 5 = 7.
        /// </summary>
        protected override List<int> ParseSymbolIndexes(object serialized)
        {
            var columns = (List<object>) serialized;
            List<object>[] columnArray = new List<object>[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                columnArray[i] = (List<object>)columns[i];
            }            
            
            var indexes = new List<int>();
            // The row count comes from the first column, so a later column with fewer entries
            // throws. Empty input gives an empty list.
            int rows = columnArray.Length != 0 ? columnArray[0].Count : 0;
            for (int j = 0; j < columnArray.Length; j++)
            {
                for (int k = 0; k < rows; k++)
                {
                    if(ParseToBool(columnArray[j][k]))
                    {
                        // Indexes come out column by column, so the list is not sorted by value.
                        // Column 0's rows come first, then column 1's, and so on.
                        indexes.Add(j + k * columnArray.Length);
                    }
                }
            }

            return indexes;
        }

        protected override void ParseWinlineDataGroupType(PaytableValues paytableValues, SymbolType[] symbols, ref WinlineData winlineData)
        {
            PaytableValues.Logic.Group groupPaytable;
            // Bonus index 2 uses the first group of the first bonus logic; every other value uses
            // the first group of the main logic.
            if(bonusIndex == 2)
            {
                groupPaytable = paytableValues.BonusesLogic[0].groups[0];
            }
            else
            {
                groupPaytable = paytableValues.MainLogic.groups[0];
            }

            // If the winline symbol's name is one of the group's values, the winline is relabelled
            // with the symbol named by the group key.
            if (groupPaytable.values.Contains(winlineData.symbol.ToString()))
            {
                winlineData.symbol = SymbolTypeMapper.GetTypeFromName(groupPaytable.key);
            }
        }
    }
    
    public class BFGridSlot : BFGridSlotBase
    {
        /// <summary>
        /// Returns the last value stored by SetPrize, ShowPrize or HighlightSlot.
        /// </summary>
        public int SlotPrize => prize;

        [Header("Expectation Soaring Wilds")] [SerializeField]
        float expectationAppearScale = 0.75f;
        
        [SerializeField]
        float soaringWildsExpectAnimEndDelay = 0.8f; //Delay used to match the expectation symbol animation
        
        [SerializeField]
        float soaringWildsExpectRowDelayMultiplier = 0.2f; //Delay used for each row
        
        [SerializeField] 
        private TextMeshPro prizeValue;
        public Transform PrizeText => prizeValue.transform;

        /// <summary>
        /// Captured once in Awake, before any scaling, so it is the size that resets and the
        /// soaring-wild coroutine return to.
        /// </summary>
        Vector3 defaultGridSlotScale;
        
        int prize;
        public SpriteRenderer BGMask;

        protected override void Awake()
        {
            base.Awake();
            defaultGridSlotScale = transform.localScale;
        }
        
        public override void Appear(bool immediate = false) 
        {
            base.Appear(immediate);
            // Symbol rendering is switched back on after the base appear, for both the immediate
            // and the animated path.
            SlotSymbol.renderEnabled = true;
        }
        
        public void SetPrize(int value)
        {
            prize = value;
        }

        public override void AppearRaw() 
        {
            base.AppearRaw();
            SlotSymbol.renderEnabled = true;
            
            // Only wild symbols are scaled on a raw appear. With the default field value, they
            // drop to 0.75 of unit scale.
            if(Symbol == SymbolType.wild)
            {
                transform.localScale = Vector3.one * expectationAppearScale;
            }
            
        }

        public void SetSlotColor(Color darkenedColorInCollector)
        {
            SpriteRenderer.color = darkenedColorInCollector;
        }

        /// <summary>
        /// Shows the prize text and whitens the cell only for a positive value. Zero or less hides
        /// the text and leaves the current colour.
        /// </summary>
        public void HighlightSlot(int value)
        {
            ShowPrize(value);
            if (value > 0)
            {
                SetSlotColor(Color.white);
            }

        }

        public void ShowPrize(int value)
        {
            // The prize is stored even when it is not shown, so SlotPrize also reflects values of
            // zero or less.
            prize = value;
            if (value > 0)
            {
                prizeValue.gameObject.SetActive(true);
                prizeValue.text = PulltabsUtility.FormatCash(value, false);
            }
            else
            {
                prizeValue.gameObject.SetActive(false);
            }
        }

        public override void SetSortingOrder(int sortingOrder)
        {
            base.SetSortingOrder(sortingOrder);
            if (prizeValue != null)
            {
                // Keeps the prize text two sorting orders above the slot's order, so it is drawn
                // above renderers at that order. The null check allows slots with no prize text
                // assigned.
                prizeValue.sortingOrder = sortingOrder + 2;
            }
        }

        public void AppearForHnR(bool setDark)
        {
            Appear();
            // darkenColor comes from the base slot; the cell is tinted with it when setDark is
            // true and left white otherwise.
            SetSlotColor(setDark ? darkenColor : Color.white);
        }

        public void HideForHnR()
        {
            // Hides the slot and leaves it darkened, so a later AppearForHnR decides whether it
            // comes back dark or white.
            base.Hide();
            SetSlotColor(darkenColor);
        }

        public override void Expect()
        {
            base.Expect();
            // Expectation both plays the symbol's expectation and keeps the slot focused.
            // StopExpect keeps that focus after stopping.
            SetFocused(true, true);
        }

        public void StopExpect()
        {
            var slotSymbol = GetSlotSymbol<BFGridSlotSymbol>();
            slotSymbol.StopExpect();
            SetFocused(true, true);
        }

        public void PlayIdleBreaker()
        {
            var slotSymbol = GetSlotSymbol<BFGridSlotSymbol>();
            // The animation is reset first, and the idle breaker plays only while the symbol's
            // GameObject is active.
            slotSymbol.ResetAnimation();
            if (slotSymbol.gameObject.active)
            {
                slotSymbol.PlayIdleBreaker();
            }
        }
        
        public void PlayUpgrade(SymbolType type)
        {
            var slotSymbol = GetSlotSymbol<BFGridSlotSymbol>();
            // Any running animation is reset before the upgrade plays. The symbol itself swaps to
            // the new type when the upgrade ends.
            slotSymbol.ResetAnimation();
            slotSymbol.PlayUpgrade(type);
        }
        
        /// <summary>
        /// Lets callers skip symbols that have no idle-breaker clip before calling PlayIdleBreaker.
        /// </summary>
        public bool SymbolHasIdleAnimationBreaker()
        {
            var slotSymbol = GetSlotSymbol<BFGridSlotSymbol>();
            return slotSymbol.HasIdleBreakerAnimation();
        }

        public override void ResetAnimation()
        {
            base.ResetAnimation();
            // Restores the scale captured in Awake, undoing the wild shrink from AppearRaw.
            transform.localScale = defaultGridSlotScale;
        }

        public void StopSoaringWildExpectationScale()
        {
            StartCoroutine(StopSoaringWildExpectationCoroutine());
        }

        IEnumerator StopSoaringWildExpectationCoroutine()
        {
            // The wait grows with the row. With the defaults, a slot in row 2 waits 0.8 + 2 * 0.2
            // = 1.2 seconds before easing back to its default scale with a quartic ease-out.
            yield return WaitForSecondsCustom.Get(soaringWildsExpectAnimEndDelay + (GetCoords().y * soaringWildsExpectRowDelayMultiplier));
            transform.ScaleTo(this, AnimRoutineConfigVector3.Get(), defaultGridSlotScale,
                Interpolator.Get(QuavoVia.Easing.EaseStyle.QuartEaseOut), null);
        }
    }
    
    public class BFGridSlotSymbol : BFGridSlotSymbolBase
    {
        private readonly IDDescriptor expectationIDDescriptor = new IDDescriptor("expectation");
        protected IDDescriptor idleBreakerIDDescriptor = new IDDescriptor("idlebreaker");
        protected IDDescriptor m_UpgradeBreakerIDDescriptor = new IDDescriptor("upgrade");
        
        /// <summary>
        /// Must be assigned, and must return a BFExpectationAnimation, before Expect runs, since
        /// the result is used without a null check.
        /// </summary>
        [HideInInspector]
        public SlotSymbolAnimationBehaviour expectationAnimationBehaviour;
        BFExpectationAnimation expectationAnimation;

        public override void Expect()
        {
            base.Expect();
            expectationAnimation =
                expectationAnimationBehaviour.GetAnimation() as BFExpectationAnimation;
            expectationAnimation.Play(this);
            
            // Scatters also play their sprite "expectation" clip once on top of the generic
            // expectation animation.
            if(Symbol == SymbolType.Scatter)
            {
                spriteAnimationController.Play(
                    expectationIDDescriptor.idHash,
                    GetSymbolHash(),
                    1, false, -1, null, null, null,
                    Singleton<AbstractGameController>.Instance);
            }
        }

        public override void ResetAnimation()
        {
            base.ResetAnimation();
            // Stops any expectation during a reset, so its animation is stopped and released
            // rather than left running.
            StopExpect();
        }

        /// <summary>
        /// Can be called repeatedly or with nothing running. The null-conditional calls skip a
        /// missing animation, and the field is cleared so it is released only once.
        /// </summary>
        public void StopExpect()
        {
            expectationAnimation?.Stop(this);
            expectationAnimation?.Release();
            expectationAnimation = null;
            
            // Scatters are also set back to their idle clip at frame 0.
            if(Symbol == SymbolType.Scatter)
            {
                spriteAnimationController.SetAnimation(
                    idleIDDescriptor.idHash,
                    GetSymbolHash(),
                    0,
                    false);
            }
        }

        /// <summary>
        /// `loops` is passed straight to the controller. When the clip completes, the callback
        /// briefly marks the controller as externally controlled, rewinds it to normalized time 0,
        /// then gives control back.
        /// </summary>
        public void PlayIdleBreaker(int loops = 0)
        {
            spriteAnimationController.Play(
                idleBreakerIDDescriptor.idHash,
                GetSymbolHash(),
                1, false, loops, null, null, () =>
                {
                    spriteAnimationController.externalControlled = true;
                    spriteAnimationController.SetNormalizedTime(0);
                    spriteAnimationController.externalControlled = false;
                });
        }

        /// <summary>
        /// Once the upgrade clip completes, the controller is rewound the same way, the symbol
        /// switches to `type`, and the new symbol's idle breaker starts with loops set to -1.
        /// </summary>
        public void PlayUpgrade(SymbolType type)
        {
            spriteAnimationController.Play(
                m_UpgradeBreakerIDDescriptor.idHash,
                GetSymbolHash(),
                1, false, 0, null, null, () =>
                {
                    spriteAnimationController.externalControlled = true;
                    spriteAnimationController.SetNormalizedTime(0);
                    spriteAnimationController.externalControlled = false;
                    // The symbol changes only in the completion callback, so the old symbol stays
                    // visible for the whole upgrade clip.
                    Symbol = type;
                    this.PlayIdleBreaker(-1);
                });
        }


        public bool HasIdleBreakerAnimation()
        {
            // Only the first animation definition found for this symbol's hash is searched. No
            // definitions, or a null first one, gives false.
            var objects = spriteAnimationController.Library.GetObjects(GetSymbolHash());
            if (objects.Count > 0)
            {
                var animDef = objects[0];
                if (animDef != null)
                {
                    for (int i = 0; i < animDef.Animations.Count; i++)
                    {
                        if (animDef.Animations[i].HashID.Equals(idleBreakerIDDescriptor.idHash))
                            return true;
                    }
                }
            }

            return false;
        }
    }
        
}
