/*
 * Plays the big-win celebration: it fades in a popup with post-processing volumes, counts the
 * prize text up from zero, and steps through Spine popup levels as the counted value passes each
 * wager-multiple tier. CelebrateCore_Routine sets the order: GrowingWinStart, SetGrowingLevel,
 * BeforeGrowingWinRollup, then RollupAnimRoutine on rollupCoroutineHandler until endRollupWait,
 * then GrowingWinEnd. During the rollup, crossing a tier calls LevelWillChange, which freezes the
 * rollup speed, swaps the level popups and ramps the speed back up. currentLevel, m_MaxPrize and
 * the audio handles are shared across these steps, and m_MaxPrize is read in GrowingWinStart
 * before the rollup uses it.
 */
using QuavoVia.Easing;
using QuavoVia.Pool;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using _Core._Scripts.Utility;
using Object = UnityEngine.Object;

namespace Games.BF._Scripts
{
    public class BFGrowingWin : GrowingWinBase
    {
        /// <summary>
        /// Holds the Spine skeleton, its in, loop and out animations and the matching sounds for
        /// one win level; the outer class keeps one per level and drives it through StartPopup,
        /// EndPopup and ForcePopupEndState.
        /// </summary>
        [Serializable]
        private class GrowingWinLevelSpineData
        {
            [SerializeField] private SkeletonAnimation skeleton;
            [SerializeField] private AnimationReferenceAsset inAnimation;
            [SerializeField] private AnimationReferenceAsset loopAnimation;
            [SerializeField] private AnimationReferenceAsset outAnimation;
            [SerializeField] private CustomAudioClip introSfx;
            [SerializeField] private CustomAudioClip loopSfx;
            [SerializeField] private CustomAudioClip outroSfx;
            
            protected AudioPoolObject LoopAudio;
            
            /// <summary>
            /// Replaced by every PlayAnimation call, so yielding it waits for the track entry of
            /// the animation just set rather than an earlier one.
            /// </summary>
            private WaitForSpineAnimationComplete waitForAnimation;

            public void SetEnable(bool value) => skeleton.gameObject.SetActive(value);

            /// <summary>
            /// Shows the skeleton, plays the intro sound and in animation, and starts the loop
            /// sound at once so it overlaps the intro; after the in animation completes it invokes
            /// the callback and then switches to the looping animation, which keeps playing after
            /// the routine ends.
            /// </summary>
            public IEnumerator StartPopup(Action onLoopAnimationStarted = null)
            {
                SetEnable(true);
                introSfx.Play();
                PlayAnimation(inAnimation, false);
                LoopAudio = Singleton<SoundManager>.Instance.PlayTimeline(loopSfx, EAudioType.MUSIC);
                yield return waitForAnimation;
                onLoopAnimationStarted?.Invoke();
                PlayAnimation(loopAnimation, true);
            }

            /// <summary>
            /// Stops the loop sound started by StartPopup, then plays the outro sound and out
            /// animation; the callback fires 0.15 seconds in, before the out animation finishes, so
            /// a caller can start the next level's popup while this one is still leaving.
            /// </summary>
            public IEnumerator EndPopup(Action onEndPopupEnded = null, bool setActive = true)
            {
                Singleton<SoundManager>.Instance.StopSource(LoopAudio);
                outroSfx.Play();
                PlayAnimation(outAnimation, false);
                yield return WaitForSecondsCustom.Get(0.15f, true);
                onEndPopupEnded?.Invoke();
                yield return waitForAnimation;
                // Passing true hides the skeleton once the out animation completes;
                // LevelWillChange passes false so the outgoing level stays active until
                // GrowingWinStart or GrowingWinEnd hides it.
                if (setActive)
                {
                    SetEnable(false);
                }
            }

            /// <summary>
            /// Puts the level straight into its looping animation with no intro sound or wait,
            /// whatever point its popup animation had reached.
            /// </summary>
            public void ForcePopupEndState()
            {
                SetEnable(true);
                PlayAnimation(loopAnimation, true);
            }
            
            private void PlayAnimation(Spine.Animation asset, bool loop)
            {
                // Track 0 is the only track used, so each call replaces whatever animation this
                // skeleton was playing.
                skeleton.AnimationState.SetAnimation(0, asset, loop);
                waitForAnimation = new WaitForSpineAnimationComplete(skeleton.AnimationState.GetCurrent(0));
            }
        }

        [SerializeField]
        protected CustomAudioClip coinsLoopSfx;

        [Header("DE REFERENCES")]
        [SerializeField] private GrowingWinLevelSpineData[] levelData;
        [SerializeField] private CanvasGroup mainCanvasGroup;
        [SerializeField] private CanvasGroup skipButtonCanvasGroup;
        [SerializeField] private Transform popupRoot;
        [SerializeField] private Volume[] postEffects;

