/*
 * Runs the cabinet's game terminal as one persistent scene object that sits between the cabinet
 * event bus, the game state machine, hardware control and the loaded game controller. Awake wires
 * the event callback, hardware control and recall capture. Start registers the game FSM states,
 * which must exist before inLobby or inDrop are read. OnGameEvent is the central switch: server
 * answers, credit changes, tilts, drops and jackpots arrive there and update screens, credits and
 * the terminal state. A play runs RequestTicket, then ConsumeTicket, then a results or
 * offline-ticket event, then EndGameplay, with currentState tracking each step.
 */
using _Core._Scripts.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.gamefsm;
using com.telbeno.cabinet.gamerecall;
using com.telbeno.cabinet.network;
using com.telbeno.common.fsm;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.network;
using com.telbeno.common.utils;
using com.telbeno.utils;
using Packages.telbeno_common.Runtime.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GameTerminal : MonoBehaviour
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameTerminal));
    /// <summary>
    /// Backing field for Instance; Awake assigns it, and IsInstanceNull and IfInstanceNotNull read
    /// it directly, so they never trigger the lazy search or creation.
    /// </summary>
    private static GameTerminal instance;
    /// <summary>
    /// True only on a terminal built by CreateInstanceWithoutIntegration; Start then returns early,
    /// and RequestTicket skips its empty-form lobby fallback.
    /// </summary>
    private bool isInstanced = false;
    /// <summary>
    /// Set by OnLocalSampleTicketIdRecieved before OnLocalTicketIdRecieved fires, so subscribers
    /// can read the new id.
    /// </summary>
    public int CurrentLocalTicketId = 0;
    public bool cacheLocalTicketsDuringSceneLoading = true;
    /// <summary>
    /// Chooses between server-driven and standalone play; ChangeWager, RequestLobby, SelectGame,
    /// TakeGameRecall and Start skip their server work when this is false.
    /// </summary>
    public bool cabinetIntegration;
    /// <summary>
    /// Read only in Start and only with integration on; the simulator process is started before the
    /// init event is dispatched.
    /// </summary>
    public bool executeHardwareSimulator;
    /// <summary>
    /// Found or added in Awake; TakeGameRecall hands it the screenshot requests.
    /// </summary>
    private GameRecallProcedure gameRecall;
    
    #region Serialized Fields

    [Header("Game Terminal States")]
    private GameTerminalState _currentState = GameTerminalState.INIT;
    /// <summary>
    /// Checked by TakeGameRecall together with cabinet integration and gameRecallHackDisabled.
    /// </summary>
    public bool IsGameRecallEnabled = true;
    [Header("References")]
    public ScreenController screenController;
    public GameObject auxiliarCamera;
    public GameObject auxiliarCamera2;
    public Lobby.LobbyUI lobbyUI;

    [Header("Audio")]
    [SerializeField]
    private AudioSource audioSrc;
    public AudioClip BTN_GENERAL;
    public AudioClip CAHSOUT;
    public AudioClip CASHIN;

    /// <summary>
    /// Public backing field of lobbyInfo; writing it directly skips the lobbyInfoUpdateTime stamp.
    /// </summary>
    public LobbyInformationAnswer _lobbyInfo;
    /// <summary>
    /// Local time of the last write through the lobbyInfo setter.
    /// </summary>
    public System.DateTime lobbyInfoUpdateTime;

    [Header("Data")]
    public List<string> serverGameList = new List<string>();
    /// <summary>
    /// Maps wager to game_id and is rebuilt from each game information answer; when two definitions
    /// share a wager, the later one wins. RequestTicket and ChangeWager look forms up here.
    /// </summary>
    public Dictionary<int, string> formDict = new Dictionary<int, string>();
    /// <summary>
    /// Display strings built alongside formDict: the game_id, two spaces, then the wager in
    /// parentheses, so a definition with wager 25 ends in (25).
    /// </summary>
    public List<string> serverForms = new List<string>();
    #endregion

    #region Unserialized Fields
    [HideInInspector]
    public float creditUpdateCooldown = 10;
    /// <summary>
    /// Title passed to SelectGame; GAME_INFO_ANSWER compares definition titles against it, and
    /// RequestTicket puts it in the play request.
    /// </summary>
    private string selectedGame;

    /// <summary>
    /// Last GAME_INFO_ANSWER payload; ChangeWager rebuilds the form lists from it.
    /// </summary>
    private GameInformationAnswer gameInfo;

    /// <summary>
    /// game_id of the chosen form; set by ChangeWager and RequestTicket, and matched against
    /// definitions when a new game information answer arrives.
    /// </summary>
    public string selectedForm;

    /// <summary>
    /// Set when lobby information changes while in game. It is cleared once a following game
    /// information answer has been processed, which also closes the updating screen. While it is
    /// set, EndGameplay requests the information again.
    /// </summary>
    private bool newIformationArrived = false;

    [Header("Ticket"), TextArea(3, 9)]
    public string currentTicket = null;
    public bool CurrentTicketIsJackpot = false;
    public int TicketJackpotValue = 0;

    [Header("Credits")]
    [SerializeField]
    private int currentCredits;
    #endregion

    #region Properties

    public bool IsInstanced { get { return isInstanced; } }

    /// <summary>
    /// Filled lazily from Cabinet.hardwareControl by initHardwareControl; Update uses the field
    /// directly and relies on Awake having initialised it.
    /// </summary>
    private HardwareControl _hardwareControl;

    /// <summary>
    /// Gates network delay cycling and alert windows; the standalone terminal sets it true,
    /// otherwise Awake reads it from the build settings.
    /// </summary>
    public bool isHacksEnabled { get; private set; }

    /// <summary>
    /// Lazy singleton: the first read searches the scene and, when no terminal exists, builds a
    /// standalone one. Outside play mode that builder returns null, so Instance can be null in the
    /// editor.
    /// </summary>
    public static GameTerminal Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GameTerminal>() ?? CreateInstanceWithoutIntegration();
            }
            
            return instance;
        }
    }

    /// <summary>
    /// Every read makes sure the cabinet's hardware control has been fetched and given the credit
    /// and wager callbacks once.
    /// </summary>
    public HardwareControl hardwareControl
    {
        get
        {
            initHardwareControl();
            return _hardwareControl;
        }
    }

    #endregion

    /// <summary>
    /// Registers Credits and a lambda that reads AbstractGameController.Instance on each call, so
    /// the wager always comes from whichever game is currently loaded.
    /// </summary>
    private void initHardwareControl()
    {
        if (_hardwareControl == null)
        {
            _hardwareControl = Cabinet.hardwareControl;
            _hardwareControl.initGameDetailsFunction(Credits, () => AbstractGameController.Instance.CurrentWager);
        }
    }

    /// <summary>
    /// Marks a game as played, which activates the insufficient-balance check, then stores the id
    /// before notifying listeners.
    /// </summary>
    public void OnLocalSampleTicketIdRecieved(int id)
    {
        hasGameBeenPlayedOnce = true;
        CurrentLocalTicketId = id;
        OnLocalTicketIdRecieved();
    }

    /// <summary>
    /// Quando for cabine completa e não tiver sido acessado o Lobby ainda,
    /// as financeiras tem que olhar para as linhas financeiras do Context Hardware
    /// só assim, ele pode exibir cartões à venda
    /// </summary>
    /// <returns></returns>
    int Credits()
    {
        // Credit source for hardware control. Standalone terminals use the player's cash. With
        // integration the cabinet credit meter is used, unless a loaded game runs in a non-Server
        // input mode such as local samples, which again uses the player's cash.
        if (!cabinetIntegration)
            return PulltabsPlayer.Instance.CashAmount;
        else
        {
            if (AbstractGameController.Instance == null)
                return Cabinet.model.credit_meter;
            else if (AbstractGameController.Instance.SelectedInputMode != InputMode.Server)
                return PulltabsPlayer.Instance.CashAmount;
            else
                return Cabinet.model.credit_meter;
        }
    }

    public static bool IsInstanceNull { get { return instance == null; } }

    /// <summary>
    /// Calls onNotNull with the existing terminal or onNull otherwise, reading the field so no
    /// terminal is found or created; both callbacks are optional.
    /// </summary>
    public static void IfInstanceNotNull(Action<GameTerminal> onNotNull = null, Action onNull = null)
    {
        if (instance!= null)
        {
            onNotNull?.Invoke(instance);
        }
        else
        {
            onNull?.Invoke();
        }
    }

    /// <summary>
    /// Caches AbstractGameController.Instance on first read; RequestLobby resets the cache so the
    /// next read picks up the newly loaded game.
    /// </summary>
    public AbstractGameController GameController
    {
        get
        {
            if(gameController == null)
            {
                gameController = AbstractGameController.Instance;
            }
            return gameController;
        }
        set
        {
            gameController = value;
        }
    }

    private AbstractGameController gameController; 

    /// <summary>
    /// Builds a standalone terminal with no cabinet integration, no simulator and hacks on.
    /// isInstanced is set true so Start skips FSM registration, and a FakeGameFSM object is
    /// parented under the terminal.
    /// </summary>
    private static GameTerminal CreateInstanceWithoutIntegration()
    {
        if (!Application.isPlaying) return null;

        logger.DEBUG(LogCategory.GAME_TERMINAL, "CREATING GAME TERMINAL");

        GameTerminal terminal = new GameObject("GameTerminal").AddComponent<GameTerminal>();
        terminal.isInstanced = true;
        terminal.cabinetIntegration = false;
        terminal.executeHardwareSimulator = false;
        terminal.isHacksEnabled = true;
        CabinetMain.startUnityLog();

        GameObject fakeFsmObj = new GameObject("FakeGameFSM", new Type[] { typeof(FakeGameFSM) });
        fakeFsmObj.transform.parent = Instance.transform;
        return terminal;
    }

    /// <summary>
    /// The setter logs every transition at player-info level, so assignments should go through this
    /// property rather than the field.
    /// </summary>
    public GameTerminalState currentState
    {
        get
        {
            return _currentState;
        }
        set
        {
            _currentState = value;
            logger.PLAYER_INFO(GameLogCategory.INFRA, "GameTerminalState: ", value);
        }
    }

    #region Credit Transfers / Cashout / Printer
    /// <summary>
    /// Cashout permission comes from the disabled screen's own check.
    /// </summary>
    private bool canCashout()
    {
        return screenController.disabledScreen.canCashout();
    }

    public void PlayBtnSound()
    {
        audioSrc.PlayOneShot(BTN_GENERAL);
    }

    /// <summary>
    /// The pending flag is cleared on every call, so a cashout sound that could not play outside
    /// lobby or drop is dropped rather than played later.
    /// </summary>
    public void PlayCashout()
    {
        if (inLobby || inDrop)
        {
            if (Cabinet.model.completeCashoutSoundPendingPlay)
            {
                audioSrc.PlayOneShot(CAHSOUT);
            }
        }

        Cabinet.model.completeCashoutSoundPendingPlay = false;
    }

    /// <summary>
    /// Reuses the cashout clip.
    /// </summary>
    public void PlayJackpotSFX()
    {
        audioSrc.PlayOneShot(CAHSOUT);
    }

    public void PlayCashin()
    {
        audioSrc.PlayOneShot(CASHIN);
    }

    #endregion


    #region Lobby

    /// <summary>
    /// Last lobby info Answer
    /// Need the properties for the currency to get updated on the lobby
    /// </summary>
    public LobbyInformationAnswer lobbyInfo
    {
        // Each assignment stamps lobbyInfoUpdateTime with local time.
        set
        {
            _lobbyInfo = value;
            lobbyInfoUpdateTime = System.DateTime.Now;
        }
        get
        {
            return _lobbyInfo;
        }
    }

    /// <summary>
    /// Return Selected Game
    /// </summary>
    public string SelectedGame
    {
        get { return selectedGame; }

    }
    /// <summary>
    /// True when the process was started with the -lightsim argument; it suppresses the
    /// second-display setup.
    /// </summary>
    public bool LightSimMode { get; private set; }
    /// <summary>
    /// Return Lobby Games that is also present in Game Build Settings List
    /// </summary>
    public string[] GetAllowedLobbyGameTitles()
    {
        // Missing lobby information or ordering yields the shared empty array, not null.
        if (lobbyInfo == null || lobbyInfo.lobby_ordering == null)
            return emptyList;
        
        logger.BOTH_DEBUG(GameLogCategory.LOADING, "======= Matching Allowed Games: SERVER x BUILD =======");
        // Only used for the log line below.
        var serverGamesList = lobbyInfo.lobby_ordering.Select((entry) => { return entry.title.toSimpleForm(); });
        logger.BOTH_DEBUG(GameLogCategory.LOADING, "Game Labels Allowed by SERVER: " + string.Join(", ", serverGamesList));
        
        logger.BOTH_DEBUG(GameLogCategory.LOADING, "Game Labels Allowed by BUILD: " + string.Join(", ", CabinetMain.Instance.gameBuildSettings.allowedGamesInBuild));
        
        // Keeps the server's lobby order and returns full titles, but matches on the simple form:
        // a title is kept when its simple form appears in the build's allowed list.
        var matchedList = lobbyInfo.lobby_ordering
            .Where((entry) => CabinetMain.Instance.gameBuildSettings.allowedGamesInBuild.Contains(entry.title.toSimpleForm()))
            .Select((entry) => entry.title)
            .ToArray();
        
        logger.BOTH_DEBUG(GameLogCategory.LOADING, "RESULTING Allowed Games after matching SERVER x BUILD: " + string.Join(", ", matchedList));
        logger.BOTH_DEBUG(GameLogCategory.LOADING, "======= ======= ======= ======= ======= ======= =======");
        
        return matchedList;
    }

    /// <summary>
    /// Return Lobby Games that is also present in Game Build Settings List
    /// </summary>
    public List<string> GetAllowedLobbyGameLabels()
    {
        // Same games as GetAllowedLobbyGameTitles, converted to simple form and kept in the same
        // order.
        var labelsList = GetAllowedLobbyGameTitles();
        var simpleLabelsList = new List<string>();

        foreach (var gameLabel in labelsList)
        {
            simpleLabelsList.Add(gameLabel.toSimpleForm());
        }

        return simpleLabelsList;
    }

    /// <summary>
    /// Since we not have a new updated ticket information to check yet
    /// </summary>
    public void GameInitalized()
    {
        // Resets the played flag so CheckForInsufficientBalance stays silent until a new ticket
        // arrives.
        hasGameBeenPlayedOnce = false;
    }

    /// <summary>
    /// Check and modify PlayButton according to this specific situation
    /// </summary>
    void CheckForInsufficientBalance()
    {
        // Both flags require a game to have been played since initialisation. For example, cash 3
        // with wager 5 sets only the less-than-bet flag, while cash 0 sets both. Either flag stops
        // autoplay and shows the popup.
        hasBalanceLessThanBet = (PulltabsPlayer.Instance.CashAmount < GameController.CurrentWager && hasGameBeenPlayedOnce);
        hasInsufficentBalance = (PulltabsPlayer.Instance.CashAmount <= 0 && hasGameBeenPlayedOnce);

        if (hasBalanceLessThanBet || hasInsufficentBalance)
        {
            MainButtonBar.instance.DisableAutoPlay();
            screenController?.insufficientBalanceScreen.ShowInsufficientPopup();
        }
    }

    /// <summary>
    /// Can be called through an external way as we do with screenController.insufficientBalanceScreen
    /// </summary>
    public void DisableAutoPlay()
    {
        // Only acts in game, where the main button bar is expected to exist.
        if (inGame())
        {
            MainButtonBar.instance.DisableAutoPlay();
        } 
    }

    #endregion

    /// <summary>
    /// Fixes single touch, a 0.02 s physics step, vsync and a 60 fps target, then makes this the
    /// persistent singleton. The event callback is registered before hardware control and display
    /// setup, and AutoDiscovery starts last.
    /// </summary>
    public void Awake()
    {
        Input.multiTouchEnabled = false;
        Time.fixedDeltaTime = 0.02f;
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 60;
        // Reads through Instance, which fills the static field if it is still empty.
        instance = Instance;
        DontDestroyOnLoad(gameObject);

        Cabinet.gameEvents.registerCallback(OnGameEvent);

        // Reuses a recall component already on this object or adds one, so TakeGameRecall always
        // has a target.
        gameRecall = gameObject.GetComponent<GameRecallProcedure>();
        if (gameRecall == null)
        {
            gameRecall = gameObject.AddComponent<GameRecallProcedure>();
        }

        isHacksEnabled = CabinetMain.Instance && CabinetMain.Instance.gameBuildSettings.hacksEnabled;
        
        // The tilt overlay is active from the start; TILT_STATUS events later update it.
        screenController.tiltScreen.ActivateOverlay();
        initHardwareControl();
        LightSimMode = AppUtils.checkCommandLineArgumentPresence("-lightsim");
        
        VideoDeckDisplaySetup();
        
        StartCoroutine(AutoDiscovery());
    }

    /// <summary>
    /// In case we don't have an enrollment from Enrollment tab of Operator Menu,
    /// Force the cabine to enroll
    /// </summary>
    /// <returns></returns>
    IEnumerator AutoDiscovery()
    {
        // Polls once per second until the enrollment screen is active, because the discover click
        // goes through that screen.
        while (!screenController.enrollmentScreen.isActiveAndEnabled)
        {
            yield return YieldInstructionUtility.RequestWaitForSeconds(1);
        }

        bool autoDiscoveryCanHappen = false;

        // An unenrolled cabinet takes the value of IPManager.GetMacAddress as its serial number.
        if (!Cabinet.model.enrolled.Value)
        {
            Cabinet.model.serial_number.Value = IPManager.GetMacAddress();
        }

        // Discovery only starts when the cabinet is still unenrolled and that lookup gave a
        // non-empty serial.
        if (!Cabinet.model.enrolled.Value && !string.IsNullOrEmpty(Cabinet.model.serial_number.Value))
        {
            autoDiscoveryCanHappen = true;
        }

        if (autoDiscoveryCanHappen)
        {
            logger.BOTH_DEBUG(GameLogCategory.GAME_TERMINAL, "Auto Discovery - Discover Click");
            screenController.enrollmentScreen.OnDiscoverClick();
            screenController.enrollmentScreen.autoEnrollInProgress = true;
        }
    }

    /// <summary>
    /// Fixed size used for both SetParams and Activate of the second display.
    /// </summary>
    public Vector2Int VideodeckDimension
    {
        get
        {
            return new Vector2Int(1920, 1080);
        }
    }

    /// <summary>
    /// Requires a second display and the model's video deck flag; unlike the setup below, it
    /// ignores LightSimMode.
    /// </summary>
    public bool VideoDeckEnabled
    {
        get
        {
            return Display.displays.Length > 1 && Cabinet.model.videoDeckEnabled.Value;
        }
    }

    /// <summary>
    /// Activates display index 1 at 1920x1080 and 60 Hz when a second display exists, video deck is
    /// on and light-sim mode is off.
    /// </summary>
    private void VideoDeckDisplaySetup()
    {
        if (Display.displays.Length > 1 && Cabinet.model.videoDeckEnabled.Value && !LightSimMode)
        {
            Display display1 = Display.displays[1];
            display1.SetParams(VideodeckDimension.x, VideodeckDimension.y, 0, 0);
            display1.Activate(VideodeckDimension.x, VideodeckDimension.y, 60);
        }
    }

    /// <summary>
    /// With integration, records the form and dispatches GAME_WAGER with the first wager/form pair
    /// whose form matches, then refreshes the form lists from the last game information answer.
    /// Hardware contexts are re-evaluated in every case, also without integration.
    /// </summary>
    public void ChangeWager(string formId)
    {
        if (cabinetIntegration)
        {
            selectedForm = formId;

            // Stops at the first match; an unknown formId dispatches nothing but still sets
            // selectedForm.
            foreach( KeyValuePair<int, string> keyValue in formDict)
            {
                if (keyValue.Value == formId)
                {
                    com.telbeno.cabinet.Cabinet.gameEvents.dispatch(GameEventType.GAME_WAGER,
                    keyValue);
                    break;
                }
            }

            // serverForms is emptied, but formDict is only overwritten per wager, so entries from
            // earlier answers stay.
            serverForms.Clear();

            if (gameInfo != null && gameInfo.games != null)
            {
                foreach (GameDefinition game in gameInfo.games)
                {
                    formDict[game.wager] = game.game_id;
                    string textForm = game.game_id + "  (" + game.wager.ToString() + ")";
                    serverForms.Add(textForm);
                }
            }
        }
        hardwareControl.EvaluateContexts();
    }

    /// <summary>
    /// Only raises OnLobbyExitEvent; no terminal state changes here.
    /// </summary>
    public void ExitLobby()
    {
        OnLobbyExitEvent?.Invoke();
    }
    public event Action OnLobbyExitEvent;
    public event Action OnLobbyEnterEvent;
    public event Action OnServerTicketIdRecieved;
    public event Action OnLocalTicketIdRecieved;
    public event Action<string> OnLocalServerTicketRecieved;
    public event Action OnGameplayEnded;
    /// <summary>
    /// Shared empty result of GetAllowedLobbyGameTitles.
    /// </summary>
    string[] emptyList = new string[] { };
    /// <summary>
    /// Recalls waiting for a capture confirmation. AddPendingRecall blocks duplicate name and GUID
    /// pairs, and GAME_RECALL_CAPTURED drains entries by frame.
    /// </summary>
    public List<GameRecallEvent> PendingGameRecalls = new List<GameRecallEvent>();


    #region Game Handling

    /// <summary>
    /// The standalone terminal stops here. Otherwise the FSM states are registered. With
    /// integration, the init event is dispatched so the FSM begins its startup path; without it,
    /// the FSM goes straight to INGAME_ENABLED.
    /// </summary>
    void Start()
    {
        if (isInstanced)
            return;
        registerGameFsms();

        if (cabinetIntegration)
        {
            if(executeHardwareSimulator)
                ExecuteHardwareSimulator();
            
            Cabinet.gameEvents.dispatch(GameEventType.GAME_ENABLED_READY_TO_INIT, null);
        }
        else
        {
            Cabinet.gameFSM.transition(GameState.INGAME_ENABLED);
        }
    }

    /// <summary>
    /// Creates the FSM component under this terminal and registers every game state.
    /// Cabinet.gameFSM must be set before inLobby, inDrop, RequestLobby or SelectGame are used.
    /// </summary>
    private void registerGameFsms()
    {
        Cabinet.gameFSM = GameFSM.AddToScene(transform);
        Cabinet.gameFSM.addState(new GameInitBehavior());
        Cabinet.gameFSM.addState(new GameEnrollmentBehavior());
        Cabinet.gameFSM.addState(new GameLobbyBehavior());
        Cabinet.gameFSM.addState(new GameCashoutBehavior());
        Cabinet.gameFSM.addState(new GameDropBehavior());
        Cabinet.gameFSM.addState(new GameOperatorMenuBehavior());
        Cabinet.gameFSM.addState(new GameInvalidStateBehaviour());
        Cabinet.gameFSM.addState(new InGameEnabledBehavior());
        Cabinet.gameFSM.addState(new GamePrepareBundlesBehavior());
        Cabinet.gameFSM.addState(new BaseGameIdleBehavior());
        Cabinet.gameFSM.addState(new BaseGamePlayingBehavior());
        Cabinet.gameFSM.addState(new BonusPlayingBehavior());
    }

    /// <summary>
    /// Opens the cashout screen only in lobby or in the GAME state, not during play or game info.
    /// It also requires the disabled screen to allow cashout and the cashout screen not to be shown
    /// already.
    /// </summary>
    public void CashoutButton_OnButtonReleased()
    {
        if (inLobby || currentState == GameTerminalState.GAME)
        {
            if (canCashout() && !screenController.cashOutScreen.IsActive)
            {
                screenController.cashOutScreen.Activate();
            }
        }
    }

    /// <summary>
    /// Central handler for cabinet game events; every event also runs the cashin timeout check
    /// first. Any exception is logged with the event type and its JSON data, then swallowed, so one
    /// failing event does not stop later ones.
    /// </summary>
    private void OnGameEvent(GameEvent evt)
    {
        try
        {
            #region "Attempt Cashout Security Guard" 

            // Runs on every event regardless of type. For example, cashin started at t=0 and any
            // event at t=21 s gives 21 s, above the 20 s limit, so both cashin markers are cleared
            // and the CASHIN context is left.
            var cashinStartTime = Cabinet.model.cashinStartTime;
            if (cashinStartTime.HasValue)
            {
                var TIMEOUT_SECONDS_CONFIRM_BILL = 20;
                var currentTime = System.DateTime.Now;
                var timeDifference = currentTime - cashinStartTime.Value;
                if (timeDifference.TotalSeconds > TIMEOUT_SECONDS_CONFIRM_BILL)
                {
                    logger.DEBUG(LogCategory.GAME_TERMINAL, "CASHIN TIMEOUT! It took more than " + TIMEOUT_SECONDS_CONFIRM_BILL + " seconds!");

                    // Exit out of cashin state automatically.
                    // This way, the state doesn't only depend on server confirmation of accepted bill state.
                    Cabinet.model.cashinStartTime = null;
                    Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer = null;
                    Cabinet.hardwareControl.contextExit(ControlContext.CASHIN);
                }
            }
            #endregion "Attempt Cashout Security Guard" 

            switch (evt.EventType)
            {
                case GameEventType.GAME_FSM_STATE_INGAME_ENABLED:
                    hardwareControl.EvaluateContexts();
                    UpdateCurrentCredits();
                    break;
                case GameEventType.SERVER_CONFIRM_BILL_VOUCHER:
                    // Only the cast runs; a payload that is not an int throws and ends in the
                    // catch below.
                    _ = (int)evt.Data;
                    break;
                case GameEventType.CASHOUT_LOAD_COMPLETE:
                    screenController.syncCreditsPanel.SyncCreditsSucceded();
                    break;
                case GameEventType.CASHOUT_LOAD_FAILED:
                    screenController.syncCreditsPanel.SyncCreditsFailed();
                    break;
                case GameEventType.LOAD_PIX_HITORY_COMPLETE:
                    screenController.syncCreditsPanel.GetPixTransactionHistoryPageSucceded((CabinetNetwork.PixHistoryAnswer)evt.Data);
                    break;
                case GameEventType.LOAD_PIX_HITORY_FAILED:
                    screenController.syncCreditsPanel.GetPixTransactionHistoryPageFailed();
                    break;
                case GameEventType.CABINET_DISABLE:
                    // The error screen is shown before all scenes are unloaded.
                    screenController.errorScreen.ActivateAsHardwareError((string)evt.Data, "Dispositivo desabilitado");
                    UnityUtils.UnloadAllScenes();
                    break;
                case GameEventType.SERVER_FILE_CORRUPT:
                    screenController.errorScreen.ActivateAsHardwareError(
                        "Memória corrompida.", "Dispositivo desabilitado");
                    break;
                case GameEventType.ENROLLMENT_FAILED:
                    CabinetDisableReason disableReason = (CabinetDisableReason)evt.Data;
                    screenController.enrollmentScreen.SetEnrollmentError(disableReason);
                    screenController.enrollmentScreen.SetStatusActive(true);
                    break;
                case GameEventType.ENROLLMENT_LOST:
                    // Leaves the drop screen and shows the loss reason, then resets the lobby
                    // cycler and closes an active enrollment screen when a lobby UI exists.
                    // Credits are refreshed only while still in INIT, and any pending autoplay
                    // cash request is dropped.
                    screenController.dropScreen?.Disable();
                    CabinetDisableReason lostReason = (CabinetDisableReason)evt.Data;
                    screenController.disabledScreen.SetDisabledReason(lostReason);
                    lobbyUI?.ResetLobbyCycler();

                    if (lobbyUI != null && screenController.enrollmentScreen.IsActive)
                    {
                        screenController.enrollmentScreen.Disable();
                    }

                    if (currentState == GameTerminalState.INIT)
                    {
                        UpdateCurrentCredits();
                    }

                    autoplayCashRequested = false;
                    break;
                case GameEventType.TILT_STATUS:
                    // Only the entry at index 1 goes to the tilt screen; the whole array goes to
                    // the historical log.
                    var tilts = (TiltStatus[])evt.Data;
                    TiltStatus tiltStatus = tilts[1];

                    screenController.tiltScreen.ActivateOverlay();
                    screenController.tiltScreen.UpdateTilts(tiltStatus);
                    LogHelper.addHistoricalLog(tilts);
                    break;
                case GameEventType.LOBBY_INFORMATION_CHANGED:
                    logger.PLAYER_DEBUG(LogCategory.LOBBY, "Received: 'Lobby Information Changed' event.");
                    
                    // Handled once per in-game cycle. Outside a play, the information is requested
                    // now and the updating screen is shown; during a play only the flag is set,
                    // and EndGameplay makes the request. Either way, the flag blocks repeats until
                    // an answer clears it.
                    if(inGame() && !newIformationArrived)
                    {
                        if (!inPlay())
                        {
                            screenController.disabledScreen.SetUpdatingNewInformation();
                            RequestGameInformation(selectedGame);
                        }
                        
                        logger.PLAYER_DEBUG(LogCategory.LOBBY, "Flagging Information Changed Event for further processing...");
                        newIformationArrived = true;
                    }
                    
                    break;
                case GameEventType.GAMETERMINAL_INITVIEW:
                    screenController.enrollmentScreen.Activate();
                    // Shows enrollment and starts the countdown to the next enrollment check.
                    Cabinet.gameEvents.dispatch(GameEventType.COUNTDOWN_TO_NEXT_ENROLL_CHECK, null);
                    break;
                case GameEventType.GAME_INFO_ANSWER:
                    // Rebuilds the wager-to-form map and display list from scratch, then
                    // reconciles the loaded game with the answer.
                    gameInfo = (GameInformationAnswer)evt.Data;
                    var numEntries = gameInfo.games == null ? 0 : gameInfo.games.Length;
                    logger.PLAYER_DEBUG(GameLogCategory.DEFINITIONS, string.Format("Received {0} GameInfo answers for the selected game {1}",
                        numEntries, selectedGame));
                    formDict.Clear();
                    serverForms.Clear();
                    if (numEntries > 0)
                    {
                        foreach (GameDefinition game in gameInfo.games)
                        {
                            formDict[game.wager] = game.game_id;
                            string textForm = game.game_id + "  (" + game.wager.ToString() + ")";
                            serverForms.Add(textForm);
                        }

                        if (inGame())
                        {
                            // This return leaves the handler before the flag check at the end, so
                            // a flagged update stays pending.
                            if (GameController == null)
                            {
                                logger.WARNING(LogCategory.GAME_TERMINAL, "Game Controller not loaded");
                                return;
                            }

                            // evt.Id is passed along with the data to the player's active game
                            // data.
                            PulltabsPlayer.Instance.UpdateActiveGameData(gameInfo, evt.Id);

                            bool hasGame = false;
                            // hasGame becomes true when any definition's title equals the selected
                            // game.
                            foreach (var game in gameInfo.games)
                                hasGame |= game.title == selectedGame;

                            // Local-sample games keep their own wager. Otherwise, if the selected
                            // form is gone, the controller falls back to its default wager when
                            // the game is still offered, or the terminal returns to lobby. If the
                            // form exists with a different wager, the controller's wager is moved
                            // to it.
                            if (GameController.SelectedInputMode != InputMode.LocalSamples)
                            {
                                GameDefinition formInformation = null;

                                foreach (var definition in gameInfo.games)
                                {
                                    if (definition.game_id == selectedForm)
                                    {
                                        formInformation = definition;
                                        break;
                                    }
                                }

                                if (formInformation == null)
                                {
                                    if (hasGame)
                                    {
                                        GameController.ChangeToDefaultWager();
                                    }
                                    else
                                    {
                                        RequestLobby();
                                    }
                                }
                                else
                                {
                                    int formWager = formInformation.wager;
                                    int controllerWager = GameController.CurrentWager;

                                    if (formWager != controllerWager)
                                    {
                                        GameController.SetWagerIndex(formWager);
                                    }
                                }
                            }
                            logger.INFO(LogCategory.GAME_TERMINAL, "Has Game: ", hasGame, " - form id: ", selectedForm);
                        }
                    }
                    else if (inGame())
                    {
                        // An empty answer while in game sends the terminal back to lobby.
                        RequestLobby();
                    }

                    // Clearing here completes the deferred update started by
                    // LOBBY_INFORMATION_CHANGED.
                    if (newIformationArrived)
                    {
                        logger.PLAYER_DEBUG(GameLogCategory.DEFINITIONS, "Finished processing previously Flagged new information. Closing 'updating' tilt.");
                        newIformationArrived = false;
                        screenController.disabledScreen.Disable();
                        
                    }
                    
                    break;
                case GameEventType.INGAME_CREDIT:
                    // Both branches store the value. Only in server-driven mode outside a play is
                    // it pushed on, and UpdateCurrentCredits then reads the credit meter rather
                    // than this value.
                    int credit = (int)evt.Data;
                    if (GameController && GameController.SelectedInputMode == InputMode.LocalSamples) //ignore server credit changes.
                    {
                        currentCredits = credit;
                    }
                    else
                    {
                        currentCredits = credit;
                        if (!inPlay())
                        {
                            UpdateCurrentCredits();
                        }
                    }
                    break;
                case GameEventType.GAME_PLAY_RESULTS_ANSWER:
                    // Ignored outside the game. In game, the state moves to PLAY and the server
                    // balance becomes the controller's cash unless in local-sample mode. The
                    // ticket and jackpot flag are then stored and the controller gets the ticket.
                    // The jackpot value is read from balance index 2.
                    GamePlayResultsAnswer response = (GamePlayResultsAnswer)evt.Data;
                    if (inGame())
                    {
                        currentState = GameTerminalState.PLAY;
                        hasGameBeenPlayedOnce = true;

                        if (GameController && GameController.SelectedInputMode != InputMode.LocalSamples)
                            GameController.CashAmount = response.balance[(int)_Core._Scripts.Slot.EWalletType.Credit];

                        currentTicket = response.ticket.ToString();
                        OnServerTicketIdRecieved();
                        CurrentTicketIsJackpot = response.Jackpot;
                        TicketJackpotValue = CurrentTicketIsJackpot ? response.balance[2] : 0;
                        GameController?.OnServerTicketArrival(currentTicket, response.balance);
                        screenController.tiltScreen.OnNextPlay();

                        // Top-left info joins deck id, form id and, when the ticket carries one,
                        // the ticket id, separated by colons.
                        var topLeftInfo = response.id_game_deck + ":" + selectedForm;
                        if (response.ticket != null)
                        {
                            var ticket = response.ticket["ticket"];
                            if (ticket != null && ticket["id"] != null)
                            {
                                topLeftInfo += ":" + ticket["id"];
                            }
                        }
                        screenController.overlayMiscScreen.DisplayTopLeftInfo(topLeftInfo);
                    }
                    break;
                case GameEventType.PLAY_TICKET_CONNECTION_FAILED:
                    // Offline path: a local ticket text in evt.Data replaces the server answer.
                    // The balance array is current cash, cash minus the denomination, then cash
                    // plus it. For example, cash 100 and denomination 5 give {100, 95, 105}, and
                    // cash becomes 95 unless in local-sample mode.
                    if (inGame())
                    {
                        logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL,
                            "Failed to connect to server, trying to fetch local dummy ticket");
                        currentState = GameTerminalState.PLAY;
                        hasGameBeenPlayedOnce = true;
                        int betSize = gameController.CurrentPaytable.Denomination;
                        int[] balance = new int[]
                        {
                            gameController.CashAmount,
                            (gameController.CashAmount - betSize),
                            (gameController.CashAmount + betSize)
                        };
                        if (GameController && GameController.SelectedInputMode !=
                            InputMode.LocalSamples)
                            GameController.CashAmount = balance[1];

                        currentTicket = (string)evt.Data;
                        OnLocalServerTicketRecieved(offlinePlayHandlerNS.OfflinePlayHandler.Instance.Ticket_ID);
                        // Offline tickets are never jackpots, so TicketJackpotValue ends at 0.
                        CurrentTicketIsJackpot = false;
                        TicketJackpotValue = CurrentTicketIsJackpot ? balance[2] : 0;
                        GameController?.OnServerTicketArrival(currentTicket, balance);
                        screenController.tiltScreen.OnNextPlay();
                        var topLeftInfo = offlinePlayHandlerNS.OfflinePlayHandler.Instance.Game_Form_ID + ":" +
                                          selectedForm + ":" + offlinePlayHandlerNS.OfflinePlayHandler.Instance.Ticket_ID;
                        screenController.overlayMiscScreen.DisplayTopLeftInfo(topLeftInfo);
                        logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL,
                            "Fetched Dummy Ticket " + offlinePlayHandlerNS.OfflinePlayHandler.Instance.Ticket_ID + " from " + offlinePlayHandlerNS.OfflinePlayHandler.Instance.Game_Form_ID);
                    }

                    break;
                case GameEventType.GAME_END:
                    // Returns to GAME and leaves the PLAYING context; EndGameplay does the same
                    // plus credit and idle handling.
                    currentState = GameTerminalState.GAME;
                    hardwareControl.contextExit(ControlContext.PLAYING);
                    break;
                case GameEventType.GAME_INIT:
                    PlayCashin();
                    break;
                case GameEventType.BILLCASHIN_FINALIZED_SERVER_SYNC:
                    // Bill acceptance has finished, so the CASHIN context is left. The cashout
                    // sound plays only if it is pending and the terminal is in lobby or drop.
                    hardwareControl.contextExit(ControlContext.CASHIN);
                    PlayCashout();
                    break;
                case GameEventType.BILLCASHIN_FINALIZED_SERVER_SYNC_OFFLINE:
                    hardwareControl.contextExit(ControlContext.CASHIN);
                    PlayCashout();
                    screenController.errorScreen.OnOfflineCashoutSucceeded();
                    break;
                case GameEventType.VOUCHER_FAILED:
                    screenController.printerFailedScreen.Load((TicketInfo)evt.Data);
                    
                    break;
                case GameEventType.VOUCHER_FINALIZE:
                    var printerInfo = (TicketInfo)evt.Data;
                    break;
                case GameEventType.VOUCHER_PRINTED:
                    screenController.tiltScreen.DeactivateVoucherTopNotification((TicketInfo)evt.Data);
                    break;
                case GameEventType.DROP_START:
                    // Drop replaces the lobby and operator menu with the drop screen; DROP_STOP
                    // returns to lobby only if the drop screen is still active.
                    if (screenController.lobbyScreen.IsActive)
                    {
                        screenController.lobbyScreen.Disable();
                    }
                    screenController.dropScreen.Activate();
                    screenController.operatorMenuScreen.Disable();
                    break;
                case GameEventType.CONFIGURE_GAME_TO_PLAY:
                    Cabinet.gameFSM.transition(GameState.INGAME_ENABLED);
                    break;
                case GameEventType.DROP_STATUS:
                    screenController.dropScreen.status.text = (string)evt.Data;
                    break;
                case GameEventType.DROP_STOP:
                    if (screenController.dropScreen.IsActive)
                    {
                        screenController.dropScreen.Disable();
                        screenController.lobbyScreen.Activate();
                    }
                    break;
                case GameEventType.AUTOPLAY_CASH_ACCEPTED:
                    // After the server accepts, cash is requested again with the same amount while
                    // the current wager still exceeds cash. For example, wager 50 with cash 20
                    // triggers another request of autoplayCashToInsert.
                    autoplayCashRequested = false;
                    if (gameController != null && gameController.GetCurrWagerAmount() > gameController.CashAmount)
                    {
                        addAutoplayCash(autoplayCashToInsert);
                    }
                    break;
                case GameEventType.AUTOPLAY_CASH_REJECTED:
                    autoplayCashToInsert = 0;
                    autoplayCashRequested = false;
                    break;
                case GameEventType.GENERIC_ALERT:
                    screenController.tiltScreen.GenericAlertTilt((string)evt.Data);
                    break;
                case GameEventType.OPERATOR_MENU_WARNING:
                    screenController.operatorMenuScreen.SetNewWarning((string)evt.Data);
                    break;
                case GameEventType.TOGGLE_EDITOR_CONSOLE:
                    EditorConsole console = FindObjectOfType<EditorConsole>();
                    if (console != null)
                    {
                        console.Toggle();
                    }
                    break;
                case GameEventType.GAME_RECALL_CAPTURED:
                    // Completes every pending recall captured at or before the reported frame. The
                    // loop works on a copy of the matches, so removing from PendingGameRecalls
                    // during it is allowed.
                    var capturedRecall = (GameRecallEvent)evt.Data;
                    if (capturedRecall != null)
                    {
                        int capturedFrame = capturedRecall.Frame;
                        var capturedRecalls = PendingGameRecalls.Where(x => x.Frame <= capturedFrame).ToList();
                        foreach (var captured in capturedRecalls)
                        {
                            gameController?.OnGameRecallSuccessfullyCaptured(captured);
                            RemovePendingRecall(captured);
                        }
                    }
                    break;
                case GameEventType.REQUEST_END_GAMEPLAY:
                    EndGameplay();
                    break;
                case GameEventType.JACKPOT_START_WITH_DROP:
                    screenController.jackpotScreen.JackpotRoutineWithDrop();
                    break;
                case GameEventType.JACKPOT_FORCE_FINISH_WITH_DROP:
                    screenController.jackpotScreen.ForceJackpotFinishWithDrop();
                    break;
                case GameEventType.JACKPOT_CONFIRM:
                    // Confirm only acts in lobby with the jackpot screen marked open.
                    if (inLobby && Cabinet.status.jackpotScreenOpened)
                    {
                        screenController.jackpotScreen.OnConfirmClick();
                    }
                    break;
                case GameEventType.JACKPOT_END:
                    screenController.jackpotScreen.endJackpot();
                    break;
                case GameEventType.BEZEL_LIGHTS_SCHEMA_CHANGED:
                    // Re-reads the current schema from the lights hardware.
                    BezelLightsSchema = Cabinet.HAL.lights.getSchema();
                    break;
                case GameEventType.QUARTER_CABINET_OPEN:
                    OnQuarterOpen(evt.Data);
                    break;
            }
        } catch (Exception e)
        {
            logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL, "GAME_EVENT EXCEPTION " + Enum.GetName(typeof(GameEventType), evt.EventType) + " " + JsonUtils.toJson(evt.Data));
            logger.EXCEPTION(LogCategory.GAME_TERMINAL, e);
        }
    }

    #endregion

    /// <summary>
    /// Null payloads are ignored; otherwise the payload must be a GenericNotification whose titles
    /// feed the open-quarter screen.
    /// </summary>
    private void OnQuarterOpen(object data)
    {
        if (data == null) 
            return;

        GenericNotification genericNotification = (GenericNotification)data;

        screenController.openQuarterScreen.SetGameTitles(genericNotification.titles);
        screenController.openQuarterScreen.Activate();
    }

    #region Money and Bet
    public void setDemoMode(bool demo)
    {
            // Writes the game model flag that inPlay and addAutoplayCash read.
            com.telbeno.cabinet.Cabinet.gameModel.demoMode = demo;
    }
    
    #region Recalls
    /// <summary>
    /// Returns false without adding for a null GUID, or when a pending entry already has the same
    /// name context and GUID; Capture treats false as a repeated request.
    /// </summary>
    private bool AddPendingRecall(GameRecallEvent recall)
    {
        if (recall.CustomGuid == null) return false;
        
        if (PendingGameRecalls.Any(x => x.NameContext == recall.NameContext && x.CustomGuid == recall.CustomGuid))
        {
            return false;
        }

        logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL, "Add to pending game recalls " + recall.NameContext + " with GUID: " + recall.CustomGuid);
        PendingGameRecalls.Add(recall);
        return true;
    }

    /// <summary>
    /// Removes by reference; a target not in the list is simply not removed, but the removal is
    /// still logged.
    /// </summary>
    public void RemovePendingRecall(GameRecallEvent target)
    {
        if (target != null)
        {
            PendingGameRecalls.Remove(target);
            
            logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL, "Removed pending game recall " + target.NameContext + " with GUID: " + target.CustomGuid);
        }
        else
            logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL, "cant find recall to remove: " + target?.NameContext + " with GUID: " + target?.CustomGuid);
    }
    
    /// <summary>
    /// Does nothing without integration, with the recall hack disabled, or with recall turned off.
    /// A missing GUID is filled from the current play. With a positive delay, the duplicate check
    /// and capture run after that delay; otherwise they run at once.
    /// </summary>
    public void TakeGameRecall(GameRecallEvent recall)
    {
        if (!cabinetIntegration || gameRecallHackDisabled || !IsGameRecallEnabled) return;
        
        recall.CustomGuid = recall.CustomGuid ?? Cabinet.model.currentPlay.guid;
        
        logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL, $"Taking GameRecall '{recall.NameContext}' with GUID '{recall.CustomGuid}' with delay '{recall.Delay}'");
        Action captureScreenshot = () =>
        {
            GameRecallEvent recallEvent = recall ?? new GameRecallEvent("GenericContext", 0, Cabinet.model.currentPlay.guid);
            // Frame stamp that GAME_RECALL_CAPTURED compares when completing pending recalls.
            recallEvent.Frame = Time.frameCount;
            logger.DEBUG(LogCategory.GAME_TERMINAL, $"Capturing Screenshot '{recallEvent.NameContext}'  with GUID '{recallEvent.CustomGuid}' with delay '{recallEvent.Delay}'");            
            
            gameRecall.captureScreenshotOfCurrentPlay(recallEvent);
        };
        if (recall.Delay > 0)
        {
            Action deferredCapture = () => Capture(recall, captureScreenshot);
            InvokeAlternatives.Invoke(this, recall.Delay, deferredCapture, false);
        }
        else
        {
            Capture(recall, captureScreenshot);
        }
    }

    /// <summary>
    /// Registers the recall as pending before invoking the capture callback; a duplicate is logged
    /// and warned about, and nothing is captured.
    /// </summary>
    private void Capture(GameRecallEvent recall, Action callback)
    {
        if (!AddPendingRecall(recall))
        {
            var error = $"GameRecall '{recall.NameContext}' with GUID '{recall.CustomGuid}' is being requested by the second time in this frame";
            logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL, error);
            Debug.LogWarning(error);
            return;
        }
        callback?.Invoke();
    }
    #endregion
    
    #region Hacks

    private System.Diagnostics.Process simulatorProc;

    /// <summary>
    /// Launches the simulator executable from streaming assets, then blocks the main thread for two
    /// seconds before Start continues.
    /// </summary>
    private void ExecuteHardwareSimulator()
    {
        simulatorProc = new System.Diagnostics.Process();
        simulatorProc.StartInfo.FileName = Application.streamingAssetsPath + @"\Tools\HardwareSimulator\netcoreapp3.1\HardwareSimulator.exe";
        Debug.Log(simulatorProc.StartInfo.FileName);
        simulatorProc.Start();
        System.Threading.Thread.Sleep(2000);
    }
    
    /// <summary>
    /// Keeps the first EventSystem found as persistent across scene loads and destroys the game
    /// objects of all others, so only one handles input.
    /// </summary>
    public void ClearMultipleEventSystems()
    {
        var eventSystems = FindObjectsOfType<EventSystem>();
        if (persistentEventSystem == null)
        {
            persistentEventSystem = eventSystems[0];

            try
            {
                // Any exception from DontDestroyOnLoad here is ignored.
                DontDestroyOnLoad(eventSystems[0]);
            }
            catch (Exception)
            {
            }
        }

        for (int i = 0; i < eventSystems.Length; i++)
        {
            if (eventSystems[i] != persistentEventSystem)
            {
                Destroy(eventSystems[i].gameObject);
            }
        }
    }

    bool gameRecallHackDisabled = false;

    /// <summary>
    /// Adds 500 ms per call and wraps to 0 after 4000: from 3500 it goes to 4000, then 4500 exceeds
    /// the limit and becomes 0. The value is copied to NetworkManager.
    /// </summary>
    public void CycleSimulateNetworkDelay()
    {
        if (isHacksEnabled)
        {
            simulatedNetworkDelay += 500;
            if (simulatedNetworkDelay > 4000)
                simulatedNetworkDelay = 0;

            NetworkManager.simulatedNetworkDelay = simulatedNetworkDelay;
            logger.PLAYER_INFO(GameLogCategory.HACKS, "Cycling Network Simulated Delay to ~" + simulatedNetworkDelay + "ms");
        }
    }

    /// <summary>
    /// The condition is evaluated only when hacks are enabled.
    /// </summary>
    public void ShowAlertWindow(AlertPopupEditor.EAlertType type, string message, Func<bool> conditionToShowAlert, bool pauseGame = true)
    {
        if (!isHacksEnabled)
            return;

        if (conditionToShowAlert())
        {
            Singleton<AlertPopupEditor>.Instance.Show(type, message, pauseGame);
        }
    }

    /// <summary>
    /// Set by CheckForInsufficientBalance.
    /// </summary>
    private bool hasInsufficentBalance;
    private bool hasBalanceLessThanBet;
    /// <summary>
    /// Set on any ticket arrival or local sample id, cleared by GameInitalized; it gates the
    /// balance checks.
    /// </summary>
    private bool hasGameBeenPlayedOnce;
    /// <summary>
    /// EventSystem kept by ClearMultipleEventSystems.
    /// </summary>
    private EventSystem persistentEventSystem;

    [HideInInspector]
    public int simulatedNetworkDelay;
    #endregion

    /// <summary>
    /// Ticks hardware control every frame. In the devel profile, joystick button 3 adds 5000:
    /// through a server cash request with integration, or by setting the player's cash directly
    /// without it.
    /// </summary>
    void Update()
    {
        _hardwareControl.Update();

        if (Cabinet.model.profile.Value == "devel" && Input.GetKeyDown("joystick button 3"))
        {
            
            if (cabinetIntegration) addAutoplayCash(5000);
            else PulltabsPlayer.Instance.SetCashAmount(5000);
        }
    }
    
    /// <summary>
    /// Stops the simulator process if one was started; any exception, such as from a process that
    /// already exited, is ignored.
    /// </summary>
    private void OnApplicationQuit()
    {
        try
        {
            simulatorProc?.Kill();
        }
        catch (Exception)
        {
        }
    }

    #endregion

    #region Autoplay cash

    [System.NonSerialized]
    public bool autoplayCashRequested = false;
    /// <summary>
    /// Amount of the last request; AUTOPLAY_CASH_ACCEPTED reuses it for a follow-up request, and
    /// rejection zeroes it.
    /// </summary>
    int autoplayCashToInsert = 0;
    /// <summary>
    /// In demo mode the value is added straight to the controller's cash, based on the player's
    /// current amount. Otherwise the amount is requested from the server, and the answer arrives as
    /// an AUTOPLAY_CASH event.
    /// </summary>
    public void addAutoplayCash(int value)
    {
        if (Cabinet.gameModel.demoMode)
        {
            GameController.CashAmount = PulltabsPlayer.Instance.CashAmount + value;
            return;
        }
        autoplayCashRequested = true;
        autoplayCashToInsert = value;
        Cabinet.gameEvents.dispatch(GameEventType.REQUEST_CASH_SERVER, value);
        
    }

    #endregion

    #region Network Handling
    
    /// <summary>
    /// Clears the cached controller so GameController picks up the next loaded game; the lobby
    /// request reaches the FSM states only with integration.
    /// </summary>
    public void RequestLobby()
    {
        gameController = null;

        if (cabinetIntegration)
            Cabinet.gameFSM.DispatchEventInStates(GameEventType.REQUEST_LOBBY, null);
    }

    public void EnteredLobby()
    {
        OnLobbyEnterEvent?.Invoke();
    }

    /// <summary>
    /// Primary function to communicate components in game what game to be loaded.
    /// </summary>
    /// <param name="gameTitle">Title of the game requested.</param>
    public void SelectGame(string gameTitle)
    {
        // Game information is requested before selectedGame changes; the FSM then gets SELECT_GAME
        // and the terminal enters GAME.
        if (cabinetIntegration)
        {
            RequestGameInformation(gameTitle);

            selectedGame = gameTitle;

            Cabinet.gameFSM.DispatchEventInStates(GameEventType.SELECT_GAME, gameTitle);

            currentState = GameTerminalState.GAME;
        }
    }

    /// <summary>
    /// Credit meter plus the bill amount held while a stack confirmation is pending. For example,
    /// 300 on the meter and a 50 bill waiting give 350.
    /// </summary>
    public int GetCashoutCredits()
    {
        var total = Cabinet.model.credit_meter;
        if(TiltsHelper.isWaitingStackConfirmation())
            total += Cabinet.model.currentBillState.Value.amount;
        return total;
    }

    public void ToggleGameInfo(bool active)
    {
        // Switches between GAME_INFO and GAME and tells listeners whether the in-game info is
        // shown.
        currentState = active ? GameTerminalState.GAME_INFO : GameTerminalState.GAME;
        Cabinet.gameEvents.dispatch(GameEventType.SHOW_INGAME_INFO, active);
    }
    #endregion

    #region Tickets
    /// <summary>
    /// Query server for info regarding a specific game,
    /// this is the first step in fetching for
    /// a new ticket and then consuming it.
    /// </summary>
    /// <param name="gameTitle"></param>
    public Guid RequestGameInformation(string gameTitle)
    {
        logger.DEBUG(LogCategory.GAME_TERMINAL, "Game info Queried for ", gameTitle);
        logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL, "Game info Queried for ", gameTitle);
        // Returns the request id from the network layer; the answer arrives as GAME_INFO_ANSWER.
        return Cabinet.network.gameInformation(gameTitle);
    }
    #endregion

    public bool isGameplaying
    {
        get
        {
            return currentState == GameTerminalState.PLAY;
        }
    }

    public bool waitingServerResponse()
    {
        return currentState == GameTerminalState.WAITING_SERVER_FOR_PLAY;
    }

    public bool inPlay()
    {
        // True while a play runs or awaits the server, or in demo mode while the controller's game
        // state is not its default value.
        return isGameplaying || (Cabinet.gameModel.demoMode && GameController.gameState != default) || waitingServerResponse();
    }

    public bool inGame()
    {
        // Any state but INIT counts, unless the FSM is in a lobby state.
        return currentState != GameTerminalState.INIT && !inLobby;
    }

    public bool inLobby{
        // Both INIT_TO_LOBBY and INGAME_ENABLED count as lobby.
        get{return Cabinet.gameFSM.getCurrentState().getState() == GameState.INIT_TO_LOBBY || Cabinet.gameFSM.getCurrentState().getState() == GameState.INGAME_ENABLED;}
    }

    public bool inDrop{
        get{return Cabinet.gameFSM.getCurrentState().getState() == GameState.DROP;}
    }

    /// <summary>
    /// Updated on BEZEL_LIGHTS_SCHEMA_CHANGED.
    /// </summary>
    public int BezelLightsSchema { get; private set; }

    #region Gameplay and Ticket Control

    public void StartGameplay(bool serverInput = true)
    {
        // Server plays wait for the answer; local plays start directly in PLAY.
        currentState = serverInput? GameTerminalState.WAITING_SERVER_FOR_PLAY : GameTerminalState.PLAY;
    }

    /// <summary>
    /// Returns to GAME, leaves the PLAYING context, announces END_GAME_PLAY and resyncs credits
    /// before notifying listeners and the controller. A deferred lobby-information update is
    /// requested here. The balance check runs last, so it sees the synced credits.
    /// </summary>
    public void EndGameplay()
    {
        currentState = GameTerminalState.GAME;
        Instance.hardwareControl.contextExit(ControlContext.PLAYING);
        logger.DEBUG(LogCategory.GAME_TERMINAL, "END GAME PLAY");
        logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL, "Ending Gameplay");
        Cabinet.gameEvents.dispatch(GameEventType.END_GAME_PLAY, null);
        UpdateCurrentCredits();

        OnGameplayEnded?.Invoke();
        if (GameController != null)
            GameController.InvokeOnGameIdleEvent();

        if (newIformationArrived)
        {
            logger.PLAYER_DEBUG(GameLogCategory.DEFINITIONS, "Detected flagged new information. Processing...");
            screenController.disabledScreen.SetUpdatingNewInformation();
            RequestGameInformation(selectedGame);
        }

        CheckForInsufficientBalance();
    }

    public void PrepareLobby()
    {
        // INIT makes inGame false.
        currentState = GameTerminalState.INIT;
    }

    /// <summary>
    /// Check whether there is money for said wager
    /// then sends the request as play_ticket
    /// </summary>
    public bool RequestTicket(int wager, bool serverInput = true, int? ticketId = null, string formID = null)
    {
        logger.DEBUG(LogCategory.GAME_TERMINAL, "REQUESTING TICKET");
        // A scene terminal with no forms loaded cannot pick a form, so it returns to lobby
        // instead.
        if (formDict.Count == 0 && !IsInstanced)
        {
            RequestLobby();
            return false;
        }


        // Server plays and known wagers take the form from formDict, falling back to formID. A
        // server play above the credit meter raises the insufficient funds tilt and returns false,
        // for example wager 10 with 5 credits. By then selectedForm has already been updated.
        if (serverInput || formDict.ContainsKey(wager))
        {
            selectedForm = formDict.TryGetValue(wager, out string form) ? form : formID;
            if (wager > Cabinet.model.credit_meter && serverInput)
            {
                screenController.tiltScreen.InsufficientFundsTilt();
                return false;
            }
        }
        else
        {
            // A local play with an unknown wager uses the given formID.
            selectedForm = formID;
        }

        currentTicket = null;
        PlayTicketData request = new PlayTicketData();
        request.game = selectedGame;
        request.gameId = selectedForm;
        request.wager = wager;
        request.guid = System.Guid.NewGuid(); // weird, needed to guarantee that the key is different from the last one
        request.local = !serverInput;
        request.requestedTicketId = ticketId;
        // Set to -1 in the request; any specific ticket id asked for is carried separately in
        // requestedTicketId.
        request.ticketId = -1;
        request.gameCode = PulltabsPlayer.Instance.ActiveGameData.GameCode;
        // Stored as the current play; ConsumeTicket dispatches it, and TakeGameRecall uses its
        // guid.
        Cabinet.model.currentPlay = request;
        return true;
    }

    /// <summary>
    /// Set the game to expect and start tracking a ticket
    /// relates directly with the object in Context Network, with its model being filled
    /// request.status     INVALID(-1)    ACCEPTED (0)        REJECTED(1)
    /// request.reason     When REJECTED, holds reasons for rejection
    /// </summary>
    public void ConsumeTicket(bool serverInput)
    {
        // Follows a successful RequestTicket: the state moves first, then the stored play is
        // dispatched for consumption.
        StartGameplay(serverInput);
        Cabinet.gameEvents.dispatch<PlayTicketData>(GameEventType.CONSUME_TICKET, Cabinet.model.currentPlay);
    }

    #endregion

    public void UpdateCurrentCredits()
    {
        // Syncs only when no controller is loaded or it runs in Server mode; other modes keep
        // their own cash.
        if (GameController && GameController.SelectedInputMode != InputMode.Server)
            return;

        var previousCurrentCredits = currentCredits;
        currentCredits = Cabinet.model.credit_meter;

        // Logs only real changes, but the player's cash is set on every call.
        if (previousCurrentCredits != currentCredits) {
            logger.PLAYER_DEBUG(LogCategory.GAME_TERMINAL, string.Format("Updating Credits to {0}", currentCredits));
        }
        PulltabsPlayer.Instance.SetCashAmount(currentCredits);
    }

    /// <summary>
    /// PrepareLobby sets INIT. SelectGame, EndGameplay, GAME_END and closing game info set GAME.
    /// StartGameplay sets WAITING_SERVER_FOR_PLAY or PLAY, and results and offline tickets also set
    /// PLAY. ToggleGameInfo(true) sets GAME_INFO.
    /// </summary>
    public enum GameTerminalState
    {
        INIT = 0,
        GAME = 1,
        WAITING_SERVER_FOR_PLAY = 2,
        PLAY = 3,
        GAME_INFO = 4,
    }
}
