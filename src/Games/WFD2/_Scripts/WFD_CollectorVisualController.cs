/*
 * Animates a collector chest made of Spine skeletons; each coin collected from a grid slot either
 * plays a win animation or raises the chest one level. CollectSlot schedules each slot's collect
 * after a staggered delay on a TimedEvents queue that Update drains. When the slot symbol reports
 * its collect end, CollectRoutine plays sounds and runs the zap and chest animations in
 * ChestLevelData. It then raises the state and finish events and plays a cabinet light sequence.
 * The chest level lives in ChestLevelData's animation index, which indexes every animation list
 * and is what the logic controller saves and restores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts;
using _Core._Scripts.Utility;
using QuavoVia.Pool;
using Spine.Unity;
using DG.Tweening;
using Spine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.VFX;
using Random = UnityEngine.Random;

namespace Games.WFD2._Scripts
{
    public class WFD_CollectorVisualController : MonoBehaviour
    {
        #region SerializeFields

        [Serializable]
        public struct CollectorVisualConfig
        {
            public CanvasGroup CanvasGroup;
            public PlayableDirector Director;
            public VisualEffect triggerVfx;
        }

        /// <summary>
        /// Holds the chest and zap skeletons plus per-level animation lists. Every list is indexed
        /// by the same level, so each needs an entry for every level the chest can reach.
        /// </summary>
        [Serializable]
        public class ChestLevelData
        {
            /// <summary>
            /// Maps a grid coordinate to the zap animation played when a coin from that cell is
            /// collected.
            /// </summary>
            [Serializable]
            private struct ZapCoordPair
            {
                public Vector2Int Coord;
                public AnimationReferenceAsset zapAnim;
            }

            public SkeletonAnimation chestSkeleton;
            public SkeletonAnimation zapSkeleton;
            [SerializeField] List<AnimationReferenceAsset> LevelTransitionAnimations;
            [SerializeField] List<AnimationReferenceAsset> WinAnimations;
            [SerializeField] List<AnimationReferenceAsset> IdleAnimations;
            [SerializeField] List<AnimationReferenceAsset> triggerAnimation;
            [SerializeField] private List<CustomAudioClip> CollectorLevelUpCustomAudioClips;

            [SerializeField] List<ZapCoordPair> Zaps;
            
            [SerializeField] private CustomAudioClip zapSFX;
            /// <summary>
            /// Current chest level. It starts at 0 and indexes the idle, win, trigger, transition
            /// and level-up sound lists.
            /// </summary>
            private int animIndex;
            public Action<Vector2Int> OnAnimComplete;
            
            public int ChestFillIndex { get => animIndex;  }

            public void ResetAnim()
            {
                animIndex = 0;
                PlayIdle();
            }

            public void FillChest()
            {
                // Plays the current level's trigger animation once, then returns to idle through
                // the Complete handler.
                chestSkeleton.AnimationState.SetAnimation(0, triggerAnimation[animIndex], false).Complete +=
                    OnFillChestComplete;
            }

            private void OnFillChestComplete(TrackEntry trackEntry)
            {
                PlayIdle();
            }

            public IEnumerator PlayLevelUpAnimation(Vector2Int coord)
            {
                // The level rises by one but is clamped to the last transition animation; with 3
                // entries, level 2 stays at 2.
                animIndex++;
                if (animIndex >= LevelTransitionAnimations.Count)
                    animIndex = LevelTransitionAnimations.Count - 1;
                
                // With no zap entry for this coordinate there is no zap animation or sound, but
                // the timing below still runs.
                if (GetZapAnim(coord))
                {
                    zapSkeleton.AnimationState.ClearTracks();
                    zapSkeleton.AnimationState.SetAnimation(0, GetZapAnim(coord), false);
                    zapSFX.Play();
                }
                
                // Timing: 1 s for the zap, then the level transition queued into the new level's
                // looping idle, then 1 s more before OnAnimComplete reports the coordinate.
                yield return YieldInstructionUtility.RequestWaitForSeconds(1f);
                // The sound is picked by the new level, so this list also needs an entry at every
                // level index.
                CollectorLevelUpCustomAudioClips[animIndex]?.Play();
                chestSkeleton.AnimationState.SetAnimation(0, LevelTransitionAnimations[animIndex], false);
                chestSkeleton.AnimationState.AddAnimation(0, IdleAnimations[animIndex], true, 0);
                yield return YieldInstructionUtility.RequestWaitForSeconds(1f);
                OnAnimComplete?.Invoke(coord);
            }

            public void PlayIdleLevel(int level)
            {
                // Each check logs and returns without touching the level, so an invalid saved
                // level keeps the current animation and index.
                try
                {
                    if (IdleAnimations == null)
                    {
                        log.ERROR(com.telbeno.common.log.LogCategory.Game2, "IdleAnimations array is null.");
                        return;
                    }

                    if (level < 0 || level >= IdleAnimations.Count)
                    {
                        log.ERROR(com.telbeno.common.log.LogCategory.Game2, $"Level index {level} is out of bounds.");
                        return;
                    }

                    var clip = IdleAnimations[level];
                    if (clip == null)
                    {
                        log.ERROR(com.telbeno.common.log.LogCategory.Game2, $"IdleAnimations[{level}] is null.");
                        return;
                    }

                    if (chestSkeleton == null || !chestSkeleton.valid)
                    {
                        log.ERROR(com.telbeno.common.log.LogCategory.Game2, "Spine skeleton is not initialized or is invalid.");
                        return;
                    }

                    // The level is set only once the clip can actually play, keeping animIndex in
                    // step with what is shown.
                    animIndex = level;
                    chestSkeleton.AnimationState.SetAnimation(0, clip, true);
                }
                catch (Exception e)
                {
                    log.ERROR(com.telbeno.common.log.LogCategory.Game2, "Exception in PlayIdleLevel: " + e.Message);
                }
            }

            public IEnumerator PlayWinAnimation(Vector2Int coord)
            {
                if (GetZapAnim(coord))
                {
                    zapSkeleton.AnimationState.ClearTracks();
                    zapSkeleton.AnimationState.SetAnimation(0, GetZapAnim(coord), false);
                    zapSFX.Play();
                }

                yield return YieldInstructionUtility.RequestWaitForSeconds(1f);
                // A win keeps the level unchanged: it plays the current level's win clip, then
                // returns to that level's idle.
                chestSkeleton.AnimationState.SetAnimation(0, WinAnimations[animIndex], false);
                chestSkeleton.AnimationState.AddAnimation(0, IdleAnimations[animIndex], true, 0);
                yield return YieldInstructionUtility.RequestWaitForSeconds(1f);
                OnAnimComplete?.Invoke(coord);
            }

            public void PlayIdle()
            {
                chestSkeleton.AnimationState.SetAnimation(0, IdleAnimations[animIndex], true);
            }

            private AnimationReferenceAsset GetZapAnim(Vector2Int coord)
            {
                AnimationReferenceAsset zapAnim = null;

                foreach (var current in Zaps)
                {
                    // There is no break, so if several entries share a coordinate the last one
                    // wins; no match returns null.
                    if (coord == current.Coord)
                    {
                        zapAnim = current.zapAnim;
                    }
                }

                return zapAnim;
            }
        }

        [SerializeField] private ChestLevelData chestLevelData;
        
        /// <summary>
        /// Seconds between successive slot collects; the slot with coinIndex n starts after n times
        /// this value.
        /// </summary>
        [SerializeField] private float collectDelaySeconds;
        
        //SFX
        [Header("SFX")]
        [SerializeField] private CustomAudioClip coinMovementCustomAudioClip;
        [SerializeField] private CustomAudioClip coinLandCustomAudioClip;

        #endregion


        #region Events

        public event Action EvtStateUpdated;
        public event Action<Vector2Int> EvtCollectFinished;
        /// <summary>
        /// Raised after every collect step and on reset; the logic controller saves the chest level
        /// when it fires.
        /// </summary>
        public Action OnCollectFinished;

        #endregion

        private static readonly com.telbeno.common.log.ILog log = com.telbeno.common.log.LoggerFactory.getLogger(typeof(WFD_CollectorVisualController));

        private int availableCollectorIndex;
        private float vfxTriggerDelay = 0.75f;
        private float vfxEndDelay = 3f;
        /// <summary>
        /// Queue of delayed slot collects, processed each frame in Update.
        /// </summary>
        TimedEvents collectEvents = new ();
        
        /// <summary>
        /// Coins needed per level-up. Start replaces it with Random.Range(2, 5), whose integer
        /// upper bound is exclusive, giving 2, 3 or 4.
        /// </summary>
        private int CoinsToNextLevel = 2;
        
        private void Start()
        {
            // The cabinet light controller comes from the game layout singleton, so the layout
            // must exist before this Start runs.
            cabinetLightController = Singleton<AbstractGameLayout>.InstanceAs<GameLayout>().cabinetLightController;
            chestLevelData.PlayIdle();
            CoinsToNextLevel = Random.Range(2, 5);
        }
        
        public ChestLevelData ChestData => chestLevelData;

        private void Update()
        {
            collectEvents.ProcessEvents();
        }
        
        //CALLBACKS

        public void FillChest()
        {
            chestLevelData.FillChest();
        }

        /// <summary>
        /// Coins collected since the last level-up; compared against CoinsToNextLevel.
        /// </summary>
        private int coinIdx = 0;

        private CabinetLightController cabinetLightController;

        
        public void CollectSlot(WFD_GridSlot slot, Vector2Int coordinate, int coinIndex)
        {
            // For example, collectDelaySeconds 0.5 and coinIndex 2 give a 1 s delay before this
            // slot's collect starts.
            var collectDelay = collectDelaySeconds * coinIndex;

            var wfdGridSlotSymbol = slot.SlotSymbol as WFD_GridSlotSymbol;
            Action onCollectEnd = null;
            // One-shot handler: when the slot symbol signals its collect end, it unsubscribes and
            // starts the chest feedback for this coordinate.
            onCollectEnd = () =>
            {
                wfdGridSlotSymbol.OnCollectEndEvent -= onCollectEnd;
                StartCoroutine(CollectRoutine(slot, coordinate));
            };
            wfdGridSlotSymbol.OnCollectEndEvent += onCollectEnd;
            
            // Keyed by coordinate; runs slot.Collect once the delay has passed, driven from
            // Update.
            collectEvents.AddTimedEvent($"Slot_Collect_{coordinate}", collectDelay, slot.Collect);
        }

        private IEnumerator CollectRoutine(WFD_GridSlot slot, Vector2Int coordinates)
        {
            coinMovementCustomAudioClip?.Play();
            yield return StartCoroutine(UpdateCollectorFeedback(coordinates));
            EvtStateUpdated?.Invoke();
            cabinetLightController.PlaySequence("Collect", "BaseGame_Idle", 2.5f);
        }

        private IEnumerator UpdateCollectorFeedback(Vector2Int coordinates)
        {
            // Assigned, not added, so only the latest handler reports coordinates; it forwards
            // each finished coordinate to listeners and plays the landing sound.
            chestLevelData.OnAnimComplete = (coord) =>
            {
                EvtCollectFinished?.Invoke(coord);
                coinLandCustomAudioClip?.Play();
            };
            coinIdx++;
            // With a threshold of 3, the first two coins play the win animation and the third
            // resets the count and levels the chest up.
            if(coinIdx >= CoinsToNextLevel)
            {
                coinIdx = 0;
                yield return StartCoroutine(chestLevelData.PlayLevelUpAnimation(coordinates));
            }
            else
            {
                yield return StartCoroutine(chestLevelData.PlayWinAnimation(coordinates));
            }

            OnCollectFinished?.Invoke();
        }

        public void ResetChest()
        {
            // Back to level 0 and its idle; OnCollectFinished then lets the listener store the
            // reset level.
            chestLevelData.ResetAnim();
            OnCollectFinished?.Invoke();
        }

        public void ForceState(int collectCount)
        {
            EvtStateUpdated?.Invoke();
        }

        public void UpdateCollectorState(int chestLevel)
        {
            // Restores a saved level; PlayIdleLevel logs and ignores invalid levels.
            chestLevelData.PlayIdleLevel(chestLevel);
        }
    }
}
