/*
 * Plays the tiered win celebration and an animated logo. A prize's level comes from comparing it
 * with the wager times 15, 60 and 100. The celebration fades in post-effects and the popup for the
 * starting level, then rolls the prize text up from zero. Each time the rolled amount crosses the
 * next tier, it swaps the level popup's Spine animation before it resumes the rollup. At the end
 * it holds the final popup, fades everything out and restores the idle cabinet lights, while the
 * logo behaviour plays an idle, loop, idle sprite sequence.
 */
using System.Collections;
using _Core._Scripts.Utility;
using DG.Tweening;
using QuavoVia.Easing;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering;

namespace Slot.ELNEVIA
{
    public class FG2Slot_GrowingWin : GrowingWinBase
    {
        /// <summary>
        /// Level i applies once the prize reaches wager times BetMultiplierTiers[i]; with a wager
        /// of 100, a prize of 7000 passes 1500 and 6000 but not 10000, so it gets level 1.
        /// </summary>
        private int[] BetMultiplierTiers = new int[]{15, 60, 100};
        
        [UnityEngine.SerializeField]
        protected CustomAudioClip coinsLoopSfx;
        
        [Header("DE REFERENCES")]
        
        [SerializeField]
        private GrowingWinLevelSpineData[] levelData;
        
        [SerializeField]
        private CanvasGroup mainCanvasGroup;
        [SerializeField]
        private CanvasGroup skipButtonCanvasGroup;

        [SerializeField]
        private Transform popupRoot;
        
        [SerializeField]
        private Volume[] postEffects;
        
        /// <summary>
        /// One level popup: StartPopup plays the intro and then the looping animation, EndPopup
        /// plays the outro, and ForcePopupEndState jumps straight to the loop.
        /// </summary>
        [System.Serializable]
        private class GrowingWinLevelSpineData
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
        
        protected QuavoVia.Pool.AudioPoolObject LoopAudio;
        
        /// <summary>
        /// Rebuilt by every PlayAnimation call, so yielding it waits for the animation that was
        /// just set and not an earlier one.
        /// </summary>
        private WaitForSpineAnimationComplete waitForAnimation;

        public void SetEnable(bool value)
        {
            skeleton.gameObject.SetActive(value);
        }

        public IEnumerator StartPopup(System.Action onLoopAnimationStarted = null)
        {
            SetEnable(true);
            
            introSfx.Play();
            PlayAnimation(inAnimation, false);
            LoopAudio = Singleton<SoundManager>.Instance.PlayTimeline(loopSfx, EAudioType.MUSIC);
            
            yield return waitForAnimation;

            // Fires before the loop animation is set; LevelWillChange uses it to resume the rollup
            // as soon as the new level's intro completes.
            onLoopAnimationStarted?.Invoke();
            
            PlayAnimation(loopAnimation, true);
        }

        public IEnumerator EndPopup(System.Action onEndPopupEnded = null, bool setActive = true)
        {
            Singleton<SoundManager>.Instance.StopSource(LoopAudio);
            outroSfx.Play();
            PlayAnimation(outAnimation, false);

            // The callback fires 0.15 s into the outro, so the next level's intro overlaps the old
            // outro instead of waiting for it to end.
            yield return WaitForSecondsCustom.Get(0.15f);
            onEndPopupEnded?.Invoke();
            yield return waitForAnimation;
            
            if(setActive) SetEnable(false);
        }

        public void ForcePopupEndState()
        {
            SetEnable(true);
            
            PlayAnimation(loopAnimation, true);
        }
        private void PlayAnimation(Spine.Animation asset, bool loop)
        {
            skeleton.AnimationState.SetAnimation(0, asset, loop);
            waitForAnimation = new WaitForSpineAnimationComplete(skeleton.AnimationState.GetCurrent(0));
        }
    }
    
    protected QuavoVia.Pool.AudioPoolObject coinsSfxTimeline;
    protected QuavoVia.Pool.AudioPoolObject winSfxTimeline;