        public event Action OnGrowingWinEndFadeStarted;
        
        protected AudioPoolObject coinsSfxTimeline;
        protected AudioPoolObject winSfxTimeline;
        private Coroutine rollupRampSpeedCoroutine;
        private WaitWhile waitWhileLevelChanging;
        private bool isLevelChanging;

        protected int m_MaxPrize;

        /// <summary>
        /// Prize thresholds as multiples of the current wager for levels 0, 1 and 2; each entry
        /// must exceed the one before for the level search and the rollup's next-tier check to
        /// work.
        /// </summary>
        private readonly int[] BetMultiplierTiers = { 15, 60, 100 };

        protected override void Start()
        {
            base.Start();
            
            // Orders the three level loop clips into a track sequence player for the base class to
            // use.
            trackSequence = new SoundManager.TrackSequencePlayer(new[]
            {
                growingWinLvl1Loop,
                growingWinLv2Loop,
                growingWinLv3Loop
            });
        }

        /// <summary>
        /// Jumps the prize text scale to its final state: the lerp at 1 yields the full prize, and
        /// that prize's fraction of the highest paytable prize sets the scale as if the rollup had
        /// reached its end. isLevelChanging is cleared because a level swap can be in progress when
        /// skip is pressed.
        /// </summary>
        protected override void Skip()
        {
            base.Skip();
            skipButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.gray;
            isLevelChanging = false;
            float prizeValue = Mathf.Lerp(0f, prize, 1f);
            var relativePrize = Mathf.InverseLerp(0f, m_MaxPrize, prizeValue);
            OnRollupUpdate(1f, relativePrize);
        }
        
        protected override float skipButtonAlpha
        {
            get
            {
                return skipButtonCanvasGroup.alpha;
            }
            set
            {
                skipButtonCanvasGroup.alpha = value;
            }
        }

        /// <summary>
        /// Stops the previous win timeline before starting another, so one level's music timeline
        /// plays at a time: level 0 uses the big-win clip, 1 the super-win clip and any other level
        /// the mega-win clip.
        /// </summary>
        protected override void SetGrowingLevel(int level)
        {
            Singleton<SoundManager>.Instance.StopSource(winSfxTimeline);
            
            if (level == 0)
            {
                winSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(bigWinSfx, EAudioType.MUSIC);
                return;
            }
            if (level == 1)
            {
                winSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(superWinSfx, EAudioType.MUSIC);
                return;
            }
            winSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(megaWinSfx, EAudioType.MUSIC);
        }
        
        /// <summary>
        /// Runs the whole celebration and returns only after the end fade finishes. The skip button
        /// context is off before the start, turned on by BeforeGrowingWinRollup, and turned off
        /// again once the rollup has ended.
        /// </summary>
        protected override IEnumerator CelebrateCore_Routine(int index, int prize)
        {
            // index is treated as one-based, so index 1 starts at level 0; currentLevel must be
            // set before GrowingWinStart, which opens that level's popup.
            currentLevel = index - 1;
            prizeText.text = PulltabsUtility.FormatCash(0, false);

            this.ToogleSkipButtonContext(false);
            
            yield return GrowingWinStart();
            SetGrowingLevel(currentLevel);
            
            yield return BeforeGrowingWinRollup();

            AudioPoolObject coinsLoopPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(coinsLoop);

            // The rollup runs on rollupCoroutineHandler, the same handler LevelWillChange uses for
            // its popup swaps and speed ramp; endRollupWait holds this routine until the count
            // finishes.
            rollupRoutine = rollupCoroutineHandler.StartCoroutine(RollupAnimRoutine());
            yield return endRollupWait;

            this.ToogleSkipButtonContext(false);
            
            if (coinsLoopPoolObject != null)
            {
                // The coins loop is faded out over 0.15 seconds rather than cut.
                SoundManager.StopSourceDelayed(coinsLoopPoolObject, 0f, true, 0.15f);
            }
            Singleton<SoundManager>.Instance.StopSource(winSfxTimeline);

            // The skip button fade-out is started without waiting, so it runs alongside
            // GrowingWinEnd.
            StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(1f, 0f, 1f), Interpolator.Get(EaseStyle.BackEaseOut),
                t =>
                {
                    skipButtonAlpha = t.value;
                }));
            
