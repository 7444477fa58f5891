/*
 * Shows the tiered big-win celebration with three Spine popups, one per tier, whose thresholds are
 * multiples of the current wager. CelebrateCore_Routine runs the sequence: fade in and show the
 * starting tier's popup, start the timed rollup, wait for it to end, then fade out. During the
 * rollup, RollupAnimRoutine promotes the tier each time the counted value crosses the next
 * threshold. LevelWillChange then pauses the rollup, swaps popups and ramps the speed back up.
 * isLevelChanging is shared state: it is true during a swap, and GrowingWinEnd waits on it unless
 * Skip clears it.
 */
using System;
using System.Collections;
using QuavoVia.Easing;
using QuavoVia.Pool;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Games.WFD2._Scripts
{
    public class WFD_GrowingWin : GrowingWinBase
    {
        /// <summary>
        /// One tier's Spine popup and its sounds. The in animation plays once, then the loop
        /// animation runs until the out animation.
        /// </summary>
        [Serializable]
        class GrowingWinLevelSpineData
        {
            [SerializeField] private SkeletonGraphic skeleton;
            [Header("Animations")]
            [SerializeField] private AnimationReferenceAsset inAnimation;
            [SerializeField] private AnimationReferenceAsset loopAnimation;
            [SerializeField] private AnimationReferenceAsset outAnimation;
            [Header("Sounds")]
            [SerializeField] private CustomAudioClip introSfx;
            [SerializeField] private CustomAudioClip loopSfx;
            [SerializeField] private CustomAudioClip outroSfx;
            protected AudioPoolObject LoopAudio;

            WaitForSpineAnimationComplete waitForAnimation;

            public void SetEnable(bool value)
            {
                skeleton.gameObject.SetActive(value);
            }

            /// <summary>
            /// The loop sound starts with the intro animation. The callback runs only after the
            /// intro animation completes, just before the loop animation is set.
            /// </summary>
            public IEnumerator StartPopup(Action onLoopAnimationStarted = null)
            {
                SetEnable(true);
                introSfx.Play();
                PlayAnimation(inAnimation, false);
                LoopAudio = SoundManager.Instance.PlayTimeline(loopSfx, EAudioType.SFX);
                yield return waitForAnimation;
                onLoopAnimationStarted?.Invoke();
                PlayAnimation(loopAnimation, true);
            }

            /// <summary>
            /// The callback fires 0.15 seconds into the out animation, so the next popup can
            /// overlap it. Passing false for setActive leaves the skeleton visible after the outro.
            /// </summary>
            public IEnumerator EndPopup(Action onEndPopupEnded = null, bool setActive = true)
            {
                SoundManager.Instance.StopSource(LoopAudio);
                outroSfx.Play();
                PlayAnimation(outAnimation, false);
                yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(0.15f, true);
                onEndPopupEnded?.Invoke();
                yield return waitForAnimation;
                if (setActive)
                    SetEnable(false);
            }

            /// <summary>
            /// Stops the loop sound and shows the looping pose without the intro, as the resting
            /// state before the final outro.
            /// </summary>
            public void ForcePopupEndState()
            {
                SoundManager.Instance.StopSource(LoopAudio);
                SetEnable(true);
                PlayAnimation(loopAnimation, true);
            }

            /// <summary>
            /// waitForAnimation always tracks the most recently set animation on track 0, so each
            /// yield in the popup routines waits on the animation set just before it.
            /// </summary>
            void PlayAnimation(AnimationReferenceAsset asset, bool loop)
            {
                skeleton.AnimationState.SetAnimation(0, asset, loop);

                Spine.TrackEntry trackEntry = skeleton.AnimationState.GetCurrent(0);
                waitForAnimation = new WaitForSpineAnimationComplete(trackEntry);
            }
        }

        [Header("DE REFERENCES")]
        [SerializeField] private GrowingWinLevelSpineData[] levelData;
        [SerializeField] protected CustomAudioClip coinsLoopSfx;
        [SerializeField] CanvasGroup mainCanvasGroup;
        [SerializeField] CanvasGroup skipButtonCanvasGroup;
        protected AudioPoolObject coinsSfxTimeline, winSfxTimeline;
        Coroutine rollupRampSpeedCoroutine;
        WaitWhile waitWhileLevelChanging;
        bool isLevelChanging;
        public event Action OnGrowingWinEndFadeStarted;
        /// <summary>
        /// Tier thresholds as multiples of the wager: big win at 15x, super at 60x and mega at
        /// 100x. Index i lines up with levelData[i] and the sound tier, so levelData needs an entry
        /// for each tier.
        /// </summary>
        int[] BetMultiplierTiers = new int[] { 15, 60, 100 };
        protected int maxPrize;
        public int CurrentLevel => currentLevel;
        protected override void Start()
        {
            base.Start();

            // Built once and reused, so that yields during GrowingWinEnd re-check isLevelChanging
            // each frame.
            waitWhileLevelChanging = new WaitWhile(() => isLevelChanging);

            trackSequence = new SoundManager.TrackSequencePlayer(new[] { growingWinLvl1Loop, growingWinLv2Loop, growingWinLv3Loop });

            for (int i = 0; i < levelData.Length; i++)
            {
                levelData[i].SetEnable(false);
            }
        }

        protected override void Skip()
        {
            base.Skip();

            skipButton.Disabled = true;
            // Clearing isLevelChanging lets GrowingWinEnd proceed even if a tier swap was in
            // progress. The final update then places the prize scale at prize/maxPrize.
            isLevelChanging = false;
            float winValue = Mathf.Lerp(0, prize, 1f);
            
            OnRollupUpdate(1, Mathf.InverseLerp(0, maxPrize, winValue));
        }

        protected override float skipButtonAlpha
        {
            get => skipButtonCanvasGroup.alpha;
            set => skipButtonCanvasGroup.alpha = value;
        }

        protected override void SetGrowingLevel(int level)
        {
            SoundManager.Instance.StopSource(winSfxTimeline);

            // Any level above 1 uses the mega sound.
            if (level == 0)
            {
                winSfxTimeline = SoundManager.Instance.PlayTimeline(bigWinSfx, EAudioType.SFX);
            }
            else if (level == 1)
            {
                winSfxTimeline = SoundManager.Instance.PlayTimeline(superWinSfx, EAudioType.SFX);
            }
            else
            {
                winSfxTimeline = SoundManager.Instance.PlayTimeline(megaWinSfx, EAudioType.SFX);
            }
        }

        protected override IEnumerator CelebrateCore_Routine(int index, int prize)
        {
            // The incoming index is one higher than the tier index used for levelData and
            // BetMultiplierTiers.
            currentLevel = index - 1;

            prizeText.text = 0.FormatCash().ToString();

            ToogleSkipButtonContext(false);
            InvokeOnBigWinStart();
            yield return GrowingWinStart();

            SetGrowingLevel(currentLevel);

            yield return BeforeGrowingWinRollup();

            var coinsLoopPoolObject = SoundManager.Instance.PlayTimeline(coinsLoop);
            rollupRoutine = rollupCoroutineHandler.StartCoroutine(RollupAnimRoutine());

            // Blocks until the rollup signals its end, whether it finished or was skipped.
            yield return endRollupWait;

            ToogleSkipButtonContext(false);
            if (coinsLoopPoolObject != null)
                SoundManager.StopSourceDelayed(coinsLoopPoolObject, 0, true, 0.15f);

            SoundManager.Instance.StopSource(winSfxTimeline);

            StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(1, 0, 1), Interpolator.Get(EaseStyle.QuadEaseOut),
            (onUpdate) =>
            {
                skipButtonAlpha = onUpdate.value;
            }));
            yield return GrowingWinEnd();
        }

        protected override void OnRollupUpdate(float rollupNormalizedLerpTime, float relativePrizeLerpTime)
        {
            base.OnRollupUpdate(rollupNormalizedLerpTime, relativePrizeLerpTime);

            // The prize text grows from scale 1 to 1.3 as the counted value approaches maxPrize.
            // The ping-pong adds a small wobble of at most 0.025. For example, at relative value
            // 0.5 the base scale is 1.15.
            Vector3 baseScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.3f, relativePrizeLerpTime);
            prizeText.transform.localScale = baseScale + Vector3.one * Mathf.PingPong(relativePrizeLerpTime, 0.025f);
        }

        protected override void LevelWillChange(int newLevel, AnimRoutine rollupAnimRoutine)
        {
            isLevelChanging = true;

            rollupCoroutineHandler.StopCoroutine(rollupRampSpeedCoroutine);

            // On promotion, the prize text jumps to the new tier's threshold. For example, a wager
            // of 100 entering tier 1 shows 60 × 100 = 6000.
            prizeText.text = (BetMultiplierTiers[newLevel] * WFD_GameController.Instance.CurrentWager).FormatCash().ToString();

            var startSpeed = 0;

            rollupAnimRoutine.speed = startSpeed;

            // The rollup is frozen at speed 0. The previous popup plays its outro but stays
            // active, and 0.15 seconds into it the new tier's popup starts. Only after the new
            // intro completes does the base handling run and the speed ramp back to 1 over one
            // second.
            rollupCoroutineHandler.StartCoroutine(levelData[newLevel - 1].EndPopup(
            () =>
            {
                rollupCoroutineHandler.StartCoroutine(levelData[newLevel].StartPopup(
                 () =>
                 {
                     base.LevelWillChange(newLevel, rollupAnimRoutine);

                     // isLevelChanging is cleared only when this ramp completes, which releases
                     // GrowingWinEnd.
                     rollupRampSpeedCoroutine = rollupCoroutineHandler.StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(startSpeed, 1, 1),
                     Interpolator.Get(EaseStyle.QuadEaseIn),
                         (onUpdate) =>
                         {
                             rollupAnimRoutine.speed = onUpdate.value;
                         },
                         () =>
                         {
                             isLevelChanging = false;
                         }));
                 }));
            }, false));
        }

        protected override IEnumerator GrowingWinStart()
        {
            var currentController = WFD_GameController.InstanceAs<WFD_GameController>();
            // maxPrize is the paytable's highest prize. It bounds both the rollup duration and the
            // prize scale.
            maxPrize = currentController.ServerData.GetCurrentPaytable().GetHighestPrizeValue();
            for (int i = 0; i < levelData.Length; i++)
            {
                levelData[i].SetEnable(false);
            }

            // Not awaited, so the popup intro runs alongside the one-second canvas fade-in.
            StartCoroutine(levelData[currentLevel].StartPopup());

            coinsSfxTimeline = SoundManager.Instance.PlayTimeline(coinsLoopSfx);

            prizeText.transform.localScale = Vector3.one;
            prizeText.canvasRenderer.SetAlpha(1f);
            WFD_GameLayout.Instance.cabinetLightController.Play("GrowingWin");

            yield return CoroutineUtility.FloatRoutine(0f, 1f, 1, EaseStyle.QuadEaseOut,
            (onUpdate) =>
            {
                float value = onUpdate.value;
                mainCanvasGroup.alpha = value;
            });
            prizeText.gameObject.SetActive(true);
            mainCanvasGroup.interactable = true;
            mainCanvasGroup.blocksRaycasts = true;
        }

        protected override IEnumerator BeforeGrowingWinRollup()
        {
            skipButton.Disabled = false;

            StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0, 1, .25f), Interpolator.Get(EaseStyle.QuadEaseOut),
            (result) =>
            {
                skipButtonAlpha = result.value;
            },
            () =>
            {
                skipButton.Disabled = false;
            }));

            ToogleSkipButtonContext(true);

            yield return base.BeforeGrowingWinRollup();
        }

        protected override IEnumerator GrowingWinEnd()
        {
            // Waits for any tier swap to finish its speed ramp before tearing the popups down.
            yield return waitWhileLevelChanging;

            // Only the final tier's popup stays shown, in its loop pose, and every other popup is
            // hidden.
            for (int i = 0; i < levelData.Length; i++)
            {
                if (i == currentLevel)
                    levelData[i].ForcePopupEndState();
                else
                    levelData[i].SetEnable(false);
            }

            SoundManager.Instance.StopSource(coinsSfxTimeline);

            // The two half-second waits separate the popup outro, the text fade and the canvas
            // fade, with OnGrowingWinEndFadeStarted raised right as the canvas fade begins.
            yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(.5f, true);

            StartCoroutine(levelData[currentLevel].EndPopup(setActive: true));

            prizeText.CrossFadeAlpha(0, 0.25f, false);

            skipButton.Disabled = true;
            yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(.5f, true);
            OnGrowingWinEndFadeStarted?.Invoke();
            yield return CoroutineUtility.FloatRoutine(1f, 0f, 0.5f, EaseStyle.QuadEaseOut,
            (onUpdate) =>
            {
                float value = onUpdate.value;
                mainCanvasGroup.alpha = value;
            });

            prizeText.gameObject.SetActive(false);
            mainCanvasGroup.interactable = false;
            mainCanvasGroup.blocksRaycasts = false;

            WFD_GameLayout.Instance.cabinetLightController.Play("BaseGame_Idle");
        }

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

        protected override int GetBigWinLevel(int prizeParam)
        {
            // Returns the highest tier whose threshold the prize reaches, or -1 below the first.
            // For example, with a wager of 100 the thresholds are 1500, 6000 and 10000, so a prize
            // of 7000 passes 0 and 1, stops at 10000 and returns 1.
            var result = -1;

            for (int i = 0; i < BetMultiplierTiers.Length; i++)
            {
                if (prizeParam < WFD_GameController.Instance.CurrentWager * BetMultiplierTiers[i])
                    break;

                result = i;
            }

            return result;
        }

        protected override AnimRoutine RollupAnimRoutine()
        {
            float wagerInDollars = WFD_GameController.Instance.CurrentWager / 100f;
            // The duration scales between minTime and maxTime with where the prize lies between
            // 15x the wager and maxPrize, in currency units. A prize at or below 15x the wager
            // gets minTime, and one at maxPrize gets maxTime.
            var t = Mathf.Lerp(minTime, maxTime, Mathf.InverseLerp(BetMultiplierTiers[0] * wagerInDollars, maxPrize / 100f, prize / 100f));
            var levels = BetMultiplierTiers.Length - 1;

            AnimRoutine rollupAnimRoutine = null;
            rollupAnimRoutine = CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0, 1, t),
            onupdate: (onupdate) =>
            {
                var relativeLerpTime = onupdate.value;
                float winValue = Mathf.Lerp(0, prize, relativeLerpTime);
                float winValue100Normalized = winValue / 100f;
                prizeText.text = ((int)winValue).FormatCash().ToString();

                OnRollupUpdate(relativeLerpTime, Mathf.InverseLerp(0, maxPrize, winValue));

                // winValue/100 compared with tier × wager/100 is the same test as winValue ≥ tier
                // × wager. For example, with a wager of 100 and the current level at 0, counting
                // past 6000 promotes to level 1. The level never exceeds the last tier.
                if (currentLevel < levels && winValue100Normalized >= BetMultiplierTiers[currentLevel + 1] * wagerInDollars)
                {
                    currentLevel++;
                    LevelWillChange(currentLevel, rollupAnimRoutine);
                }

                // rollupRoutine is cleared only on the update where the value is exactly 1.
                if (relativeLerpTime == 1)
                {
                    rollupRoutine = null;
                }

            });

            return rollupAnimRoutine;
        }

        protected virtual string GetFormattedPrize(int value)
        {
            return value.FormatCash();
        }
    }
}
