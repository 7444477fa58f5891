using System.Collections.Generic;
using UnityEngine;
using SlotsGame.SharedResources;

namespace DoubleEagle
{
    /// <summary>
    /// Grid data of one round. The base round also builds grid data for each free play; those are
    /// flagged so that bonus and prize parsing after an instant win applies to the base round only.
    /// </summary>
    public class DE_GridData : AbstractGridData
    {
        private readonly bool isFreeplays;

        public bool hasAnticipation { get; private set; }
        public bool HasCollectorFeature { get; private set; }

        /// <summary>
        /// Eagle fishing picks come from the first winline: its slot count minus 2, at least 1.
        /// Five slots give 3 picks; no winline gives 0.
        /// </summary>
        public int eagleFishingPicks
        {
            get
            {
                if (winlinesData == null || winlinesData.Length == 0)
                    return 0;

                return Mathf.Max(winlinesData[0].slotIndexes.Count - 2, 1);
            }
        }

        public DE_GridData(bool isFreeplays, PaytableValues paytableValues)
        {
            this.isFreeplays = isFreeplays;
            this.paytableValues = paytableValues;
        }

        public DE_GridData(
            string json, Vector2Int revealDirection, bool includeTopSymbols, bool useScatter, bool columnReveal,
            List<SymbolType> expectationSymbols,
            List<SymbolType> removedSymbolsForScatterExpectations = null, PaytableValues paytableValues = null)
            : base(json, revealDirection, includeTopSymbols, useScatter, columnReveal, expectationSymbols,
                removedSymbolsForScatterExpectations, paytableValues)
        {
            // A missing "anticipation" key, or no gameplay at all, means no anticipation.
            hasAnticipation = gameplayRawData != null && gameplayRawData.ContainsKey("anticipation")
                && ParseToBool(gameplayRawData["anticipation"]);
        }

        /// <summary>
        /// The base parse drops bonus and prizes on an instant win; the base round reads them
        /// anyway.
        /// </summary>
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
                    winlinesData = ParsePrizes(play["prizes"], substitutionData != null ? substitutionData.prizeSymbols : symbols);
                }

                ParseAdditionalPlayFeatures(play);
            }
        }

        /// <summary>
        /// A "bonus" of "collect" in the gameplay marks the collector feature. Without the key the
        /// previous value stays.
        /// </summary>
        protected override void ParseAdditionalGameplayFeatures(Dictionary<string, object> gamePlay, ref bool customSymbolOrder)
        {
            base.ParseAdditionalGameplayFeatures(gamePlay, ref customSymbolOrder);

            if (gamePlay.ContainsKey("bonus"))
            {
                HasCollectorFeature = gamePlay["bonus"] as string == "collect";
            }
        }

        protected override void SetFreePlaysValues(AbstractGridData gridDataPlay, Dictionary<string, object> fpPlay)
        {
            gridDataPlay.SetPlayValues(fpPlay, true, true);
        }

        protected override AbstractGridData[] CreateFreeplaysPlaysGridData(int plays)
        {
            AbstractGridData[] playsGridData = new DE_GridData[plays];
            for (int i = 0; i < playsGridData.Length; i++)
            {
                playsGridData[i] = new DE_GridData(true, paytableValues);
            }

            return playsGridData;
        }

        /// <summary>
        /// On top of the base free plays: each play's "freeplays_award" (extra plays won) and a
        /// 5 x 3 table of linked prizes, [column][row], zero where no linked prize lands.
        /// </summary>
        protected override void ParseFreeplaysValues(Dictionary<string, object> play)
        {
            base.ParseFreeplaysValues(play);

            if (!play.ContainsKey("freeplays"))
                return;

            List<object> serializedPlays = play["freeplays"] as List<object>;
            DE_FreeplaysData data = new DE_FreeplaysData
            {
                initialPlays = freeplaysData.initialPlays,
                resetValues = freeplaysData.resetValues,
                bounds = freeplaysData.bounds,
                multipliers = freeplaysData.multipliers,
                plays = freeplaysData.plays,
                awards = new int[serializedPlays.Count],
                prizes = new List<List<List<int>>>()
            };

            for (int i = 0; i < serializedPlays.Count; i++)
            {
                Dictionary<string, object> fpPlay = (serializedPlays[i] as Dictionary<string, object>)["play"] as Dictionary<string, object>;

                if (fpPlay.ContainsKey("gameplay"))
                {
                    Dictionary<string, object> gamePlay = fpPlay["gameplay"] as Dictionary<string, object>;
                    if (gamePlay.ContainsKey("freeplays_award"))
                        data.awards[i] = ParseToInt(gamePlay["freeplays_award"]);
                }

                List<List<int>> linkedPrizes = new List<List<int>>();
                for (int column = 0; column < 5; column++)
                {
                    linkedPrizes.Add(new List<int> { 0, 0, 0 });
                }

                if (fpPlay.ContainsKey("linked_prizes"))
                {
                    data.rawPlayPrize = ParseToInt(fpPlay["freeplays_raw_play_prize"]);

                    // Later entries overwrite earlier ones on the same cell.
                    foreach (object entry in fpPlay["linked_prizes"] as List<object>)
                    {
                        Dictionary<string, object> linkedPrize = entry as Dictionary<string, object>;
                        int prize = linkedPrize.ContainsKey("prize") ? ParseToInt(linkedPrize["prize"]) : 0;

                        if (linkedPrize.ContainsKey("symbols"))
                        {
                            SetFlaggedCells(linkedPrize["symbols"], linkedPrizes, prize);
                        }
                    }
                }

                data.prizes.Add(linkedPrizes);
            }

            freeplaysData = data;
        }

        /// <summary>
        /// Writes prize into every cell flagged true. The serialized grid must fit inside cells.
        /// </summary>
        private void SetFlaggedCells(object serialized, List<List<int>> cells, int prize)
        {
            List<object> columns = (List<object>)serialized;
            for (int x = 0; x < columns.Count; x++)
            {
                List<object> rows = (List<object>)columns[x];
                for (int y = 0; y < rows.Count; y++)
                {
                    if (ParseToBool(rows[y]))
                    {
                        cells[x][y] = prize;
                    }
                }
            }
        }
    }
}
