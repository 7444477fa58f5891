/*
 * Exercises shared game helpers on objects built in code: prize splitting, reading a column from a
 * symbol grid, printing lists, and the bear video and Spine or sprite-sheet animation components.
 * Each test makes its own GameObjects, sets private fields by reflection where needed, advances
 * frames with PlayerLoopDriver.Step and destroys what it made.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ScriptsSharedByGames.Utils;
using SharedGames_5_50;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;
using Xunit;

namespace Program.Tests.SharedGames
{
    public class SharedGamesTests
    {
        [Fact]
        public void PrizeDistributorSplitsTheWinIntoPicksOfAtLeastTheThreshold()
        {
            var distributor = new GameObject("prizes").AddComponent<PrizeDistributor>();

            // With cents the amounts are not scaled, so four picks of at least 10 take 40 of the
            // 100 and the rest is shared out; only count, total, floor and ascending order are
            // checked, not exact values.
            var prizes = distributor.StartDistribution(100, 10, 4, includeCents: true).ToList();
            Assert.Equal(4, prizes.Count);
            Assert.Equal(100, prizes.Sum());
            Assert.All(prizes, p => Assert.True(p >= 10));
            Assert.Equal(prizes.OrderBy(p => p), prizes);

            // Without cents every amount is scaled by 100; minimums that cannot all fit give one prize.
            Assert.Equal(new[] { 3000 }, distributor.StartDistribution(30, 10, 4));
            Object.DestroyImmediate(distributor.gameObject);
        }

        [Fact]
        public void ColumnSymbolsAreReadFromARowMajorGrid()
        {
            var grid = Enumerable.Range(0, 15).Select(i => (SymbolType)i).ToArray();
            // The grid is 5 columns by 3 rows, read row by row, so column 2 takes indices 2, 7 and
            // 12, which the enum gives as p3, p8 and bonus2.
            Assert.Equal(new[] { SymbolType.p3, SymbolType.p8, SymbolType.bonus2 }, grid.GetColumnSymbols(2, new Vector2Int(5, 3)));
            // An empty sequence prints as EMPTY; otherwise the items are joined with the given
            // separator.
            Assert.Equal("EMPTY", new List<int>().Print());
            Assert.Equal("1|2", new[] { 1, 2 }.Print("|"));
        }

        /// <summary>
        /// GetField without DeclaredOnly finds non-public instance fields of the runtime type but
        /// not private fields of its base classes; a name it cannot find gives null, and SetValue
        /// then throws NullReferenceException.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        [Fact]
        public void BearPlaysRandomIdlesTouchAndWinOnItsVideoPlayer()
        {
            new GameObject("sound").AddComponent<SoundManager>();
            var bearObject = new GameObject("bear");
            // The object stays inactive while the private fields are set, so the bear's Awake and
            // OnEnable run only on activation, with everything in place.
            bearObject.SetActive(false);
            var video = bearObject.AddComponent<VideoPlayer>();
            video.playOnAwake = false;
            var button = bearObject.AddComponent<SpriteButton>();
            button.onClick = new UnityEvent();
            var bear = bearObject.AddComponent<BearAnimationController>();
            var highlight = new GameObject("highlight").AddComponent<BaseAnimation>();
            highlight.Video = highlight.gameObject.AddComponent<VideoPlayer>();
            var idle = new VideoClip { length = 0.05 };
            var touch = new VideoClip { length = 1 };
            var win = new VideoClip { length = 1 };
            Set(bear, "bearIdles", new List<VideoClip> { idle });
            Set(bear, "bearTouchClip", touch);
            Set(bear, "bearWinClips", win);
            Set(bear, "touchButton", button);
            Set(bear, "bearHighlightController", highlight);
            bearObject.SetActive(true);

            bear.StartPlayIdle();
            PlayerLoopDriver.Step();
            Assert.Same(idle, video.clip);
            Assert.True(video.isPlaying);

            // The touch button only raises a flag: the idle loop plays the touch clip on its next frame.
            button.onClick.Invoke();
            PlayerLoopDriver.Step();
            Assert.Same(touch, video.clip);
            // Up to 80 frames are stepped until the touch clip gives way; the next assertion shows
            // that playback returns to the idle clip rather than stopping.
            for (int frame = 0; frame < 80 && video.clip == touch; frame++) PlayerLoopDriver.Step();
            Assert.Same(idle, video.clip);

            // The win clip is set and looping with no frame stepped, and it is still the clip 80
            // frames later, so unlike touch it does not hand back to idle.
            bear.PlayWinAnimation();
            Assert.Same(win, video.clip);
            Assert.True(video.isLooping);
            for (int frame = 0; frame < 80; frame++) PlayerLoopDriver.Step();
            Assert.Same(win, video.clip);

            // The highlight's video is started first so that Reset is seen stopping it as well as
            // the bear's own player.
            highlight.Play("VIDEOPLAYER", true);
            bear.Reset();
            Assert.False(video.isPlaying);
            Assert.False(highlight.Video.isPlaying);
            Object.DestroyImmediate(bearObject);
            Object.DestroyImmediate(highlight.gameObject);
            Object.DestroyImmediate(Object.FindObjectOfType<SoundManager>().gameObject);
        }

        [Fact]
        public void PlayShowsTheSpineAndPlaysTheNamedAnimationAsAsked()
        {
            var animation = new GameObject("animation").AddComponent<BaseAnimation>();
            animation.Spine = new GameObject("spine").AddComponent<SkeletonGraphic>();
            animation.Spine.skeletonDataAsset = new SkeletonDataAsset();
            animation.Spine.skeletonDataAsset.GetSkeletonData(false).Animations.Add(new Spine.Animation("idle", 1f));
            // The Spine object starts inactive so that the test shows Play turning it on.
            animation.Spine.gameObject.SetActive(false);

            animation.Play("idle", true);
            for (int frame = 0; frame < 80; frame++) PlayerLoopDriver.Step();

            Assert.True(animation.Spine.gameObject.activeSelf);
            Assert.Equal("idle", animation.Spine.AnimationState.GetCurrent(0).Animation.Name);
            Assert.True(animation.Spine.AnimationState.GetCurrent(0).Loop);
            Object.DestroyImmediate(animation.Spine.gameObject);
            Object.DestroyImmediate(animation.gameObject);
        }

        [Fact]
        public void StopAllHidesTheSpinePopupAndStopsTheSpriteSheetClip()
        {
            var animation = new GameObject("animation").AddComponent<BaseAnimation>();
            animation.Spine = new GameObject("spine").AddComponent<SkeletonGraphic>();
            animation.Spine.gameObject.SetActive(false);
            animation.SpriteSheet = animation.gameObject.AddComponent<Animator>();
            animation.SpriteSheet.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "glow" } } };

            animation.StopAll("glow");
            PlayerLoopDriver.Step();
            Assert.False(animation.Spine.gameObject.activeSelf);
            Assert.False(animation.SpriteSheet.enabled);

            // Playing the clip again starts the stopped animator.
            var spine = animation.Spine;
            // With Spine cleared, Play is checked against the sprite sheet alone; the local keeps
            // the Spine object so that it can still be destroyed.
            animation.Spine = null;
            animation.Play("glow");
            Assert.True(animation.SpriteSheet.enabled);
            Object.DestroyImmediate(spine.gameObject);
            Object.DestroyImmediate(animation.gameObject);
        }
    }
}
