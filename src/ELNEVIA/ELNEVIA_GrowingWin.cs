/*
 * Runs the big-win celebration: the current tier's Spine popup plays its intro, the prize text
 * rolls up from zero through three bet-multiple thresholds (15, 60 and 100 times the wager), and
 * the overlay fades out at the end. CelebrateCore_Routine runs GrowingWinStart, then
 * BeforeGrowingWinRollup, then the rollup coroutine, then GrowingWinEnd. Each threshold the rollup
 * crosses calls LevelWillChange, which pauses the rollup by zeroing its speed, swaps the outgoing
 * popup for the next one and ramps the speed back up. currentLevel and prize are shared by the
 * rollup, the level swap and the end sequence.
 */
using _Core._Scripts.Utility;
using DG.Tweening;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System;
using QuavoVia.Easing;
using Spine;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;
using static SoundManager;


namespace ELNEVIA 
{
    public class ELNEVIA_GrowingWin : GrowingWinBase
    {
        /// <summary>
        /// Coin loop started in GrowingWinStart and stopped in GrowingWinEnd, apart from the
        /// coinsLoop sound played during the rollup itself.
        /// </summary>
        [SerializeField] protected CustomAudioClip coinsLoopSfx;

        [Header("DE REFERENCES")]
        [SerializeField]
        private GrowingWinLevelSpineData[] levelData;

        [SerializeField] CanvasGroup mainCanvasGroup;
        [SerializeField] private CanvasGroup skipButtonCanvasGroup;
        [SerializeField]
        private Transform popupRoot;

        [SerializeField]
        private Volume[] postEffects;

        [SerializeField]
        private VideoPlayer bgCharacterVideo;

        protected QuavoVia.Pool.AudioPoolObject coinsSfxTimeline;
        /// <summary>
        /// Handle to the speed ramp started in LevelWillChange, which stops it before a new swap
        /// begins.
        /// </summary>
        private Coroutine rollupRampSpeedCoroutine;
        private WaitWhile waitWhileLevelChanging;


        /// <summary>
        /// Spine popup for one tier, with intro, loop and outro animations and sounds. Each
        /// PlayAnimation call replaces waitForAnimation, so a yield on it waits for whichever
        /// animation was set last.
        /// </summary>
        [Serializable]
        class GrowingWinLevelSpineData
        {
            [SerializeField]
            private SkeletonGraphic skeleton;

            [SerializeField]
            private AnimationReferenceAsset inAnimation;

            [SerializeField]
            private AnimationReferenceAsset loopAnimation;

            [SerializeField]
            private AnimationReferenceAsset outAnimation;

            [SerializeField]
            private CustomAudioClip introSfx;
            [SerializeField]
            private CustomAudioClip loopSfx;
            [SerializeField]
            private CustomAudioClip outroSfx;
            /// <summary>
            /// Timeline handle from StartPopup, stopped in EndPopup.
            /// </summary>
            protected QuavoVia.Pool.AudioPoolObject LoopAudio;


            WaitForSpineAnimationComplete waitForAnimation;


            public void SetEnable(bool value)
            {
                skeleton.gameObject.SetActive(value);
            }


            /// <summary>
            /// Enables the skeleton, plays the intro sound and animation and starts the loop sound.
            /// It then waits for the intro to complete before invoking the callback and switching
            /// to the looping animation. LevelWillChange uses that callback to resume the rollup
            /// only once the new popup is on screen.
            /// </summary>
            public IEnumerator StartPopup(Action onLoopAnimationStarted = null)
            {
                SetEnable(true);
                introSfx.Play();
                PlayAnimation(inAnimation, false);
                LoopAudio =  Singleton<SoundManager>.Instance.PlayTimeline(loopSfx, EAudioType.GameSession);

                yield return waitForAnimation;

                onLoopAnimationStarted?.Invoke();

                PlayAnimation(loopAnimation, true);
            }

            /// <summary>
            /// Stops the loop sound and plays the outro. The callback fires 0.15 seconds in, so the
            /// next popup can overlap the outro. The skeleton is hidden after the outro completes
            /// only when setActive is true.
            /// </summary>
            public IEnumerator EndPopup(Action onEndPopupEnded = null, bool setActive = true)
            {
                Singleton<SoundManager>.Instance.StopSource(LoopAudio);
                outroSfx.Play();
                PlayAnimation(outAnimation, false);

                yield return WaitForSecondsCustom.Get(0.15f);

                onEndPopupEnded?.Invoke();

                yield return waitForAnimation;

                if (setActive)
                {
                    SetEnable(false);
                }
            }

