/*
 * Tests the game's grid data, collector picks, reel and components. Plays are given as nested
 * dictionaries and lists, the shape that SetPlayValues and the free-play parse read. Grid builds
 * each board as five columns of three rows, addressed [column][row], and FreePlay and Linked build
 * free plays and one-cell linked prizes on top of it. The component tests add the game's
 * MonoBehaviours to GameObjects, and either step the player loop or invoke a private handler
 * through reflection, before checking the scene.
 */
using System.Collections.Generic;
using System.Linq;
using DoubleEagle;
using UnityEngine;
using Xunit;

namespace Program.Tests.DoubleEagle
{
    public class DoubleEagleTests
    {
        /// <summary>Exposes the grid data's free-play parse, which the ticket constructor runs.</summary>
        class FreeplaysProbe : DE_GridData
        {
            /// <summary>
            /// The false is the same flag the base-round test below passes, as opposed to true for
            /// a free play.
            /// </summary>
            public FreeplaysProbe() : base(false, null) { }
            public void Parse(Dictionary<string, object> play) => ParseFreeplaysValues(play);
        }

        /// <summary>
        /// Calls cell(column, row) for each of the 15 cells, so the outer list holds columns.
        /// </summary>
        static List<object> Grid(System.Func<int, int, object> cell) =>
            Enumerable.Range(0, 5).Select(x => (object)Enumerable.Range(0, 3).Select(y => cell(x, y)).ToList()).ToList();

        static Dictionary<string, object> FreePlay(int award, params Dictionary<string, object>[] linkedPrizes)
        {
            var play = new Dictionary<string, object>
            {
                ["symbols"] = Grid((x, y) => "p1"),
                ["gameplay"] = new Dictionary<string, object> { ["freeplays_award"] = award },
            };
            // The raw play prize of 70 is written only when linked prizes are given, so a free
            // play without them lacks that key.
            if (linkedPrizes.Length > 0)
            {
                play["linked_prizes"] = linkedPrizes.Cast<object>().ToList();
                play["freeplays_raw_play_prize"] = 70;
            }
            return new Dictionary<string, object> { ["play"] = play };
        }

        /// <summary>
        /// Flags only the one cell at column, row, so each linked prize covers a single slot.
        /// </summary>
        static Dictionary<string, object> Linked(int prize, int column, int row) => new Dictionary<string, object>
        {
            ["prize"] = prize,
            ["symbols"] = Grid((x, y) => x == column && y == row),
        };

        [Fact]
        public void FreePlaysCarryAwardsAndLinkedPrizeTables()
        {
            var data = new FreeplaysProbe();
            data.Parse(new Dictionary<string, object>
            {
                ["gameplay"] = new Dictionary<string, object> { ["freeplays_initial_count"] = 3 },
                ["freeplays"] = new List<object> { FreePlay(2, Linked(50, 1, 2), Linked(20, 4, 0), Linked(30, 4, 0)), FreePlay(0) },
            });

            var freeplays = Assert.IsType<DE_FreeplaysData>(data.freeplaysData);
            Assert.Equal(3, freeplays.initialPlays);
            Assert.Equal(new[] { 2, 0 }, freeplays.awards);
            // The 70 comes from the first free play, which is the only one that has linked prizes.
            Assert.Equal(70, freeplays.rawPlayPrize);
            Assert.All(freeplays.plays, play => Assert.IsType<DE_GridData>(play));
            // [play][column][row]; a later linked prize on the same cell wins.
            Assert.Equal(50, freeplays.prizes[0][1][2]);
            // Cell [4][0] gets 20 and then 30, and keeps 30.
            Assert.Equal(30, freeplays.prizes[0][4][0]);
            // 50 + 30 = 80: the overwritten 20 is not counted.
            Assert.Equal(80, freeplays.prizes[0].SelectMany(c => c).Sum());
            Assert.All(freeplays.prizes[1].SelectMany(c => c), prize => Assert.Equal(0, prize));
        }

        [Fact]
        public void FreePlayParseLeavesAPlayWithoutFreePlaysAlone()
        {
            var data = new FreeplaysProbe();
            data.Parse(new Dictionary<string, object> { ["symbols"] = Grid((x, y) => "p1") });
            // With no "freeplays" key, the parse leaves freeplaysData null.
            Assert.Null(data.freeplaysData);
        }

        static Dictionary<string, object> InstantWinPlay() => new Dictionary<string, object>
        {
            ["symbols"] = Grid((x, y) => "p1"),
            ["bonus"] = "bonus2",
            ["gameplay"] = new Dictionary<string, object> { ["bonus"] = "collect" },
            ["prizes"] = new List<object>
            {
                new Dictionary<string, object> { ["kind"] = "instant-win", ["prize"] = 100 },
                new Dictionary<string, object> { ["kind"] = "line", ["prize"] = 20, ["symbols"] = Grid((x, y) => y == 0) },
            },
        };

