/*
 * Builds WFD grid data from hand-written server JSON and checks how the symbols, win lines,
 * collect event, free plays and scatter expectations come out of it. Read is the one entry point,
 * and WFD2GridTests also calls it. Read needs a WFD controller to be the current
 * AbstractGameController, so it creates one unless one is already there. Read wraps each play in
 * the same ticket, so every result carries ticket id 7 and a total prize of 30.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _Core._Scripts;
using Games.WFD2._Scripts;
using SlotsGame.SharedResources;
using UnityEngine;
using Xunit;

namespace Program.Tests.WFD2
{
    /// <summary>
    /// The WFD game's grid data read from a play result as the server sends it, with the game's
    /// controller on a GameObject as the scene holds it (its server data naming no expectation
    /// definitions).
    /// </summary>
    public class WFD2GridDataTests
    {
        /// <summary>
        /// Five inner arrays of three symbols each, which read as 5 columns by 3 rows. The first
        /// entry of each inner array gives the top row: p1, p1, p1, p7, p3.
        /// </summary>
        internal const string Row3 = "[[\"p1\",\"p2\",\"wild\"],[\"p1\",\"p3\",\"p4\"],[\"p1\",\"p5\",\"p6\"],[\"p7\",\"p8\",\"p2\"],[\"p3\",\"p4\",\"p5\"]]";
        /// <summary>
        /// Marks the top cell of the first three columns, so the line covers slots 0, 1 and 2.
        /// </summary>
        const string TopRowLine = "[[true,false,false],[true,false,false],[true,false,false],[false,false,false],[false,false,false]]";

        internal static WFD_GridData Read(string play, bool useScatter = false, List<SymbolType> expectationSymbols = null)
        {
            // Reading the property configures HydraLogger once per process before any game code
            // runs.
            _ = TestSupport.LogFolder;
            // Creates the controller only when the current instance is not already a WFD one, so
            // repeated reads reuse it.
            if (!(AbstractGameController.Instance is WFD_GameController))
            {
                var controller = new GameObject("WFD_GameController").AddComponent<WFD_GameController>();
                var serverData = new GameServerData();
                // Sets the private field to an empty array so the server data names no expectation
                // definitions.
                typeof(GameServerData).GetField("expectationDefinitions", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(serverData, new ExpectationDefinition[0]);
                controller.fallbackServerData = serverData;
            }
            // The fixed ticket gives every result ticket id 7 and a total prize of 30, which the
            // tests check.
            string json = "{\"prize_index\":0,\"ticket\":{\"id\":7,\"sample_id\":1,\"total_prize\":30},\"play\":" + play + "}";
            // A null expectationSymbols becomes an empty list.
            return new WFD_GridData(json, Vector2Int.one, false, useScatter, true, expectationSymbols ?? new List<SymbolType>());
        }

        [Fact]
        public void SymbolsMapRowByRowAndTheLinePaysItsSymbol()
        {
            var data = Read("{\"symbols\":" + Row3 + ",\"prizes\":[{\"prize\":30,\"line\":1,\"symbols\":" + TopRowLine + "}]}");

            // Five inner arrays of three give bounds (5, 3).
            Assert.Equal(new Vector2Int(5, 3), data.bounds);
            Assert.Equal(new[] { SymbolType.p1, SymbolType.p1, SymbolType.p1, SymbolType.p7, SymbolType.p3 }, data.symbols.Take(5).ToArray());
            // Index = row * 5 + column, so symbols[5] is row 1 of column 0 (p2) and symbols[10] is
            // row 2 of column 0 (wild).
            Assert.Equal(SymbolType.p2, data.symbols[5]);
            Assert.Equal(SymbolType.wild, data.symbols[10]);
            var line = Assert.Single(data.winlinesData);
            Assert.Equal(new[] { 0, 1, 2 }, line.slotIndexes);
            Assert.Equal(SymbolType.p1, line.symbol);
            Assert.Equal(30, line.prize);
            Assert.Equal(7, data.currentTicket.ticket.id);
        }

        [Fact]
        public void CollectEventTakesTheBonusAsItsCollectorSymbol()
        {
            var data = Read("{\"symbols\":" + Row3 + ",\"gameplay\":{\"bonus\":\"bonus2\",\"collectable_event\":{\"collectable_coordinates\":[[2,1],[4,0]]}}}");

            var collectables = Assert.IsType<WFD_CollectablesData>(data.collectablesData);
            Assert.Equal(SymbolType.bonus2, collectables.CollectableType);
            Assert.Equal(new[] { new Vector2Int(2, 1), new Vector2Int(4, 0) }, collectables.coordsList);
        }

        [Fact]
        public void FreePlaysKeepTheirPrizesAwardsWildsAndLinkedCells()
        {
            string freeplay = "{\"play\":{\"symbols\":[[\"wild\",\"p2\",\"p3\"],[\"wild\",\"p3\",\"p4\"],[\"p1\",\"p5\",\"p6\"],[\"p7\",\"p8\",\"p2\"],[\"p3\",\"p4\",\"p5\"]]," +
                "\"prizes\":[{\"prize\":20,\"symbols\":" + TopRowLine + "},{\"prize\":5,\"symbols\":[[false,false,false],[false,true,false],[false,false,false],[false,false,false],[false,false,false]]}]," +
                "\"gameplay\":{\"freeplays_award\":2},\"freeplays_raw_play_prize\":50," +
                "\"linked_prizes\":[{\"prize\":50,\"symbols\":[[false,true,false],[false,false,false],[false,false,false],[false,false,false],[false,false,false]]}]}}";
            var data = Read("{\"symbols\":" + Row3 + ",\"bonus\":\"bonus1\",\"gameplay\":{\"freeplays_initial_count\":8},\"freeplays\":[" + freeplay + "]}");

            var freeplays = Assert.IsType<WFD_FreeplaysData>(data.freeplaysData);
            Assert.Equal(8, freeplays.initialPlays);
            // The play's total is the sum of its prizes: 20 + 5 = 25.
            Assert.Equal(25, freeplays.plays[0].totalPrize);
            Assert.Equal(50, freeplays.rawPlayPrize);
            // The linked prize of 50 sits at column 0, row 1, and every other cell stays 0.
            Assert.Equal(50, freeplays.prizes[0][0][1]);
            Assert.Equal(0, freeplays.prizes[0][0][0]);

            var play = data.WFDfreeplaysData.plays[0];
            Assert.True(play.expandedWild);
            Assert.Equal(2, play.playsAward);
            Assert.Equal(8, data.WFDfreeplaysData.initialPlaysCount);
            Assert.Equal(50, data.currentTicket.play.freeplays[0].play.linked_prizes[0].prize);
        }

        [Fact]
        public void ScatterExpectationIsValidOnlyPastThreeSymbols()
        {
            string three = "[[\"bonus1\",\"p2\",\"p3\"],[\"p1\",\"bonus1\",\"p4\"],[\"p1\",\"p5\",\"bonus1\"],[\"p7\",\"p8\",\"p2\"],[\"p3\",\"p4\",\"p5\"]]";
            string four = "[[\"bonus1\",\"p2\",\"p3\"],[\"p1\",\"bonus1\",\"p4\"],[\"p1\",\"p5\",\"bonus1\"],[\"bonus1\",\"p8\",\"p2\"],[\"p3\",\"p4\",\"p5\"]]";
            var scatter = new List<SymbolType> { SymbolType.bonus1 };

            var atThree = Assert.Single(Read("{\"symbols\":" + three + "}", true, scatter).expectationsData);
            var atFour = Assert.Single(Read("{\"symbols\":" + four + "}", true, scatter).expectationsData);

            // Three bonus1 symbols do not make the expectation valid, but four do.
            Assert.False(atThree.valid);
            Assert.True(atFour.valid);
            Assert.True(atFour.scatterExpectation);
            Assert.Equal(SymbolType.bonus1, atFour.symbol);
            // The raw indexes hold all four scatter cells, while the slot indexes hold only three.
            Assert.Equal(4, atFour.rawSlotIndexes.Length);
            Assert.Equal(3, atFour.slotIndexes.Length);
        }
    }
}