            /// <summary>
            /// Jumps straight to the looping animation without intro or sounds; used to settle the
            /// current tier before the ending.
            /// </summary>
            public void ForcePopupEndState()
            {
                SetEnable(true);
                PlayAnimation(loopAnimation, true);
            }

            void PlayAnimation(AnimationReferenceAsset asset, bool loop)
            {
                skeleton.AnimationState.SetAnimation(0, asset, loop);

                // Captures the track entry just set on track 0, so the next yield waits on this
                // animation rather than an earlier one.
                waitForAnimation = new WaitForSpineAnimationComplete(skeleton.AnimationState.GetCurrent(0), false);
            }
        }


        public event Action OnGrowingWinEndFadeStarted;

        protected override void Start()
        {
            base.Start();
            // One looping track per tier, in tier order.
            trackSequence = new(new[]
            {
                growingWinLvl1Loop, growingWinLv2Loop, growingWinLv3Loop
            });

            // All popups start hidden; GrowingWinStart shows only the current tier.
            for (int i = 0; i < levelData.Length; i++)
            {
                levelData[i].SetEnable(false);
            }
        }

        /// <summary>
        /// Cuts the rollup to its final value: the lerp with t = 1 yields prize itself, and the
        /// scale effect is given prize's share of maxPrize. Clearing isLevelChanging marks any
        /// level swap as over.
        /// </summary>
        protected override void Skip()
        {
            base.Skip();


            // Grey text marks the skip as used; BeforeGrowingWinRollup sets it back to white.
            skipButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.gray;

            isLevelChanging = false;
            var skipTarget = Mathf.Lerp(0, prize, 1);
            OnRollupUpdate(1, Mathf.InverseLerp(0, maxPrize, skipTarget));
        }

        protected override float skipButtonAlpha
        {
            get => skipButtonCanvasGroup.alpha;
            set => skipButtonCanvasGroup.alpha = value;
        }

        protected QuavoVia.Pool.AudioPoolObject winSfxTimeline;
        /// <summary>
        /// Replaces the tier sound. The previous timeline is stopped first so only one plays at a
        /// time; level 0 is big, 1 is super and anything higher is mega.
        /// </summary>
        protected override void SetGrowingLevel(int level)
        {
            Singleton<SoundManager>.Instance.StopSource(winSfxTimeline);

            if (level == 0)
            {
                winSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(bigWinSfx, EAudioType.GameSession);
            }
            else if (level == 1)
            {
                winSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(superWinSfx, EAudioType.GameSession);
            }
            else
            {
                winSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(megaWinSfx, EAudioType.GameSession);
            }
        }

        protected override IEnumerator CelebrateCore_Routine(int index, int prize)
        {
            // currentLevel indexes levelData and BetMultiplierTiers, so it is set one below the
            // incoming index.
            currentLevel = index - 1;
            prizeText.text = PulltabsUtility.FormatCash(0, false);

            // Skip stays hidden through the intro and is only offered in BeforeGrowingWinRollup.
            ToogleSkipButtonContext(false);

            bgCharacterVideo.Stop();

            yield return GrowingWinStart();

            SetGrowingLevel(currentLevel);
            yield return BeforeGrowingWinRollup();

            var coinsLoopPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(coinsLoop, EAudioType.SFX);
            // Runs on the separate handler, which is also where LevelWillChange starts and stops
            // its helper coroutines; the celebration then blocks on endRollupWait.
            rollupRoutine = rollupCoroutineHandler.StartCoroutine(RollupAnimRoutine());

            yield return endRollupWait;

            Singleton<SoundManager>.Instance.StopSource(coinsLoopPoolObject);

            // Skip is withdrawn before the end sequence, and its alpha fades from 1 to 0 over one
            // second alongside it.
            ToogleSkipButtonContext(false);
            Singleton<SoundManager>.Instance.StopSource(winSfxTimeline);

            StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(1, 0, 1), Interpolator.Get(EaseStyle.QuintEaseOut), onUpdate => skipButtonAlpha = onUpdate.value));

            yield return GrowingWinEnd();