        [Fact]
        public void InstantWinKeepsTheBonusOnTheBaseRoundOnly()
        {
            var baseRound = new DE_GridData(false, null);
            baseRound.SetPlayValues(InstantWinPlay());
            // The same play, parsed with the free-play flag set to true.
            var freePlay = new DE_GridData(true, null);
            freePlay.SetPlayValues(InstantWinPlay());

            Assert.True(baseRound.hasInstantWin);
            // Only the base round turns "bonus2" into bonus index 2; the free play below gets 0.
            Assert.Equal(2, baseRound.bonusIndex);
            Assert.True(baseRound.HasCollectorFeature);
            // An instant win leaves no winlines to show.
            Assert.Empty(baseRound.winlinesData);

            Assert.Equal(0, freePlay.bonusIndex);
            // The line prize of 20 is dropped here as well as on the base round.
            Assert.Empty(freePlay.winlinesData);
        }

        [Fact]
        public void PlaySymbolsMapRowByRowAndALineTakesItsFirstNonWildSymbol()
        {
            var data = new DE_GridData(false, null);
            data.SetPlayValues(new Dictionary<string, object>
            {
                // [column][row] names as the play sends them: the soaring wild, the extended-play scatter, coins.
                ["symbols"] = Grid((x, y) => x == 0 ? "wild" : y == 0 ? "ascarucha" : y == 1 ? "wild4" : "collectable1"),
                ["prizes"] = new List<object>
                {
                    new Dictionary<string, object> { ["kind"] = "line", ["line"] = 1, ["prize"] = 40, ["symbols"] = Grid((x, y) => y == 0) },
                },
            });

            // Read row-major as row * 5 + column, index 1 is column 1 of row 0, index 6 is column
            // 1 of row 1, and index 14 is column 4 of row 2.
            Assert.Equal(SymbolType.wild, data.symbols[0]);
            // The lowercase "ascarucha" maps to the game's upper-case ASCARUCHA.
            Assert.Equal(SymbolType.ASCARUCHA, data.symbols[1]);
            Assert.Equal(SymbolType.wild4, data.symbols[6]);
            Assert.Equal(SymbolType.collectable1, data.symbols[14]);
            var line = Assert.Single(data.winlinesData);
            Assert.Equal(new List<int> { 0, 1, 2, 3, 4 }, line.slotIndexes);
            // Slot 0 is wild, so the line takes the next symbol, ASCARUCHA.
            Assert.Equal(SymbolType.ASCARUCHA, line.symbol);
            Assert.Equal(40, line.prize);
            // The five-slot line gives 3 picks, which matches the next test.
            Assert.Equal(3, data.eagleFishingPicks);
        }

        [Fact]
        public void EagleFishingPicksFollowTheFirstWinline()
        {
            // The picks are read from the current winlines: no winlines give 0.
            var data = new DE_GridData(false, null) { winlinesData = new WinlineData[0] };
            Assert.Equal(0, data.eagleFishingPicks);

            data.winlinesData = new[] { new WinlineData { slotIndexes = new List<int> { 0, 1, 2, 3, 4 } } };
            Assert.Equal(3, data.eagleFishingPicks);

            // Shortening the same list changes the result, so the value is not cached when
            // winlinesData is set.
            data.winlinesData[0].slotIndexes = new List<int> { 0, 1 };
            Assert.Equal(1, data.eagleFishingPicks);
        }

        [Fact]
        public void LevelledCollectorPickDoublesBackToItsTotal()
        {
            // A total of 40 at level 2 starts at 10, which is 40 halved twice.
            var pick = new DE_CollectorPickData(40, 2);
            Assert.Equal(COIN_TYPE.PICK, pick.PickType);
            Assert.Equal(10, pick.Value);
            pick.LevelUp();
            Assert.Equal(20, pick.Value);
            pick.LevelUp();
            pick.LevelUp();
            // Going from 20, the first further LevelUp gives 40 and the second leaves it at 40,
            // the total.
            Assert.Equal(40, pick.Value);

            // A pick with a total of 0 is a jackpot-type coin, not a pick.
            Assert.Equal(COIN_TYPE.JUKEPOT, new DE_CollectorPickData(0).PickType);
        }

        [Fact]
        public void CollectorPickHalvedToZeroLevelsBackUpToItsTotal()
        {
            // Integer halving turns 1 into 0, and LevelUp goes back to the total of 1, not to 0
            // doubled.
            var pick = new DE_CollectorPickData(1, 1);
            Assert.Equal(0, pick.Value);
            pick.LevelUp();
            Assert.Equal(1, pick.Value);
        }

