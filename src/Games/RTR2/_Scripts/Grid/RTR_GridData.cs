/*
 * Builds RTR grid data from a ticket JSON string. It deserializes a SampleTicketModel, keeps the
 * scatter expectation symbols and hands every setting to the base ConfigGridData. When the base
 * parses symbol names, the SymbolParser override maps four bag codes before falling back to the
 * default mapping. SetPlayValues adds a copy of the raw gameplay dictionary and a parsed bonus
 * index on top of the base play parsing.
 */
using System.Collections.Generic;
using com.telbeno.common.log;
using UnityEngine;
using Grid.OldModularGrid;
using SlotsGame.SharedResources;

#pragma warning disable 618
namespace Games.RTR2._Scripts.Grid
{
    public class RTR_GridData : GridData
    {
        public core.models.SampleTicketModel currentTicket { get; private set; }
        private static readonly ILog log = LoggerFactory.getLogger(typeof(RTR_GridData));
        /// <summary>
        /// Only the full constructor sets this, and GetScatterExpectationsSymbols hands out copies
        /// of it.
        /// </summary>
        private readonly List<SymbolType> expectationSymbols;
        
        /// <summary>
        /// CreateFreeplaysPlaysGridData uses this constructor, which leaves currentTicket and
        /// expectationSymbols unset.
        /// </summary>
        public RTR_GridData() {}

        public RTR_GridData(string json,
            Vector2Int revealDirection,
            bool includeTopSymbols,
            bool useScatter,
            bool columnReveal,
            List<SymbolType> expectationSymbolsParam,
            List<SymbolType> removedSymbolsForScatterExpectations = null,
            PaytableValues paytableValues = null)
        {
            currentTicket = PulltabsUtility.Deserialize<core.models.SampleTicketModel>(json, true);
            // This is stored before ConfigGridData runs, so that GetScatterExpectationsSymbols
            // does not see null if the base configuration calls it.
            expectationSymbols = expectationSymbolsParam;
            
            ConfigGridData(
                json,
                revealDirection,
                includeTopSymbols,
                useScatter,
                columnReveal,
                expectationSymbolsParam,
                removedSymbolsForScatterExpectations,
                paytableValues);
        }

        protected override List<SymbolType> GetScatterExpectationsSymbols()
        {
            // A new list is returned, so callers can change it without altering the stored
            // symbols.
            return new List<SymbolType>(expectationSymbols);
        }

        protected override bool SymbolParser(string serializedType, ref SymbolType mappedSymbol)
        {
            // Lowercasing makes matching case-insensitive. For example, "P22" becomes "p22", maps
            // to BlueBag and returns true. Names that don't match go to the base parser, which
            // decides the return value.
            string lowerSymbolName = serializedType.ToLower();
            
            if (lowerSymbolName.Equals("p20"))
            {
                mappedSymbol = RTR_GameController.PinkBag;
                return true;
            }

            if (lowerSymbolName.Equals("p21"))
            {
                mappedSymbol = RTR_GameController.RedBag;
                return true;
            }
            
            if (lowerSymbolName.Equals("p22"))
            {
                mappedSymbol = RTR_GameController.BlueBag;
                return true;
            }

            if (lowerSymbolName.Equals("p23"))
            {
                mappedSymbol = RTR_GameController.GreenBag;
                return true;
            }
            
            return base.SymbolParser(serializedType, ref mappedSymbol);
        }
        
        
        protected override AbstractGridData[] CreateFreeplaysPlaysGridData(int plays)
        {
            // One empty instance is made per play, so a plays value of 0 gives an empty array.
            var gridDatas = new RTR_GridData[plays];
            for (int i = 0; i < gridDatas.Length; i++)
            {
                gridDatas[i] = new RTR_GridData();
            }
            return gridDatas;
        }

        public override void SetPlayValues(Dictionary<string, object> play,
            bool forceInternalSymbolParse = false,
            bool bypassDefaultInstantWinParsing = false)
        {
            // Base parsing runs first, and the code below only adds gameplayRawData and
            // bonusIndex.
            base.SetPlayValues(play, forceInternalSymbolParse, bypassDefaultInstantWinParsing);
            if(play.ContainsKey("gameplay"))
            {
                var gameplayDic = play["gameplay"] as Dictionary<string, object>;
                // The dictionary copy constructor copies the entries, so later changes to the
                // incoming gameplay map do not alter gameplayRawData. Nested values are still
                // shared.
                gameplayRawData =
                    new Dictionary<string, object>(gameplayDic);
                // The bonus is parsed only when the play also has a gameplay entry.
                if (play.ContainsKey("bonus"))
                {
                    bonusIndex = ParseBonus(play["bonus"]);
                }
            }
            
        }

    }
}
