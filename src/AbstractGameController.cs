using QuavoVia.Easing;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.gamefsm;
using com.telbeno.common;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.network;
using NaughtyAttributes;
using offlinePlayHandlerNS;
using UnityEngine;
using com.telbeno.cabinet.model;
using UnityEngine.SceneManagement;
using SlotsGame.SharedResources;
using BDebug = UnityEngine.Debug;

public abstract class AbstractGameController : Singleton<AbstractGameController>
{
    //------------------------------------ GAME CONTENT VARIABLES -------------------------------------

    [Header("Modules")]
    [SerializeField] protected AbstractGrid grid;
    [SerializeField] protected AbstractGameLayout layout;
    [SerializeField] protected MainButtonBar buttonBar;
    private Coroutine loadDummyRoutine;

    public event System.Action OnPlayStartEvent;

    public event System.Action OnGameIdleEvent;

    protected int prizeIndex = 0;

    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(GameController));

    public virtual bool bypassGameRecallInStates { get => false; }

    public event System.Action OnSceneLoadedEvent;

    public event System.Action OnGameReadyEvent;

    public System.Action<int> OnDenominationChange;

    public System.Action<bool> OnBonusInputEnable;

    public System.Action<bool> OnLayoutInputEnable;

    /// <summary>
    /// Event that receives the raw game server ticket being processed by the game terminal and abstract controller
    /// </summary>
    public abstract void OnServerTicketArrival(string rawTicket, int[] balances);

    /// <summary>
    /// Event that receives the raw game server error code and showing a interaction prompt
    /// </summary>
    public abstract void OnServerTicketFailed();

    /// <summary>
    /// Check if current Game controller is ready to be trigger methods that tries to access other game resources
    /// Usually waits OnSceneLoadedEvent to finish as it's awaken first
    /// </summary>
    public bool IsGameReady { get; private set; } = false;

    public Help_MainController GameInfoController { get; private set; }

    public AbstractGrid Grid => grid;
    public AbstractGameLayout Layout => layout;
    public MainButtonBar ButtonBar => buttonBar;

    protected GameTerminal gameTerminal { get; private set; }
    protected bool IsHackEnabled { get; private set; }
    protected PulltabsPlayer pulltabsPlayer => PulltabsPlayer.Instance;

    private bool isAutoPlayActive = false;
    public bool IsAutoPlayActive { get => isAutoPlayActive; set => isAutoPlayActive = value; }

    public GRID GetGrid<GRID>() where GRID : AbstractGrid
    {
        return grid as GRID;
    }

    public BUTTONBAR GetButtonBar<BUTTONBAR>() where BUTTONBAR : MainButtonBar
    {
        return buttonBar as BUTTONBAR;
    }

    public LAYOUT GetLayout<LAYOUT>() where LAYOUT : AbstractGameLayout
    {
        return layout as LAYOUT;
    }

    /// <summary>
    /// Readiness is set one frame after the load-screen fade starts. OnGameReady runs then, through
    /// the subscription made in Awake.
    /// </summary>
    private IEnumerator SetGameReadyNextFrame()
    {
        yield return null;
        IsGameReady = true;
        OnGameReadyEvent?.Invoke();
    }

    public virtual void OnTicketPlayProcess(Dictionary<string, object> play) { }

    protected override void Awake()
    {
        base.Awake();

        OnGameReadyEvent += OnGameReady;

        GlobalDataSettings?.UpdateSettings();

        gameTerminal = GameTerminal.Instance;
        IsHackEnabled = gameTerminal.isHacksEnabled;
        GameInfoController = FindObjectOfType<Help_MainController>(true);
        // Samples load from Resources under the game tag of fallbackServerData, so that field must
        // be assigned before Awake.
        ticketSamples = Resources.LoadAll<TextAsset>("TicketDummies/" + ServerData.GameTag);
        LocalTicketController = GetComponent<LocalTicketController>();

        SceneLoader.OnScenesLoadedEvent += OnSceneLoaded;
        SceneLoader.OnLoadScreenFadeStartEvent += OnGameReadyToInitialize;

        // Any wager change clears the shown winlines.
        OnWagerChangeEvent += (int wager) => {
            grid.CancelWinlines();
            logger.PLAYER_DEBUG(GameLogCategory.WAGER, String.Format("Wager set to {0} with {1} in balance", CurrentWager, pulltabsPlayer.CashAmount));
        };
    }

    protected virtual void OnGameReady()
    {
        if (gameTerminal.isHacksEnabled)
        {
            // A debug-only toggle for the big-win bypass, added to the editor console.
            Singleton<EditorConsole>.Instance.CustomEntryEditor.AddBoleanEntry("Bypass GrowingWin", layout.BigWinUI.Bypass, value => layout.BigWinUI.Bypass = value);
        }
    }

    public virtual IEnumerator LoadScreenWait()
    {
        yield break;
    }

    private void OnSceneLoaded()
    {
        OnSceneLoadedEvent?.Invoke();
    }

    private void OnGameReadyToInitialize() => StartCoroutine(SetGameReadyNextFrame());

    protected virtual void Start()
    {
        // Stops an earlier caching routine so that only one runs at a time.
        if (loadDummyRoutine != null)
        {
            StopCoroutine(loadDummyRoutine);
        }

        loadDummyRoutine = StartCoroutine(OfflinePlayHandler.Instance.CacheAllDummyTickets());

        GameTerminal.Instance.GameInitalized();

        layout.cabinetLightController.InitializeGameLights(pulltabsPlayer.ActiveGameName);

        if (!gameTerminal.cabinetIntegration)
        {
            inputMode = InputMode.LocalSamples;
            OnInputModeChangedEvent?.Invoke(inputMode);
            gameTerminal.setDemoMode(true);
        }
        else
        {
            inputMode = InputMode.Server;
            OnInputModeChangedEvent?.Invoke(inputMode);
        }

        inputMode = InputMode.Server;
        OnInputModeChangedEvent?.Invoke(inputMode);

        // Pushes the starting balance to listeners so the display matches the player data.
        InvokeOnCashChangeEvent(CashAmount);

        layout.UpdateWinOutput(0, false);

        if (inputMode == InputMode.LocalSamples)
        {
            LocalTicketController.SetActive(true);
            UpdateTicketForm();
        }

        layout.UpdateWinOutput(0, false);

        if (pulltabsPlayer.CabinetIntegration)
        {
            // Assigned rather than added, so only this controller receives updates. OnDestroy
            // clears it.
            pulltabsPlayer.onGameUpdateSuccess = OnActiveGameDataUpdated;
            pulltabsPlayer.UpdateActiveGameData();

        }

        pulltabsPlayer.UpdateLocalGameDefinitions();

        gameTerminal.ClearMultipleEventSystems();

        if (buttonBar == null)
        {
            logger.PLAYER_EXCEPTION(GameLogCategory.INFRA, null, "Button Bar not assigned in game controller");
        }

        buttonBar.OnPlayActionEvent += OnPlayAction;
        buttonBar.OnReturnToLobbyActionEvent += OnReturnToLobbyAction;
        buttonBar.OnIncreaseWagerActionEvent += OnIncreaseWagerAction;
        buttonBar.OnDecreaseWagerActionEvent += OnDecreaseWagerAction;
        buttonBar.OnToggleHelpScreenActionEvent += OnToggleHelpScreenAction;


        // Without an GAME_LOADING context, scene load, readiness and the default wager are triggered
        // here instead of waiting for SceneLoader.
        if (!GameTerminal.Instance.hardwareControl.containsAny(new ControlContext[] { ControlContext.GAME_LOADING }))
        {
            OnSceneLoaded();
            OnGameReadyToInitialize();
            ChangeToDefaultWager();
        }
    }
    public virtual void OnActiveGameDataUpdated(System.Guid guid)
    {
        if (CurrentPaytable != null && Singleton<AbstractGameController>.Instance!=null)
        {
           ChangeToDefaultWager();
        }
    }
    public virtual void OnHardwareControl(ControlEvent controlEvent)
    {
        switch (controlEvent.type)
        {
            case ControlEventType.STATE_UPDATE:
                // Buttons are enabled only when the button bar owns the hardware context and is
                // not blocked. They are shown active only while play or select is active.
                bool buttonBarTarget = gameTerminal.hardwareControl.ContextOwner == ControlContext.GAME_IDLE;
                bool buttonsEnabled = (!controlEvent.state.buttonBarBlocked && buttonBarTarget);
                bool buttonsCanBeEnabled = controlEvent.state.playActive || controlEvent.state.selectActive;
                buttonBar.SetButtonsEnabled(buttonsEnabled);
                ButtonBar.ToggleButtons(buttonsEnabled && buttonsCanBeEnabled);

                // When another context owns input, nothing below runs.
                if (!buttonBarTarget) return;

                // The confirm popup takes the input, and the return keeps autoplay from playing
                // through it.
                if (gameTerminal.screenController.pixConfirmBetPopup.WillTrigger)
                {
                    gameTerminal.screenController.pixConfirmBetPopup.Activate();
                    return;
                }

                if (MainButtonBar.instance.IsAutoPlayOn)
                    ButtonBar.ExecutePlaySimulateClick();

                // Hack autoplay never plays while the jackpot is locked, and only in the SELECT
                // context.
                if (GameTerminal.Instance.isHacksEnabled && Singleton<AutoplayTerminal>.Instance.Active)
                {
                    if (Cabinet.model.jackpotLocked) return;

                    var isSelect = gameTerminal.hardwareControl.containsAny(new ControlContext[] { ControlContext.SELECT });
                    if (!isSelect) return;

                    // When the wager exceeds the balance, one top-up of 5000 is requested.
                    // autoplayCashRequested blocks repeats. Without integration the local balance
                    // is set to 5000, not increased by it.
                    if (GetCurrWagerAmount() > CashAmount)
                    {
                        if (GameTerminal.Instance.autoplayCashRequested)
                        {
                            return;
                        }

                        if (GameTerminal.Instance.cabinetIntegration)
                        {
                            GameTerminal.Instance.addAutoplayCash(5000);
                        }
                        else
                        {
                            PulltabsPlayer.Instance.SetCashAmount(5000);
                        }
                        return;
                    }

                    if (buttonsEnabled && buttonsCanBeEnabled)
                        Singleton<AutoplayTerminal>.Instance.ExecuteAutoplayCallback(() =>
                        {
                            logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Playing local game");
                            ButtonBar.ExecutePlaySimulateClick();
                        });
                }
                return;

            // Cabinet buttons are ignored during hack autoplay and whenever the button bar does
            // not own input.
            case ControlEventType.BUTTON_DOWN:
                if (GameTerminal.Instance.isHacksEnabled && Singleton<AutoplayTerminal>.Instance.Active)
                    return;

                if (gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
                    return;

                if (controlEvent.action == ButtonAction.CASHOUT)
                {
                    gameTerminal.screenController.cashOutScreen.Activate();
                }
                // BET_CYCLE and PLAY both start a play.
                if (controlEvent.action == ButtonAction.BET_CYCLE || controlEvent.action == ButtonAction.PLAY)
                {
                    ButtonBar.ExecutePlaySimulateClick();
                }
                return;

            case ControlEventType.BUTTON_UP:
                return;

            case ControlEventType.KEY_ON:
                if (GameTerminal.Instance.isHacksEnabled && Singleton<AutoplayTerminal>.Instance.Active)
                    return;

                if (gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
                    return;

                // MENU opens the operator menu, except while hack autoplay is active.
                if (controlEvent.action == ButtonAction.MENU)
                {
                    if (GameTerminal.Instance.isHacksEnabled)
                    {
                        if (!Singleton<AutoplayTerminal>.Instance.Active)
                        {
                            logger.PLAYER_INFO(GameLogCategory.INFRA, "AutoplayTerminal is not active, trigger operator menu");
                            CabinetHelpers.goToOperatorMenu();
                        }
                    }
                    else
                    {
                        CabinetHelpers.goToOperatorMenu();
                    }
                }
                return;
        }
    }

    /// <summary>
    /// Check if cabinet is online
    /// </summary>
    /// <returns></returns>
    public bool IsCabinetOnline()
    {
        return Cabinet.network.networkManager.currentStatus == NetworkManager.NetworkStatus.ONLINE;
    }

    
    public void OnToggleHelpScreenAction()
    {
        GameInfoController?.ToggleHelpScreen(true);
    }

    public virtual void OnDecreaseWagerAction()
    {
        ChangeWager(-1);
        // Sends 0 when there are no wagers, so listeners never index an empty array.
        OnDenominationChange?.Invoke(WagerAmounts.Length > 0 ? WagerAmounts[wagerIndex] : 0);
    }

    public virtual void OnIncreaseWagerAction()
    {
        ChangeWager(1);
        OnDenominationChange?.Invoke(WagerAmounts.Length > 0 ? WagerAmounts[wagerIndex] : 0);
    }

    /// <summary>
    /// REQUESTED_LOBBY is held while the lobby request is pending. If a rollup interruption is
    /// already running, the context is released and this request is dropped; otherwise the lobby is
    /// requested once the interruption finishes.
    /// </summary>
    public virtual void OnReturnToLobbyAction()
    {
        // Take lock context while Lobby is requested
        gameTerminal.hardwareControl.contextEnter(ControlContext.REQUESTED_LOBBY);
        if (layout.RollupActive)
        {
            if (layout.isInterruptingRollup)
            {
                gameTerminal.hardwareControl.contextExit(ControlContext.REQUESTED_LOBBY);
            }
            else
                layout.InterruptRollup(() => gameTerminal.RequestLobby());
        }
        else
            gameTerminal.RequestLobby();
    }

    /// <summary>
    /// Play the local game, interrupting the rollup first if it is active.
    /// </summary>
    public virtual void OnPlayAction()
    {
        // Take lock context while Play action is executed
        GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.PLAYING);

        // A press during an ongoing rollup interruption is ignored. A press during a plain rollup
        // first interrupts it, then plays.
        if (layout.RollupActive)
        {
            if (layout.isInterruptingRollup)
                return;

            layout.InterruptRollup(() => PlayLocalGame());
        }
        else
            PlayLocalGame();
    }

    /// <summary>
    /// The first caller sets playLocked under a lock on Cabinet.model. Any call made while the flag
    /// is set returns here before touching the balance or the terminal.
    /// </summary>
    public virtual void PlayLocalGame(int? ticketId = null)
    {
        lock (Cabinet.model)
        {
            if (Cabinet.model.playLocked)
            {
                return;
            }

            Cabinet.model.playLocked = true;
        }

        logger.PLAYER_DEBUG(GameLogCategory.BUTTON_BAR, "Initiating PlayLocalGame method...");

        if (pulltabsPlayer.CashAmount < CurrentWager)
        {
            logger.PLAYER_DEBUG(GameLogCategory.BUTTON_BAR, "PlayLocalGame: returned because balance is insufficient.");
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.PLAYING);
            return;
        }

        gameState = GameState.GAME_PLAYING;

        // The PLAY event carries the input mode, the wager and the balance before the wager is
        // deducted.
        Cabinet.gameFSM.DispatchEventInStates(GameEventType.PLAY, (inputMode, CurrentWager, pulltabsPlayer.CashAmount));

        logger.DEBUG(LogCategory.COMPONENT, "input mode server: ", inputMode == InputMode.Server);
        logger.DEBUG(LogCategory.COMPONENT, "cabinet integration: ", gameTerminal != null && gameTerminal.cabinetIntegration);
        logger.DEBUG(LogCategory.COMPONENT, "Pulltabs player data: ", pulltabsPlayer != null && pulltabsPlayer.ActiveGameData != null && pulltabsPlayer.ActiveGameData.ServerEnabled);

        // This is evaluated before the ticket request. It is true only for Server input with
        // cabinet integration and a server-enabled active game; in every other case the local
        // sample path below builds the result.
        bool serverEnabledInput = inputMode == InputMode.Server && gameTerminal.cabinetIntegration && pulltabsPlayer.ActiveGameData.ServerEnabled;

        if (gameTerminal.cabinetIntegration || gameTerminal.IsInstanced)
        {
            // An explicit ticket id takes the form selected in LocalTicketController. Otherwise
            // the current paytable's form id is used.
            string formId = ticketId.HasValue ? LocalTicketController.SelectedForm : CurrentPaytable.FormId;
            gameTerminal.RequestTicket(CurrentWager, inputMode == InputMode.Server, ticketId, formId);
        }

        layout.UpdateWinOutput(0, false);
        InvokeOnPlayStartEvent();

        // With cabinet integration, a game recall is taken and the body runs two updates later.
        // Without it, the body runs at once.
        WaitForOnFrame(() =>
        {
            logger.DEBUG(LogCategory.COMPONENT, "Game Recall taken, proceed with consume ticket routine");
            if (!serverEnabledInput)
            {
                // Local path: build, refine and play the sampled grid, then take the wager from
                // the balance. Example: a balance of 500 with a wager of 100 leaves 400, which is
                // pushed to cash listeners.
                var currentSampledData = BuildGridData<AbstractGridData>();
                RefineGridData(currentSampledData);
                grid.PlayWithData(currentSampledData);
                AssignPrizeIndex(currentSampledData);

                CashAmount -= CurrentWager;
                GameTerminal.Instance.OnLocalSampleTicketIdRecieved(currentSampledData.id);
                InvokeOnCashChangeEvent(CashAmount);
            }

            // Reached on both paths. The flag tells the terminal whether the ticket came from the
            // server.
            gameTerminal.ConsumeTicket(serverEnabledInput);
        });
    }

    private void WaitForOnFrame(System.Action callback)
    {
        if(gameTerminal.cabinetIntegration)
        {
            // Unlike TakeGameRecall, this recall carries no play id and passes true as the last
            // argument.
            var takeContext = new GameRecallEvent("Play", 0f, null, true);
            gameTerminal.TakeGameRecall(takeContext);
            StartCoroutine(WaitTwoUpdates(callback));
        }
        else
        {
            callback.Invoke();
        }
    }

    /// <summary>
    /// Runs OnEnd after two WaitForUpdate yields. A null OnEnd only waits.
    /// </summary>
    internal static IEnumerator WaitTwoUpdates(System.Action OnEnd)
    {
        yield return YieldInstructionUtility.WaitForUpdate;
        yield return YieldInstructionUtility.WaitForUpdate;
        OnEnd?.Invoke();
    }

    public void InvokeOnGameIdleEvent()
    {
        OnGameIdleEvent?.Invoke();
    }

    protected void InvokeOnPlayStartEvent()
    {
        OnPlayStartEvent?.Invoke();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        OnGameReadyEvent -= OnGameReady;

        Singleton<CabinetLightController>.Instance?.DestroyGameLights();

        // Releases the callback and terminal reference set up in Start and Awake.
        pulltabsPlayer.onGameUpdateSuccess = null;
        SceneLoader.OnScenesLoadedEvent -= OnSceneLoaded;
        SceneLoader.OnLoadScreenFadeStartEvent -= OnGameReadyToInitialize;
        gameTerminal.GameController = null;
    }


    //---------------------------- GAME RECALL -----------------------

    public event System.Action<GameRecallEvent> OnGameRecallSuccessfullyCapturedEvent;
    public void OnGameRecallSuccessfullyCaptured(GameRecallEvent successfullyGameRecall)
    {
        OnGameRecallSuccessfullyCapturedEvent?.Invoke(successfullyGameRecall);
    }

    //---------------------------- WAGER BEHAVIOUR -----------------------
    /// <summary>
    /// The wager index is based on the Paytables array.
    /// </summary>
    [ReadOnly, SerializeField] protected int wagerIndex = 0;

    /// <summary>
    /// Event that notify other classes that the wager chan ged
    /// </summary>
    public event System.Action<int> OnWagerChangeEvent;

    /// <summary>
    /// Event that notify other classes that the cash balance change
    /// </summary>
    public event System.Action<int> OnCashChangeEvent;

    /// <summary>
    /// Get the index inside WagerAmounts array.
    /// </summary>
    public int WagerIndex { get => wagerIndex; }

    /// <summary>
    /// The denominations of the current paytables.
    /// </summary>
    public virtual int[] WagerAmounts
    {
        get
        {
            // Builds a new array on every access. Entry i is always Paytables[i].Denomination, so
            // both arrays share wagerIndex.
            PaytableValues[] paytables = Paytables;
            int[] values = new int[paytables.Length];
            for (int i = 0; i < values.Length; i++)
                values[i] = paytables[i].Denomination;
            return values;
        }
    }

    /// <summary>
    /// Get the current wagering amount based on wagerIndex. Wager index incremented or decremented on Bet Button, and modified in multiple moments through the game.
    /// </summary>
    /// <returns>Value of current wager amounts</returns>
    public int CurrentWager
    {
        get
        {
            // TicketDummy mode uses a fixed wager of 100 and ignores the paytables.
            if (inputMode == InputMode.TicketDummy)
                return 100;

            // Needs at least one paytable, because CurrentPaytable returns null when there are
            // none.
            return CurrentPaytable.Denomination;
        }
    }

    /// <summary>
    /// A value into the central DataManager "PulltabsPlayer" that control the total amount of money the client have on his game.
    /// </summary>
    public int CashAmount
    {
        get => pulltabsPlayer.CashAmount;
        set
        {
            logger.PLAYER_DEBUG(GameLogCategory.BALANCE, "Setting Cash to ", value);
            pulltabsPlayer.SetCashAmount(value);
        }
    }

    /// <summary>
    /// Local sample mode reads a different paytable set. Changing inputMode therefore changes the
    /// array wagerIndex points into, which is why SetInputMode remaps the index.
    /// </summary>
    public PaytableValues[] Paytables { get => pulltabsPlayer.ActiveGameData.GetPaytables(inputMode == InputMode.LocalSamples); }

    public PaytableValues CurrentPaytable
    {
        get
        {
            if (Paytables == null || Paytables.Length == 0) return null;

            // This getter has side effects. An out-of-range index is reset to the default wager,
            // which also notifies the terminal and wager listeners.
            if (WagerIndex >= Paytables.Length)
                ChangeToDefaultWager();

            return Paytables[wagerIndex];
        }
    }

    /// <summary>
    /// An utility to filter wager amounts based on sample selected!!
    /// </summary>
    /// <param name="paytables">The paytables to filter</param>
    /// <returns>a filtered array based on paytables</returns>
    public virtual PaytableValues[] GetFilteredPaytables(bool local, PaytableValues[] paytables)
    {
        return paytables;
    }

    public virtual PaytableSplitValues[] GetFilteredPaytableSplits(bool local, PaytableSplitValues[] paytableSplitValues)
    {
        return paytableSplitValues;
    }


    protected void InvokeOnWagerChangeEvent(int wager)
    {
        OnWagerChangeEvent?.Invoke(wager);
        gameTerminal.hardwareControl.EvaluateContexts();
    }

    protected void InvokeOnCashChangeEvent(int cash)
    {
        OnCashChangeEvent?.Invoke(cash);
    }

    /// <summary>
    /// Prefers a denomination of 100, otherwise the last entry. Example: [25, 50, 200] gives index
    /// 2. With duplicates IndexOf finds the first match, so [50, 200, 200] gives index 1. An empty
    /// list leaves wagerIndex unchanged.
    /// </summary>
    protected void SetDefaultWager()
    {
        if (WagerAmounts.Length <= 0)
            return;

        wagerIndex = 0;

        if (WagerAmounts.Contains(100))
        {
            wagerIndex = System.Array.IndexOf(WagerAmounts, 100);
        }

        else
        {
            var reversedWagers = (int[])(WagerAmounts.Clone());
            System.Array.Reverse(reversedWagers);
            wagerIndex = System.Array.IndexOf(WagerAmounts, reversedWagers[0]);
        }

        if (wagerIndex < 0)
            wagerIndex = 0;
    }

    /// <summary>
    /// Set the wager index matching the given wager value, or the default wager if it is not found.
    /// </summary>
    /// <param name="wagerValue">The wager value to select</param>
    public void SetWagerIndex(int wagerValue)
    {
        if (WagerAmounts.Length <= 0)
            return;

        // The first matching denomination wins. A value that is not offered falls back to the
        // default wager.
        int newIndex = System.Array.IndexOf(WagerAmounts, wagerValue);
        if (newIndex > -1)
        {
            wagerIndex = newIndex;
            gameTerminal.ChangeWager(CurrentPaytable.FormId);
            InvokeOnWagerChangeEvent(CurrentWager);
        }
        else
        {
            ChangeToDefaultWager();
        }
    }

    public void ChangeToDefaultWager()
    {
        SetDefaultWager();
        gameTerminal.ChangeWager(CurrentPaytable.FormId);
        InvokeOnWagerChangeEvent(CurrentWager);
    }

    public int GetCurrWagerAmount()
    {
        return WagerAmounts[wagerIndex];
    }

    /// <summary>
    /// Based on wagerIndex, set next available wager index (or previous based on way).
    /// </summary>
    /// <param name="way">The way wants to go</param>
    public void ChangeWager(int way)
    {
        ChangeWagerIndex(wagerIndex + way);
    }

    /// <summary>
    /// Set the wager index, clamped to the available wagers.
    /// </summary>
    /// <param name="newWagerIndex">The new Wager Index</param>
    public void ChangeWagerIndex(int newWagerIndex)
    {
        // A game with no wagers cannot be played, so the player is sent back to the lobby.
        if (WagerAmounts.Length <= 0)
        {
            logger.INFO(LogCategory.COMPONENT, "No Wagers for the current game");
            gameTerminal.RequestLobby();
            return;
        }

        // Clamped to the valid range. Example: with 3 wagers, index 2 plus 1 stays 2, and index 0
        // minus 1 stays 0.
        wagerIndex = Mathf.Clamp(newWagerIndex, 0, WagerAmounts.Length - 1);
        if (inputMode == InputMode.LocalSamples)
            UpdateTicketForm();

        InvokeOnWagerChangeEvent(WagerAmounts[wagerIndex]);
    }

    //------------------------------ BONUS EVENTS -------------------------

    public event System.Action<int> OnPrizeWinEvent;

    /// <summary>
    /// Event that call listeners when the bonus starts
    /// </summary>
    public event System.Action<BonusBase> OnBonusStartEvent;

    /// <summary>
    /// [BONUS TRANSITION IN] Event thrown when the bonus transition in starts
    /// </summary>
    public event System.Action<BonusBase> OnBonusTransitionInStart;

    /// <summary>
    /// [BONUS TRANSITION IN] Event thrown when the bonus transition in ends
    /// </summary>
    public event System.Action<BonusBase> OnBonusTransitionInEnd;

    /// <summary>
    /// Event thrown when the bonus scene starts
    /// </summary>
    public event System.Action<BonusBase> OnStartBonusSceneEvent;

    /// <summary>
    /// [BONUS TRANSITION OUT] Event thrown when the bonus transition out starts
    /// </summary>
    public event System.Action<BonusBase> OnBonusTransitionOutStartEvent;

    /// <summary>
    /// [BONUS TRANSITION OUT] Event thrown when the bonus transition out ends
    /// </summary>
    public event System.Action<BonusBase> OnBonusTransitionOutEnd;

    /// <summary>
    /// Event that call listeners when the bonus sequence ends and normal gameplay returns
    /// </summary>
    public event System.Action<BonusBase> OnBonusEndEvent;

    public event System.Action OnFeatureStartEvent;
    public event System.Action OnFeatureEndEvent;

    /// <summary>
    /// Notifies listeners that a feature has started.
    /// </summary>
    public void InvokeOnFeatureStartEvent() => OnFeatureStartEvent?.Invoke();

    /// <summary>
    /// Notifies listeners that a feature has ended.
    /// </summary>
    public void InvokeOnFeatureEndEvent() => OnFeatureEndEvent?.Invoke();

    /// <summary>
    /// Get current bonus status (from data)
    /// </summary>
    public virtual BonusBase CurrentBonus
    {
        get
        {
            // Data stores bonusIndex one-based, with 0 meaning no bonus. Example: bonusIndex 2
            // maps to GetBonus(1).
            if (currentData == null || currentData.bonusIndex == 0)
                return null;
            return GetBonus(currentData.bonusIndex - 1);
        }
    }
    
    protected abstract BonusBase GetBonus(int index);
    protected virtual void AssignPrizeIndex<GRIDDATA>(GRIDDATA data) where GRIDDATA : AbstractGridData
    {
        // prizeIndex stays -1 when the data has no winlines. This is the value OnPrizeWinEvent
        // sends.
        prizeIndex = -1;
        if (data.winlinesData != null)
        {
            int comemorationIndex;
            for (int i = 0; i < data.winlinesData.Length; i++)
            {
                comemorationIndex = GetComemorationIndex(data.winlinesData[i].symbol);
                if (comemorationIndex > prizeIndex)
                {
                    prizeIndex = comemorationIndex;
                }
            }
        }
    }

    /// <summary>
    /// Check if current view is into Bonus
    /// </summary>
    public bool InBonusScene { get; protected set; }

    /// <summary>
    /// Current bonus prize (from data)
    /// </summary>
    public int BonusPrize
    {
        get
        {
            // currentData must be set. A non-bonus ticket logs an error and yields 0.
            if (currentData.IsBonus)
            {
                return currentData.totalPrize;
            }
            logger.PLAYER_ERROR(GameLogCategory.GAME_STATE, "BonusPrize returns 0 because currentData.IsBonus is false");
            return 0;
        }
    }

    /// <summary>
    /// Check if the game is in any bonus
    /// </summary>
    public bool InBonus { get; protected set; } = false;

    /// <summary>
    /// Zero based index of the current bonus, from data
    /// </summary>
    public int BonusIndex
    {
        get
        {
            // Returns -1 when the data carries no bonus.
            return currentData.bonusIndex - 1;
        }
    }

    public virtual int BonusCount
    {
        get
        {
            return 3;
        }
    }

    #region BONUS FLOW EDITORS
    public void InvokeOnPrizeWinEvent()
    {
        OnPrizeWinEvent?.Invoke(prizeIndex);
    }

    public void InvokeOnStartBonusScene() 
    { 
        OnStartBonusSceneEvent?.Invoke(CurrentBonus); 
    }
    public void InvokeOnBonusTransitionStartEvent() 
    { 
        OnBonusTransitionInStart?.Invoke(CurrentBonus);
    }
    public void InvokeOnBonusTransitionEndEvent() 
    { 
        OnBonusTransitionInEnd?.Invoke(CurrentBonus);      
    }
    public void InvokeOnBonusTransitionOutStartEvent()
    {
        OnBonusTransitionOutStartEvent?.Invoke(CurrentBonus);
    }
    public void InvokeOnBonusTransitionOutEndEvent()
    {
        OnBonusTransitionOutEnd?.Invoke(CurrentBonus);
    }
    public void InvokeOnBonusStartEvent() 
    { 
        OnBonusStartEvent?.Invoke(CurrentBonus);
    }
    public void InvokeOnBonusEndEvent() 
    { 
        OnBonusEndEvent?.Invoke(CurrentBonus);
    }
    #endregion

    public virtual void StartBonusReturn()
    {
        InvokeOnBonusTransitionOutStartEvent();
    }

    /// <summary>
    /// Prepares and starts the current bonus.
    /// </summary>
    public virtual void StartBonus()
    { 
        if (CurrentBonus)
        {
            // Dispatch game event to notify transition to bonus.
            Cabinet.gameFSM.DispatchEventInStates(GameEventType.BONUS, null);
            gameState = GameState.BONUS_PLAYING;

            // Every handler is removed before it is added, so repeated StartBonus calls leave
            // exactly one subscription each.
            CurrentBonus.OnBonusStartedEvent -= StartBonusScene;
            CurrentBonus.OnBonusEndedEvent -= EndBonusReturn;
            CurrentBonus.OnTransitionInStartEvent -= InvokeOnBonusTransitionStartEvent;
            CurrentBonus.OnTransitionInEndEvent -= InvokeOnBonusTransitionEndEvent;
            CurrentBonus.OnTransitionOutStartEvent -= InvokeOnBonusTransitionOutStartEvent;
            CurrentBonus.OnTransitionOutEndEvent -= InvokeOnBonusTransitionOutEndEvent;

            CurrentBonus.OnBonusStartedEvent += StartBonusScene;
            CurrentBonus.OnBonusEndedEvent += EndBonusReturn;
            CurrentBonus.OnTransitionInStartEvent += InvokeOnBonusTransitionStartEvent;
            CurrentBonus.OnTransitionInEndEvent += InvokeOnBonusTransitionEndEvent;
            CurrentBonus.OnTransitionOutStartEvent += InvokeOnBonusTransitionOutStartEvent;
            CurrentBonus.OnTransitionOutEndEvent += InvokeOnBonusTransitionOutEndEvent;

            CurrentBonus.prize = BonusPrize;

            CurrentBonus.Setup();
            InBonus = true;
            InvokeOnBonusStartEvent();
        }
        else
        {
            logger.PLAYER_ERROR(GameLogCategory.INFRA, "StartBonus is trying to start a null bonus");
        }
    }

    public virtual void StartBonusScene()
    {
        if (CurrentBonus == null)
        {
            Debug.LogError($"Got null value for Bonus {BonusIndex}");
            return;
        }
        
        // Start and transition-in handlers are detached once the scene starts. Transition-out and
        // end handlers stay attached until EndBonusReturn.
        CurrentBonus.OnBonusStartedEvent -= StartBonusScene;
        CurrentBonus.OnTransitionInStartEvent -= InvokeOnBonusTransitionStartEvent;
        CurrentBonus.OnTransitionInEndEvent -= InvokeOnBonusTransitionEndEvent;

        InBonusScene = true;
        CurrentBonus.StartBonus(BonusPrize);
        InvokeOnStartBonusScene();
    }

    /// <summary>
    /// When returning to main game flow, we must start the idle where we will be listening for new entries
    /// </summary>
    public virtual void EndBonusReturn()
    {
        EndBonusReturn(true);
    }

    public virtual void EndBonusReturn(bool addToWinOutputs = true)
    {
        // Remove-then-add keeps exactly one transition-out subscription after the bonus ends. Only
        // the end handler is dropped.
        CurrentBonus.OnTransitionOutStartEvent -= InvokeOnBonusTransitionOutStartEvent;
        CurrentBonus.OnTransitionOutEndEvent -= InvokeOnBonusTransitionOutEndEvent;

        CurrentBonus.OnTransitionOutStartEvent += InvokeOnBonusTransitionOutStartEvent;
        CurrentBonus.OnTransitionOutEndEvent += InvokeOnBonusTransitionOutEndEvent;

        CurrentBonus.OnBonusEndedEvent -= EndBonusReturn;
        InBonusScene = false;

        EndBonusSequence(addToWinOutputs);
    }

    public virtual void EndBonusSequence(bool addToWinOutputs = true)
    {
        GridExtensions.SetSymbolsFocused(grid, true, true);        
        
        // InBonus must still be true while the prize is added, because AddToWinOutputs drops
        // bonus-ticket wins when InBonus is false. That is why InBonus is cleared only after this
        // step.
        if (addToWinOutputs && CurrentBonus)
        {
            AddToWinOutputs(CurrentBonus.prize, false, 1, false);
        }

        gameState = GameState.GAME_IDLE;
        InBonus = false;
        InvokeOnBonusEndEvent();

        Cabinet.gameFSM.DispatchEventInStates(GameEventType.BONUS_END, null);
    }

    /// <summary>
    /// Add winnings to Cash + UI on MidBar. If the game must have automatic counting when big win is completed, overload the method, add the necessary logics and unify.
    /// </summary>
    /// <param name="amount">Wan amount to add, usually obtained from currentData.TotalPrize</param>
    public virtual void AddToWinOutputs(int amount, bool isAdditive, int comingFrom = 1, bool skipBigwin = false)
    {
        // Wins on a bonus ticket are ignored outside the bonus. The bonus prize is credited once,
        // through EndBonusSequence, while InBonus is still set.
        if(currentData.IsBonus && !InBonus)
        {
            return;
        }

        InvokeOnPrizeWinEvent();
        layout.UpdateWinOutput(amount, isAdditive, true, comingFrom, skipBigwin);

        // The balance is credited locally only without cabinet integration or in local sample
        // mode. Otherwise RollupEnded refreshes the credits from the terminal.
        if (!gameTerminal.cabinetIntegration || inputMode == InputMode.LocalSamples)
            CashAmount += amount;
    }

    /// <summary>
    /// UseScatter flag is part of the active server data
    /// </summary>
    public bool UseScatterExpectation
    {
        get
        {
            // With no active data, UseScatter falls back to false, while TopSymbolsExpectation
            // falls back to true.
            GameServerData serverData = pulltabsPlayer.ActiveGameData; ;

            if (serverData == null)
            {
                BDebug.LogError("Active Server Data is null! Consider assigning one to the 'Fallback Server Data' field at the GameController object");
                return false;
            }

            return serverData.UseScatter;
        }
    }

    public bool TopSymbolsExpectation
    {
        get
        {
            GameServerData serverData = pulltabsPlayer.ActiveGameData; ;

            if (serverData == null)
            {
                BDebug.LogError("Active Server Data is null! Consider assigning one to the 'Fallback Server Data' field at the GameController object");
                return true;
            }

            return serverData.TopSymbolsExpectation;
        }
    }

    //----------------------------- CURRENT DATA (TICKET) -------------------------
    public AbstractGridData currentData => grid.currentData;

    public TextAsset[] LocalTicketsSamples => ticketSamples;
    public TextAsset DummyTicket => ticketDummy;
    public LocalTicketController LocalTicketController { get; private set; }
    public GameServerData ServerData => fallbackServerData;

    [Header("Editor")]
    [SerializeField] protected InputMode inputMode;
    [SerializeField] protected TextAsset ticketDummy;
    [SerializeField] protected TextAsset[] ticketSamples;
    [SerializeField] protected AbstractGridData editorData;
    public GameServerData fallbackServerData;

    public void SetDummyTicket(TextAsset textAsset)
    {
        ticketDummy = textAsset;
    }

    protected virtual void RefineGridData<GRIDDATA>(GRIDDATA data) where GRIDDATA : AbstractGridData { }
    protected void UpdateTicketForm(string form)
    {

        if (LocalTicketController && LocalTicketController.Active)
        {
            LocalTicketController.LoadForm = form;
        }
    }

    protected void UpdateTicketForm()
    {
        // wagerIndex must be valid for Paytables, because this indexes without a range check.
        UpdateTicketForm(Paytables[wagerIndex].FormId);
    }

    /// <summary>
    /// Get any LCL data / class and automatically builds as grid data object
    /// </summary>
    /// <typeparam name="GRIDDATA">GRidData type to set back as result</typeparam>
    protected abstract GRIDDATA BuildGridData<GRIDDATA>() where GRIDDATA : AbstractGridData;

    /// <summary>
    /// This method will build the ticket and must set currentDataObject
    /// </summary>
    /// <param name="ticket">The raw ticket</param>
    protected abstract void GenerateGridData(string ticket);

    //-------------------------------------- GAME TIMING MANAGER -------------------------------------

    /// <summary>
    /// Call this method before play any timing related method, you need to enter with timingDataAssetIndex if you are not in the base
    /// </summary>
    /// <returns></returns>
    [Obsolete("GetTimingAction is a deprecated method. Use GetFloatSetting instead")] // DEPRECATED !!! use GetFloatSetting
    public static TimingData.TimingAction GetTimingAction(string groupName, string timingName, int timingDataAssetIndex = 0)
    {
        // The default asset index here is 0, but GetTimingGroup on its own defaults to 1.
        return GetTimingGroup(groupName, timingDataAssetIndex).GetTimingAction(timingName);
    }

    /// <summary>
    /// Get the timing group from the timing data asset at the given index
    /// </summary>
    /// <returns></returns>
    [Obsolete("GetTimingGroup is a deprecated method. Use GetFloatSettingsGroup instead")] // DEPRECATED !!! use GetFloatSetting
    public static TimingData.TimingGroup GetTimingGroup(string groupName, int timingDataAssetIndex = 1)
    {
        // These static helpers need a live controller with GlobalDataSettings and a settings asset
        // at the given index.
        return Singleton<AbstractGameController>.Instance.GlobalDataSettings.TimingDatas[timingDataAssetIndex].GetTimingGroup(groupName);
    }

    public static SettingBase<float> GetFloatSetting(string groupName, string settingName, int dataAssetIndex = 0)
    {
        return GetFloatSettingsGroup(groupName, dataAssetIndex).GetSetting(settingName);
    }
    public static SettingGroupBase<float> GetFloatSettingsGroup(string groupName, int dataAssetIndex = 0)
    {
        return Singleton<AbstractGameController>.Instance.GlobalDataSettings.SettingsDatas[dataAssetIndex].Data.floatSettingsData.GetSettingGroup(groupName);
    }

    public static SettingBase<Color> GetColorSetting(string groupName, string settingName, int timingDataAssetIndex = 0)
    {
        return GetColorSettingGroup(groupName, timingDataAssetIndex).GetSetting(settingName);
    }
    public static SettingGroupBase<Color> GetColorSettingGroup(string groupName, int dataAssetIndex = 0)
    {
        return Singleton<AbstractGameController>.Instance.GlobalDataSettings.SettingsDatas[dataAssetIndex].Data.colorSettingsData.GetSettingGroup(groupName);
    }

    public static SettingBase<string> GetStringSetting(string groupName, string settingName, int timingDataAssetIndex = 0)
    {
        return GetStringSettingGroup(groupName, timingDataAssetIndex).GetSetting(settingName);
    }
    public static SettingGroupBase<string> GetStringSettingGroup(string groupName, int dataAssetIndex = 0)
    {
        return Singleton<AbstractGameController>.Instance.GlobalDataSettings.SettingsDatas[dataAssetIndex].Data.stringSettingsData.GetSettingGroup(groupName);
    }

    public static SettingBase<Vector3> GetVector3Setting(string groupName, string settingName, int timingDataAssetIndex = 0)
    {
        return GetVector3SettingGroup(groupName, timingDataAssetIndex).GetSetting(settingName);
    }
    public static SettingGroupBase<Vector3> GetVector3SettingGroup(string groupName, int dataAssetIndex = 0)
    {
        return Singleton<AbstractGameController>.Instance.GlobalDataSettings.SettingsDatas[dataAssetIndex].Data.vector3SettingsData.GetSettingGroup(groupName);
    }

    public static SettingBase<EaseStyle> GetEaseStyleSetting(string groupName, string settingName, int timingDataAssetIndex = 0)
    {
        return GetEaseStyleSettingGroup(groupName, timingDataAssetIndex).GetSetting(settingName);
    }
    public static SettingGroupBase<EaseStyle> GetEaseStyleSettingGroup(string groupName, int dataAssetIndex = 0)
    {
        return Singleton<AbstractGameController>.Instance.GlobalDataSettings.SettingsDatas[dataAssetIndex].Data.easeStyleSettingsData.GetSettingGroup(groupName);
    }

    /// <summary>
    /// Global settings like game timings.
    /// </summary>
    [field: Header("Data"), SerializeField] public GlobalDataSettings GlobalDataSettings { get; private set; }


    //--------------------- CONTROL OF GAME FLOW --------------------------

    /// <summary>
    /// Event invoked when the win rollup starts.
    /// </summary>
    public event System.Action OnRollupStartedEvent;

    /// <summary>
    /// Event invoked when the win rollup ends.
    /// </summary>
    public event System.Action OnRollupEndedEvent;

    /// <summary>
    /// Control of current Game Controller State
    /// </summary>
    [Header("State Control/Machine")]
    [SerializeField] private GameState _gameState = GameState.GAME_IDLE;
    /// <summary>
    /// Getter and Setter of state control
    /// </summary>
    public GameState gameState { get => _gameState; set => _gameState = value; }

    /// <summary>
    /// Game Time State Control Machine, Only for this Game controller layer
    /// </summary>
    public enum GameState
    {
        GAME_IDLE,
        GAME_PLAYING,
        GAME_WAITING_INPUT,
        BONUS_PLAYING,
        BONUS_WAITING_INPUT
    }

    /// <summary>
    /// Non-bonus symbols map by integer division. Values 0–2 give 2, 3–5 give 1, and 6–8 give 0.
    /// Bonus symbols always give 2.
    /// </summary>
    public virtual int GetComemorationIndex(SymbolType symbol)
    {
        if (!PulltabsUtility.IsBonusSymbol(symbol))
        {
            return 2 - ((int)symbol / 3);
        }
        else
            return 2;
    }

    public virtual void RevealOutStarted() { }
    public virtual void RevealInStarted()
    {
        Cabinet.gameFSM.DispatchEventInStates(GameEventType.REVEAL, null);
    }

    public virtual void RevealInEnded()
    {
        Cabinet.gameFSM.DispatchEventInStates(GameEventType.REVEAL_END, null);
    }

    public void RollupStarted()
    {
        Cabinet.gameFSM.DispatchEventInStates(GameEventType.ROLLUP, null);
        OnRollupStartedEvent?.Invoke();
    }

    public void RollupEnded(System.Guid playId)
    {
        // Credits are refreshed from the terminal only when integrated and not playing local
        // samples.
        if (gameTerminal.cabinetIntegration && SelectedInputMode != InputMode.LocalSamples)
        {
            gameTerminal.UpdateCurrentCredits();
        }

        Cabinet.gameFSM.DispatchEventInStates(GameEventType.ROLLUP_END, playId);
        OnRollupEndedEvent?.Invoke();
    }

    /// <summary>
    /// The recall is taken before the FSM learns of the interruption.
    /// </summary>
    public void InterruptRollup(System.Guid playId)
    {
        TakeGameRecall("Rollup Interrupted");
        Cabinet.gameFSM.DispatchEventInStates(GameEventType.ROLLUP_INTERRUPTED, playId);
    }


    public void TakeGameRecall(string context, float delay = 0)
    {
        // new Guid() is Guid.Empty, which is sent when there is no current play.
        var playId = new System.Guid();
        if (Cabinet.model.currentPlay != null)
        {
            playId = Cabinet.model.currentPlay.guid;
        }

        var takeContext = new GameRecallEvent(context, delay, playId, false);

        gameTerminal.TakeGameRecall(takeContext);
    }

    public InputMode SelectedInputMode => inputMode;

    /// <summary>
    /// Event that is fired when the "Input/Mode" Server, Sample or Dummy
    /// is changed.
    /// </summary>
    public event System.Action<InputMode> OnInputModeChangedEvent;

    /// <summary>
    /// Set the input mode between Server, Samples and Dummy
    /// 
    /// </summary>
    /// <param name="value"></param>
    public void SetInputMode(InputMode value)
    {
        // always set the index of paytable after mode changing!
        var previous = CurrentPaytable;
        inputMode = value;
        var paytables = Paytables.ToList();
        if (paytables.Contains(previous))
        {
            wagerIndex = paytables.IndexOf(previous);
            InvokeOnWagerChangeEvent(previous.Denomination);
        }
        else
        {
            ChangeToDefaultWager();
        }

        // Local sample mode activates the ticket controller and loads its form. Other modes
        // refresh credits from the terminal instead.
        LocalTicketController?.SetActive(value == InputMode.LocalSamples);


        if (LocalTicketController != null && LocalTicketController.Active)
        {
            UpdateTicketForm();
        }
        else
        {
            gameTerminal.UpdateCurrentCredits();
        }

        OnInputModeChangedEvent?.Invoke(value);
        // Demo mode is on whenever input is not from the server.
        gameTerminal.setDemoMode(value != InputMode.Server);
    }
}