        [Fact]
        public void ReelOnAGameObjectSettlesOnItsStopOnceLoopingEnds()
        {
            TestSupport.AssertReelSettlesOnItsStop<DE_Reel>((reel, done) => reel.StartSpining(60f, 0f, done));
        }

        [Fact]
        public void GameComponentsAreTheFrameworksAndRunFramesOnGameObjects()
        {
            // The framework types the game's controller, layout, grids, winlines, bonuses and video-deck window join.
            Assert.True(typeof(AbstractGameController).IsAssignableFrom(typeof(DE_GameController)));
            Assert.True(typeof(GameLayout).IsAssignableFrom(typeof(DE_GameLayout)));
            Assert.True(typeof(AbstractGrid).IsAssignableFrom(typeof(DE_Grid)));
            Assert.True(typeof(AbstractGridSlot).IsAssignableFrom(typeof(DE_GridSlot)));
            Assert.True(typeof(AbstractGridData).IsAssignableFrom(typeof(DE_GridData)));
            Assert.True(typeof(AbstractWinlinesController<DE_WinlineModuleBase<DE_GridSlotBase, DE_GridSlotSymbol>, DE_GridSlotBase, DE_WinlineControllerData>)
                .IsAssignableFrom(typeof(DE_WinlineController)));
            foreach (var bonus in new[] { typeof(DE_CollectorBonus), typeof(DE_EagleFishingBonus), typeof(DE_ExtendedPlaysBonus) })
                Assert.True(typeof(BonusBase).IsAssignableFrom(bonus));
            Assert.True(typeof(GameVideoDeckWindowBase<DE_GameController, DE_GameLayout, MainButtonBar>).IsAssignableFrom(typeof(DE_EagleFishingVideoDeckWindow)));

            // Every concrete component of the game can be added to a GameObject; the player loop then runs
            // their Awake/Start/Update over some frames (an unset scene reference only logs, as in Unity).
            var components = typeof(DE_GameController).Assembly.GetTypes()
                .Where(t => t.Namespace == "DoubleEagle" && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                .ToList();
            // The lower bound makes sure the namespace filter actually found the game's
            // components.
            Assert.True(components.Count > 40);

            var root = new GameObject("DoubleEagle");
            var added = new List<Component>();
            foreach (System.Type type in components)
                added.Add(new GameObject(type.Name).AddComponent(type));
            foreach (var c in added) c.transform.SetParent(root.transform);
            // Five frames let every component's Awake, Start and Update run.
            for (int frame = 0; frame < 5; frame++) PlayerLoopDriver.Step();

            Assert.All(added, c => Assert.True(c != null && c.gameObject.activeInHierarchy));
            // Exactly one controller exists, and FindObjectOfType returns that same instance.
            Assert.Same(added.OfType<DE_GameController>().Single(), UnityEngine.Object.FindObjectOfType<DE_GameController>());
            // Destroying the root also destroys every child GameObject; the extra step lets the
            // loop run once after they are gone.
            UnityEngine.Object.DestroyImmediate(root);
            PlayerLoopDriver.Step();
        }

        [Fact]
        public void BonusTransitionInShowsTheDisablingContentsAndHidesTheEnablingOnes()
        {
            var go = new GameObject("DE_GameController");
            // Kept inactive so that the controller's Awake never runs; its state comes only from
            // the fields set below.
            go.SetActive(false);
            var controller = go.AddComponent<DE_GameController>();
            var canvas = new GameObject("canvas").AddComponent<Canvas>();
            canvas.worldCamera = new GameObject("camera").AddComponent<Camera>();
            var bonusOnly = new GameObject("bonusOnly");
            // It starts inactive, and mainOnly starts active, so each assert below shows a change.
            bonusOnly.SetActive(false);
            var mainOnly = new GameObject("mainOnly");
            void Set(string field, object value) =>
                typeof(DE_GameController).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(controller, value);
            Set("mainGameCameras", new List<Camera>());
            Set("mainGameUICanvas", canvas);
            Set("disablingContents", new List<GameObject> { bonusOnly });
            Set("enablingContents", new List<GameObject> { mainOnly });

            // The private handler is invoked directly with a null argument, without going through
            // a bonus.
            typeof(DE_GameController).GetMethod("OnBonusTransitionInPointReachEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(controller, new object[] { null });

            Assert.True(bonusOnly.activeSelf);
            Assert.False(mainOnly.activeSelf);
            // The main game UI canvas is switched off as well.
            Assert.False(canvas.enabled);
            // None of these objects is a child of another, so each one is destroyed explicitly.
            foreach (var made in new[] { go, canvas.gameObject, canvas.worldCamera.gameObject, bonusOnly, mainOnly })
                UnityEngine.Object.DestroyImmediate(made);
        }
    }
}
