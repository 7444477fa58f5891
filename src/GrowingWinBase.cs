/*
 * Runs a timed "growing win" celebration that counts a prize text up from zero. It steps through
 * up to three intensity levels as the shown amount crosses wager-scaled tiers, switching music
 * loops and stingers at each step. CelebrateCore_Routine sets up the levels, starts
 * RollupAnimRoutine through a handler, and waits until rollupRoutine becomes null. The animation
 * clears it on completion, or Skip clears it after stopping the handler. The routine then stops
 * the coin loop, jumps the music to its end clip, fades the skip button out and waits in
 * GrowingWinEnd. Virtual hooks let subclasses add steps around the rollup.
 */
using System.Collections;
using DG.Tweening;
using QuavoVia.Easing;
using QuavoVia.Pool;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using _Core._Scripts.Utility;
using Color = UnityEngine.Color;

public abstract class GrowingWinBase : AbstractGrowingWin
{
    [SerializeField] protected GenericButton skipButton;
    [SerializeField] protected TMP_Text prizeText;
    [SerializeField] protected float minTime = 8;
    [SerializeField] protected float maxTime = 30;
    [SerializeField] protected int maxPrize = 1999;
    protected int currentLevel;
    protected int targetLevel;

    [SerializeField] protected float levelsCrossfadeDuration = 0.25f;

    protected Coroutine rollupRoutine;
    protected WaitWhile endRollupWait;

    [Header("Audios")]
    [SerializeField] protected CustomAudioClip growingWinStart;
    [SerializeField] protected CustomAudioClip growingWinLvl1Loop;
    [SerializeField] protected CustomAudioClip growingWinLv2Loop;
    [SerializeField] protected CustomAudioClip growingWinLv3Loop;
    [SerializeField] protected CustomAudioClip growingWinEnd;
    [SerializeField] protected CustomAudioClip coinsLoop;
    [SerializeField] protected CustomAudioClip bigWinSfx;
    [SerializeField] protected CustomAudioClip superWinSfx;
    [SerializeField] protected CustomAudioClip megaWinSfx;

    protected CoroutineHandler rollupCoroutineHandler;
    protected SoundManager.TrackSequencePlayer trackSequence;

    protected abstract float skipButtonAlpha { get; set; }

    protected virtual void Awake()
    {
        rollupCoroutineHandler = new CoroutineHandler(this);
        // Built once here; it releases the celebration as soon as rollupRoutine is null, whether
        // the animation finished or Skip ran.
        endRollupWait = new WaitWhile(() => rollupRoutine != null);
    }

    protected override void Start()
    {
        base.Start();

        skipButtonAlpha = 0;

        // The music sequence exists only when all five clips are assigned; otherwise every
        // trackSequence call below is skipped.
        if (growingWinStart != null && growingWinLvl1Loop != null && growingWinLv2Loop != null && growingWinLv3Loop != null && growingWinEnd != null)
        {
            trackSequence = new SoundManager.TrackSequencePlayer(new[] { growingWinStart, growingWinLvl1Loop, growingWinLv2Loop, growingWinLv3Loop, growingWinEnd });
        }
    }

    protected override void Skip()
    {
        rollupCoroutineHandler.StopAndClearAllCoroutines();
        // Nulling the field releases endRollupWait, so the celebration coroutine continues to its
        // ending steps.
        rollupRoutine = null;

        prizeText.text = PulltabsUtility.FormatCash(prize);

        if (currentLevel != targetLevel)
        {
            SetGrowingLevel(targetLevel);
        }

        base.Skip();
    }