    /// <summary>
    /// Handle for the speed ramp started after a level change; it is stopped at the start of the
    /// next level change before a new ramp is created.
    /// </summary>
    private Coroutine rollupRampSpeedCoroutine;
    private WaitWhile waitWhileLevelChanging;
    private bool isLevelChanging;
    /// <summary>
    /// Highest prize value of the current paytable, loaded in GrowingWinStart; the prize scale and
    /// the rollup duration both use it as their top end.
    /// </summary>
    protected int maxPrize;

    public event System.Action OnGrowingWinEndFadeStarted;
    
    protected override void Start()
    {
        base.Start();
        
	    trackSequence = new SoundManager.TrackSequencePlayer(new CustomAudioClip[]
	    {
		    growingWinLvl1Loop,
		    growingWinLv2Loop,
		    growingWinLv3Loop,
	    });

	    for (int i = 0; i < levelData.Length; i++)
	    {
		    levelData[i].SetEnable(false);
	    }
    }
    
    protected override void Skip()
    {
	    base.Skip();
	    skipButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.gray;
		isLevelChanging = false;
		
		// Lerp with t = 1 returns prize itself, so skipping jumps the scale and pulse to the final
		// prize's share of maxPrize.
		float rollupamowunt = Mathf.Lerp(0, prize, 1f);
		
		OnRollupUpdate(1f, Mathf.InverseLerp(0, maxPrize, rollupamowunt));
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
    
    protected override void SetGrowingLevel(int level)
    {
        Singleton<SoundManager>.Instance.StopSource(winSfxTimeline);
        
        // Level 0 plays the big-win music, level 1 the super-win music, and any other level the
        // mega-win music; the previous track is stopped first in every case.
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

    protected override IEnumerator CelebrateCore_Routine(int index, int prize)
    {
	    // The index passed in is one above the level used here, so index 1 selects levelData[0].
	    currentLevel = index - 1;
	    
	    prizeText.text = PulltabsUtility.FormatCash(0);

	    this.ToogleSkipButtonContext(false);

	    yield return GrowingWinStart();

		SetGrowingLevel(currentLevel);

		yield return BeforeGrowingWinRollup();

		var coinsLoopPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(coinsLoop, EAudioType.SFX);
		
		// The rollup runs on a separate handler, so LevelWillChange can stop and start coroutines
		// on it; this routine resumes when endRollupWait completes.
		rollupRoutine = rollupCoroutineHandler.StartCoroutine(RollupAnimRoutine());
		yield return endRollupWait;

		this.ToogleSkipButtonContext(false);
		
		if (coinsLoopPoolObject != null)
		{
			SoundManager.StopSourceDelayed(coinsLoopPoolObject, 0f, true, 0.15f);
		}

		Singleton<SoundManager>.Instance.StopSource(winSfxTimeline);
		
		StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(1f, 0f, 1f, EAnimTimeType.DURATION, 0, false, 1f), Interpolator.Get(EaseStyle.QuintEaseOut), result => skipButtonAlpha = result.value));
		
		yield return GrowingWinEnd();
    }

    protected override void OnRollupUpdate(float rollupNormalizedLerpTime, float relativePrizeLerpTime)
    {
	    base.OnRollupUpdate(rollupNormalizedLerpTime, relativePrizeLerpTime);
	    
	    // Scale grows from 1 to 1.3 with the share of maxPrize reached, unclamped, plus a PingPong
	    // wobble below 0.025; reaching half of maxPrize gives about 1.15.
	    var baseScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.3f, relativePrizeLerpTime);
	    