            bgCharacterVideo.Play();
        }

        /// <summary>
        /// Grows the prize text from scale 1 to 1.3 with the prize's share of maxPrize, plus a
        /// PingPong jitter of up to 0.025; for example, a share of 0.5 gives a base scale of 1.15.
        /// </summary>
        protected override void OnRollupUpdate(float rollupNormalizedLerpTime, float relativePrizeLerpTime)
        {
            base.OnRollupUpdate(rollupNormalizedLerpTime, relativePrizeLerpTime);

            var poperBySizeStart = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.3f, relativePrizeLerpTime);
            prizeText.transform.localScale = poperBySizeStart + Vector3.one * Mathf.PingPong(relativePrizeLerpTime, 0.025f);
        }
        
        private bool isLevelChanging;
        /// <summary>
        /// Handles crossing into a new tier mid-rollup. The text jumps to the tier's threshold,
        /// BetMultiplierTiers[newLevel] times the wager, and the rollup speed drops to 0. The
        /// outgoing popup ends but stays active, and the incoming popup starts 0.15 seconds in.
        /// Once its intro completes, the base handler runs and the speed ramps from 0 to 1 over one
        /// second with a quadratic ease-in, clearing isLevelChanging at the end. newLevel must be
        /// at least 1.
        /// </summary>
        protected override void LevelWillChange(int newLevel, AnimRoutine rollupAnimRoutine)
        {
            isLevelChanging = true;
            // A ramp left from an earlier swap must not keep raising the speed while this swap
            // holds it at 0.
            rollupCoroutineHandler.StopCoroutine(rollupRampSpeedCoroutine);
            prizeText.text = PulltabsUtility.FormatCash(BetMultiplierTiers[newLevel] * Singleton<AbstractGameController>.Instance.CurrentWager, false);

            var startSpeed = 0;
            rollupAnimRoutine.speed = startSpeed;

            rollupCoroutineHandler.StartCoroutine(
                levelData[newLevel - 1].EndPopup(() =>
                {
                    rollupCoroutineHandler.StartCoroutine(levelData[newLevel].StartPopup(() =>
                    {
                        base.LevelWillChange(newLevel, rollupAnimRoutine);

                        rollupRampSpeedCoroutine = rollupCoroutineHandler.StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(startSpeed, 1, 1), Interpolator.Get(EaseStyle.QuadEaseIn), onUpdate =>
                        {
                            rollupAnimRoutine.speed = onUpdate.value;
                        }, () =>
                        {
                            isLevelChanging = false;
                        }));
                    }));
                }, false)
            );
        }

        protected override IEnumerator GrowingWinStart()
        {
           
            FG2GameController gameController = Singleton<AbstractGameController>.InstanceAs<FG2GameController>();
            // maxPrize is read from the paytable's highest prize first, because the rollup
            // duration and the text scale are both normalised against it.
            maxPrize = gameController.ServerData.GetCurrentPaytable().GetHighestPrizeValue();
            
            for (int i = 0; i < levelData.Length; i++)
            {
                levelData[i].SetEnable(false);
            }

            popupRoot.transform.localScale = Vector3.one;
            // Started without waiting, so the intro plays while the overlay fades in.
            this.StartCoroutine(levelData[this.currentLevel].StartPopup());

            coinsSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(coinsLoopSfx, EAudioType.SFX);

            prizeText.transform.localScale = Vector3.one;
            prizeText.canvasRenderer.SetAlpha(1f);

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("GrowingWin");

            // Post effects and the canvas fade in together over one second; input is enabled only
            // once they are fully visible.
            yield return CoroutineUtility.FloatRoutine(0, 1, 1, EaseStyle.QuintEaseOut, onUpdate =>
            {
                var value = onUpdate.value;
                foreach (Volume volume in postEffects)
                {
                    volume.weight = value;
                }
                mainCanvasGroup.alpha = value;
            });

            mainCanvasGroup.interactable = true;
            mainCanvasGroup.blocksRaycasts = true;
        }

        protected override IEnumerator BeforeGrowingWinRollup()
        {
            skipButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
            // Skip fades in over 0.25 seconds and becomes clickable when the fade finishes.
            StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0, 1, .25f), Interpolator.Get(EaseStyle.QuintEaseOut), onUpdate => skipButtonAlpha = onUpdate.value, () => skipButton.Disabled = false));
            ToogleSkipButtonContext(true);

            yield return base.BeforeGrowingWinRollup();
        }

        protected override IEnumerator GrowingWinEnd()
        {
            yield return waitWhileLevelChanging;

            // Settles the popups: the current tier is forced into its loop and every other tier is
            // hidden, whatever state a level swap left them in.
            for (var i = 0; i < levelData.Length; i++)
            {
                if (i == currentLevel)
                {
                    levelData[i].ForcePopupEndState();
                    continue;
                }

                levelData[i].SetEnable(false);
            }


            Singleton<SoundManager>.Instance.StopSource(coinsSfxTimeline);

            // Holds the final amount on screen for three seconds before the exit.
            yield return WaitForSecondsCustom.Get(3);

            // Runs the outro without waiting and hides the skeleton afterwards, while the text
            // fades over 0.25 seconds in parallel.
            this.StartCoroutine(levelData[this.currentLevel].EndPopup(null, true));
            prizeText.CrossFadeAlpha(0f, .25f, false);
            skipButton.Disabled = true;

            yield return WaitForSecondsCustom.Get(0.5f);

            // Listeners are told as the half-second fade begins, half a second after the outro
            // starts.
            OnGrowingWinEndFadeStarted?.Invoke();
            yield return CoroutineUtility.FloatRoutine(1, 0, 0.5f, EaseStyle.QuintEaseOut, onUpdate =>
            {
                var value = onUpdate.value;
                foreach (Volume volume in postEffects)
                {
                    volume.weight = value;
                }
                mainCanvasGroup.alpha = value;
            });

            // Input is disabled only after the overlay is fully transparent, and the cabinet
            // lights go back to the idle preset.
            mainCanvasGroup.interactable = false;
            mainCanvasGroup.blocksRaycasts = false;
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");

        }

        /// <summary>
        /// Plays the one-shot sound for the final tier, with the same split as SetGrowingLevel: 0,
        /// 1, or anything higher.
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
        /// Tier thresholds as multiples of the wager, in ascending order; GetBigWinLevel, the
        /// rollup and LevelWillChange all read them.
        /// </summary>
        int[] BetMultiplierTiers = { 15, 60, 100 };

        /// <summary>
        /// Returns the highest tier whose threshold the prize reaches, or -1 below the first. With
        /// a wager of 100 and a prize of 2000: 2000 is not below 1500, so index becomes 0; 2000 is
        /// below 6000, so the loop stops and 0 is returned.
        /// </summary>
        protected override int GetBigWinLevel(int prizeParam)
        {
            var index = -1;
            for (var i = 0; i < BetMultiplierTiers.Length; i++)
            {
                if (prizeParam < Singleton<AbstractGameController>.Instance.CurrentWager * BetMultiplierTiers[i])
                    break;
                index = i;
            }

            return index;
        }

        protected int maxPrize = 0;

        /// <summary>
        /// Builds the rollup tween. Its length runs from minTime to maxTime according to where the
        /// prize falls between the first threshold and maxPrize, clamped by InverseLerp. With a
        /// wager of 100 (1.00 after division), maxPrize 10000 and prize 5750, the range is 15 to
        /// 100, 57.5 sits halfway, and the time is the midpoint of minTime and maxTime.
        /// </summary>
        protected override AnimRoutine RollupAnimRoutine()
        {
            var currentWager = Singleton<AbstractGameController>.Instance.CurrentWager / 100f;
            var timeRollup = Mathf.Lerp(minTime, maxTime, Mathf.InverseLerp(BetMultiplierTiers[0] * currentWager, maxPrize / 100f, prize / 100f));
            int levels = BetMultiplierTiers.Length - 1;
            
            AnimRoutine routine = null;
            // The callback captures the variable routine, so LevelWillChange receives the returned
            // routine whose speed it controls.
            routine = CoroutineUtility.FloatRoutine(
                AnimRoutineConfigFloat.Get(0, 1, timeRollup),
                onupdate: onupdate =>
                {
                    var value = onupdate.value;
                    var currentPrize = Mathf.Lerp(0f, prize, value);

                    var currentPrizeLoc = currentPrize / 100f;

                    prizeText.text = PulltabsUtility.FormatCash((int)currentPrize, false);

                    OnRollupUpdate(value, Mathf.InverseLerp(0, maxPrize, currentPrize));

                    // Both sides are divided by 100, so the check is currentPrize >= threshold
                    // times wager. An if rather than a loop moves at most one tier per update, and
                    // currentLevel stops at the last tier (2).
                    if (currentLevel < levels && currentPrizeLoc >= BetMultiplierTiers[currentLevel + 1] * currentWager)
                    {
                        currentLevel++;
                        LevelWillChange(currentLevel, routine);
                    }

                    // Clears the shared handle once the tween reaches its end.
                    if (value == 1f)
                        rollupRoutine = null;
                });

            return routine;
        }
    }
}