            yield return GrowingWinEnd();
        }

        protected override void OnRollupUpdate(float rollupNormalizedLerpTime, float relativePrizeLerpTime)
        {
            base.OnRollupUpdate(rollupNormalizedLerpTime, relativePrizeLerpTime);
            
            // The text grows linearly from scale 1 to 1.3 as the counted value approaches the
            // highest paytable prize, with PingPong adding a wobble of up to 0.025. For example,
            // at a relative prize of 0.5 the base scale is 1.15 and PingPong(0.5, 0.025) is 0,
            // giving about 1.15.
            var rollupScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.3f, relativePrizeLerpTime);
            prizeText.transform.localScale = rollupScale + Vector3.one * Mathf.PingPong(relativePrizeLerpTime, 0.025f);
        }

        /// <summary>
        /// Called from the rollup's update when the count crosses the next tier. The rollup pauses
        /// at speed 0, any earlier speed ramp is stopped so it cannot raise the speed during the
        /// swap, and the text snaps to the new level's exact threshold. The old level's out popup
        /// starts, 0.15 seconds in the new level's in popup starts, and only when that in animation
        /// completes is the base handler called and the speed ramped linearly from 0 back to 1 over
        /// one second.
        /// </summary>
        protected override void LevelWillChange(int newLevel, AnimRoutine rollupAnimRoutine)
        {
            isLevelChanging = true;

            rollupCoroutineHandler.StopCoroutine(rollupRampSpeedCoroutine);
            // Example: with a wager of 100 and newLevel 1, the text shows 60 × 100 = 6000,
            // formatted as cash.
            prizeText.text = PulltabsUtility.FormatCash(BetMultiplierTiers[newLevel] * Singleton<AbstractGameController>.Instance.CurrentWager, false);

            float startSpeed = 0f;
            rollupAnimRoutine.speed = startSpeed;

            // newLevel - 1 is the level being left, so newLevel must be at least 1; the outgoing
            // skeleton stays active while the incoming one plays in.
            rollupCoroutineHandler.StartCoroutine(levelData[newLevel - 1].EndPopup(() =>
            {
                rollupCoroutineHandler.StartCoroutine(levelData[newLevel].StartPopup(() =>
                {
                    base.LevelWillChange(newLevel, rollupAnimRoutine);
                    
                    // The handle is kept so a later level change can stop this ramp;
                    // isLevelChanging only goes false once the speed is back to 1.
                    rollupRampSpeedCoroutine = rollupCoroutineHandler.StartCoroutine(
                        CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(startSpeed, 1f, 1f), Interpolator.Get(EaseStyle.Linear),
                            onupdate: ur => rollupAnimRoutine.speed = ur.value,
                            onEnd: () => isLevelChanging = false));
                }));
            }, setActive: false));
        }
        
        /// <summary>
        /// Reads the highest paytable prize first, since the rollup duration and text scale both
        /// depend on it. Every level popup is hidden, then only the current level's popup starts,
        /// without being awaited, while the post-processing weights and main canvas alpha fade from
        /// 0 to 1 over one second; the canvas takes input only after the fade.
        /// </summary>
        protected override IEnumerator GrowingWinStart()
        {
            var controller = Singleton<AbstractGameController>.InstanceAs<BFGameController>();
            m_MaxPrize = controller.ServerData.GetCurrentPaytable().GetHighestPrizeValue();

            foreach (var data in levelData)
            {
                data.SetEnable(false);
            }

            popupRoot.transform.localScale = Vector3.one;
            StartCoroutine(levelData[currentLevel].StartPopup());

            coinsSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(coinsLoopSfx);
            
            prizeText.transform.localScale = Vector3.one;
            prizeText.canvasRenderer.SetAlpha(1f);

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Win");
            
            yield return CoroutineUtility.FloatRoutine(0f, 1f, 1f, EaseStyle.BackEaseOut, t =>
            {
                var value = t.value;
                foreach (Volume effect in postEffects)
                {
                    effect.weight = value;
                }

                mainCanvasGroup.alpha = value;
            });

            mainCanvasGroup.interactable = true;
            mainCanvasGroup.blocksRaycasts = true;
        }

        protected override IEnumerator BeforeGrowingWinRollup()
        {
            skipButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.white;
            
            StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0f, 1f, 0.25f), Interpolator.Get(EaseStyle.BackEaseOut),
                t =>
                {
                    skipButtonAlpha = t.value;
                }, () =>
                {
                    skipButton.Disabled = false;
                }));
            
            this.ToogleSkipButtonContext(true);
            
            yield return base.BeforeGrowingWinRollup();
        }

        /// <summary>
        /// Leaves the current level in its loop state and hides the others, so exactly one popup is
        /// visible whatever state the rollup left them in. After a three second hold, the level's
        /// out popup starts and hides it when done, the prize text fades over 0.25 seconds and the
        /// skip button is disabled; half a second later OnGrowingWinEndFadeStarted fires as the
        /// volumes and canvas fade to 0 over 0.5 seconds. Input is turned off and the cabinet
        /// lights return to idle only after that fade.
        /// </summary>
        protected override IEnumerator GrowingWinEnd()
        {
            yield return waitWhileLevelChanging;
            
            for (int i = 0; i < levelData.Length; i++)
            {
                if (i == currentLevel)
                {
                    levelData[i].ForcePopupEndState();
                }
                else
                {
                    levelData[i].SetEnable(false);
                }
            }
            
            Singleton<SoundManager>.Instance.StopSource(coinsSfxTimeline);
            
            yield return WaitForSecondsCustom.Get(3f, true);
            
            StartCoroutine(levelData[currentLevel].EndPopup(setActive: true));
            
            prizeText.CrossFadeAlpha(0f, 0.25f, false);
            skipButton.Disabled = true;
            
            yield return WaitForSecondsCustom.Get(0.5f, true);
            OnGrowingWinEndFadeStarted?.Invoke();

            yield return CoroutineUtility.FloatRoutine(1f, 0f, 0.5f, EaseStyle.BackEaseOut, t =>
            {
                var value = t.value;
                foreach (Volume effect in postEffects)
                {
                    effect.weight = value;
                }
                
                mainCanvasGroup.alpha = value;
            });

            mainCanvasGroup.interactable = false;
            mainCanvasGroup.blocksRaycasts = false;
            
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
        }

        /// <summary>
        /// Plays the one-shot sound for the reached level: 0 big, 1 super, anything else mega; a
        /// null clip is skipped.
        /// </summary>
        protected override IEnumerator AfterGrowingWinRollup()
        {
            if (currentLevel == 0)
            {
                bigWinSfx?.Play();
            }
            else if (currentLevel == 1)
            {
                superWinSfx?.Play();
            }
            else
            {
                megaWinSfx?.Play();
            }
            yield break;
        }

        /// <summary>
        /// Returns the highest tier index whose threshold the prize reaches, or -1 when it is below
        /// the first. Example with a wager of 100: thresholds are 1500, 6000 and 10000, so a prize
        /// of 7000 passes tiers 0 and 1, stops at 2 and returns 1, while a prize of 1000 returns
        /// -1.
        /// </summary>
        protected override int GetBigWinLevel(int prizeParam)
        {
            int bigWinIndex = -1;
            
            for (int i = 0; i < BetMultiplierTiers.Length; i++)
            {
                int lvlCurrentWagerMultiplier = Singleton<AbstractGameController>.Instance.CurrentWager * BetMultiplierTiers[i];
                if (prizeParam < lvlCurrentWagerMultiplier)
                    break;

                bigWinIndex = i;
            }

            return bigWinIndex;
        }

        protected override AnimRoutine RollupAnimRoutine()
        {
            // The wager is divided by 100 here and compared against the prize divided by 100, so
            // both sides of each duration and tier check use the same scale.
            float currentWager = Singleton<AbstractGameController>.Instance.CurrentWager / 100f;
            
            // The rollup lasts minTime at a prize of 15 times the wager and maxTime at the highest
            // paytable prize, clamped between. Example: CurrentWager 100, m_MaxPrize 50000 and
            // prize 25750 give InverseLerp(15, 500, 257.5) = 0.5, so the time is halfway between
            // minTime and maxTime.
            float useRollupTime = Mathf.Lerp(minTime, maxTime, Mathf.InverseLerp(BetMultiplierTiers[0] * currentWager, m_MaxPrize / 100f, prize / 100f));
            
            // The highest level index, 2, so the next-tier check never reads past the end of
            // BetMultiplierTiers.
            int levels = BetMultiplierTiers.Length - 1;
            
            // Declared before assignment so the update lambda can hand its own routine to
            // LevelWillChange, which changes its speed.
            AnimRoutine rollupAnimRoutine = null;
            
            rollupAnimRoutine = CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0f, 1f, useRollupTime), onupdate: (onupdate) =>
            {
                float rollupNormalizedLerpTime = onupdate.value;
                // Counts from 0 to the raw prize; the text shows it truncated to an int.
                float valueLerp = Mathf.Lerp(0f, prize, rollupNormalizedLerpTime);

                float valueFloat = valueLerp / 100f;
                prizeText.text = PulltabsUtility.FormatCash((int)valueLerp);

                var relativePrizeLerpTime = Mathf.InverseLerp(0, m_MaxPrize, valueLerp);
                OnRollupUpdate(rollupNormalizedLerpTime, relativePrizeLerpTime);
                
                // Only one level is advanced per update call. Example with CurrentWager 100 at
                // level 0: once the counted value reaches 6000, valueFloat is 60 and the level
                // becomes 1.
                if (currentLevel < levels && valueFloat >= BetMultiplierTiers[currentLevel + 1] * currentWager)
                {
                    // Go to the next level!
                    currentLevel++;
                    LevelWillChange(currentLevel, rollupAnimRoutine);
                }

                // The routine handle is cleared when the count reaches exactly 1.
                if (rollupNormalizedLerpTime == 1f)
                {
                    rollupRoutine = null;
                }
            });
            
            return rollupAnimRoutine;
        }
    }
}
