/*
 * Keeps a per-symbol feeder level for the BF base game, stores it through BFPersistenceManager,
 * and shows each level as a looping background video. On Start and on every input mode change,
 * each feeder's count is reloaded and the loop clip at that index is played. During a spin other
 * code queues slots with AddSlotToCollect and then runs CollectSlot. For each queued slot whose
 * symbol has a feeder, CollectSlot plays zap animation and sounds, waits for the zap, and starts
 * LevelUpBGVideo, which raises the level by one and swaps the video halfway through an
 * anticipation animation. Static reset methods set one feeder back to level zero through the
 * singleton instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using QuavoVia.Pool;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Video;

namespace Games.BF._Scripts
{
    public class BFFeederCollector : Singleton<BFFeederCollector>
    {
        /// <summary>
        /// CollectedCount is both the feeder's level and the index into
        /// BackgroundVideoData.LoopClips and runningSfxs, so those arrays need an entry for every
        /// level the count can reach. Zaps is indexed by grid slot index instead, so it needs one
        /// animation per slot that can be collected.
        /// </summary>
        [System.Serializable]
        public class FeederData
        {
            public SymbolType SlotSymbol;
            public AnimationReferenceAsset[] Zaps;

            public int CollectedCount;
            public CustomAudioClip SymbolTriggerSfx;
            public BFBackgroundVideoData BackgroundVideoData;
            public CustomAudioClip ZapSfx;

            public override string ToString()
            {
                return string.Format("SlotSymbol: {0}, CollectedCount: {1}", SlotSymbol, CollectedCount);
            }
        }
        [System.Serializable]
        public class BFBackgroundVideoData {
            public VideoPlayer VideoPlayer;
            public VideoClip[] LoopClips;
            public VideoClip TriggerAnimationClip;
            public CustomAudioClip[] runningSfxs;
            public AnimationReferenceAsset SpineAnimation;
            public CustomAudioClip ambientAudioSfx;
            public CustomAudioClip buffaloLevelUpgradeSfx;
        }
        [SerializeField]
        private List<FeederData> m_FeederData = new List<FeederData>();
        [SerializeField]
        private SkeletonAnimation m_ZapAnimations;
        [SerializeField]
        private BFPersistenceManager m_PersistenceManager;
        [SerializeField]
        private SkeletonAnimation m_AnticipationSkeleton;
        [SerializeField]
        private int m_RainBGIndex;
        /// <summary>
        /// List indexes into m_FeederData used by the static reset methods, so they must match the
        /// order of the serialized list.
        /// </summary>
        [SerializeField]
        private int m_SnowBGIndex=1;
        [SerializeField]
        private int m_SunBGIndex=2;
        public bool IsExecutingCollect { get; internal set; }
        private static AbstractGameController GameController => Singleton<AbstractGameController>.Instance;
        /// <summary>
        /// LevelUpBGVideo clamps the count to MaxFeederCount - 1, i.e. 4. CollectSlot sets it to 5
        /// for the last triggering symbol, so the increment that follows reaches 6 and is clamped
        /// to 4.
        /// </summary>
        private const int MaxFeederCount = 5;
        /// <summary>
        /// Added to a bonus index to get its trigger symbol, e.g. bonus index 2 gives
        /// (SymbolType)12.
        /// </summary>
        private const int BONUS_INDEX_DEFAULT = 10;
        private readonly List<SlotData> m_CurrentSlotsToCollect = new List<SlotData>();
        private static readonly WaitForSeconds m_WaitForAnticipationDuration = new WaitForSeconds(0.8f);
        [SerializeField]
        private float m_DelayForAnticipationTimingAdjustment = 0.2f;
        const float HALF_MULTIPLIER = 0.5f;

        #region LIFETIME METHODS

        private void Start()
        {
            // The stored count selects the loop clip, so a saved value must stay below
            // LoopClips.Length.
            for (int i = 0; i < m_FeederData.Count; i++)
            {
                FeederData data = m_FeederData[i];
                data.CollectedCount = m_PersistenceManager.GetCollector(data.SlotSymbol);
                PlayBGVideo(data.BackgroundVideoData.VideoPlayer, data.BackgroundVideoData.LoopClips[data.CollectedCount], true);
            }
            GameController.OnInputModeChangedEvent += HandleInputUpdate;
            SceneLoader.OnLoadScreenFadeStartEvent += UpdateCollectionStates;
            GameController.OnGameReadyEvent += UpdateCollectionStates;
        }

        private void OnDisable()
        {
            GameController.OnInputModeChangedEvent -= HandleInputUpdate;
            SceneLoader.OnLoadScreenFadeStartEvent -= UpdateCollectionStates;
            GameController.OnGameReadyEvent -= UpdateCollectionStates;
        }

        #endregion

        #region EVENTS

        public void HandleInputUpdate(InputMode input)
        {
            // The persistence manager must get the new mode first because its keys include the
            // mode; the reload below then reads that mode's counts and restarts each video.
            m_PersistenceManager.HandleInputUpdate(input);
            UpdateCollectionStates();
            for (int i = 0; i < m_FeederData.Count; i++)
            {
                FeederData data = m_FeederData[i];
                data.CollectedCount = m_PersistenceManager.GetCollector(data.SlotSymbol);
                PlayBGVideo(data.BackgroundVideoData.VideoPlayer, data.BackgroundVideoData.LoopClips[data.CollectedCount], true);
            }
        }

        #endregion

        #region Slot and Bonus Spin Reveal STATES
        /// <summary>
        /// Queued slots are handled in the order they were added, and the queue is emptied only
        /// when CollectSlot runs to its end.
        /// </summary>
        public void AddSlotToCollect(int slotIndex, BFGridSlot slot)
        {
            SlotData slotData = new SlotData()
            {
                SlotIndex = slotIndex, GridSlot = slot
            };
            m_CurrentSlotsToCollect.Add(slotData);
        }
        
        /// <summary>
        /// Coroutine for when a bonus is triggered
        /// </summary>
        /// <param name="bonusIndex"> the index of the triggered bonus, or -1 if none</param>
        public IEnumerator CollectSlot(int bonusIndex)
        {
            SymbolType bonusSym = (SymbolType)(BONUS_INDEX_DEFAULT+bonusIndex);
            // Counts how many queued slots show the trigger symbol, so the loop below can tell
            // when it reaches the last one.
            int triggeringSymbolCount = m_CurrentSlotsToCollect.FindAll(
                x => x.GridSlot.Symbol == bonusSym).Count;
            foreach (SlotData slot in m_CurrentSlotsToCollect)
            {
                Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Item Collection");
                slot.GridSlot.TriggerAnimation();
                // A slot whose symbol has no feeder gets only the cabinet light and its own slot
                // animation, with no wait.
                if (m_FeederData.Any(x => x.SlotSymbol == slot.GridSlot.Symbol))
                {
                    FeederData feederData = m_FeederData.Find(x => x.SlotSymbol == slot.GridSlot.Symbol);

                    if (bonusIndex != -1 && slot.GridSlot.Symbol == bonusSym)
                    {
                        triggeringSymbolCount--;
                        // Only the last queued trigger symbol sets the count to MaxFeederCount.
                        // For example, with two trigger symbols queued, the first keeps its count
                        // and the second sets it to 5 before saving.
                        if (triggeringSymbolCount == 0)
                        {
                            feederData.CollectedCount = MaxFeederCount;
                        }
                    }

                    m_PersistenceManager.SaveCollector(feederData.SlotSymbol, feederData.CollectedCount);
                    feederData.SymbolTriggerSfx.Play();
                    feederData.ZapSfx.Play();
                    var trackEntry = m_ZapAnimations.state.SetAnimation(
                        0, feederData.Zaps[slot.SlotIndex], false);
                    Singleton<SoundManager>.Instance.PlaySingle("BF_feeder_win");

                    // Slots are processed one at a time: the next slot starts only after this zap
                    // finishes. The level-up coroutine is started, not awaited, so its video runs
                    // alongside the next slot's zap.
                    yield return new WaitForSpineAnimationComplete(trackEntry);
                    // Any slot showing the trigger symbol, not just the last one, counts as the
                    // current bonus and gets the trigger clip.
                    bool isCurrentBonus = bonusSym==slot.GridSlot.Symbol;
                    StartCoroutine(LevelUpBGVideo(feederData, isCurrentBonus));
                    m_ZapAnimations.state.ClearTrack(0);
                }
                Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");

            }

            m_CurrentSlotsToCollect.Clear();
        }

        private void UpdateCollectionStates()
        {
            m_FeederData.ForEach(x => m_PersistenceManager.GetCollector(x.SlotSymbol));
        }

        /// <summary>
        /// Function that assigns video clip to video player
        /// </summary>
        /// <param name="videoPlayer"> the video player component</param>
        /// <param name="clip">clip to be played by video player</param>
        /// <param name="isLoop">set loop for this clip</param>
        private static void PlayBGVideo(VideoPlayer videoPlayer, VideoClip clip, bool isLoop = false)
        {
            videoPlayer.clip = clip;
            videoPlayer.isLooping = isLoop;
            videoPlayer.Play();
        }

        /// <summary>
        /// Coroutine that Plays the animation translation from current level to next level
        /// </summary>
        private IEnumerator LevelUpBGVideo(FeederData feederData, bool isCurrentBonus)
        {

            BFBackgroundVideoData bgData = feederData.BackgroundVideoData;
            // For example, count 2 becomes 3 and is saved, while count 4, or the 5 set by
            // CollectSlot, goes past the cap and is stored as 4.
            feederData.CollectedCount++;

            if (feederData.CollectedCount >= MaxFeederCount)
            {
                feederData.CollectedCount = MaxFeederCount - 1;
            }

            m_PersistenceManager.SaveCollector(feederData.SlotSymbol, feederData.CollectedCount);
            // Moves the anticipation skeleton sideways and in depth to this feeder's video,
            // keeping its own height.
            m_AnticipationSkeleton.transform.position = new Vector3(
                bgData.VideoPlayer.transform.position.x,
                m_AnticipationSkeleton.transform.position.y,
                bgData.VideoPlayer.transform.position.z);
            m_AnticipationSkeleton.state.AddEmptyAnimation(0, 0, 0);
            AudioPoolObject audioPool = null;
            if (bgData.ambientAudioSfx)
                audioPool = Singleton<SoundManager>.Instance.PlayTimeline(bgData.ambientAudioSfx, EAudioType.SFX);

            m_AnticipationSkeleton.state.SetAnimation(0, bgData.SpineAnimation, false);
            bgData.buffaloLevelUpgradeSfx.Play();
            // For example, with a 2 s animation and a 0.2 s adjustment, it waits 0.8 s, swaps the
            // video, then waits 1.2 s before stopping ambient audio and clearing the skeleton.
            yield return WaitForSecondsCustom.Get(bgData.SpineAnimation.Animation.Duration 
                                                  * HALF_MULTIPLIER- m_DelayForAnticipationTimingAdjustment, true, false);
            // When the count has no matching clip or running sound, the sound and video swap are
            // skipped but the anticipation still plays out.
            if (feederData.CollectedCount < bgData.LoopClips.Length
                && feederData.CollectedCount < bgData.runningSfxs.Length)
            {
                bgData.runningSfxs[feederData.CollectedCount].Play();
                // For the triggered bonus's symbol the trigger clip plays, looped, in place of the
                // level's loop clip.
                VideoClip targetClip = isCurrentBonus ? bgData.TriggerAnimationClip : bgData.LoopClips[feederData.CollectedCount];
                PlayBGVideo(bgData.VideoPlayer, targetClip, true);
            }

            yield return WaitForSecondsCustom.Get(bgData.SpineAnimation.Animation.Duration 
                                                  * HALF_MULTIPLIER + m_DelayForAnticipationTimingAdjustment, true, false);
            if (audioPool != null)
                Singleton<SoundManager>.Instance.StopSource(audioPool);
            m_AnticipationSkeleton.ClearState();
        }
        #endregion

        /// <summary>
        /// Static resets reach the feeder data through the singleton instance, so one must exist
        /// when they are called.
        /// </summary>
        public static void ResetSunBGVideoLevel()
        {
            ResetBGVideoLevel(Singleton<BFFeederCollector>.Instance.m_SunBGIndex);
        }
        public static void ResetSnowBGVideoLevel()
        {
            ResetBGVideoLevel(Singleton<BFFeederCollector>.Instance.m_SnowBGIndex);
        }

        public static void ResetRainBGVideoLevel()
        {
            ResetBGVideoLevel(0);
        }
        private static void ResetBGVideoLevel(int index)
        {
            // Resets the feeder at this list index to level 0, saves that for the current input
            // mode, and restarts its first loop clip.
            FeederData data = Singleton<BFFeederCollector>.Instance.m_FeederData[
                index];
            data.CollectedCount = 0;
            Singleton<BFFeederCollector>.Instance.m_PersistenceManager.SaveCollector(data.SlotSymbol,
                data.CollectedCount);
            PlayBGVideo(data.BackgroundVideoData.VideoPlayer, data.BackgroundVideoData.LoopClips[data.CollectedCount],
                true);
        }
        /// <summary>
        /// A queued entry pairing a grid slot with its index; the index chooses the zap animation
        /// in CollectSlot.
        /// </summary>
        protected internal class SlotData
        {
            public int SlotIndex { get; set; }
            public BFGridSlot GridSlot { get; set; }
            public int BonusIndex { get; set; }

            public override string ToString()
            {
                return string.Format("slotIndex: {0}, symbolGameObject: {1} symbolType: {2}", SlotIndex, GridSlot.name, GridSlot.Symbol);
            }
        }

       
    }
}