    protected override IEnumerator CelebrateCore_Routine(int index, int prize)
    {
        currentLevel = 0;
        // The last level the rollup should reach, one below the index passed in.
        targetLevel = index - 1;

        prizeText.text = PulltabsUtility.FormatCash(0);

        ToogleSkipButtonContext(false);

        yield return GrowingWinStart();

        SetGrowingLevel(currentLevel);

        yield return BeforeGrowingWinRollup();

        AudioPoolObject coinsLoopPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(coinsLoop, EAudioType.SFX);

        rollupRoutine = rollupCoroutineHandler.StartCoroutine(RollupAnimRoutine());

        yield return endRollupWait;

        ToogleSkipButtonContext(false);

        if (coinsLoopPoolObject != null)
        {
            SoundManager.StopSourceDelayed(coinsLoopPoolObject, 0, true, 0.15f);
        }

        trackSequence?.ToLast();

        yield return AfterGrowingWinRollup();

        // Fades the skip button's alpha from 1 to 0 over one second while GrowingWinEnd runs.
        StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(1f, 0f, 1f), Interpolator.Get(EaseStyle.CubicEaseInOut), result =>
        {
            skipButtonAlpha = result.value;
        }, null));

        yield return GrowingWinEnd();
    }

    protected virtual AnimRoutine RollupAnimRoutine()
    {
        // The wager and prize are in hundredths, so dividing by 100 compares them in whole units.
        // Note that prize/100 is integer division.
        float currentWager = (float)Singleton<AbstractGameController>.Instance.CurrentWager / 100;
        float normalizedTimeProgress = Mathf.InverseLerp(PulltabsUtility.BetMultiplierTiers[0], maxPrize, prize/100);
        // Longer rollups go with bigger prizes: at or below the first tier the duration is minTime
        // (8 s by default), and from maxPrize up it is maxTime (30 s).
        float curveTotalTimeDuration = Mathf.Lerp(minTime, maxTime, normalizedTimeProgress);

        int levels = PulltabsUtility.BetMultiplierTiers.Length - 1;

        AnimRoutine animRoutine = null;
        animRoutine = CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0f, 1f, curveTotalTimeDuration), null, result =>
        {
            float time = result.value;
            float prizeTextTime = Mathf.Lerp(0, prize, time);
            float rollupValue = prizeTextTime / 100;

            prizeText.text = PulltabsUtility.FormatCash((int)prizeTextTime);

            OnRollupUpdate(time, Mathf.InverseLerp(0f, maxPrize, prizeTextTime * 0.01f));

            // A level is raised when the shown amount reaches the next tier times the wager, at
            // most one level per callback.
            if (currentLevel < levels && rollupValue >= PulltabsUtility.BetMultiplierTiers[currentLevel + 1] * currentWager)
            {
                currentLevel++;
                LevelWillChange(currentLevel, animRoutine);
            }

            // Ending relies on the routine reporting a value of exactly 1; that clears
            // rollupRoutine and releases endRollupWait.
            if (time == 1)
            {
                rollupRoutine = null;
            }
        }, null);

        return animRoutine;
    }

    protected virtual void OnRollupUpdate(float rollupNormalizedLerpTime, float relativePrizeLerpTime)
    {
    }

    protected virtual IEnumerator GrowingWinStart()
    {
        trackSequence?.Play(0, levelsCrossfadeDuration);

        yield break;
    }

    protected virtual IEnumerator BeforeGrowingWinRollup()
    {
        yield break;
    }

    protected virtual IEnumerator AfterGrowingWinRollup()
    {
        yield break;
    }

    protected virtual IEnumerator GrowingWinEnd()
    {
        yield return WaitForSecondsCustom.Get(4);
    }

    protected virtual void LevelWillChange(int newLevel, AnimRoutine rollupAnimRoutine)
    {
        SetGrowingLevel(currentLevel);
    }

    /// <summary>
    /// Maps levels onto the music sequence: 0 plays loop 1 and the big stinger, 1 plays loop 2 and
    /// the super stinger, and any higher level plays loop 3 and the mega stinger.
    /// </summary>
    protected virtual void SetGrowingLevel(int level)
    {
        if (level == 0)
        {
            trackSequence?.ToIndex(1, levelsCrossfadeDuration);
            bigWinSfx?.Play();
        }
        else if (level == 1)
        {
            trackSequence?.ToIndex(2, levelsCrossfadeDuration);
            superWinSfx?.Play();
        }
        else
        {
            trackSequence?.ToIndex(3, levelsCrossfadeDuration);
            megaWinSfx?.Play();
        }
    }

    protected override void ToogleSkipButtonContext(bool enabled)
    {
        skipButton.Disabled = !enabled;

        base.ToogleSkipButtonContext(enabled);
    }
}
