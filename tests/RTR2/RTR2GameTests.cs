/*
 * Tests the RTR game's Unity code without a scene. The constructor builds a game controller on an
 * inactive GameObject, gives it fallback server data, a 5 x 3 grid and a collector through
 * reflection, and only then activates it, so Awake sees a complete setup. Tickets are built as
 * JSON strings by the Symbols and Ticket helpers and are turned into RTR_GridData either by its
 * constructor or by the controller's private CreateGridData. Set and Call reach private fields and
 * methods, and the remaining tests cover bonus data, pick lists, collector persistence and UI
 * components. Dispose destroys the controller object after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Games.RTR2._Scripts;
using Games.RTR2._Scripts.Grid;
using Games.RTR2._Scripts.Managers;
using Games.RTR2._Scripts.VideoDeck;
using Grid.OldModularGrid;
using SlotsGame.SharedResources;
using UnityEngine;
using Xunit;

namespace Program.Tests.RTR2
{
    /// <summary>
    /// The RTR game: its components on GameObjects, its grid data and collector symbols built from
    /// play results as the server sends them, and its bonuses' data (picks, free plays).
    /// </summary>
    public class RTR2GameTests : IDisposable
    {
        /// <summary>
        /// Instance members of any visibility; Set adds DeclaredOnly so that it can look at each
        /// class in the hierarchy in turn.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        readonly GameObject controllerObject;
        readonly RTR_GameController controller;

        public RTR2GameTests()
        {
            // The discard only forces the LogFolder getter to run before anything is built.
            _ = TestSupport.LogFolder;
            // The game controller the grid data reports to, with the server data a scene gives it
            // before it wakes, a 5 x 3 grid and the collector meters.
            controllerObject = new GameObject("RTR_GameController");
            // While the object is inactive, AddComponent does not run Awake, so the fields below
            // are in place before SetActive(true) wakes the components.
            controllerObject.SetActive(false);
            controller = controllerObject.AddComponent<RTR_GameController>();
            var serverData = new GameServerData();
            // An empty array, so the server data holds no expectation definitions.
            Set(serverData, "expectationDefinitions", new ExpectationDefinition[0]);
            controller.fallbackServerData = serverData;
            var grid = controllerObject.AddComponent<RTR_Grid>();
            // Five columns by three rows, the shape every ticket in these tests uses.
            Set(grid, "bounds", new Vector2Int(5, 3));
            Set(controller, "grid", grid);
            Set(controller, "collector", controllerObject.AddComponent<RTR_FeederCollector>());
            controllerObject.SetActive(true);
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so each test gets a
        /// fresh controller.
        /// </summary>
        public void Dispose() => UnityEngine.Object.DestroyImmediate(controllerObject);

        /// <summary>
        /// GetField does not return private fields declared in a base class, so the loop checks
        /// each type from the most derived upward. It also reaches auto-property backing fields by
        /// their generated names, and it throws MissingFieldException when no class declares the
        /// field, so a renamed field fails the test.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var f = type.GetField(field, Any | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// The lookup uses the name alone, so an overloaded method makes GetMethod throw
        /// AmbiguousMatchException and a missing one gives a NullReferenceException.
        /// </summary>
        static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, Any).Invoke(target, args);

        /// <summary>Columns of rows, as the ticket lists them.</summary>
        static string Symbols(params string[] columns) =>
            "[" + string.Join(",", columns.Select(c => "[" + string.Join(",", c.Split(' ').Select(s => "\"" + s + "\"")) + "]")) + "]";

        /// <summary>
        /// Wraps a play object in a ticket with prize index 0, ticket id 7, sample id 3 and a total
        /// prize of 40 unless another value is passed.
        /// </summary>
        static string Ticket(string play, int totalPrize = 40) =>
            "{\"prize_index\":0,\"ticket\":{\"id\":7,\"sample_id\":3,\"total_prize\":" + totalPrize + "},\"play\":{" + play + "}}";

        /// <summary>
        /// Symbols splits each column string on spaces, so "p1 p2 p3" becomes ["p1","p2","p3"];
        /// this base play is five columns of three symbols with no collectors or bags.
        /// </summary>
        static readonly string Base = Symbols("p1 p2 p3", "p1 p4 p5", "p1 p6 p7", "p2 p3 p4", "p5 p6 p7");
        /// <summary>
        /// Marks row 0 of columns 0 to 2; with row-major indexing over five columns these are slots
        /// 0, 1 and 2.
        /// </summary>
        const string TopRow = "[[true,false,false],[true,false,false],[true,false,false],[false,false,false],[false,false,false]]";

        /// <summary>
        /// Runs the controller's private CreateGridData with its own grid, unlike the tests that
        /// call the RTR_GridData constructor directly.
        /// </summary>
        RTR_GridData CreateGridData(string play) =>
            (RTR_GridData)Call(controller, "CreateGridData", Ticket(play), controller.Grid);

        static int Count(RTR_GridData data, SymbolType symbol) => data.symbols.Count(s => s == symbol);

        [Theory]
        [InlineData(typeof(RTR_GameController), typeof(GameController))]
        [InlineData(typeof(RTR_GameLayout), typeof(GameLayout))]
        [InlineData(typeof(RTR_Grid), typeof(AbstractGrid))]
        [InlineData(typeof(RTR_LuckyLeaseModularGrid), typeof(AbstractGrid))]
        [InlineData(typeof(RTR_GridSlot), typeof(AbstractGridSlot))]
        [InlineData(typeof(RTR_LuckyLeaseGridSlot), typeof(AbstractGridSlot))]
        [InlineData(typeof(RTR_DiamondSlot), typeof(AbstractGridSlot))]
        [InlineData(typeof(RTR_WinLine), typeof(BaseModularGridWinLine))]
        [InlineData(typeof(MG_DiamondsForeverController), typeof(BonusBase))]
        [InlineData(typeof(RTR_DrillBabyDrillController), typeof(BonusBase))]
        [InlineData(typeof(RTR_LuckyLeaseController), typeof(BonusBase))]
        [InlineData(typeof(RTR_PopUpManager), typeof(MonoBehaviour))]
        [InlineData(typeof(RTR_StrikeItRichVideoDeckWindow), typeof(MonoBehaviour))]
        [InlineData(typeof(RTR_DrillBabyDrillVideoDeckWindow), typeof(MonoBehaviour))]
        [InlineData(typeof(RTR_LuckyLeaseVideoDeckWindow), typeof(MonoBehaviour))]
        [InlineData(typeof(RTR_GameVideoDeckController), typeof(MonoBehaviour))]
        [InlineData(typeof(DFR2_GrowingWin), typeof(AbstractGrowingWin))]
        public void Components_are_framework_types_a_GameObject_takes(Type component, Type frameworkBase)
        {
            TestSupport.AssertGameObjectTakesAs(component, frameworkBase);
        }

        [Fact]
        public void Grid_data_maps_the_play_symbols_bags_winline_and_bonus()
        {
            // Vector2Int.one is passed, yet the bounds come out 5 x 3, taken from the five columns
            // of three in the ticket.
            var data = new RTR_GridData(Ticket("\"symbols\":" + Symbols("p1 P21 p3", "p1 p20 p5", "p1 p23 p7", "p22 p3 p4", "p5 p6 p7") +
                                               ",\"prizes\":[{\"line\":1,\"prize\":40,\"symbols\":" + TopRow + "}]," +
                                               "\"bonus\":\"bonus2\",\"gameplay\":{\"bonus\":\"p12\"}"),
                Vector2Int.one, true, false, false, new List<SymbolType>());

            Assert.Equal(new Vector2Int(5, 3), data.bounds);
            // Row-major; the bags p20 to p23 are the game's own, case aside.
            Assert.Equal(new[] { SymbolType.p1, SymbolType.p1, SymbolType.p1, RTR_GameController.BlueBag, SymbolType.p5 }, data.symbols.Take(5).ToArray());
            Assert.Equal(new[] { RTR_GameController.RedBag, RTR_GameController.PinkBag, RTR_GameController.GreenBag }, data.symbols.Skip(5).Take(3).ToArray());
            Assert.True(RTR_GameController.GreenBag.IsFirelinkSymbol());
            Assert.False(SymbolType.p1.IsFirelinkSymbol());

            // TopRow becomes a single win line whose slots are 0, 1 and 2, carrying the line's
            // prize of 40.
            var line = Assert.Single(data.winlinesData);
            Assert.Equal(new List<int> { 0, 1, 2 }, line.slotIndexes);
            Assert.Equal(40, line.prize);
            // "bonus2" gives a bonus index of 2.
            Assert.Equal(2, data.bonusIndex);
            Assert.Equal("p12", data.currentTicket.play.gameplay.bonus);
            // The ticket keeps the raw string as sent, upper case included.
            Assert.Equal("P21", data.currentTicket.play.symbols[0][1]);
        }

        [Fact]
        public void Ticket_bonus_collector_is_topped_up_to_five()
        {
            // The ticket holds one p12, at column 0 row 1, under a p12 bonus.
            var data = CreateGridData("\"symbols\":" + Symbols("p1 p12 p3", "p1 p4 p5", "p1 p6 p7", "p2 p3 p4", "p5 p6 p7") +
                                      ",\"bonus\":\"bonus2\",\"gameplay\":{\"bonus\":\"p12\"}");

            Assert.Equal(5, Count(data, SymbolType.p12));
            Assert.Equal(5, data.collectablesData.coordsList.Count);
            // The ticket's own collector is kept at its (column, row).
            Assert.Contains(new Vector2Int(0, 1), data.collectablesData.coordsList);
            // Each collector coordinate, read back from the ticket's own columns, holds "p12", so
            // the added collectors are written into the ticket's symbols as well.
            Assert.All(data.collectablesData.coordsList, c => Assert.Equal("p12", data.currentTicket.play.symbols[c.x][c.y]));
        }

        [Fact]
        public void Collector_of_a_play_without_gameplay_becomes_the_first_missing_paying_symbol()
        {
            var data = CreateGridData("\"symbols\":" + Symbols("p0 p11 p3", "p1 p4 p5", "p1 p6 p7", "p3 p3 p4", "p5 p6 p1"));

            Assert.Equal(0, Count(data, SymbolType.p11));
            // p0 and p1 are on the ticket, so p2 takes the collector's place (row 1, column 0).
            Assert.Equal(SymbolType.p2, data.symbols[5]);
            // No bonus is set, so no collectables data is built.
            Assert.Null(data.collectablesData);
        }

        [Fact]
        public void Collector_is_kept_while_no_bonus_is_under_way_and_replaced_under_another_bonus()
        {
            var kept = CreateGridData("\"symbols\":" + Symbols("p1 p2 p3", "p1 p11 p5", "p1 p6 p7", "p2 p3 p4", "p5 p6 p7") + ",\"gameplay\":{}");
            // Index 6 is row 1 column 1 (1 * 5 + 1), where the ticket's p11 sits.
            Assert.Equal(SymbolType.p11, kept.symbols[6]);
            Assert.Equal(new List<Vector2Int> { new Vector2Int(1, 1) }, kept.collectablesData.coordsList);

            // Under the p13 bonus the fourth p11 of the ticket is one too many.
            var replaced = CreateGridData("\"symbols\":" + Symbols("p11 p11 p3", "p11 p11 p5", "p13 p13 p13", "p13 p13 p4", "p5 p6 p7") +
                                          ",\"gameplay\":{\"bonus\":\"p13\"}");
            // The ticket already has five p13, and that count stays at five, so the replaced p11
            // does not become p13.
            Assert.Equal(3, Count(replaced, SymbolType.p11));
            Assert.Equal(5, Count(replaced, SymbolType.p13));
        }

        [Fact]
        public void Super_symbol_event_gives_its_gem_and_zero_based_cells()
        {
            var grid = (RTR_Grid)controller.Grid;
            // Before any current data is set, there is no super symbol.
            Assert.Null(grid.GetSuperSymbolData());

            var data = new RTR_GridData();
            data.SetPlayValues(new Dictionary<string, object>
            {
                ["symbols"] = new List<object> { new List<object> { "p1" } },
                ["gameplay"] = new Dictionary<string, object>
                {
                    ["super_symbol_events"] = new List<object> { new Dictionary<string, object>
                    {
                        // Upper case "P3" is expected to map to AMETHYST. Each coordinate pair is
                        // one-based and comes out one lower on each axis, so [2,1] gives (1,0) and
                        // [3,2] gives (2,1).
                        ["symbol"] = "P3",
                        ["coordinates"] = new List<object> { new List<object> { 2, 1 }, new List<object> { 3, 2 } },
                    } },
                },
            });
            grid.GetType().GetProperty("currentData").SetValue(grid, data);

            var superSymbol = grid.GetSuperSymbolData();
            Assert.Equal(SymbolType.AMETHYST, superSymbol.symbol);
            Assert.Equal(new List<Vector2Int> { new Vector2Int(1, 0), new Vector2Int(2, 1) }, superSymbol.coordsList);
        }

        [Fact]
        public void Free_plays_carry_their_symbols_and_linked_prizes_and_new_bags_are_found()
        {
            // The linked text is appended right after the symbols, so it must begin with a comma
            // or be empty.
            string FreePlay(string symbols, string linked) =>
                "{\"play\":{\"symbols\":" + symbols + linked + "}}";
            var data = new RTR_GridData(Ticket("\"symbols\":" + Base + ",\"bonus\":\"bonus3\",\"freeplays\":[" +
                FreePlay(Symbols("p20 p1 p1", "p1 p1 p1", "p1 p1 p1", "p1 p1 p1", "p1 p1 p1"), "") + "," +
                FreePlay(Symbols("p20 p1 p1", "p1 p22 p1", "p1 p1 p1", "p1 p1 p1", "p1 p1 p1"),
                    ",\"linked_prizes\":[{\"prize\":250,\"symbols\":[[true,false,false],[false,true,false],[false,false,false],[false,false,false],[false,false,false]]}]") + "]"),
                Vector2Int.one, true, false, false, new List<SymbolType>());

            Assert.Equal(2, data.freeplaysData.plays.Length);
            Assert.IsType<RTR_GridData>(data.freeplaysData.plays[1]);
            // In the second free play, index 6 is column 1 row 1, the "p22" blue bag.
            Assert.Equal(RTR_GameController.BlueBag, data.freeplaysData.plays[1].symbols[6]);
            var linked = Assert.Single(data.currentTicket.play.freeplays[1].play.linked_prizes);
            Assert.Equal(250, linked.prize);
            Assert.True(linked.symbols[1][1]);
            // A free play without linked_prizes leaves the list null rather than empty.
            Assert.Null(data.currentTicket.play.freeplays[0].play.linked_prizes);

            // Only bags that were not on the same cell in the play before count as landed.
            var bonus = new GameObject("lucky lease");
            bonus.SetActive(false);
            var luckyLease = bonus.AddComponent<RTR_LuckyLeaseController>();
            Set(luckyLease, "gridData", data);
            // Free play 0's "p20" sits where the base play had "p1", so it counts as newly
            // arrived. In free play 1 that "p20" was already on the same cell in free play 0, so
            // only "p22" is new.
            Assert.Equal(new List<string> { "p20" }, Call(luckyLease, "GetNewlyArrivedSpecialSymbol", 0));
            Assert.Equal(new List<string> { "p22" }, Call(luckyLease, "GetNewlyArrivedSpecialSymbol", 1));
            UnityEngine.Object.DestroyImmediate(bonus);
        }

        [Fact]
        public void Strike_it_rich_picks_end_on_the_third_prize_with_two_removers()
        {
            var definition = new RTR_BuildListDefinition();
            // Auto-properties are set through their generated backing fields.
            Set(definition, "<prizeType>k__BackingField", RTR_PickType.Major);
            Set(definition, "<minInteractionsPossibilities>k__BackingField", new[] { 6 });
            Set(definition, "maxRemovalsPossibilities", new[] { 1 });
            var builder = new RTR_ListOfPicksBuilder();
            Set(builder, "buildListDefinitions", new[] { definition });

            // Twenty builds are checked, so the rules must hold for each list the builder returns,
            // not only for one.
            for (int round = 0; round < 20; round++)
            {
                var picks = builder.BuildListOfPicks(RTR_PickType.Major);

                Assert.InRange(builder.interactionsAmount, 6, 12);
                Assert.Equal(1, builder.MaxRemovals);
                // Three Major picks and two Removers are expected, even though MaxRemovals reads
                // 1.
                Assert.Equal(3, picks.Count(p => p == RTR_PickType.Major));
                Assert.Equal(2, picks.Count(p => p == RTR_PickType.Remover));
                // The leftovers after the third prize hold one or more of every other tier.
                var leftovers = picks.Skip(picks.LastIndexOf(RTR_PickType.Major) + 1).ToList();
                foreach (RTR_PickType tier in new[] { RTR_PickType.Mini, RTR_PickType.Minor, RTR_PickType.Mega, RTR_PickType.Ultra, RTR_PickType.Gusher })
                    Assert.Contains(tier, leftovers);
            }
        }

        [Fact]
        public void Positive_prize_without_a_director_moves_the_grid_on_to_win_line_loop()
        {
            // The prize component shares the controller's object and is pointed at its grid; no
            // director is set.
            var prize = controllerObject.AddComponent<RTR_BaseModularGridPrize>();
            Set(prize, "modularGrid", controller.Grid);

            Call(prize, "ShowPrize", 40);

            // A positive prize with no director is expected to put the grid straight into the
            // win-line loop.
            Assert.Equal(GridState.WinLineLoop, ((RTR_Grid)controller.Grid).CurrentState);
        }

        [Fact]
        public void Prompter_whose_messages_are_all_the_same_shows_that_message_again()
        {
            var go = new GameObject("prompter");
            go.SetActive(false);
            var prompter = go.AddComponent<MG_PrompterMessages>();
            var text = go.AddComponent<TMPro.TextMeshPro>();
            text.text = "PLAY NOW";
            Set(prompter, "m_TMP", text);
            Set(prompter, "m_PrompterMessages", new List<string> { "PLAY NOW", "PLAY NOW" });

            // The call runs on a task with a 5-second wait, so a loop that never finds a different
            // message fails the test instead of hanging it.
            var update = System.Threading.Tasks.Task.Run(() => Call(prompter, "UpdatePrompterMessage"));

            Assert.True(update.Wait(5000), "the next message was never picked");
            Assert.Equal("PLAY NOW", text.text);
            UnityEngine.Object.DestroyImmediate(go);
        }

        [Fact]
        public void Collector_counts_are_kept_per_input_mode()
        {
            var persistence = controllerObject.AddComponent<MG_PersistenceManager>();
            persistence.HandleInputUpdate(InputMode.Server);
            persistence.SaveCollector(SymbolType.DIAMOND, 3);

            // Each input mode keeps its own counts, so saving 1 here leaves the Server count of 3
            // untouched.
            persistence.HandleInputUpdate(InputMode.LocalSamples);
            persistence.SaveCollector(SymbolType.DIAMOND, 1);
            // A collector that was never saved reads 0.
            Assert.Equal(0, persistence.GetCollector(SymbolType.TNT));

            persistence.HandleInputUpdate(InputMode.Server);
            Assert.Equal(3, persistence.GetCollector(SymbolType.DIAMOND));
        }

        [Fact]
        public void Teleprompter_pauses_while_a_bonus_plays_and_rotates_again_after_it()
        {
            var go = new GameObject("teleprompter");
            go.SetActive(false);
            var teleprompter = go.AddComponent<RTR_TeleprompterMessage>();
            Set(teleprompter, "messages", new List<AlphaGroupBase> { go.AddComponent<AlphaRendererGroup>(), go.AddComponent<AlphaRendererGroup>() });
            go.SetActive(true);
            // The player loop is stepped once after activation so the component's start-up runs
            // before the bonus events are raised.
            PlayerLoopDriver.Step();

            // The end of the transition into a bonus disables the teleprompter, and the start of
            // the transition out enables it again.
            controller.InvokeOnBonusTransitionEndEvent();
            Assert.False(teleprompter.enabled);
            controller.InvokeOnBonusTransitionOutStartEvent();
            Assert.True(teleprompter.enabled);
            UnityEngine.Object.DestroyImmediate(go);
        }

        [Fact]
        public void Feature_title_takes_the_game_buttons_only_once_it_is_shown()
        {
            // A run without the game side's terminal gets one that never wakes, on the cabinet's control.
            if (GameTerminal.IsInstanceNull)
            {
                var terminal = new GameObject("GameTerminal");
                terminal.SetActive(false);
                // The terminal is placed in the private static instance field while its object
                // stays inactive, so its Awake never runs.
                typeof(GameTerminal).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, terminal.AddComponent<GameTerminal>());
            }
            var go = new GameObject("feature title");
            go.SetActive(false);
            var title = go.AddComponent<RTR_FeatureTitleController>();
            Set(title, "tapToContinueBtn", go.AddComponent<UnityEngine.UI.Button>());
            Set(title, "revealBonusBtn", go.AddComponent<UnityEngine.UI.Button>());
            go.SetActive(true);
            PlayerLoopDriver.Step();

            // The title has not been shown, so the bonus-select button context must not be active
            // on the terminal's hardware control.
            Assert.DoesNotContain(com.telbeno.cabinet.context.ControlContext.BONUS_SELECT_PLAY_BUTTONS, GameTerminal.Instance.hardwareControl.activeContexts);
            UnityEngine.Object.DestroyImmediate(go);
        }

        [Fact]
        public void No_paytables_for_the_input_mode_give_no_current_paytable()
        {
            // Empty definitions for both server and local values leave no paytable for either
            // input mode, so the current one is null.
            controller.ServerData.UpdateValues(new com.telbeno.cabinet.network.GameDefinition[0]);
            controller.ServerData.UpdateLocalValues(new com.telbeno.cabinet.network.GameDefinition[0]);
            Assert.Null(controller.ServerData.GetCurrentPaytable());
        }
    }
}
