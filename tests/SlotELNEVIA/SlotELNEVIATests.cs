/*
 * Tests the ELNEVIA slot's grid data parsing on hand-built server plays: dictionaries with a 5 x 3
 * symbol grid sent as columns of rows, prize entries whose own grid marks the cells they cover,
 * and optional bonus, gameplay and free-play sections. Helpers build these plays, and a paytable
 * whose non-public logic fields are set by reflection. The tests check symbol indexing, winline
 * order and group keys, free-play rounds with linked prizes, instant wins, pot picks and collector
 * picks, and that the game's components derive from the shared framework's types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Slot.ELNEVIA;
using SlotsGame.SharedResources;
using UnityEngine;
using Xunit;

namespace Program.Tests.SlotELNEVIA
{
    public class SlotELNEVIATests
    {
        /// <summary>Exposes the grid data's free-play parse, which the ticket constructor runs.</summary>
        class FreeplaysProbe : FG2Slot_GridData
        {
            /// <summary>
            /// The base constructor gets the same arguments the other tests use for a plain grid
            /// data: false and no paytable.
            /// </summary>
            public FreeplaysProbe() : base(false, null) { }
            /// <summary>
            /// A public wrapper so the tests can run the free-play parse alone, without building a
            /// whole ticket.
            /// </summary>
            public void Parse(Dictionary<string, object> play) => ParseFreeplaysValues(play);
        }

        /// <summary>A 5 x 3 grid as the server sends it: a list of columns, each a list of rows.</summary>
        static List<object> Grid(Func<int, int, object> cell) =>
            Enumerable.Range(0, 5).Select(x => (object)Enumerable.Range(0, 3).Select(y => cell(x, y)).ToList()).ToList();

        /// <summary>
        /// A line prize: its symbols entry is a grid of booleans in the same column-then-row
        /// layout, true on the cells the line covers.
        /// </summary>
        static Dictionary<string, object> Line(int prize, Func<int, int, bool> onLine) => new Dictionary<string, object>
        {
            ["kind"] = "line", ["prize"] = prize, ["symbols"] = Grid((x, y) => onLine(x, y)),
        };

        /// <summary>A paytable whose main and first bonus logic each hold one symbol group.</summary>
        static PaytableValues Paytable(string mainGroup, string bonusGroup)
        {
            var paytable = new PaytableValues();
            // Each logic is parsed from a JSON object with a groups map, where each key names the
            // symbol a group reports and its list holds the symbols it covers.
            PaytableValues.Logic Logic(string group) => new PaytableValues.Logic(JsonNode.Parse("{\"groups\":" + group + "}"));
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // mainLogic and bonusesLogic are non-public, so reflection sets them; bonusesLogic
            // gets a one-entry array holding the bonus group's logic.
            typeof(PaytableValues).GetField("mainLogic", flags).SetValue(paytable, Logic(mainGroup));
            typeof(PaytableValues).GetField("bonusesLogic", flags).SetValue(paytable, new[] { Logic(bonusGroup) });
            return paytable;
        }

        [Fact]
        public void GameComponentsAreTheFrameworksOnAGameObject()
        {
            var go = new GameObject("elnevia");
            try
            {
                // All the components go onto one object, which the finally block destroys even
                // when an assertion fails.
                Assert.IsAssignableFrom<AbstractGrid>(go.AddComponent<FG2Slot_Grid>());
                Assert.IsAssignableFrom<AbstractGridSlot>(go.AddComponent<FG2Slot_GridSlot>());
                Assert.IsAssignableFrom<BonusBase>(go.AddComponent<FG2Slot_HnRBonus>());
                Assert.IsAssignableFrom<BonusBase>(go.AddComponent<FG2Slot_PickPotBonus>());
                Assert.IsAssignableFrom<BonusBase>(go.AddComponent<FG2Slot_WheelBonus>());
                Assert.IsAssignableFrom<AbstractVideoDeckWindow>(go.AddComponent<FG2Slot_ExtendedPlaysVideoDeckWindow>());
                Assert.IsAssignableFrom<AbstractGrowingWin>(go.AddComponent<FG2Slot_GrowingWin>());
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        [Fact]
        public void PlayResultMapsSymbolsRowByRowAndOrdersWinlinesByRow()
        {
            var data = new FG2Slot_GridData(false, null);
            data.SetPlayValues(new Dictionary<string, object>
            {
                ["symbols"] = Grid((x, y) => y == 0 ? (x == 3 ? "WILD" : "p1") : y == 1 ? "p2" : "bonus"),
                ["prizes"] = new List<object> { Line(20, (x, y) => y == 1), Line(50, (x, y) => y == 0 && x < 4) },
            });

            // The bounds are 5 columns by 3 rows; with the row-major index, column 3 of row 0 is 3
            // (the WILD), column 0 of row 1 is 5, and column 4 of row 2 is 4 + 2 * 5 = 14.
            Assert.Equal(new Vector2Int(5, 3), data.bounds);
            // Row-major: index = column + row * 5; the server's names are read lowercased.
            Assert.Equal(SymbolType.wild, data.symbols[3]);
            Assert.Equal(SymbolType.p2, data.symbols[5]);
            Assert.Equal(SymbolType.bonus, data.symbols[14]);

            // The 50 prize lies on row 0 and the 20 prize on row 1, so ordering by row puts 50
            // first although it was listed second.
            Assert.Equal(new[] { 50, 20 }, data.winlinesData.Select(w => w.prize));
            // The first line covers columns 0 to 3 of row 0, whose indexes are the column numbers
            // themselves.
            Assert.Equal(new List<int> { 0, 1, 2, 3 }, data.winlinesData[0].slotIndexes);
            // The wild takes the line's first symbol.
            Assert.Equal(SymbolType.p1, data.winlinesData[0].symbol);
            // Its cells run along a row, so the direction is one column step and no row step.
            Assert.Equal(new Vector2Int(1, 0), data.winlinesData[0].direction);
            // Pot picks follow the first winline: four slots give two.
            Assert.Equal(2, data.PotPicks);
        }

        [Fact]
        public void MixedLineTakesItsGroupKeyFromTheMainOrSecondBonusLogic()
        {
            // Each play has p2 in column 0 and p3 elsewhere, so the three-cell line on row 0 reads
            // p2, p3, p3 and needs a group to give it one symbol.
            Dictionary<string, object> Play(string bonus) => new Dictionary<string, object>
            {
                ["symbols"] = Grid((x, y) => x == 0 ? "p2" : "p3"),
                ["bonus"] = bonus,
                ["prizes"] = new List<object> { Line(30, (x, y) => y == 0 && x < 3) },
            };
            // The main logic groups p2 and p3 under p1; the bonus logic groups only p2 under p4.
            var paytable = Paytable("{\"p1\":[\"p2\",\"p3\"]}", "{\"p4\":[\"p2\"]}");

            var main = new FG2Slot_GridData(false, paytable);
            main.SetPlayValues(Play("bonus1"));
            var secondBonus = new FG2Slot_GridData(false, paytable);
            secondBonus.SetPlayValues(Play("bonus2"));
            var outOfGroup = new FG2Slot_GridData(false, Paytable("{\"p1\":[\"p5\"]}", "{}"));
            outOfGroup.SetPlayValues(Play("bonus1"));

            // With bonus1 the main group holding both symbols gives p1; with bonus2 the bonus
            // logic's p4 group is used although it lists only p2; where no group holds them, the
            // line keeps its first symbol, p2.
            Assert.Equal(SymbolType.p1, main.winlinesData[0].symbol);
            Assert.Equal(SymbolType.p4, secondBonus.winlinesData[0].symbol);
            Assert.Equal(SymbolType.p2, outOfGroup.winlinesData[0].symbol);
        }

        /// <summary>
        /// Builds one free-play round under a play key: an all-p1 grid, lines of 5 on row 2 and 7
        /// on row 1, and a gameplay block whose columns set the round's width.
        /// </summary>
        static Dictionary<string, object> FreePlay(int award, int columns, params Dictionary<string, object>[] linkedPrizes)
        {
            var play = new Dictionary<string, object>
            {
                ["symbols"] = Grid((x, y) => "p1"),
                ["prizes"] = new List<object> { Line(5, (x, y) => y == 2), Line(7, (x, y) => y == 1) },
                ["gameplay"] = new Dictionary<string, object>
                {
                    ["freeplays_award"] = award, ["freeplays_reset"] = 3, ["columns"] = columns, ["rows"] = 3, ["multiplier"] = 2,
                },
            };
            // Only rounds given linked prizes also carry a raw play prize of 90.
            if (linkedPrizes.Length > 0)
            {
                play["linked_prizes"] = linkedPrizes.Cast<object>().ToList();
                play["freeplays_raw_play_prize"] = 90.0;
            }
            return new Dictionary<string, object> { ["play"] = play };
        }

        /// <summary>
        /// A linked prize marks its one cell with a grid that is true only at the given column and
        /// row.
        /// </summary>
        static Dictionary<string, object> Linked(double prize, int column, int row) => new Dictionary<string, object>
        {
            ["prize"] = prize, ["symbols"] = Grid((x, y) => x == column && y == row),
        };

        [Fact]
        public void FreePlaysCarryTheirRoundsAwardsAndLinkedPrizes()
        {
            var data = new FreeplaysProbe();
            data.Parse(new Dictionary<string, object>
            {
                ["gameplay"] = new Dictionary<string, object> { ["freeplays_initial_count"] = 3 },
                ["freeplays"] = new List<object> { FreePlay(2, 5, Linked(40, 0, 1), Linked(10, 3, 2), Linked(25, 3, 2)), FreePlay(0, 6) },
            });

            var freeplays = Assert.IsType<FG2Slot_FreeplaysData>(data.freeplaysData);
            Assert.Equal(3, freeplays.initialPlays);
            // Two rounds are given, so PlaysCount is 2, and each array below holds one entry per
            // round in the same order.
            Assert.Equal(2, freeplays.PlaysCount);
            Assert.Equal(new[] { 2, 0 }, freeplays.awards);
            Assert.Equal(new[] { 3, 3 }, freeplays.resetValues);
            Assert.Equal(new[] { 2, 2 }, freeplays.multipliers);
            // The second round was built with 6 columns, so its bounds follow its gameplay block
            // and not the 5-column symbol grid.
            Assert.Equal(new Vector2Int(6, 3), freeplays.bounds[1]);
            Assert.Equal(90, freeplays.rawPlayPrize);

            // Each round is the game's own grid data, totals its winlines and carries no expectation.
            var round = Assert.IsType<FG2Slot_GridData>(freeplays.plays[0]);
            // The round's total is its two lines, 5 + 7 = 12.
            Assert.Equal(12, round.totalPrize);
            Assert.Empty(round.expectationsData);
            // Winlines of a round are ordered by row too.
            Assert.Equal(new[] { 7, 5 }, round.winlinesData.Select(w => w.prize));

            // prizes[play][column][row]; a later linked prize on the same cell overwrites.
            Assert.Equal(40, freeplays.prizes[0][0][1]);
            // Cell (3, 2) received 10 and then 25 and keeps 25, so the first round sums to 40 + 25
            // = 65, not 75.
            Assert.Equal(25, freeplays.prizes[0][3][2]);
            Assert.Equal(65, freeplays.prizes[0].SelectMany(c => c).Sum());
            // The second round had no linked prizes, so every one of its cells stays 0.
            Assert.All(freeplays.prizes[1].SelectMany(c => c), prize => Assert.Equal(0, prize));
        }

        [Fact]
        public void PlayWithoutFreePlaysKeepsNoFreePlayData()
        {
            var data = new FreeplaysProbe();
            data.Parse(new Dictionary<string, object> { ["symbols"] = Grid((x, y) => "p1") });
            // Without a freeplays list the parse leaves freeplaysData null rather than an empty
            // object.
            Assert.Null(data.freeplaysData);
        }

        /// <summary>
        /// The bonus is bonus3 and the gameplay bonus is collect, and an instant-win prize is
        /// listed before a line prize.
        /// </summary>
        static Dictionary<string, object> InstantWinPlay() => new Dictionary<string, object>
        {
            ["symbols"] = Grid((x, y) => "p1"),
            ["bonus"] = "bonus3",
            ["gameplay"] = new Dictionary<string, object> { ["bonus"] = "collect" },
            ["prizes"] = new List<object>
            {
                new Dictionary<string, object> { ["kind"] = "instant-win", ["prize"] = 100 },
                Line(20, (x, y) => y == 0),
            },
        };

        [Fact]
        public void InstantWinKeepsTheBonusOnTheBaseRoundOnly()
        {
            var baseRound = new FG2Slot_GridData(false, null);
            baseRound.SetPlayValues(InstantWinPlay());
            var freePlay = new FG2Slot_GridData(true, null);
            freePlay.SetPlayValues(InstantWinPlay());

            Assert.True(baseRound.hasInstantWin);
            Assert.Equal(100, baseRound.instantWinData.prize);
            // The base round takes bonus index 3 from bonus3 and reports the collector feature
            // from its gameplay block; the free play built from the same data keeps bonus index 0.
            Assert.Equal(3, baseRound.bonusIndex);
            Assert.True(baseRound.HasCollectorFeature);
            // With an instant win in the play, neither round keeps the line prize as a winline.
            Assert.Empty(baseRound.winlinesData);

            Assert.Equal(0, freePlay.bonusIndex);
            Assert.Empty(freePlay.winlinesData);
        }

        [Fact]
        public void PotPicksAreNoneWithoutWinlinesAndAtLeastOneWithOne()
        {
            // An empty winline array gives no pot picks; a single winline of two slots gives one,
            // as four slots gave two in the earlier test.
            var data = new FG2Slot_GridData(false, null) { winlinesData = new WinlineData[0] };
            Assert.Equal(0, data.PotPicks);
            data.winlinesData = new[] { new WinlineData { slotIndexes = new List<int> { 0, 1 } } };
            Assert.Equal(1, data.PotPicks);
        }

        [Fact]
        public void CollectorPickSplitByLevelUpsDoublesBackToItsTotal()
        {
            // A total of 100 over 2 level-ups starts at 100 / 2 / 2 = 25; each LevelUp doubles it,
            // to 50 and then 100, and after a third LevelUp it still reads 100, the total.
            var pick = new FG2Slot_CollectorPickData(100, 2);
            Assert.Equal(COIN_TYPE.COIN, pick.PickType);
            Assert.Equal(25, pick.Value);
            pick.LevelUp();
            Assert.Equal(50, pick.Value);
            pick.LevelUp();
            pick.LevelUp();
            Assert.Equal(100, pick.Value);

            // A zero value gives a junk pick, and with only a value given, 30 stays 30.
            Assert.Equal(COIN_TYPE.JUNK, new FG2Slot_CollectorPickData(0).PickType);
            Assert.Equal(30, new FG2Slot_CollectorPickData(30).Value);
        }
    }
}
