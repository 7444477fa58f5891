/*
 * Drives the shared game screen readouts for cash, wager and win. It listens to the game
 * controller and to the player's cash updates, formats the integer amounts as text, stores that
 * text and raises one change event per readout for views to show. Subclasses supply the rollup
 * coroutine, interruption, big win and win output logic, while RollupStart and RollupEnd bracket
 * each rollup. While overrideCashOutput is set, the cash readout ignores incoming cash changes. It
 * also owns the idle cabinet light sequence and restarts it when the game reports idle. Start
 * wires every handler and OnDestroy removes the same set, so the two lists must stay in step.
 */
using com.telbeno.cabinet.events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public abstract class AbstractGameLayout : Singleton<AbstractGameLayout>
{
    protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(AbstractGameLayout));

    [HideInInspector] public bool skipNextValueRollup;

    [Header("Big Win UI")]
    [SerializeField] protected AbstractGrowingWin bigWinUI;

    [Header("Wager change sounds config")]
    [SerializeField]
    private List<WagerChangeClip> wagerChangeClips = new List<WagerChangeClip>
    {
        new WagerChangeClip { wager = 25 },
        new WagerChangeClip { wager = 50 },
        new WagerChangeClip { wager = 100 },
        new WagerChangeClip { wager = 200 }
    };

    [Serializable]
    class WagerChangeClip
    {
        public int wager;
        public CustomAudioClip clip;
    }

    /// <summary>
    /// Name of the light sequence treated as idle. ChangeIdleCabinetLight replaces it, and every
    /// idle play or stop call uses the current value.
    /// </summary>
    protected virtual string CabinetLightIdle { get; set; } = "BaseGame_Idle";

    #region Runtime Values

    [field: Header("Runtime")]
    public int currentCashValue { get; protected set; }
    public int currentWinValue { get; protected set; }

    public string cashTextValue { get; protected set; }
    public string wagerTextValue { get; protected set; }
    public string winTextValue { get; protected set; }

    public abstract GameObject WinOutputObject { get; }
    public abstract GameObject CashOutputObject { get; }
    public abstract GameObject WagerOutputObject { get; }
    public AbstractGrowingWin BigWinUI => bigWinUI;

    #endregion

    #region Events

    public event Action<string> OnCashOutputChangedEvent;
    public event Action<string> OnWagerOutputChangedEvent;
    public event Action<string> OnWinOutputChangedEvent;
    #endregion

    #region Coroutines

    protected Coroutine rollupRoutine;

    protected Coroutine interruptRoutine;
    #endregion

    #region Data References

    private CabinetLightController lightController = null;

    /// <summary>
    /// Resolved lazily, in this order: the cached value, then the CabinetLightController singleton,
    /// then any instance in the scene, and as a last resort a new component added to the terminal's
    /// GameObject. A destroyed Unity object compares equal to null, so a destroyed controller is
    /// resolved again on the next read.
    /// </summary>
    public CabinetLightController cabinetLightController
    {
        get
        {
            if (lightController == null)
            {
                lightController = CabinetLightController.Instance;

                if (lightController == null)
                {
                    lightController = FindObjectOfType<CabinetLightController>();

                    if (lightController == null)
                    {
                        lightController = gameTerminal.gameObject.AddComponent<CabinetLightController>();
                    }
                }
            }
            return lightController;
        }
        set
        {
            lightController = value;
        }
    }

    #endregion

    #region States

    /// <summary>
    /// Unity's object-to-bool conversion makes this false both when no big win UI is assigned and
    /// when it has been destroyed.
    /// </summary>
    public bool BigWinActive => bigWinUI && bigWinUI.Active;
    /// <summary>
    /// True from the moment a subclass stores rollup data until RollupEnd clears it.
    /// </summary>
    public bool RollupActive => currentRollupData != null;
    /// <summary>
    /// The handle is non-null only while a subclass's interruption coroutine is stored. RollupEnd
    /// reads this to skip its game recall during an interruption.
    /// </summary>
    public bool isInterruptingRollup => interruptRoutine != null;
    #endregion

    #region Control References

    protected AbstractGameController gameController => AbstractGameController.Instance;
    protected GameTerminal gameTerminal => GameTerminal.Instance;
    #endregion

    #region Rollup Config

    /// <summary>
    /// Data used to bridge communication on a rollup process
    /// </summary>
    protected bool overrideCashOutput;
    protected LayoutRollupData? currentRollupData;
    #endregion

    #region Unity

    /// <summary>
    /// Handlers are subscribed before the initial refresh. OnCashExternalUpdate is then called
    /// directly so the cash readout shows the player's balance without waiting for the first update
    /// event.
    /// </summary>
    protected virtual void Start()
    {
        PulltabsPlayer.Instance.OnCashUpdated += OnCashExternalUpdate;
        gameController.OnCashChangeEvent += OnCashChange;
        gameController.OnWagerChangeEvent += OnWagerChange;
        gameController.OnPlayStartEvent += OnPlayStartInternal;
        gameController.OnBonusEndEvent += OnBonusEnded;
        gameController.OnBonusStartEvent += OnBonusStartCaller;
        gameController.OnDenominationChange += OnDenominationChange;
        gameController.OnGameReadyEvent += GameController_OnGameReadyEvent;
        gameController.OnGameIdleEvent += ResumeIdleCabinetLights;

        ResetWinOutput();
        InitHackConsole();
        OnCashExternalUpdate();
    }
    /// <summary>
    /// The bonus argument is ignored, and the index is read from the controller instead.
    /// </summary>
    protected void OnBonusStartCaller(BonusBase bonus)
    {
        OnBonusStart(gameController.BonusIndex);
    }
    protected abstract void GameController_OnGameReadyEvent();

    /// <summary>
    /// Re-sends the stored win value through SetWinOutput, refreshing both its visibility and its
    /// text.
    /// </summary>
    public void ForceWinOutputToUpdate() => SetWinOutput(currentWinValue);
    #endregion

    #region Public Methods

    public abstract void UpdateWinOutput(int value, bool isAdditive, bool useTransition, int comingFrom = 1, bool skipBigWin = false);

    /// <summary>
    /// Shortcut for a non-additive update that uses the defaults of the abstract overload:
    /// comingFrom 1 and big win allowed.
    /// </summary>
    public void UpdateWinOutput(int value, bool useTransition) => UpdateWinOutput(value, false, useTransition);
    #region Output Changes

    /// <summary>
    /// The base version returns the controller's current total prize whatever value is passed in.
    /// </summary>
    protected virtual int UpdateWinOutputGetTotalPrize(int value)
    {
        return gameController.currentData.totalPrize;
    }
    #endregion

    #region Rollup Management

    /// <summary>
    /// Rollup the win output UI into the total cash balance
    /// </summary>
    protected abstract IEnumerator WinAmountRollup_Routine(LayoutRollupData rollupData);

    /// <summary>
    /// Records a game recall only when the controller's bypass flag is set, then tells the
    /// controller a rollup began and logs start cash, target cash and play id.
    /// </summary>
    protected virtual void RollupStart(LayoutRollupData rollupData)
    {
        if (gameController.bypassGameRecallInStates)
        {
            gameTerminal.TakeGameRecall(new GameRecallEvent("Rollup Started"));
        }
        gameController.RollupStarted();
        logger.PLAYER_DEBUG(GameLogCategory.ROLLUP, $"Rollup called: {rollupData.startCash} -> {rollupData.targetCash} (id: {rollupData.playID})");
    }
    public abstract void InterruptRollup(Action onInterrupted);
    /// <summary>
    /// Clears the rollup data and the cash override before the controller is told, so handlers
    /// reacting to RollupEnded already see RollupActive as false and cash changes reaching the
    /// readout again. The recall is skipped while an interruption is running.
    /// </summary>
    protected virtual void RollupEnd(Guid playId, bool playSfx = true)
    {
        if (!isInterruptingRollup && gameController.bypassGameRecallInStates)
        {
            gameTerminal.TakeGameRecall(new GameRecallEvent("Rollup Ended"));
        }
        currentRollupData = null;
        overrideCashOutput = false;
        if (playSfx)
        {
            EndRollupSfx();
        }
        gameController.RollupEnded(playId);
    }
    protected abstract void EndRollupSfx();
    #endregion

    public virtual void SlotExpectationActions(bool validExpectation, int slotIndex, int reelIndex, SymbolType symbol)
    {

    }

    public virtual void PrizeComemoration(int index, int cyclesAmount)
    {

    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Any wager change hides the win readout before the new wager text is shown.
    /// </summary>
    protected virtual void OnWagerChange(int value)
    {
        SetWinVisibility(false);
        SetWagerOutput(PulltabsUtility.FormatCash(value));
    }

    /// <summary>
    /// A denomination with no matching entry, or an entry with no clip, plays nothing. The hardware
    /// contexts are evaluated again in every case.
    /// </summary>
    protected virtual void OnDenominationChange(int denomination)
    {
        var wagerChangeClip = wagerChangeClips.Find(x => x.wager == denomination);
        if (wagerChangeClip != null)
        {
            wagerChangeClip.clip?.Play();
        }
        GameTerminal.Instance.hardwareControl.EvaluateContexts();
    }

    /// <summary>
    /// The null-conditional skips the call when a subclass returns no win object.
    /// </summary>
    protected void SetWinVisibility(bool visible) => WinOutputObject?.SetActive(visible);

    #region Game

    private void OnPlayStartInternal()
    {
        OnPlayStart();
    }
    /// <summary>
    /// Each new play starts from a zero win and copies the player's current cash amount.
    /// </summary>
    protected virtual void OnPlayStart()
    {
        currentWinValue = 0;
        currentCashValue = PulltabsPlayer.Instance.CashAmount;
        ResetWinOutput();
    }
    public virtual void ResetWinOutput()
    {
        SetWinVisibility(false);
        SetWinOutput(0);
    }
    #endregion

    #region Probe

    /// <summary>
    /// Runs only with cabinet integration on and when the scene named "EditorConsoleScene" cannot
    /// be loaded. In that case the editor console and autoplay terminal objects found in the scene
    /// are destroyed.
    /// </summary>
    private void InitHackConsole()
    {
        if (gameTerminal.cabinetIntegration && !Application.CanStreamedLevelBeLoaded("EditorConsoleScene"))
        {
            var console = FindObjectOfType<EditorConsole>();
            var autoplayTerminal = FindObjectOfType<AutoplayTerminal>();

            if (console)
            {
                Destroy(console.gameObject);
            }
            if (autoplayTerminal)
            {
                Destroy(autoplayTerminal.gameObject);
            }
        }
    }
    #endregion

    #region Idle Timer Control

    public virtual void ResumeIdleCabinetLights()
    {
        cabinetLightController?.Play(CabinetLightIdle);
    }

    public virtual void ResumeIdleCabinetLights(float fadeIn = 0.25f)
    {
        cabinetLightController?.Play(CabinetLightIdle);
    }

    public virtual void StopIdleCabinetLights()
    {
        cabinetLightController?.Stop(CabinetLightIdle);
    }

    public virtual void StopIdleCabinetLights(float fadeOut = 0.25f)
    {
        cabinetLightController?.Stop(CabinetLightIdle, fadeOut);
    }
    /// <summary>
    /// The idle sequence is stopped with fadeIn used as its fade-out time, and the requested
    /// sequence is then played with the idle sequence id passed along.
    /// </summary>
    public virtual void PlayCabinetLightsWithinIdle(string id,
        UnityEngine.Playables.DirectorWrapMode wrap = UnityEngine.Playables.DirectorWrapMode.None, double time = 0,
        float fadeIn = 0f, float speedMultiplier = 1f)
    {
        StopIdleCabinetLights(fadeIn);
        cabinetLightController?.PlaySequence(id, CabinetLightIdle, 2f);
    }
    /// <summary>
    /// The old idle sequence is stopped before the id changes, because Stop looks it up by the
    /// current name. The new sequence is then started.
    /// </summary>
    public virtual void ChangeIdleCabinetLight(string id)
    {
        StopIdleCabinetLights();
        CabinetLightIdle = id;
        ResumeIdleCabinetLights();
    }
    #endregion

    protected virtual void OnBonusStart(int bonusIndex) { }

    protected virtual void OnBonusEnded(BonusBase bonus) { }

    protected virtual void OnBonusChoose() { }

    /// <summary>
    /// Handle setting UI outputs and notify appropriate events
    /// </summary>
    #region Output Changes

    protected virtual void SetCashOutput(string value)
    {
        cashTextValue = value;
        OnCashOutputChangedEvent?.Invoke(value);
    }
    protected virtual void SetWagerOutput(string value)
    {
        wagerTextValue = value;
        OnWagerOutputChangedEvent?.Invoke(value);
    }

    protected virtual void SetWinOutputText(string text)
    {
        winTextValue = text;
        InvokeWinOutputChangedEvent(text);
    }
    protected void InvokeWinOutputChangedEvent(string text)
    {
        OnWinOutputChangedEvent?.Invoke(text);
    }
    /// <summary>
    /// Visibility follows the amount: zero or a negative value hides the readout, and any positive
    /// value shows it. The text is updated either way.
    /// </summary>
    protected void SetWinOutput(int value)
    {
        SetWinVisibility(value > 0);
        SetWinOutputText(PulltabsUtility.FormatCash(value));
    }

    /// <summary>
    /// Cash total output was changed internally, either by the animation of
    /// how much is in the balance
    /// </summary>
    protected void OnCashChange(int targetValue)
    {
        if (!overrideCashOutput)
        {
            SetCashOutput(PulltabsUtility.FormatCash(targetValue));
            currentCashValue = targetValue;
            GameTerminal.Instance.hardwareControl.EvaluateContexts();
        }
    }

    /// <summary>
    /// Cash total output was changed by something different than the pulltab,
    /// called after PulltabsPlayer.CashAmount is updated.
    /// </summary>
    private void OnCashExternalUpdate()
    {
        logger.PLAYER_DEBUG(GameLogCategory.BALANCE, "OnCashExternalUpdate START");
        logger.DEBUG(GameLogCategory.BALANCE, "OnCashExternalUpdate START");
        if (GameTerminal.Instance.hardwareControl.activeContexts.Contains(global::com.telbeno.cabinet.context.ControlContext.CASHOUT))
        {
            return;
        }
        logger.PLAYER_DEBUG(GameLogCategory.BALANCE, "OnCashExternalUpdate CONTINUE");
        logger.DEBUG(GameLogCategory.BALANCE, "OnCashExternalUpdate CONTINUE");
        if (!overrideCashOutput)
        {
            SetCashOutput(PulltabsUtility.FormatCash(PulltabsPlayer.Instance.CashAmount));
            currentCashValue = PulltabsPlayer.Instance.CashAmount;
            GameTerminal.Instance.hardwareControl.EvaluateContexts();
        }
    }
    #endregion
    #region Unity
    /// <summary>
    /// Runs the base class cleanup first. The controller handlers are removed only when a
    /// controller instance still exists, which matters during scene teardown.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        PulltabsPlayer.Instance.OnCashUpdated -= OnCashExternalUpdate;

        if (gameController != null)
        {
            gameController.OnCashChangeEvent -= OnCashChange;
            gameController.OnWagerChangeEvent -= OnWagerChange;
            gameController.OnPlayStartEvent -= OnPlayStartInternal;
            gameController.OnBonusEndEvent -= OnBonusEnded;
            gameController.OnBonusStartEvent -= OnBonusStartCaller;
            gameController.OnDenominationChange -= OnDenominationChange;
            gameController.OnGameReadyEvent -= GameController_OnGameReadyEvent;
            gameController.OnGameIdleEvent -= ResumeIdleCabinetLights;
        }
    }
    #endregion
    #region Utils

    public abstract void PlayDefaultSoundtrack();

    #endregion

    #endregion
}
