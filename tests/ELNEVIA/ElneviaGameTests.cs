/*
 * Tests for the ELNEVIA slot game. Some tests build play JSON from one fixed 5x3 symbol grid and
 * row masks, turn it into plain dictionaries, lists and doubles, and check what the grid data
 * parses from it. Other tests build Unity objects while they are inactive, set private fields by
 * reflection, and then run coroutines by stepping the player loop. Tests that change shared state,
 * such as the controller singleton's instance, save the old value and restore it in a finally
 * block, and they destroy their objects there too.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using com.telbeno.cabinet.context;
using ELNEVIA;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.Elnevia
{
    public class ElneviaGameTests
    {
        // A 5x3 play, one list per reel: row 0 p1 p1 p1 p2 pot_1, row 1 p2 wild p2 p4 tiki_coin,
        // row 2 p3 p3 p3 p5 p6.
        const string Symbols = "[['p1','p2','p3'],['p1','wild','p3'],['p1','p2','p3'],['p2','p4','p5'],['pot_1','tiki_coin','p6']]";

        /// <summary>
        /// Builds a 5x3 winline mask as JSON, one list per reel with one flag per row, true on the
        /// given row for reels 0 to length-1. For example, Line(2, 3) gives
        /// [[false,false,true],[false,false,true],[false,false,true],[false,false,false],[false,false,false]].
        /// </summary>
        static string Line(int row, int length)
        {
            // The outer index is the reel (x) and the inner index is the row (y), the same layout
            // as Symbols, so a mask lines up with the symbols it marks.
            var reels = Enumerable.Range(0, 5).Select(x => "[" + string.Join(",", Enumerable.Range(0, 3).Select(y => x < length && y == row ? "true" : "false")) + "]");
            return "[" + string.Join(",", reels) + "]";
        }

        /// <summary>The play as the ticket's JSON gives it to the grid data: dictionaries, lists, doubles.</summary>
        static Dictionary<string, object> Play(string json) => (Dictionary<string, object>)Plain(JToken.Parse(json.Replace('\'', '"')));

        /// <summary>
        /// Converts a parsed token into the shapes the grid data reads: an object becomes a
        /// Dictionary keyed by property name, an array becomes a List&lt;object&gt;, and integer
        /// and float values both become double, so 'prize':40 arrives as 40.0.
        /// </summary>
        static object Plain(JToken token)
        {
            switch (token)
            {
                case JObject o: return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JArray a: return a.Select(Plain).ToList();
                case JValue v when v.Type == JTokenType.Integer || v.Type == JTokenType.Float: return System.Convert.ToDouble(v.Value);
                // Strings, booleans and nulls pass through as the JValue's raw value.
                default: return ((JValue)token).Value;
            }
        }

        /// <summary>
        /// Walks from the runtime type up through its base types and sets the first field of that
        /// name it finds. DeclaredOnly makes each level look only at its own fields, which reaches
        /// private fields declared on a base class that GetField on the derived type would not
        /// return.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); ; type = type.BaseType)
            {
                var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
        }

        /// <summary>
        /// Exposes ParseFreeplaysValues as a public call, so a freeplays payload can be parsed
        /// without a full ticket.
        /// </summary>
        class GridDataProbe : ELNEVIA_GridData
        {
            /// <summary>
            /// Passes false as the first base argument, where the other tests construct the grid
            /// data with true.
            /// </summary>
            public GridDataProbe(PaytableValues paytable = null) : base(false, paytable) { }
            public void Freeplays(Dictionary<string, object> play) => ParseFreeplaysValues(play);
        }

        [Fact]
        public void GridDataMapsThePlaysSymbolsAndWinlines()
        {
            _ = TestSupport.LogFolder;
            var data = new ELNEVIA_GridData(true, null);
            // The prizes are listed in row order 2, 0, 1, so the ordering asserted below has to
            // come from the grid data itself.
            data.SetPlayValues(Play("{'symbols':" + Symbols + ",'prizes':[" +
                "{'line':2,'prize':40,'symbols':" + Line(2, 3) + "}," +
                "{'line':0,'prize':100,'symbols':" + Line(0, 3) + "}," +
                "{'line':1,'prize':20,'symbols':" + Line(1, 3) + "}]}"));

            // Five reel lists of three symbols each give 5 columns by 3 rows.
            Assert.Equal(new Vector2Int(5, 3), data.bounds);
            // The symbols are flattened row by row, index = row * 5 + reel: pot_1 is row 0, reel
            // 4, so index 4, and tiki_coin is row 1, reel 4, so index 1 * 5 + 4 = 9.
            Assert.Equal(SymbolType.pot_1, data.symbols[4]);
            Assert.Equal(SymbolType.tiki_coin, data.symbols[9]);
            // Lines come ordered by the row they start on; a wild takes the line's symbol.
            Assert.Equal(new[] { 0, 1, 2 }, data.winlinesData.Select(w => w.line));
            // Row 1 reads p2 wild p2, so its line reports p2.
            Assert.Equal("p1 p2 p3", string.Join(" ", data.winlinesData.Select(w => w.symbol)));
            // A row 2 line of length 3 covers reels 0 to 2, giving indexes 2 * 5 + 0, 1 and 2,
            // that is 10, 11 and 12.
            Assert.Equal(new List<int> { 10, 11, 12 }, data.winlinesData[2].slotIndexes);
        }

        [Fact]
        public void PotPicksFollowTheFirstWinlinesLength()
        {
            var data = new ELNEVIA_GridData(true, null) { winlinesData = new WinlineData[0] };
            // With no winlines there are no picks at all.
            Assert.Equal(0, data.PotPicks);
            data.winlinesData = new[] { new WinlineData { slotIndexes = new List<int> { 0, 1, 2, 3, 4 } } };
            // A first line five slots long gives three picks.
            Assert.Equal(3, data.PotPicks);
            // Shorter lines give the floor of one pick.
            data.winlinesData[0].slotIndexes = new List<int> { 0, 1 };
            Assert.Equal(1, data.PotPicks);
        }

        [Fact]
        public void MixedWinlineTakesItsPaytableGroupsSymbol()
        {
            _ = TestSupport.LogFolder;
            var paytable = new PaytableValues();
            // The group maps p7 to the members p1 and p2, which are the two symbols found on row
            // 0.
            var logic = new PaytableValues.Logic(JsonNode.Parse("{\"groups\":{\"p7\":[\"p1\",\"p2\"]}}"));
            // mainLogic is private, so the test sets it by reflection instead of building the
            // paytable from a full game definition.
            typeof(PaytableValues).GetField("mainLogic", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(paytable, logic);
            var data = new ELNEVIA_GridData(true, paytable);
            // Row 0 reads p1 p1 p1 p2: the fourth symbol differs, so the group decides.
            data.SetPlayValues(Play("{'symbols':" + Symbols + ",'prizes':[{'line':0,'prize':60,'symbols':" + Line(0, 4) + "}]}"));

            Assert.Equal(SymbolType.p7, data.winlinesData[0].symbol);
        }

        [Fact]
        public void FreeplaysDataHoldsAwardsMultipliersAndLinkedPrizes()
        {
            _ = TestSupport.LogFolder;
            // Freeplay parsing runs on the probe subclass, because the method it calls is reached
            // only from a derived class.
            var data = new GridDataProbe();
            data.Freeplays(Play("{'freeplay_multiplier':3,'gameplay':{'freeplays_initial_count':2},'freeplays':[" +
                "{'play':{'symbols':" + Symbols + ",'prizes':[{'line':0,'prize':100,'symbols':" + Line(0, 3) + "}]," +
                    "'gameplay':{'freeplays_award':5,'multiplier':2,'columns':5,'rows':3,'freeplays_reset':3}}}," +
                "{'play':{'symbols':" + Symbols + ",'freeplays_raw_play_prize':75," +
                    "'linked_prizes':[{'prize':50,'symbols':" + Line(0, 2) + "},{'prize':30,'symbols':" + Line(0, 1) + "}]}}]}"));

            // The cast gives access to the ELNEVIA-specific arrays, which live on
            // ELNEVIA_FreeplaysData.
            var freeplays = (ELNEVIA_FreeplaysData)data.freeplaysData;
            Assert.Equal(3, data.PickMultiplier);
            Assert.Equal(2, freeplays.initialPlays);
            // Two entries in the 'freeplays' array make two plays.
            Assert.Equal(2, freeplays.PlaysCount);
            // The second play has no gameplay block, so its award and its multiplier are both 0.
            Assert.Equal(new[] { 5, 0 }, freeplays.awards);
            Assert.Equal(new[] { 2, 0 }, freeplays.multipliers);
            // The first play's columns 5 and rows 3 become its bounds.
            Assert.Equal(new Vector2Int(5, 3), freeplays.bounds[0]);
            Assert.Equal(3, freeplays.resetValues[0]);
            // The first play's single line prize gives 100, and the second play lists no line
            // prizes, so it totals 0.
            Assert.Equal(new[] { 100, 0 }, freeplays.plays.Select(p => p.totalPrize));
            // The first play has no linked prizes; in the second a later prize overwrites an earlier one.
            Assert.True(freeplays.prizes[0].All(reel => reel.All(v => v == 0)));
            // The first index follows the reel and the second the row. Reel 0, row 0 is marked by
            // both linked prizes (50 on Line(0, 2), then 30 on Line(0, 1)), and it keeps 30.
            Assert.Equal(new[] { 30, 0, 0, 0, 0 }, freeplays.prizes[1][0]);
            // Reel 1, row 0 is marked only by the 50 prize's two-reel mask.
            Assert.Equal(new[] { 50, 0, 0, 0, 0 }, freeplays.prizes[1][1]);
            Assert.Equal(75, freeplays.rawPlayPrize);
        }

        [Fact]
        public void CollectorCountsAreKeptPerInputMode()
        {
            var manager = new GameObject("collectables").AddComponent<ELNEVIA_CollectablesManager>();
            // Each input mode keeps its own counts: 4 is saved while in Server mode and 1 while in
            // LocalSamples mode.
            manager.HandleInputUpdate(InputMode.Server);
            manager.SaveCollector(SymbolType.pot_2, 4);
            manager.HandleInputUpdate(InputMode.LocalSamples);
            manager.SaveCollector(SymbolType.pot_2, 1);

            Assert.Equal(1, manager.GetCollector(SymbolType.pot_2));
            manager.HandleInputUpdate(InputMode.Server);
            // Switching back to Server brings back the 4 saved there, not the 1 saved last.
            Assert.Equal(4, manager.GetCollector(SymbolType.pot_2));
            Object.DestroyImmediate(manager.gameObject);
        }

        [Fact]
        public void GameComponentsAreTheFrameworksTypes()
        {
            // Inactive, as a game's scene object is before it loads: the controller's Awake would join the cabinet's shared events.
            var go = new GameObject("game");
            go.SetActive(false);
            var grid = new GameObject("grid");
            var popup = new GameObject("popup");
            try
            {
                // All five components are added to inactive objects or to ones with nothing to
                // run. The test only checks which framework base types each game type extends.
                Assert.IsAssignableFrom<GameLayout>(go.AddComponent<ELNEVIA_GameLayout>());
                Assert.IsAssignableFrom<AbstractGameController>(go.AddComponent<FG2GameController>());
                Assert.IsAssignableFrom<AbstractGrid>(grid.AddComponent<ELNEVIA_Grid>());
                Assert.IsAssignableFrom<SlotSymbolAnimationBehaviour>(go.AddComponent<ELNEVIA_RevealInSlotAnimationBehaviour>());
                Assert.IsAssignableFrom<ELNEVIA_PopupBase>(popup.AddComponent<FG2WheelBonusEndPopup>());
            }
            finally
            {
                // The game's objects would otherwise stay live in the player loop for the tests after this one.
                Object.DestroyImmediate(go);
                Object.DestroyImmediate(grid);
                Object.DestroyImmediate(popup);
            }
        }

        [Fact]
        public void CoinPlaysItsIntroBeforeItsLoop()
        {
            var slot = new GameObject("coin").AddComponent<ELNEVIA_LeprechaunsGoldSlot>();
            // ShowCoin writes the prize into prizeText, so the slot needs a text component
            // alongside its animation.
            slot.prizeText = slot.gameObject.AddComponent<TextMeshPro>();
            slot.coinAnim = new GameObject("coin anim").AddComponent<SkeletonAnimation>();
            slot.coinAnim.skeletonDataAsset = new SkeletonDataAsset();
            // The two animations are added straight into the skeleton data, each lasting one
            // second.
            var animations = slot.coinAnim.skeletonDataAsset.GetSkeletonData(false).Animations;
            animations.Add(new Spine.Animation("Coin_win_intro", 1f));
            animations.Add(new Spine.Animation("Coin_win_loop", 1f));

            // The name prefix is completed with "intro" and then "loop".
            slot.ShowCoin("Coin_win_", 500);
            Assert.Equal("Coin_win_intro", slot.coinAnim.AnimationState.GetCurrent(0).Animation.Name);
            // Advancing 1.1 seconds carries the state past the one-second intro, onto whatever is
            // queued after it.
            slot.coinAnim.Update(1.1f);
            Assert.Equal("Coin_win_loop", slot.coinAnim.AnimationState.GetCurrent(0).Animation.Name);
            Object.DestroyImmediate(slot.coinAnim.gameObject);
            Object.DestroyImmediate(slot.gameObject);
        }

        /// <summary>
        /// An empty component that serves only as a coroutine host. The bonus's own object stays
        /// inactive, and Unity does not run coroutines started on an inactive object.
        /// </summary>
        class Runner : MonoBehaviour { }

        [Fact]
        public void EveryCoinTakesTheMultiplierEvenPastTheZapParticles()
        {
            _ = TestSupport.LogFolder;
            var data = new GridDataProbe();
            // Builds one freeplay whose gameplay names a bonus and its prize. The test makes two
            // Coin plays of 20 and 30 and one "Multipler" play of 3, with the name spelled as the
            // data spells it.
            string Bonus(string name, int prize) => "{'play':{'symbols':" + Symbols + ",'gameplay':{'bonus':'" + name + "','prize':" + prize + "}}}";
            data.Freeplays(Play("{'freeplays':[" + Bonus("Coin", 20) + "," + Bonus("Coin", 30) + "," + Bonus("Multipler", 3) + "]}"));
            var game = new GameObject("game");
            game.SetActive(false);
            var controller = game.AddComponent<FG2GameController>();
            var grid = game.AddComponent<ELNEVIA_Grid>();
            // The controller's grid field is private, so it is set by reflection, and the grid's
            // currentData is then pointed at the parsed freeplays.
            typeof(AbstractGameController).GetField("grid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, grid);
            typeof(AbstractGrid).GetProperty("currentData").SetValue(grid, data);
            var instance = typeof(Singleton<AbstractGameController>).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            object previous = instance.GetValue(null);
            // The singleton's static instance is swapped for this controller, so code that reads
            // it finds this grid data. The previous value is restored in finally.
            instance.SetValue(null, controller);

            var skeletonData = new SkeletonDataAsset();
            // Every skeleton here shares this one data asset, so any of these one-second
            // animations can be played on any of them.
            foreach (string name in new[] { "outro", "Coin_win_intro", "Coin_win_loop", "Multiplier_intro", "Multiplier_Static" })
                skeletonData.GetSkeletonData(false).Animations.Add(new Spine.Animation(name, 1f));
            // Initialize(true) builds each skeleton's state at once, so animations can be set on
            // it before any frame runs.
            SkeletonAnimation Skeleton() { var s = new GameObject("skeleton").AddComponent<SkeletonAnimation>(); s.skeletonDataAsset = skeletonData; s.Initialize(true); return s; }
            var slots = Enumerable.Range(0, 3).Select(i => { var slot = Skeleton().gameObject.AddComponent<ELNEVIA_LeprechaunsGoldSlot>(); slot.coinAnim = slot.GetComponent<SkeletonAnimation>(); slot.prizeText = slot.gameObject.AddComponent<TextMeshPro>(); return slot; }).ToList();
            var character = game.AddComponent<ELNEVIA_LeprechaunCharacterBehaviour>();
            var video = new GameObject("video").AddComponent<UnityEngine.Video.VideoPlayer>();
            Set(character, "m_VideoPlayer", video);
            // A 0.05-second spell clip keeps the character's video step short, within the frame
            // budget below.
            Set(character, "m_spellAnimation", new UnityEngine.Video.VideoClip { length = 0.05 });
            var bonus = game.AddComponent<ELNEVIA_LaprechaunGoldController>();
            Set(bonus, "welcomePopup", Skeleton());
            Set(bonus, "welcomeOutroPopup", new AnimationReferenceAsset { skeletonDataAsset = skeletonData, animationName = "outro" });
            Set(bonus, "m_zapsAnimation", Skeleton());
            Set(bonus, "laprechaunGoldController", character);
            Set(bonus, "<m_SkipButton>k__BackingField", game.AddComponent<SpriteButton>());
            // Three coin slots, all three listed as available, one for each freeplay bonus.
            Set(bonus, "slots", slots);
            Set(bonus, "availableIndex", new List<int> { 0, 1, 2 });
            // One zap particle for two coins.
            Set(bonus, "m_particlesZaps", new[] { new GameObject("zap") });
            try
            {
                var runner = new GameObject("runner").AddComponent<Runner>();
                // MainRoutine is not public, so it is fetched by reflection and started on the
                // active runner.
                runner.StartCoroutine((System.Collections.IEnumerator)typeof(ELNEVIA_LaprechaunGoldController).GetMethod("MainRoutine", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bonus, null));
                // 600 frames is a fixed budget for the whole routine to finish.
                for (int frame = 0; frame < 600; frame++) PlayerLoopDriver.Step();

                // The two coins, 20 and 30, are each multiplied by 3, giving 60 and 90, and the
                // third slot holds the multiplier 3 itself. Sorting makes the check independent of
                // which slot got which value.
                Assert.Equal(new[] { 3, 60, 90 }, slots.Select(slot => slot.CurrentPrize).OrderBy(prize => prize));
                Object.DestroyImmediate(runner.gameObject);
            }
            finally
            {
                instance.SetValue(null, previous);
                Object.DestroyImmediate(game);
                Object.DestroyImmediate(video.gameObject);
                slots.ForEach(slot => Object.DestroyImmediate(slot.gameObject));
            }
        }

        [Fact]
        public void ReelTellsItsCallerOnceItSettles()
        {
            TestSupport.AssertReelSettlesOnItsStop<ELNEVIA_Reel>((reel, done) => reel.StartSpining(60f, 0f, done));
        }

        [Fact]
        public void TicketOfTheLastBonusIndexFetchesABonus()
        {
            var go = new GameObject("game");
            go.SetActive(false);
            var gridObject = new GameObject("grid");
            gridObject.SetActive(false);
            try
            {
                var controller = go.AddComponent<FG2GameController>();
                var grid = gridObject.AddComponent<ELNEVIA_Grid>();
                var hnr = go.AddComponent<ELNEVIA_HnRBonus>();
                // Only the last of the three bonus entries is set, so getting hnr back shows the
                // ticket's index reached that last entry.
                controller.bonuses = new ELNEVIA_BonusBase[] { null, null, hnr };
                typeof(AbstractGameController).GetField("grid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, grid);
                // A ticket's bonus index is clamped to BonusCount before the bonus is fetched.
                typeof(AbstractGrid).GetProperty("currentData").SetValue(grid, new ELNEVIA_GridData(true, null) { bonusIndex = controller.BonusCount });

                Assert.Same(hnr, controller.CurrentBonus);
            }
            finally
            {
                Object.DestroyImmediate(go);
                Object.DestroyImmediate(gridObject);
            }
        }

        class ProbeBonus : ELNEVIA_BonusBase
        {
            /// <summary>
            /// Gives the test a way to set the protected tap-to-continue button.
            /// </summary>
            public SpriteButton TapButton { set => m_TapToContinueBtn = value; }
            /// <summary>
            /// Empty routines make this the smallest concrete bonus, so only the base class's
            /// behaviour is exercised.
            /// </summary>
            protected override System.Collections.IEnumerator MainRoutine() { yield break; }
            protected override System.Collections.IEnumerator TransitionInRoutineInternal() { yield break; }
            protected override System.Collections.IEnumerator TransitionOutRoutineInternal() { yield break; }
        }

        [Fact]
        public void TappingToContinueLeavesTheContinueContext()
        {
            var go = new GameObject("bonus");
            go.SetActive(false);
            var bonus = go.AddComponent<ProbeBonus>();
            var canvas = go.AddComponent<Canvas>();
            canvas.worldCamera = go.AddComponent<Camera>();
            // Both private fields are set while the object is inactive, so they are already in
            // place when activation runs the base class's Awake and OnEnable.
            typeof(ELNEVIA_BonusBase).GetField("bonusCameras", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bonus, new List<Camera>());
            typeof(ELNEVIA_BonusBase).GetField("bonusUICanvas", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bonus, canvas);
            var tap = new GameObject("tap").AddComponent<SpriteButton>();
            // The button gets its own event, so invoking it below runs whatever listeners the
            // bonus has added.
            tap.onClick = new UnityEngine.Events.UnityEvent();
            bonus.TapButton = tap;
            // Activating the object after all the wiring lets the bonus hook itself to the tap
            // button.
            go.SetActive(true);
            try
            {
                // The click must leave the CONTINUE context released, not still held.
                Assert.False(TestSupport.ContextHeldAfter(ControlContext.CONTINUE, tap.onClick.Invoke));
            }
            finally
            {
                Object.DestroyImmediate(go);
                Object.DestroyImmediate(tap.gameObject);
            }
        }
    }
}