	    prizeText.transform.localScale = baseScale + (Vector3.one * Mathf.PingPong(relativePrizeLerpTime, 0.025f));
    }

    protected override void LevelWillChange(int newLevel, AnimRoutine rollupAnimRoutine)
    {
	    // Freezes the rollup: the speed ramp stops, the text snaps to the new tier's threshold
	    // (wager times its multiplier) and speed drops to 0.
	    isLevelChanging = true;
	    rollupCoroutineHandler.StopCoroutine(rollupRampSpeedCoroutine);
	    prizeText.text = PulltabsUtility.FormatCash((BetMultiplierTiers[newLevel] * Singleton<AbstractGameController>.Instance.CurrentWager));
	    float startSpeed = 0f;
	    rollupAnimRoutine.speed = startSpeed;
	    
		// Chains the swap: the old popup's outro starts, and 0.15 s later the new popup's intro
		// starts. When that intro completes, the base level change runs and speed ramps from 0 to
		// 1 over one second, with isLevelChanging cleared when the ramp ends. The old popup keeps
		// its skeleton active, and newLevel - 1 must index a popup, so newLevel must be at least
		// 1.
		rollupCoroutineHandler.StartCoroutine(levelData[newLevel - 1].EndPopup(() =>
		{
			rollupCoroutineHandler.StartCoroutine(levelData[newLevel].StartPopup(() =>
			{
				base.LevelWillChange(newLevel, rollupAnimRoutine);
				rollupRampSpeedCoroutine = rollupCoroutineHandler.StartCoroutine(
					CoroutineUtility.FloatRoutine(
						AnimRoutineConfigFloat.Get(startSpeed, 1f, 1f,
							EAnimTimeType.DURATION, 0, false, 1f), Interpolator.Get(EaseStyle.QuartEaseInOut),
						onUpdate =>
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
	    var gameController = Singleton<AbstractGameController>.InstanceAs<FG2Slot_GameController>();
	    
	    maxPrize = gameController.ServerData.GetCurrentPaytable().GetHighestPrizeValue();

	    for (int i = 0; i < levelData.Length; i++)
	    {
		    levelData[i].SetEnable(false);
	    }
	    
	    popupRoot.transform.localScale = Vector3.one;
	    
	    StartCoroutine(levelData[currentLevel].StartPopup());

	    coinsSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(coinsLoopSfx, EAudioType.SFX);
	    
	    prizeText.transform.localScale = Vector3.one;
	    prizeText.canvasRenderer.SetAlpha(1);
	    
	    Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("GrowingWin");
	    
	    // Fades post-effect weight and canvas alpha from 0 to 1 over one second; input is enabled
	    // only after the fade completes.
	    yield return CoroutineUtility.FloatRoutine(0f, 1f, 1f, EaseStyle.QuintEaseOut, (onUpdate) =>
	    {
		    var lerpValue = onUpdate.value;
		    foreach (var volume in postEffects)
		    {
			    volume.weight = lerpValue;
		    }
		    mainCanvasGroup.alpha = lerpValue;
	    });

	    mainCanvasGroup.interactable = true;
	    mainCanvasGroup.blocksRaycasts = true;
    }

    protected override IEnumerator BeforeGrowingWinRollup()
    {
        skipButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.white;
        
        StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0f, 1f, 0.25f, EAnimTimeType.DURATION, 0, false, 1f), Interpolator.Get(EaseStyle.QuintEaseOut), result => skipButtonAlpha = result.value, (() => skipButton.Disabled = false)));

        this.ToogleSkipButtonContext(true);
        
        yield return base.BeforeGrowingWinRollup();
    }

    protected override IEnumerator GrowingWinEnd()
    {
        yield return waitWhileLevelChanging;
        
        // Only the final level's popup stays shown, forced into its loop animation whatever state
        // a swap left it in.
        for (int i = 0; i < levelData.Length; i++)
        {
	        if (i == currentLevel)
	        {
		        levelData[i].ForcePopupEndState();
		        continue;
	        }
	        
	        levelData[i].SetEnable(false);
        }
        
        Singleton<SoundManager>.Instance.StopSource(coinsSfxTimeline);

        yield return WaitForSecondsCustom.Get(3);

        StartCoroutine(levelData[currentLevel].EndPopup());
	    prizeText.CrossFadeAlpha(0, 0.25f, false);

	    skipButton.Disabled = true;
	    
	    yield return WaitForSecondsCustom.Get(0.5f);
	    // Subscribers are told 0.5 s after the outro and text fade begin, just before the
	    // half-second fade of the canvas and post-effects.
	    OnGrowingWinEndFadeStarted?.Invoke();

        yield return CoroutineUtility.FloatRoutine(1f, 0f, 0.5f, EaseStyle.QuintEaseOut, (onUpdate) =>
	    {
		    var lerpValue = onUpdate.value;
		    foreach (var volume in postEffects)
		    {
			    volume.weight = lerpValue;
		    }
		    mainCanvasGroup.alpha = lerpValue;
	    });
	    
	    mainCanvasGroup.interactable = false;
	    mainCanvasGroup.blocksRaycasts = false;
	    
	    Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
    }

    protected override IEnumerator AfterGrowingWinRollup()
    {
	    if (currentLevel == 0)
	    {
		    bigWinSfx?.Play();
		    yield break;
	    }
	    if (currentLevel == 1)
	    {
		    superWinSfx?.Play();
		    yield break;
	    }
	    
	    megaWinSfx?.Play();
    }

    protected override int GetBigWinLevel(int prizeParam)
    {
	    // Returns -1 when the prize is below the lowest tier, otherwise the last index whose
	    // threshold it reaches; with a wager of 100, 1500 gives 0 and 12000 gives 2.
	    int level = -1;

	    for (int index = 0; index < BetMultiplierTiers.Length; index++)
	    {
		    if (prizeParam < Singleton<AbstractGameController>.Instance.CurrentWager * BetMultiplierTiers[index])
		    {
			    break;
		    }
		    level = index;
	    }

	    return level;
    }

    protected override AnimRoutine RollupAnimRoutine()
    {
	    var currentWager = Singleton<AbstractGameController>.Instance.CurrentWager / 100f;
	    // Duration runs from minTime at the lowest tier to maxTime at maxPrize, clamped by
	    // InverseLerp; with a raw wager of 100, maxPrize 3500 and prize 2500, InverseLerp(15, 35,
	    // 25) = 0.5, halfway between the two.
	    var time = Mathf.Lerp(minTime, maxTime, Mathf.InverseLerp(BetMultiplierTiers[0] * currentWager, maxPrize / 100f, prize / 100f));

	    var levels = BetMultiplierTiers.Length - 1;
	    AnimRoutine animRoutine = null;
	    
	    animRoutine = CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0f, 1f, time, EAnimTimeType.DURATION, 0, false, 1f), null, onupdate =>
	    {
		    var t = onupdate.value;
		    var rampedPrize = Mathf.Lerp(0f, prize, t);
		    
		    var showPrize = rampedPrize / 100f;

		    prizeText.text = PulltabsUtility.FormatCash((int) rampedPrize);
		    
		    OnRollupUpdate(t, Mathf.InverseLerp(0f, maxPrize, rampedPrize));
		    
		    // Prize and threshold are both in hundredths here. Only one level is checked per
		    // update, so a jump across two tiers advances one level now and the next on a later
		    // update, each through LevelWillChange.
		    if (currentLevel < levels && showPrize >= BetMultiplierTiers[currentLevel + 1] * currentWager)
		    {
			    currentLevel++;
			    LevelWillChange(currentLevel, animRoutine);
		    }
		    
		    if(t == 1) rollupRoutine = null;
	    });

	    return animRoutine;
    }
    }
    
    public class FG2Slot_LogoBehaviour : MonoBehaviour
    {
        [SerializeField]
        private SpriteAnimationController[] animationController;

        private PlaySequenceDescriptor logoAnimationSequence;

        private void Awake()
        {
            logoAnimationSequence = new PlaySequenceDescriptor(
                -1,
                new (PlayDescriptor, float)[]
                {
                    (new PlayDescriptor("logo", "idle"), 60f),
                    (new PlayDescriptor("logo", "loop"), 0f),
                    (new PlayDescriptor("logo", "idle"), 0f)
                });
        }

        private void Start()
        {
            foreach (var animController in animationController)
            {
                animController.PlaySequence(logoAnimationSequence);
            }
        }
    }
}
