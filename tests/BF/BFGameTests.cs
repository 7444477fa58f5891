/*
 * Checks the game's types in two ways: components are added to GameObjects and set up by writing
 * their private fields through reflection, and grid data is built from JSON tickets put together
 * by the helpers below. xUnit runs the constructor before each test, so each test starts with a
 * newly activated game controller, and Dispose destroys it afterwards. Symbols, TopRow and
 * MiddleRow describe one board of five columns by three rows. Ticket wraps that board in a ticket,
 * GridData parses it, and Paytable can supply symbol groups for the parse. The test that replaces
 * the feeder collector's static instance puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.network;
using Games.BF._Scripts;
using SlotsGame.SharedResources;
using UnityEngine;
using Xunit;

namespace Program.Tests.BF
{
    /// <summary>
    /// The BF game: its components on GameObjects, and its grid data, winlines, paytable filter and
    /// free plays built from play results as the server sends them.
    /// </summary>
    public class BFGameTests : IDisposable
    {
        /// <summary>
        /// Created anew for each test, because xUnit makes a fresh class instance per test.
        /// </summary>
        readonly GameObject controllerObject;

        public BFGameTests()
        {
            // The property is read only for whatever its getter sets up; the value is thrown away.
            _ = TestSupport.LogFolder;
            // The game controller the grid data reports to, with the server data a scene gives it
            // before it wakes.
            controllerObject = new GameObject("BFGameController");
            // Unity defers Awake on an inactive GameObject, so the controller does not wake while
            // its fields are still unset.
            controllerObject.SetActive(false);
            var controller = controllerObject.AddComponent<BFGameController>();
            var serverData = new GameServerData();
            // The field is private, so reflection fills it with an empty array; the server data
            // then carries zero expectation definitions.
            typeof(GameServerData).GetField("expectationDefinitions", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(serverData, new ExpectationDefinition[0]);
            controller.fallbackServerData = serverData;
            // Activating the object here runs the controller's Awake with fallbackServerData
            // already in place.
            controllerObject.SetActive(true);
        }

        /// <summary>
        /// DestroyImmediate removes the controller now rather than at the end of a frame, so the
        /// next test's constructor does not find the old one beside its own.
        /// </summary>
        public void Dispose() => UnityEngine.Object.DestroyImmediate(controllerObject);

        // Columns of rows, as the ticket lists them; a winline's "symbols" flags its cells.
        const string Symbols = "[[\"p1\",\"wild\",\"p3\"],[\"p1\",\"p2\",\"p3\"],[\"p1\",\"p4\",\"p5\"],[\"p6\",\"p2\",\"scatter\"],[\"p9\",\"p2\",\"rnd_10\"]]";
        /// <summary>
        /// Flags row 0 of columns 0, 1 and 2, which is slots 0, 1 and 2 once the grid is read
        /// row-major.
        /// </summary>
        const string TopRow = "[[true,false,false],[true,false,false],[true,false,false],[false,false,false],[false,false,false]]";
        /// <summary>
        /// Flags row 1 in all five columns, which is slots 5 to 9 row-major.
        /// </summary>
        const string MiddleRow = "[[false,true,false],[false,true,false],[false,true,false],[false,true,false],[false,true,false]]";

        /// <summary>
        /// Sets ticket id 7, sample id 3 and a total_prize of 40 unless a caller passes another
        /// value.
        /// </summary>
        static string Ticket(string play, int totalPrize = 40) =>
            "{\"prize_index\":0,\"ticket\":{\"id\":7,\"sample_id\":3,\"total_prize\":" + totalPrize + "},\"play\":{" + play + "}}";

        /// <summary>
        /// The Vector2Int(1, 1) given here is not what the data reports; the first test expects
        /// bounds taken from the play's grid.
        /// </summary>
        static BFGridData GridData(string play, PaytableValues paytable = null) =>
            new BFGridData(Ticket(play), new Vector2Int(1, 1), true, true, true, new List<SymbolType>(), null, paytable);

        /// <summary>A paytable as the server defines a game: one symbol group in the main logic and one in the bonus logic.</summary>
        static PaytableValues Paytable(string formId, string mainGroup = "{}", string bonusGroup = "{}") =>
            new PaytableValues(new GameDefinition
            {
                game_id = formId,
                input_def = JsonNode.Parse("{\"version\":\"1\",\"payout\":0.9,\"prizelist\":[]}"),
                logic_def = JsonNode.Parse("{\"paytable\":{\"prizes\":[]},\"groups\":" + mainGroup + "}"),
                bonusDefinitions = { new GameDefinition.BonusDefinition { bonusName = "bonus2", logic_def = JsonNode.Parse("{\"groups\":" + bonusGroup + "}") } },
            });

        /// <summary>
        /// Each row is one run: the component type, then the framework base it must be added as.
        /// </summary>
        [Theory]
        [InlineData(typeof(BFGameController), typeof(AbstractGameController))]
        [InlineData(typeof(BFGameLayout), typeof(GameLayout))]
        [InlineData(typeof(BFGrid), typeof(AbstractGrid))]
        [InlineData(typeof(BFLockedHnRGrid), typeof(AbstractGrid))]
        [InlineData(typeof(BFGridSlot), typeof(AbstractGridSlot))]
        [InlineData(typeof(BFWinlineController), typeof(MonoBehaviour))]
        [InlineData(typeof(BFExtendedPlaysBonus), typeof(BonusBase))]
        [InlineData(typeof(BFLockedRowHnRBonus), typeof(BonusBase))]
        [InlineData(typeof(BFMultiplierHnRPlaysBonus), typeof(BonusBase))]
        [InlineData(typeof(BFPopupIntroStandard), typeof(BFPopupBase))]
        [InlineData(typeof(BFEagleFishingVideoDeckWindow), typeof(MonoBehaviour))]
        [InlineData(typeof(BFGameVideoDeckController), typeof(MonoBehaviour))]
        [InlineData(typeof(BFGrowingWin), typeof(GrowingWinBase))]
        public void Components_are_framework_types_a_GameObject_takes(Type component, Type frameworkBase)
        {
            TestSupport.AssertGameObjectTakesAs(component, frameworkBase);
        }

        [Fact]
        public void Grid_data_maps_the_play_symbols_winline_and_features()
        {
            // The winline's prize equals the ticket's default total_prize of 40; "bonus":"collect"
            // and "anticipation" sit inside gameplay, not at the play's top level.
            var data = GridData("\"symbols\":" + Symbols + ",\"prizes\":[{\"line\":1,\"prize\":40,\"symbols\":" + TopRow + "}]," +
                                "\"gameplay\":{\"bonus\":\"collect\",\"anticipation\":true}");

            // x counts columns and y counts rows: the five lists of three names give (5, 3).
            Assert.Equal(new Vector2Int(5, 3), data.bounds);
            // Row-major: the top row first, then the middle row starting with the wild.
            Assert.Equal(new[] { SymbolType.p1, SymbolType.p1, SymbolType.p1, SymbolType.p6, SymbolType.p9, SymbolType.wild },
                data.symbols.Take(6).ToArray());
            // The game's own upper-case symbols, which the ticket's lowercased names reach.
            Assert.Equal(new[] { SymbolType.Scatter, SymbolType.RND_10 }, data.symbols.Skip(13).ToArray());
            Assert.Equal(40, data.totalPrize);
            var line = Assert.Single(data.winlinesData);
            // TopRow's three flagged cells at row 0 map to row * 5 + column, which gives 0, 1 and
            // 2.
            Assert.Equal(new List<int> { 0, 1, 2 }, line.slotIndexes);
            Assert.Equal(40, line.prize);
            // The gameplay's "collect" bonus is what sets the collector feature.
            Assert.True(data.HasCollectorFeature);
            Assert.True(data.hasAnticipation);
            // The 7 comes from the Ticket helper, which shows that the parsed ticket is kept on
            // the data as well.
            Assert.Equal(7, data.currentTicket.ticket.id);
            Assert.NotNull(data.currentTicket.play.prizes);
        }

        [Fact]
        public void Mixed_winline_takes_its_symbol_group_from_the_paytable()
        {
            // Middle row wild p2 p4 p2 p2: its first symbol after the wild, p2, is in group p3, so
            // the line pays as p3.
            var paytable = Paytable("BF-A1", "{\"p3\":[\"p2\",\"p4\"]}", "{\"p5\":[\"p2\"]}");
            var prizes = "\"prizes\":[{\"line\":2,\"prize\":5,\"symbols\":" + MiddleRow + "},{\"line\":1,\"prize\":9,\"symbols\":" + TopRow + "}]";

            var data = GridData("\"symbols\":" + Symbols + "," + prizes, paytable);

            // Ordered by the row of their first slot: the top row comes first.
            Assert.Equal(new[] { 1, 2 }, data.winlinesData.Select(w => w.line).ToArray());
            // The top row is p1 p1 p1, and the paytable has no p1 group, so that line keeps p1.
            Assert.Equal(SymbolType.p1, data.winlinesData[0].symbol);
            Assert.Equal(SymbolType.p3, data.winlinesData[1].symbol);

            // In bonus 2 the groups come from the bonus logic instead.
            var bonus = GridData("\"symbols\":" + Symbols + ",\"bonus\":\"bonus2\"," + prizes, paytable);
            // The bonus name "bonus2" becomes index 2.
            Assert.Equal(2, bonus.bonusIndex);
            // Index 1 is still the middle row, because the sorting is unchanged; its lead symbol
            // p2 now falls in the bonus group p5.
            Assert.Equal(SymbolType.p5, bonus.winlinesData[1].symbol);
        }

        [Fact]
        public void Paytable_filter_keeps_the_forms_naming_the_filter_in_order()
        {
            // The filter text "A1" is matched against each form's game id.
            var filter = new BFPaytableFilterHandler("A1");
            var a1 = Paytable("BF-A1");
            var a10 = Paytable("BF-A10");

            // BF-A1 and BF-A10 both contain "A1", so both are kept in their input order; BF-B2 is
            // dropped.
            filter.Update(new[] { a1, Paytable("BF-B2"), a10 });
            Assert.Equal(new[] { a1, a10 }, filter.PaytableValues);

            // Update replaces the earlier result rather than adding to it: a list holding only
            // BF-C3 leaves nothing.
            filter.Update(new[] { Paytable("BF-C3") });
            Assert.Empty(filter.PaytableValues);
        }

        [Fact]
        public void Free_plays_carry_their_counts_multipliers_and_linked_prizes()
        {
            // Wraps one free play as the server nests it, with its own symbols, a gameplay object
            // and any extra play-level fields.
            string FreePlay(string gameplay, string extra) =>
                "{\"play\":{\"symbols\":" + Symbols + ",\"gameplay\":{" + gameplay + "}" + extra + "}}";
            // The first linked prize of 25 covers rows 0 of columns 0 to 2. The second, 10, lists
            // only two columns and flags column 1, row 0, so it overwrites the 25 there.
            var linked = ",\"freeplay_multiplier\":2,\"freeplays_raw_play_prize\":25,\"linked_prizes\":[" +
                         "{\"prize\":25,\"symbols\":" + TopRow + "},{\"prize\":10,\"symbols\":[[false,false,false],[true,false,false]]}]";
            // The first free play sets every gameplay value; the second has empty gameplay and one
            // line prize of 12.
            var play = "\"symbols\":" + Symbols + ",\"gameplay\":{\"freeplays_initial_count\":5}," +
                       "\"freeplays\":[" + FreePlay("\"freeplays_reset\":3,\"columns\":5,\"rows\":4,\"multiplier\":3,\"freeplays_award\":1", linked) +
                       "," + FreePlay("", ",\"prizes\":[{\"line\":1,\"prize\":12,\"symbols\":" + TopRow + "}]") + "]";

            var freeplays = Assert.IsType<BFFreeplaysData>(GridData(play).freeplaysData);

            // The 5 is read from the outer play's gameplay, not from either free play.
            Assert.Equal(5, freeplays.initialPlays);
            Assert.Equal(2, freeplays.PlaysCount);
            // Values the second free play lacks come out as 0, or as Vector2Int.zero for its
            // bounds.
            Assert.Equal(new[] { 3, 0 }, freeplays.resetValues);
            // Bounds come from the gameplay's "columns" and "rows", so the first free play is (5,
            // 4).
            Assert.Equal(new[] { new Vector2Int(5, 4), Vector2Int.zero }, freeplays.bounds);
            Assert.Equal(new[] { 3, 0 }, freeplays.multipliers);
            Assert.Equal(new[] { 1, 0 }, freeplays.awards);
            // The play-level freeplay_multiplier of 2 is kept on the free play's own grid data,
            // apart from the gameplay multiplier of 3 listed in multipliers.
            Assert.Equal(2, ((BFGridData)freeplays.plays[0]).FreeplayMultiplier);
            // The 25 is the first free play's freeplays_raw_play_prize.
            Assert.Equal(25, freeplays.rawPlayPrize);
            // A later linked prize overwrites an earlier one on the same cell; untouched cells stay 0.
            Assert.Equal(new List<int> { 25, 0, 0 }, freeplays.prizes[0][0]);
            Assert.Equal(new List<int> { 10, 0, 0 }, freeplays.prizes[0][1]);
            Assert.Equal(new List<int> { 0, 0, 0 }, freeplays.prizes[0][3]);
            // The second free play has no linked_prizes, so every cell of its table is 0.
            Assert.All(freeplays.prizes[1], column => Assert.All(column, v => Assert.Equal(0, v)));
            // A free play's total is the sum of its winlines.
            Assert.Equal(new[] { 0, 12 }, freeplays.plays.Select(p => p.totalPrize).ToArray());
        }

        [Fact]
        public void Sun_and_snow_resets_clear_the_feeders_at_their_configured_indexes()
        {
            // The object is never activated, so the collector's Awake never runs; its state comes
            // only from the fields set below.
            var go = new GameObject("feeders");
            go.SetActive(false);
            var collector = go.AddComponent<BFFeederCollector>();
            // All three feeders share this one video player, each with five empty loop-clip slots.
            var player = go.AddComponent<UnityEngine.Video.VideoPlayer>();
            // Rain, snow and sun, in the order of the collector's default indexes.
            var feeders = new[] { SymbolType.p10, SymbolType.p11, SymbolType.p12 }.Select(symbol => new BFFeederCollector.FeederData
            {
                SlotSymbol = symbol, CollectedCount = 3,
                BackgroundVideoData = new BFFeederCollector.BFBackgroundVideoData { VideoPlayer = player, LoopClips = new UnityEngine.Video.VideoClip[5] },
            }).ToList();
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
            // The feeders are written into the private list as the same instances, so the counts
            // asserted below are read straight from them.
            typeof(BFFeederCollector).GetField("m_FeederData", Any).SetValue(collector, feeders);
            typeof(BFFeederCollector).GetField("m_PersistenceManager", Any).SetValue(collector, go.AddComponent<BFPersistenceManager>());
            // The static Reset methods reach the collector through the singleton's private
            // instance field, which is set to this collector here.
            var instance = typeof(Singleton<BFFeederCollector>).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            instance.SetValue(null, collector);
            try
            {
                // The sun reset zeroes only the third feeder, p12.
                BFFeederCollector.ResetSunBGVideoLevel();
                Assert.Equal(new[] { 3, 3, 0 }, feeders.Select(f => f.CollectedCount).ToArray());

                // The snow reset zeroes the second feeder, p11, and the sun reset's 0 is left as
                // it was.
                BFFeederCollector.ResetSnowBGVideoLevel();
                Assert.Equal(new[] { 3, 0, 0 }, feeders.Select(f => f.CollectedCount).ToArray());
            }
            finally
            {
                // The static field is cleared so that no later test finds a destroyed collector.
                instance.SetValue(null, null);
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        /// <summary>
        /// A concrete subclass of the abstract bonus: each routine ends at once, and TapButton
        /// writes the protected tap-to-continue field.
        /// </summary>
        class ProbeBonus : BFBonusBase
        {
            public GenericButton TapButton { set => m_TapToContinueBtn = value; }
            protected override System.Collections.IEnumerator MainRoutine() { yield break; }
            protected override System.Collections.IEnumerator TransitionInRoutineInternal() { yield break; }
            protected override System.Collections.IEnumerator TransitionOutRoutineInternal() { yield break; }
        }

        [Fact]
        public void Tapping_to_continue_leaves_the_bonus_buttons_context()
        {
            var go = new GameObject("bonus");
            // Kept inactive until the private fields and the tap button are set, so the bonus
            // wakes with them in place.
            go.SetActive(false);
            var bonus = go.AddComponent<ProbeBonus>();
            var canvas = go.AddComponent<Canvas>();
            canvas.worldCamera = go.AddComponent<Camera>();
            // Reflection fills private fields: the bonus gets an empty camera list and a canvas
            // whose world camera sits on the same object.
            typeof(BFBonusBase).GetField("bonusCameras", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bonus, new List<Camera>());
            typeof(BFBonusBase).GetField("bonusUICanvas", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bonus, canvas);
            var tap = new GameObject("tap").AddComponent<Invisible3DButton>();
            // The onClick event is set here, before the button is given to the bonus.
            tap.onClick = new UnityEngine.Events.UnityEvent();
            bonus.TapButton = tap;
            go.SetActive(true);
            try
            {
                // The click is invoked directly, and the helper reports whether the
                // bonus-select-play-buttons context is still held afterwards.
                Assert.False(TestSupport.ContextHeldAfter(ControlContext.BONUS_SELECT_PLAY_BUTTONS, tap.onClick.Invoke));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
                // The tap button lives on its own GameObject, not under the bonus, so it is
                // destroyed separately.
                UnityEngine.Object.DestroyImmediate(tap.gameObject);
            }
        }
    }
}
