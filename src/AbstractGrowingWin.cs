/*
 * Base MonoBehaviour for big-win celebrations. BigWinSequence derives a level from the prize and
 * the current wager, and only a non-negative level starts Celebrate_Routine. That routine waits on
 * growingWinStartWait if set, marks Active, enters the GROWING_WIN hardware context, mutes music,
 * waits startDelay and raises OnBigWinStart. It then runs the subclass's CelebrateCore_Routine,
 * clears Active and finishes. Skip requests only act while Active, and the base Skip only leaves
 * the skip-button context, so subclasses extend it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.common.log;
using com.telbeno.common.model;
using DG.Tweening;
using TMPro;
using Spine.Unity;
using UnityEngine;
using Spine;
using _Core._Scripts.Utility;

public abstract class AbstractGrowingWin : MonoBehaviour
{
    [SerializeField]
    protected bool bypassGrowinWin;

    [Header("Big Win UI")]
    [SerializeField]
    protected float startDelay;


    /// <summary>
    /// Set to onEnd in Celebrate_Routine; the base code never reads it back.
    /// </summary>
    protected Action storedOnEndAction;
    /// <summary>
    /// When non-null, the celebration blocks here before becoming Active; when null it starts at
    /// once.
    /// </summary>
    protected WaitWhile growingWinStartWait;
    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(AbstractGrowingWin));

    public bool Bypass
    {
        get
        {
            return bypassGrowinWin;
        }
        set
        {
            bypassGrowinWin = value;
        }
    }

    public event Action OnBigWinEnd;
    public event Action OnBigWinStart;

    protected virtual void Start()
    {}

    protected virtual void ToogleSkipButtonContext(bool value)
    {
        if (value)
        {
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.GROWING_WIN_SKIP_BUTTON, OnSkipButtonCallback);
        }
        else
        {
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.GROWING_WIN_SKIP_BUTTON);
        }
    }

    /// <summary>
    /// Skips only on a button-down of Start or PlayAgainButton, and only while Active with
    /// cabinetIntegration set.
    /// </summary>
    private void OnSkipButtonCallback(ControlEvent controlEvent)
    {
        if (controlEvent.type == ControlEventType.BUTTON_DOWN)
        {
            if (controlEvent.action == ButtonAction.Start || controlEvent.action == ButtonAction.PlayAgainButton)
            {
                if (Active)
                {
                    if (GameTerminal.Instance.cabinetIntegration)
                    {
                        Skip();
                    }
                }
            }
        }
    }

    protected virtual IEnumerator Celebrate_Routine(int index, int prize, Action onEnd)
    {
        if(growingWinStartWait != null)
        {
            yield return growingWinStartWait;
        }
        Active = true;

        // Entered with a null callback; FinishBigwin_Routine exits it.
        GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.GROWING_WIN, null);
        storedOnEndAction = onEnd;

        //Mute music
        Cabinet.gameFSM.DispatchEventInStates(GameEventType.MUTE_MUSIC, null);

        yield return YieldInstructionUtility.RequestWaitForSeconds(startDelay);
        InvokeOnBigWinStart();

        // Runs as a nested coroutine, so Active stays true for the whole subclass animation.
        yield return StartCoroutine(CelebrateCore_Routine(index, prize));
        Active = false;

        yield return FinishBigwin_Routine(onEnd);
    }

    protected void InvokeOnBigWinStart()
    {
        OnBigWinStart?.Invoke();
    }

    protected IEnumerator FinishBigwin_Routine(Action onEnd)
    {
        // The GROWING_WIN control context is released before onEnd runs, so callbacks see the restored
        // button context. onEnd always fires before OnBigWinEnd.
        GameTerminal.Instance.hardwareControl.contextExit(ControlContext.GROWING_WIN);

        onEnd?.Invoke();
        InvokeOnBigWinEnd();
        yield break;
    }

    protected void InvokeOnBigWinEnd()
    {
        OnBigWinEnd?.Invoke();
    }

    /// <summary>
    /// Subclasses must override this; the base logs an error and ends immediately, so the
    /// celebration finishes right after it starts.
    /// </summary>
    protected virtual IEnumerator CelebrateCore_Routine(int index, int prize)
    {
        logger.PLAYER_ERROR(GameLogCategory.GROWINGWIN,"Celebrate_Routine on " + name + " was not overwritten!");
        yield break;
    }

    /// <summary>
    /// Waits AnimationEnd seconds of the current entry on layerID, e.g. an entry ending at 2.5
    /// waits 2.5 s; with no entry it only logs a warning.
    /// </summary>
    protected IEnumerator WaitForAnimation(SkeletonGraphic skeleton, int layerID)
    {
        TrackEntry trackEntry = skeleton.AnimationState.GetCurrent(layerID);
        if (trackEntry == null)
        {
            logger.PLAYER_WARNING(GameLogCategory.GROWINGWIN, "Waited for null animation!");
            yield break;
        }

        yield return YieldInstructionUtility.RequestWaitForSeconds(trackEntry.AnimationEnd);
    }
    protected int prize { get; private protected set; }
    /// <summary>
    /// Returns whether a celebration started. Level 0 starts Celebrate_Routine with index 1; a
    /// negative level starts nothing and never calls onEnd, though prize is still stored.
    /// </summary>
    public virtual bool BigWinSequence(int prize, Action onEnd = null)
    {
        this.prize = prize;
        int bigWinLevel = GetBigWinLevel(prize);
        if (bigWinLevel >= 0)
        {
            CallCelebrateRoutine(prize, onEnd, bigWinLevel);
        }
        return bigWinLevel >= 0;
    }

    //Calculate the big win level
    protected virtual int GetBigWinLevel(int prizeParam)
    {
        return PulltabsUtility.CalculateBigWinLevel(AbstractGameController.Instance.CurrentWager, prizeParam);
    }

    protected virtual void CallCelebrateRoutine(int prize, Action onEnd, int index)
    {
        StartCoroutine(Celebrate_Routine(index + 1, prize, onEnd));
    }

    public bool Active { get; protected set; }

    /// <summary>
    /// Unlike the hardware callback, this path checks neither the button nor cabinetIntegration.
    /// </summary>
    public void OnSkipButtonPressed()
    {
        logger.PLAYER_DEBUG(GameLogCategory.GROWINGWIN, "Skip button pressed!");
        if (Active)
        {
            Skip();
        }
    }

    protected virtual void Skip()
    {
        ToogleSkipButtonContext(false);
    }

    protected virtual void OnDestroy()
    {}
}
