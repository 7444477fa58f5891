/*
 * Runs the quick-cash bonus round from start to finish. Setup plays the chest and dragon
 * transition, swaps the main grid objects for the bonus grid objects, loads the freeplay data from
 * the game controller and shows an intro popup. A tap on that popup plays PopupEndTimeline. When
 * it stops, MainRoutine plays each freeplay on the bonus grid in turn and then returns to the main
 * game through TransitionToMainGame. The public SetWinningAmount animates win texts and adds
 * symbol amounts to winPrize. Skip can cut in at any point: it stops the running routines, snaps
 * the grid to the last spin and then runs the same exit transition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using core.models;
using DG.Tweening;
using Games.WFD2._Scripts;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Uses prize, InvokeOnTransitionOutStartEvent, InvokeOnBonusEndedEvent and
/// ExecuteAutoplayCallback, which are not declared in this class.
/// </summary>
public class WFD_QuickCashController : BonusBase
{

    [Header("Grid")] [SerializeField] private WFD_QuickCashGrid grid;

    [SerializeField] private WFD_Grid mainGrid;

    /// <summary>
    /// These main-grid objects and the bonusGridGOs below are always switched on and off as
    /// opposite sets during the transitions.
    /// </summary>
    [SerializeField] private GameObject[] mainGridGOs;

    [SerializeField] private GameObject[] bonusGridGOs;

    [SerializeField] private WFD_CollectorVisualController chestVisualController;

    [SerializeField] private GameObject introTimelineObjects;

    [SerializeField] private CanvasGroup introTimelineObjectsCanvasGrp;

    [SerializeField] private GameObject outroTimelineObjects;
    [Header("Timelines")] [SerializeField] WFD_CharacterAnimation dragonAnimator;

    [SerializeField] PlayableDirector transitionTimeline;

    [SerializeField] PlayableDirector PopupEndTimeline;

    [SerializeField] PlayableDirector exitTimeline;

    [SerializeField] private float transitionDelay;
    [Header("UI Elements")] [SerializeField]
    private TMPro.TextMeshProUGUI totalPrizeText;

    [SerializeField] private TMPro.TextMeshProUGUI totalPrizeShadowText;

    [SerializeField] private TMPro.TextMeshProUGUI[] bangUpTexts;

    [SerializeField] private ImageButton skipButton;

    [SerializeField] private ImageButton skipFeatureInIntroButton;

    [Header("SFX")] [SerializeField] private CustomAudioClip popUpOutroCustomAudioClip;
    [Header("Winnings Text Settings")] [SerializeField]
    private Transform WinTextAnchor;

    [SerializeField] private float moveTextDuration;

    [SerializeField] private GameObject popupBtns;

    [SerializeField] private CustomAudioClip zapCustomAudioClip;


    private WFD_FreeplaysData wfdFreeplaysData;
    private WFD_GridData gridData;
    private TicketPrizeModel[] linkedPrizes;
    /// <summary>
    /// Coroutine handles are kept so each routine can be stopped before it is restarted, leaving at
    /// most one of each running.
    /// </summary>
    private Coroutine toBonusGameRoutine;
    private Coroutine toMainGameRoutine;
    private Coroutine mainRoutine;
    private Coroutine skipRoutine;
    private Coroutine winningTextRoutine;

    /// <summary>
    /// Cleared each time a bonus starts and set by Skip; MainRoutine checks it at the top of every
    /// play.
    /// </summary>
    private bool isSkipped;
    private bool hasMultiplier;
    /// <summary>
    /// On the last spin, won symbols stay visible instead of being hidden after they are counted.
    /// </summary>
    private bool isLastSpin;

    private int currentPlayCount;
    /// <summary>
    /// Sent with every plays-changed event; the number of plays actually run comes from PlaysCount.
    /// </summary>
    private int maxPlayCount = 3;
    /// <summary>
    /// Adds up across all plays of one bonus and is reset to 0 in TransitionToBonusGame.
    /// </summary>
    private int winPrize;

    /// <summary>
    /// -1 means the current play has no multiplier symbol.
    /// </summary>
    private int multiplierSymbolIndex = -1;

    protected WFD_GameController gameController => Singleton<AbstractGameController>.InstanceAs<WFD_GameController>();

    [field: SerializeField] public InfoPanelBase infoPanel { get; private set; }

    /// <summary>
    /// Raised with (current, max), for example (1, 3) after the first play starts.
    /// </summary>
    public event Action<int, int> OnPlaysValueChangedEvent;


    public WFD_FreeplaysData FreeplaysData => wfdFreeplaysData;
    public TicketPrizeModel[] LinkedPrizes => linkedPrizes;
    public int CurrentPlayCount => currentPlayCount;

    public int MultiplierSymbolIndex => multiplierSymbolIndex;

    public bool HasMultiplier => hasMultiplier;

    /// <summary>
    /// Updated only for plays that contain a multiplier symbol; otherwise it keeps the previous
    /// play's values.
    /// </summary>
    public int[] symbolValues;

    protected override void Start()
    {
        base.Start();
        SetBangUpTextActiveState(false);

        // Existing listeners are removed first so each button runs only the handlers added here.
        skipButton.onClick.RemoveAllListeners();
        skipFeatureInIntroButton.onClick.RemoveAllListeners();

        skipButton.onClick.AddListener(Skip);
        skipFeatureInIntroButton.onClick.AddListener(() =>
        {
            introTimelineObjectsCanvasGrp.alpha = 0f;
            introTimelineObjectsCanvasGrp.blocksRaycasts = false;
            introTimelineObjects.SetActive(false);
            // Stops the intro popup from receiving hardware taps once the feature is skipped.
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.ATTRACT_MODE);
            Skip();
            // Stays disabled until PlayIntro enables it again for the next bonus.
            skipFeatureInIntroButton.Disabled = true;
        });
    }

    public override void Setup()
    {
        // The skip button stays disabled through the intro transition; MainRoutine enables it once
        // plays begin.
        SetSkipButtonDisable(true);
        if (toBonusGameRoutine != null) StopCoroutine(toBonusGameRoutine);
        toBonusGameRoutine = StartCoroutine(TransitionToBonusGame());
    }

    private void SetBangUpTextActiveState(bool value)
    {
        foreach (var bangUpText in bangUpTexts)
        {
            bangUpText.text = string.Empty;
            bangUpText.gameObject.SetActive(value);
        }
    }

    private void Skip()
    {
        isSkipped = true;
        SetSkipButtonDisable(true);
        SetBangUpTextActiveState(false);

        // Uses the last freeplay's linked prizes, which matches the final grid state that
        // SkipRoutine shows.
        linkedPrizes = gridData.currentTicket.play.freeplays[gridData.currentTicket.play.freeplays.Length - 1].play
            .linked_prizes;
        // Stopping the winning-text routine means no further symbol amounts are added to winPrize.
        if (mainRoutine != null) StopCoroutine(mainRoutine);
        if (winningTextRoutine != null) StopCoroutine(winningTextRoutine);
        if (skipRoutine != null) StopCoroutine(skipRoutine);
        skipRoutine = StartCoroutine(SkipRoutine());
    }

    private IEnumerator SkipRoutine()
    {
        // The reveal is stopped before the grid is snapped, so a reveal in progress cannot
        // overwrite the final layout.
        grid.StopRevealCoroutine();
        grid.SetGridToLastSpin(FreeplaysData);
        // Shows prize, not winPrize, because winPrize only holds plays that finished revealing
        // before the skip.
        infoPanel.SetTotalWin(prize);
        infoPanel.SetCash(prize);
        // After a 2 second hold, the exit runs inline here rather than as toMainGameRoutine.
        yield return YieldInstructionUtility.RequestWaitForSeconds(2f, true, false);
        yield return TransitionToMainGame();
    }

    private IEnumerator TransitionToBonusGame()
    {
        dragonAnimator.PlayDragonChestRed();
        // The chest fills during the 4 second wait before the win display is cleared.
        chestVisualController.FillChest();
        yield return YieldInstructionUtility.RequestWaitForSeconds(4f, true, false);
        winPrize = 0;
        infoPanel.SetCash(winPrize);
        SetBangUpTextActiveState(false);
        
        
        dragonAnimator.PlayTreasureTransition();
        yield return YieldInstructionUtility.RequestWaitForSeconds(0.5f, true, false);

        // The grids swap 0.5 seconds into the treasure transition animation.
        SetMainGridObjsActiveState(false);
        SetBonusGridObjsActiveState(true);

        yield return YieldInstructionUtility.RequestWaitForSeconds(1.5f, true, false);
        chestVisualController.ResetChest();
        gridData = gameController.currentData as WFD_GridData;
        dragonAnimator.PlayTreasureIdle();

        wfdFreeplaysData = null;
        // If freeplaysData is null, wfdFreeplaysData stays null and MainRoutine goes straight to
        // Skip.
        if (gridData.freeplaysData != null)
        {
            wfdFreeplaysData = gridData.freeplaysData as WFD_FreeplaysData;
        }
       


        // The first freeplay's linked prizes are set before any play runs.
        linkedPrizes = gridData.currentTicket.play.freeplays[0].play.linked_prizes;

        grid.Configure();
        currentPlayCount = 0;
        OnPlaysValueChangedEvent?.Invoke(currentPlayCount, maxPlayCount);

        isSkipped = false;

        // Only shows the intro; plays begin after the popup is tapped and PopupEndTimeline stops.
        PlayIntro();
        yield return null;
    }

    private  void PlayIntro()
    {
        skipFeatureInIntroButton.Disabled = false;

        InvokeAlternatives.Invoke(this, 0,
            () => { 
                introTimelineObjects.SetActive(true);
                introTimelineObjectsCanvasGrp.alpha = 1f;
                introTimelineObjectsCanvasGrp.blocksRaycasts = true;
                transitionTimeline.Play(); 
            });
        // FinishPopup hides these buttons again.
        popupBtns.SetActive(true);
    }

    private void StartMainSequenece()
    {
        if (mainRoutine != null) StopCoroutine(mainRoutine);
        mainRoutine = StartCoroutine(MainRoutine());
    }

    private IEnumerator MainRoutine()
    {
        grid.ResetMultiplierZaps();
        SetSkipButtonDisable(false);
        // With no freeplay data there is nothing to play, so the bonus resolves through the skip
        // path.
        if (wfdFreeplaysData == null)
        {
            Skip();
            yield break;
        }

        for (int i = 0; i < wfdFreeplaysData.PlaysCount; i++)
        {
            // For example, with PlaysCount 3 only i == 2 is the last spin.
            isLastSpin = i == wfdFreeplaysData.PlaysCount - 1;
            // Set before the isSkipped check, so the grid and linked prizes always refer to the
            // current play index.
            linkedPrizes = gridData.currentTicket.play.freeplays[i].play.linked_prizes;
            grid.CurrentPlayIndex = i;

            if (isSkipped)
            {
                break;
            }

            hasMultiplier = false;
            multiplierSymbolIndex = -1;
            // Every symbol is scanned; if a play has several multiplier symbols, the last index
            // found is kept.
            for (int symbolIndex = 0;
                 symbolIndex < wfdFreeplaysData.plays[i].symbols.Length;
                 symbolIndex++)
            {
                if (wfdFreeplaysData.plays[i].symbols[symbolIndex] == SymbolType.MultiplierAlphaAlpha)
                {
                    hasMultiplier = true;
                    multiplierSymbolIndex = symbolIndex;
                    symbolValues = wfdFreeplaysData.plays[i].symbolValues;
                }
            }

            // Set true before the play starts; the loop then waits until it turns false again.
            grid.IsSpinning = true;
            grid.PlayWithData<AbstractGridData>(wfdFreeplaysData.plays[i]);

            // The count goes up only after the play has started, so the first play reports 1.
            currentPlayCount++;
            OnPlaysValueChangedEvent?.Invoke(currentPlayCount, maxPlayCount);


            grid.OnRevealStart();

            yield return new WaitWhile(() => grid.IsSpinning);
        }

        // After all plays, skip is disabled and there is a 1 second pause before the exit
        // transition.
        SetSkipButtonDisable(true);
        yield return new WaitForSeconds(1f);
        if (toMainGameRoutine != null) StopCoroutine(toMainGameRoutine);
        toMainGameRoutine = StartCoroutine(TransitionToMainGame());
    }

    private IEnumerator TransitionToMainGame()
    {
        outroTimelineObjects.SetActive(true);
        dragonAnimator.PlayTreasureTransition();
        yield return YieldInstructionUtility.RequestWaitForSeconds(0.75f, true, false);

        InvokeOnTransitionOutStartEvent();
        dragonAnimator.PlayIdle();
        if (totalPrizeText != null)
        {
            // Both texts show the main grid's total prize; only the front text gets the white
            // colour tag.
            totalPrizeText.text = "<color=#FFFFFF><line-height=150%>" +
                                  PulltabsUtility.FormatCash(mainGrid.currentData.totalPrize);
            totalPrizeShadowText.text = "<line-height=150%>" +
                                        PulltabsUtility.FormatCash(mainGrid.currentData.totalPrize);
        }
        endBonusPopup.SetActive(true);
        exitTimeline?.Play();
        SetMainGridObjsActiveState(true);
        SetBonusGridObjsActiveState(false);
        // Waits the exit timeline's full duration before hiding the outro and the end popup.
        yield return YieldInstructionUtility.RequestWaitForSeconds((float)exitTimeline.duration, true, false);

        outroTimelineObjects.SetActive(false);
        endBonusPopup.SetActive(false);
        // The bonus-ended event fires after the popup is hidden; the grid and cash display are
        // reset afterwards.
        InvokeOnBonusEndedEvent(true);
        grid.ResetSymbols();
        grid.ResetMultiplierZaps();
        infoPanel.SetCash(0);
    }

    /// <summary>
    /// A call made while an earlier one is still animating stops it, so the earlier symbols are not
    /// added to winPrize and its onComplete never runs.
    /// </summary>
    public void SetWinningAmount(List<WFD_QuickCashSymbol> symbols, Action onComplete = null)
    {
        if (winningTextRoutine != null)
            StopCoroutine(winningTextRoutine);
        winningTextRoutine = StartCoroutine(SetWinningAmount_Routine(symbols, () => { onComplete?.Invoke(); }));
    }

    private IEnumerator SetWinningAmount_Routine(List<WFD_QuickCashSymbol> symbols, Action onComplete = null)
    {
        var bangUpTweens = new List<Tweener>();
        zapCustomAudioClip?.Play();
        for (int i = 0; i < symbols.Count; i++)
        {
            var symbol = symbols[i];
            // Uses one bang-up text per symbol by index, so symbols.Count must not exceed
            // bangUpTexts.Length.
            bangUpTexts[i].gameObject.SetActive(true);
            bangUpTexts[i].transform.position = symbol.transform.position;
            bangUpTweens.Add(bangUpTexts[i].transform.DOMove(WinTextAnchor.position, moveTextDuration));
        }

        // All tweens start together, so waiting on each in turn takes about moveTextDuration
        // overall.
        foreach (var tween in bangUpTweens)
        {
            yield return tween.WaitForCompletion();
        }

        SetBangUpTextActiveState(false);

        for (int i = 0; i < symbols.Count; i++)
        {
            // For example, amounts 5 and 10 added to a winPrize of 20 give 35.
            winPrize += symbols[i].SymbolAmount;
            if (!isLastSpin)
            {
                symbols[i].Hide();
            }
        }

        infoPanel.SetCash(winPrize);
        onComplete?.Invoke();
    }


    /// <summary>
    /// Resets only the counter; it does not touch winPrize or the grid.
    /// </summary>
    public void ResetPlaysCounts()
    {
        currentPlayCount = 0;
        OnPlaysValueChangedEvent?.Invoke(currentPlayCount, maxPlayCount);
    }

    private void SetSkipButtonDisable(bool value)
    {
        skipButton.Disabled = value;
    }

    private void SetMainGridObjsActiveState(bool value)
    {
        foreach (var obj in mainGridGOs)
        {
            obj.SetActive(value);
        }
    }

    private void SetBonusGridObjsActiveState(bool value)
    {
        foreach (var gameObj in bonusGridGOs)
        {
            gameObj.SetActive(value);
        }
    }

    /// <summary>
    /// OnTapPopup receives hardware events until FinishPopup's stopped handler leaves this context.
    /// </summary>
    public void ListenToTapOnPopup()
    {
        GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.ATTRACT_MODE, OnTapPopup);
    }

    public void OnTapPopup()
    {
        // A null event means the popup finishes at once, without a button check.
        OnTapPopup(null);
    }

    private void OnTapPopup(ControlEvent controlEvent)
    {
        // Taps are ignored while the end timeline is playing, so it cannot be restarted partway
        // through.
        if (PopupEndTimeline.state == PlayState.Playing)
        {
            return;
        }

        if (controlEvent == null)
        {
            FinishPopup();
            return;
        }

        switch (controlEvent.type)
        {
            case ControlEventType.BUTTON_UP:
                // Either the start or the end of a press finishes the popup.
                if (controlEvent.action == ButtonAction.pressEnd ||
                    controlEvent.action == ButtonAction.pressStart)
                {
                    FinishPopup();
                }

                break;
            case ControlEventType.STATE_UPDATE:
                // State updates finish the popup only when an autoplay terminal exists, hacks are
                // enabled and autoplay is active.
                if (Singleton<AutoplayTerminal>.Instance != null)
                {
                    if (GameTerminal.Instance.isHacksEnabled && Singleton<AutoplayTerminal>.Instance.Active)
                    {
                        ExecuteAutoplayCallback(FinishPopup);
                    }
                }

                break;
        }
    }

    private void FinishPopup()
    {
        // The handler removes itself, so it runs once for each Play of PopupEndTimeline.
        void OnPopupEndTimelineFinished(PlayableDirector obj)
        {
            obj.stopped -= OnPopupEndTimelineFinished;
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.ATTRACT_MODE);
            // Resets the plays display to 0 before the main sequence begins.
            OnPlaysValueChangedEvent?.Invoke(0, maxPlayCount);
            introTimelineObjectsCanvasGrp.alpha = 0f;
            introTimelineObjectsCanvasGrp.blocksRaycasts = false;
            introTimelineObjects.SetActive(false);
            InvokeAlternatives.Invoke(this, 1, () => { StartMainSequenece(); });
        }

        popupBtns.SetActive(false);
        PopupEndTimeline.stopped += OnPopupEndTimelineFinished;
        PopupEndTimeline.Play();
        popUpOutroCustomAudioClip.Play();
    }

    /// <summary>
    /// Shown during TransitionToMainGame and hidden again once the exit timeline's duration has
    /// passed.
    /// </summary>
    [SerializeField] private GameObject endBonusPopup;
}
