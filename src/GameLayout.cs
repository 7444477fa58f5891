/*
 * Drives the cabinet's win, cash and wager texts, the soundtrack and the animated cash rollup.
 * UpdateWinOutput either sets the win text directly or builds a LayoutRollupData. It then either
 * lets the big-win UI start the rollup later through a callback, or starts it at once.
 * WinAmountRollup_Routine pops the win text, then lerps the cash text from start to target over
 * about one second and calls RollupEnd. InterruptRollup stops both coroutines, jumps the cash to
 * its final value, informs the controller, and resets the win output before running the caller's
 * callback.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using com.telbeno.common.log;
using DG.Tweening;
using QuavoVia.Easing;
using QuavoVia.Pool;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;

public class GameLayout : AbstractGameLayout
{
    [SerializeField] protected CustomAudioClip soundtrack;
    [SerializeField] protected CustomAudioClip winToButtonbar_sfx;

    /// <summary>
    /// Default delay used by AfterRollupInterruptionRoutine between telling the controller of the
    /// interruption and ending the rollup.
    /// </summary>
    [HideInInspector] protected float waitTimeAfterRollupInterruption = 0.1f;
    /// <summary>
    /// When positive, the interrupt routine waits this many seconds after RollupEnd before clearing
    /// the win output.
    /// </summary>
    [SerializeField] protected float gameRecallWaitTimeBeforeResetWinOutput;
    [Header("Win Text Pop")]
    [SerializeField] protected float popDuration;
    [SerializeField] protected AnimationCurve popCurve;
    [Header("Rollup Sfxs")]
    [SerializeField] protected CustomAudioClip rollupLoopSfx;
    [SerializeField] protected CustomAudioClip rollupEndSfx;
    [SerializeField] protected CustomAudioClip rollupLoopLouderSfx;
    [SerializeField] protected CustomAudioClip rollupEndLouderSfx;
    [Header("Text Outputs")]
    [SerializeField] protected TMP_Text winOutput;
    [SerializeField] protected TMP_Text cashOutput;
    [SerializeField] protected TMP_Text wagerOutput;

    [Header("Rollup Curves")]
    [SerializeField] protected AnimationCurve rollupCashCurve = AnimationCurves.EaseIn;
    [SerializeField] protected AnimationCurve rollupCashCurveLouder = AnimationCurves.EaseIn;
    protected AudioPoolObject rollupSfxTimeline;
    protected Coroutine scaleRoutine;
    /// <summary>
    /// Set from each rollup's data and read by the three properties below, so one flag swaps the
    /// end clip, the loop clip and the cash curve together.
    /// </summary>
    protected bool rollupLouderAndLonger = false;
    /// <summary>
    /// Captured once in Awake so the pop animation and an interruption can scale back to the
    /// authored size.
    /// </summary>
    protected Vector3 rollupDefaultTextScale;

    public override GameObject WinOutputObject => winOutput.gameObject;
    public override GameObject CashOutputObject => cashOutput.gameObject;
    public override GameObject WagerOutputObject => wagerOutput.gameObject;

    protected virtual CustomAudioClip RollupEndSfx => rollupLouderAndLonger ? rollupEndLouderSfx : rollupEndSfx;
    protected virtual CustomAudioClip RollupLoopSfx => rollupLouderAndLonger ? rollupLoopLouderSfx : rollupLoopSfx;
    protected virtual AnimationCurve RollupCashCurve => rollupLouderAndLonger ? rollupCashCurveLouder : rollupCashCurve;

    protected override void Awake()
    {
        base.Awake();

        rollupDefaultTextScale = WinOutputObject.transform.localScale;
    }

    protected override void GameController_OnGameReadyEvent()
    {
        PlayDefaultSoundtrack();
        ResumeIdleCabinetLights();
    }

    protected override void OnBonusEnded(BonusBase bonus)
    {
        base.OnBonusEnded(bonus);
        PlayDefaultSoundtrack();
    }

    protected override void SetCashOutput(string value)
    {
        base.SetCashOutput(value);

        cashOutput?.SetText(value, true);
    }

    protected override void SetWagerOutput(string value)
    {
        base.SetWagerOutput(value);
        wagerOutput?.SetText(value, true);
    }

    protected override void SetWinOutputText(string text)
    {
        base.SetWinOutputText(text);
        winOutput?.SetText(text, true);
    }

    protected override IEnumerator WinAmountRollup_Routine(LayoutRollupData rollupData)
    {
        currentRollupData = rollupData;
        rollupLouderAndLonger = rollupData.louderAndLonger;

        if (rollupData.totalWinAmount > 0)
        {
            // Scales the win text by the pop curve's value on top of the original scale before any
            // cash starts moving.
            scaleRoutine = StartCoroutine(CoroutineUtility.CurveRoutine(popDuration, popCurve, (t, v) => WinOutputObject.transform.localScale = rollupDefaultTextScale * v));
            yield return scaleRoutine;

            RollupStart(rollupData);
            // Waits two updates between RollupStart and the start of the loop sound and cash lerp.
            yield return YieldInstructionUtility.WaitForUpdate;
            yield return YieldInstructionUtility.WaitForUpdate;

            RollupLoopPlay();

            // Runs for about one second of frame time. Example: start 1000, target 1500 and a
            // curve value of 0.5 show 1250.
            for (var time = 0f; time < 1f; time += Time.deltaTime)
            {
                SetCashOutput(PulltabsUtility.FormatCash((int)Mathf.Lerp(rollupData.startCash, rollupData.targetCash, RollupCashCurve.Evaluate(time))));
                yield return YieldInstructionUtility.WaitForUpdate;
            }

            // The loop exits before time reaches 1 and the cast truncates, so the exact target is
            // set afterwards.
            SetCashOutput(PulltabsUtility.FormatCash(rollupData.targetCash));

            RollupEnd(rollupData.playID);
        }
        else
        {
            // A zero or negative win skips the pop, the sound and the lerp, but still goes through
            // RollupStart and RollupEnd one update apart.
            RollupStart(rollupData);
            yield return YieldInstructionUtility.WaitForUpdate;
            RollupEnd(rollupData.playID);
        }
    }

    /// <summary>
    /// Extracted to make easier to override audios
    /// </summary>
    protected virtual void RollupLoopPlay()
    {
        rollupSfxTimeline = Singleton<SoundManager>.Instance.PlayTimeline(RollupLoopSfx, EAudioType.SFX);
    }

    public override void InterruptRollup(Action onInterrupted)
    {
        // Ignores repeated calls while an interruption is already running; their callbacks are not
        // invoked.
        if (interruptRoutine != null)
        {
            return;
        }

        // With no rollup data recorded there is nothing to finish, so the callback runs
        // immediately.
        if (!currentRollupData.HasValue)
        {
            onInterrupted?.Invoke();
            return;
        }

        logger.PLAYER_DEBUG(GameLogCategory.ROLLUP, "Interrupting rollup called");
        LayoutRollupData rollupData = currentRollupData.Value;

        if (rollupRoutine != null)
        {
            StopCoroutine(rollupRoutine);
        }
        if (scaleRoutine != null)
        {
            StopCoroutine(scaleRoutine);
        }

        logger.PLAYER_DEBUG(GameLogCategory.ROLLUP, "Stoped rollup coroutines");
        // The pop may have been stopped mid-scale, so the original scale is restored here.
        WinOutputObject.transform.localScale = rollupDefaultTextScale;

        logger.PLAYER_DEBUG(GameLogCategory.ROLLUP, "Started interrupt routine");
        interruptRoutine = StartCoroutine(Routine());

        IEnumerator Routine()
        {
            // Jackpot tickets show the terminal's jackpot value instead of the rollup target.
            if (gameTerminal.CurrentTicketIsJackpot)
            {
                SetCashOutput(PulltabsUtility.FormatCash(gameTerminal.TicketJackpotValue));
            }
            else
            {
                SetCashOutput(PulltabsUtility.FormatCash(rollupData.targetCash));
            }

            yield return YieldInstructionUtility.WaitForEndOfFrame;

            // The controller is told which play was interrupted, identified by the rollup's play
            // id.
            gameController.InterruptRollup(rollupData.playID);

            yield return AfterRollupInterruptionRoutine();

            RollupEnd(rollupData.playID);
            if (gameRecallWaitTimeBeforeResetWinOutput > 0)
            {
                yield return YieldInstructionUtility.RequestWaitForSeconds(gameRecallWaitTimeBeforeResetWinOutput);
            }

            yield return YieldInstructionUtility.WaitForUpdate;

            ResetWinOutput();

            // Cleared before the callback runs, so the callback itself may trigger another
            // interruption.
            interruptRoutine = null;
            logger.PLAYER_DEBUG(GameLogCategory.ROLLUP, "Finished interrupt routine");
            onInterrupted?.Invoke();
        }
    }

    protected virtual IEnumerator AfterRollupInterruptionRoutine()
    {
        yield return WaitForSecondsCustom.Get(waitTimeAfterRollupInterruption);
    }

    protected override void EndRollupSfx()
    {
        Singleton<SoundManager>.Instance.StopSource(rollupSfxTimeline);
        Singleton<SoundManager>.Instance.PlaySingle(RollupEndSfx);
    }

    /// <summary>
    /// Overrides `UpdateWinOutput` method in order to "rollup" the win value.
    /// </summary>
    /// <param name="value">Prize won by the last set of symbols revealed.</param>
    /// <param name="isAdditive">Adds the passed value to the current displayed prize.</param>
    /// <param name="useTransition">Performs a smooth transition from last prize value to current prize value.</param>
    public override void UpdateWinOutput(int value, bool isAdditive, bool useTransition, int comingFrom = 1, bool skipBigWin = false)
    {
        // Example: a current win of 200 plus an additive 50 gives 250; a non-additive 50 gives 50.
        int accumulatedWinValue = isAdditive ? currentWinValue + value : value;

        logger.PLAYER_DEBUG(GameLogCategory.BALANCE, "Win Output set to ", accumulatedWinValue, "(", value, "), transition ", useTransition, " skip ", skipNextValueRollup, "coming from ", comingFrom);

        if (useTransition)
        {
            int nextValue = currentWinValue + value;
            int startCash = currentCashValue;
            // On a jackpot ticket the target equals the start, so the rollup animates no cash
            // change.
            int targetCashValue = gameTerminal.CurrentTicketIsJackpot ? startCash : startCash + value;
            // Called on every transitioned update, not just when value is zero; the base version
            // returns startCash unchanged.
            startCash = HandleValueEqualsZero(value, startCash);

            // For additive updates the two values are always equal. For non-additive ones they are
            // equal only when the current win is 0. Example: current 200, non-additive 50 gives 50
            // versus 250, so the text is set with no rollup.
            if (accumulatedWinValue == nextValue || skipNextValueRollup)
            {
                overrideCashOutput = true;
                SetupGrowingWinAndRollupBehaviour(skipBigWin, startCash, targetCashValue, accumulatedWinValue);
            }
            else
            {
                SetWinOutput(accumulatedWinValue);
            }
        }

        // Both running totals update whether or not a transition was requested; cash always grows
        // by value.
        currentWinValue = accumulatedWinValue;
        currentCashValue += value;
        if (winToButtonbar_sfx != null && value > 0) Singleton<SoundManager>.Instance.PlaySingle(winToButtonbar_sfx);
    }

    protected virtual void SetupGrowingWinAndRollupBehaviour(bool skipBigWin, int startCash, int targetCashValue, int nextValue)
    {
        // Deferred rollup with louderAndLonger set, started only if the big-win UI invokes this
        // callback.
        Action onRollupNextValueRequested = () =>
        {
            rollupRoutine = StartCoroutine(WinAmountRollup_Routine(new LayoutRollupData(startCash, targetCashValue, nextValue, true, Cabinet.model.currentPlay?.guid ?? new Guid())));
        };

        bool hasGrowingWinSequence = false;
        if (!skipBigWin)
        {
            // With no big-win UI assigned, or when skipBigWin is set, the normal rollup path is
            // taken.
            hasGrowingWinSequence = bigWinUI ? bigWinUI.BigWinSequence(nextValue, onRollupNextValueRequested) : false;
        }
        if (!hasGrowingWinSequence)
        {
            SetWinWithRollup(nextValue, startCash, targetCashValue, skipBigWin);
        }
        else
        {
            // The big-win sequence owns the rollup start, so only the win text is set now.
            SetWinOutput(nextValue);
        }
    }

    /// <summary>
    /// Override method to customize the actual cash value display when win is 0
    /// Mainly used to avoid displaying a decrease in cash as a result of the join pot, for instance
    /// </summary>
    protected virtual int HandleValueEqualsZero(int value, int startCash)
    {
        return startCash;
    }

    protected virtual void SetWinWithRollup(int nextValue, int startCash, int targetCashValue, bool skipBigWin)
    {
        SetWinOutput(nextValue);
        // Normal path: the win text is set first, then the rollup starts at once with the regular
        // clips and curve.
        rollupRoutine = StartCoroutine(WinAmountRollup_Routine(new LayoutRollupData(startCash, targetCashValue, nextValue, false, Cabinet.model.currentPlay?.guid ?? new Guid())));
    }

    public override void PlayDefaultSoundtrack()
    {
        // The current track is stopped even when no soundtrack is assigned, leaving silence in
        // that case.
        StopTrack();

        if (soundtrack)
        {
            Singleton<SoundManager>.Instance.PlayTrack(soundtrack);
        }
    }

    protected virtual void StopTrack()
    {
        Singleton<SoundManager>.Instance.StopTrack();
    }
}
