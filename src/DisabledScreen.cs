/*
 * Runs a modal overlay that holds play while the cabinet has tilts, a server or enrolment problem,
 * an invalid version or a Pix sync error, and builds its text from the disable reason plus the
 * tilt reasons. SetDisabledReason and SetUpdatingNewInformation set the text and call
 * CheckIfShouldDisabledScreenBeActive, which opens the overlay through ActivateOverlay and
 * DoWhenTiltsUpdated or closes it through Disable. Tilt, jackpot-screen and cashout-screen events
 * re-run DoWhenTiltsUpdated, which refreshes the text and may close the overlay. While it is open,
 * the overlay forces Time.timeScale and offers a delayed cashout button that opens the cashout
 * screen.
 */
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DisabledScreen : GameTerminalScreen<DisabledScreen>
{
    [SerializeField] private Text retry;
    [SerializeField] private float waitforServerTimeout = 3f;
    [SerializeField] private Animator callAttendant;
    [SerializeField] private Button cashoutBtn;
    [SerializeField] private Animator anim;
    [SerializeField] private GameObject background;

    /// <summary>
    /// Sibling screens reached through the shared screen controller; OnEnable and OnDisable
    /// subscribe to their open and close events.
    /// </summary>
    private TiltScreen tiltController => gameTerminal.screenController.tiltScreen;
    private JackpotScreen jackpotScreen => gameTerminal.screenController.jackpotScreen;
    private CashOutScreen cashoutScreen => gameTerminal.screenController.cashOutScreen;
    private OperatorMenuScreen operatorMenuScreen => gameTerminal.screenController.operatorMenuScreen;

    /// <summary>
    /// While true, LateUpdate reapplies currentTimeScale every frame; ActivateOverlay sets it and
    /// Disable clears it.
    /// </summary>
    private bool forceTimeScale;
    private float currentTimeScale;
    private const float DEFAULT_TIME_SCALE = 1f;
    private const float DEFAULT_CASHOUT_EXPAND_TIME = 5f;
    /// <summary>
    /// Restored by Disable. It is only ever assigned DEFAULT_TIME_SCALE, so closing the overlay
    /// sets Time.timeScale to 1.
    /// </summary>
    private float lastTimeScale = DEFAULT_TIME_SCALE;

    private string initialRetryText;
    /// <summary>
    /// Handle of the pending delayed expand of the cashout button. Null means none is pending, and
    /// every start site checks it so two never run at once.
    /// </summary>
    private Coroutine expandCashoutRoutine;
    private bool? gamInputStateWhenPaused;
    /// <summary>
    /// Non-null while DoWhenTiltsUpdated is waiting for the operator menu to close; during that
    /// time further DoWhenTiltsUpdated calls return at once.
    /// </summary>
    private Coroutine checkOperatorMenuRoutine;

    /// <summary>
    /// True for five reason types: offline, location not open, quarter not open, device not
    /// enrolled and Pix connection error. It is false when no reason is set.
    /// </summary>
    private bool isServerUnreachableOrNotAcceptingPlays =>
        Cabinet.status.currentDisabledReason != null &&
        (Cabinet.status.currentDisabledReason.type == CabinetDisableReasonType.OFFLINE_ERROR ||
         Cabinet.status.currentDisabledReason.type == CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR ||
         Cabinet.status.currentDisabledReason.type == CabinetDisableReasonType.QUARTER_NOT_OPEN_ERROR ||
         Cabinet.status.currentDisabledReason.type == CabinetDisableReasonType.DEVICE_NOT_ENROLLED ||
         Cabinet.status.currentDisabledReason.type == CabinetDisableReasonType.PIX_CONNECTION_ERROR);

    private bool isVersionNotAllowed => Cabinet.status.currentDisabledReason != null &&
                                        Cabinet.status.currentDisabledReason.type == CabinetDisableReasonType.INVALID_VERSION;

    private bool isPixNotSync => Cabinet.status.currentDisabledReason != null &&
                                        Cabinet.status.currentDisabledReason.type == CabinetDisableReasonType.PIX_SYNC_ERROR;

    private readonly ControlContext[] playingContexts = { ControlContext.LOCAL_GAMEPLAY };
    
    /// <summary>
    /// Reasons received while the overlay is up. The set is cleared on Disable, and ActivateOverlay
    /// adds an OFFLINE_ERROR entry only when none is present.
    /// </summary>
    private HashSet<CabinetDisableReason> disableReasons = new HashSet<CabinetDisableReason>();

    /// <summary>
    /// A closed overlay opens when canOpenDisabledScreen allows it and there is any tilt, a server
    /// problem with no local game running, an invalid version or a Pix sync error. An open overlay
    /// closes only for a server problem while a local game runs with no door open. For example,
    /// OFFLINE_ERROR with LOCAL_GAMEPLAY held and no tilts never opens it, and it closes an open
    /// one.
    /// </summary>
    internal void CheckIfShouldDisabledScreenBeActive()
    {
        var hasDoorsOpen = tiltController.hasDoorsOpen();
        var isNotPlayingGame = !Cabinet.hardwareControl.containsAny(playingContexts);

        if (!isActiveAndEnabled)
        {
            if ((tiltController.HasActiveTilts() || (isNotPlayingGame && isServerUnreachableOrNotAcceptingPlays) ||
                 isVersionNotAllowed || isPixNotSync) && canOpenDisabledScreen())
            {
                // Autoplay is stopped before the overlay takes over; DoWhenTiltsUpdated then fills
                // in the text and the cashout button.
                GameTerminal.Instance.DisableAutoPlay();
                ActivateOverlay();
                DoWhenTiltsUpdated();
            }
        }
        else if (isServerUnreachableOrNotAcceptingPlays && !isNotPlayingGame && !hasDoorsOpen)
        {
            Disable();
        }
    }

    /// <summary>
    /// Returns false only when one of the two combined conditions and the inner check hold and the
    /// reason is neither an invalid version nor a Pix sync error, so those two always allow the
    /// overlay. Example: in drop mode, online, with no tutorial, an OFFLINE_ERROR overlay is
    /// refused but an INVALID_VERSION one is allowed.
    /// </summary>
    private bool canOpenDisabledScreen()
    {
        var isSmallDoorOpen = Cabinet.hardwareControl.containsAny(ControlContext.LOCAL_GAMEPLAY);
        var isMainCabinetAccess = tiltController.hasDoorsOpen();
        var hasActiveTutorial = Cabinet.hardwareControl.containsAny(ControlContext.NOT_COMPATIBLE_GAME_TERMINAL_ACCESS);
        var canAccessSmallDoor = Cabinet.FSM.isInState(CabinetState.TutorialPlaying) || Cabinet.FSM.isInState(CabinetState.TutorialCashOut) || Cabinet.FSM.isInState(CabinetState.TutorialError);
        var isDropModeEnabled = Cabinet.status.isInDropMode();

        var isUnreachableOrClosedWithoutOpenedTutorial = hasActiveTutorial || (isSmallDoorOpen && (!isMainCabinetAccess || isServerUnreachableOrNotAcceptingPlays));
        var hasActiveTutorialOrDropModeAndOnline = hasActiveTutorial || canAccessSmallDoor || (isDropModeEnabled && Cabinet.status.online && !Cabinet.status.Offline);

        if (isUnreachableOrClosedWithoutOpenedTutorial || hasActiveTutorialOrDropModeAndOnline)
        {
            if (hasActiveTutorial || !isMainCabinetAccess || canAccessSmallDoor || isDropModeEnabled)
            {
                if (!isVersionNotAllowed && !isPixNotSync)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private DisabledScreen(){}
    
    private void OnEnable()
    {
        tiltController.OnTiltsUpdated += DoWhenTiltsUpdated;
        jackpotScreen.onJackpotScreenClose += DoWhenTiltsUpdated;
        jackpotScreen.onJackpotScreenOpen += DoWhenTiltsUpdated;
        cashoutScreen.onCashoutScreenClose += DoWhenTiltsUpdated;
        cashoutScreen.onCashoutScreenOpen += DoWhenTiltsUpdated;
    }

    private void OnDisable()
    {
        tiltController.OnTiltsUpdated -= DoWhenTiltsUpdated;
        jackpotScreen.onJackpotScreenClose -= DoWhenTiltsUpdated;
        jackpotScreen.onJackpotScreenOpen -= DoWhenTiltsUpdated;
        cashoutScreen.onCashoutScreenClose -= DoWhenTiltsUpdated;
        cashoutScreen.onCashoutScreenOpen -= DoWhenTiltsUpdated;
        // Cleared so DoWhenTiltsUpdated is not left returning early on a handle from before the
        // object was disabled.
        checkOperatorMenuRoutine = null;
    }

    /// <summary>
    /// Does nothing while INPUT_SUBSTITUTE is held. Otherwise it takes button input, records a
    /// server problem as OFFLINE_ERROR, shows the overlay, sets the time scale and schedules
    /// CallAttendant after DEFAULT_CASHOUT_EXPAND_TIME seconds.
    /// </summary>
    public override void ActivateOverlay()
    {
        if (Cabinet.hardwareControl.containsAny(ControlContext.INPUT_SUBSTITUTE))
            return;

        
        if (!hardwareControl.containsAny(ControlContext.BUTTON_SELECT_ACCESS))
            hardwareControl.contextEnter(ControlContext.BUTTON_SELECT_ACCESS, OnControlEvent);

        if (isServerUnreachableOrNotAcceptingPlays)
        {
            if (disableReasons.Where((x) => x.type == CabinetDisableReasonType.OFFLINE_ERROR).FirstOrDefault() == null)
            {
                var serverTimeOutReason =
                    new CabinetDisableReason(CabinetDisableReasonType.OFFLINE_ERROR, CabinetState.Disabled, "Server Unreachable");
                disableReasons.Add(serverTimeOutReason);
            }
        }

        logger.PLAYER_INFO( GameLogCategory.GAME_TERMINAL, "Displaying modal tilt screen and PAUSING the game.");

        base.ActivateOverlay();

        lastTimeScale = DEFAULT_TIME_SCALE;
        // The scale is 0 only when a game is in play and a door is open; otherwise it is 1. For
        // example, in play with the doors closed gives 1.
        currentTimeScale = gameTerminal.inPlay() && tiltController.hasDoorsOpen() ? 0f : lastTimeScale;
        Time.timeScale = currentTimeScale;
        forceTimeScale = true;

        // Either a delayed expand starts, if none is pending and the button is not already out, or
        // any pending expand is stopped and the button retracted.
        if (canCashout())
        {
            if (!cashoutBtn.interactable &&  expandCashoutRoutine == null)
            {
                expandCashoutRoutine = StartCoroutine(ExpandCashoutRoutine(DEFAULT_CASHOUT_EXPAND_TIME));
            }
            
        }
        else
        {
            if (expandCashoutRoutine != null)
            {
                StopCoroutine(expandCashoutRoutine);
                expandCashoutRoutine = null;
            }
            
            RetreatCashout();
        }

        Invoke(nameof(CallAttendant), DEFAULT_CASHOUT_EXPAND_TIME);

        initialRetryText = retry.text;
        
        // A retracted button means no cashout is on offer, so an open cashout screen is closed.
        if (!cashoutBtn.interactable)
        {
            DisableCashoutScreen();
        }
    }
    
    /// <summary>
    /// Handler for BUTTON_SELECT_ACCESS. The operator key opens the operator menu, and each state
    /// update re-evaluates the cashout button as ActivateOverlay does.
    /// </summary>
    private void OnControlEvent(ControlEvent evt)
    {
        switch (evt.type)
        {
            case ControlEventType.KEY_ON:
                CabinetHelpers.goToOperatorMenu();
                break;

            case ControlEventType.STATE_UPDATE:
                if (canCashout())
                {
                    // Checked so the coroutine is not started on an inactive object, where Unity
                    // cannot run it.
                    if (isActiveAndEnabled && !cashoutBtn.interactable && expandCashoutRoutine == null)
                    {
                        expandCashoutRoutine = StartCoroutine( ExpandCashoutRoutine(DEFAULT_CASHOUT_EXPAND_TIME));
                    }
                }
                else
                {
                    
                    if (expandCashoutRoutine != null)
                    {
                        StopCoroutine(expandCashoutRoutine);
                        expandCashoutRoutine = null;
                    }
                    
                    RetreatCashout();
                }

                break;
        }
    }

    /// <summary>
    /// Returns at once if the object is already inactive, so repeated calls do nothing. Input
    /// contexts are released and the button retracted before the base class hides the overlay.
    /// After that, the reasons, retry text, CallAttendant timer and time scale are reset.
    /// </summary>
    public override void Disable()
    {
        if (!gameObject.activeSelf)
            return;

        if (hardwareControl.containsAny(ControlContext.MAIN_CABINET_ACCESS))
            hardwareControl.contextExit(ControlContext.MAIN_CABINET_ACCESS);

        if (hardwareControl.containsAny(ControlContext.BUTTON_SELECT_ACCESS))
            hardwareControl.contextExit(ControlContext.BUTTON_SELECT_ACCESS);
        
        if (expandCashoutRoutine != null)
        {
            StopCoroutine(expandCashoutRoutine);
            expandCashoutRoutine = null;
        }
        
        RetreatCashout();

        base.Disable();
        disableReasons.Clear();
        retry.text = initialRetryText;
        CancelInvoke();

        Time.timeScale = lastTimeScale;
        forceTimeScale = false;

        logger.PLAYER_INFO( GameLogCategory.GAME_TERMINAL, "Hiding modal tilt screen and UNPAUSING the game.");
    }

    /// <summary>
    /// Activation prompt with the device installation id after a line break. It is used for
    /// DEVICE_NOT_ENROLLED and by DisplayActivationMessage.
    /// </summary>
    public string ActivationMessage =>
        $"Aguardando ativação externa\nID do dispositivo: {Cabinet.model.id_gaming_device_installation}";

    public void DisplayActivationMessage()
    {
        SetMessage(ActivationMessage);
    }

    /// <summary>
    /// Makes the cashout button visible and clickable and plays its open animation;
    /// ExpandCashoutRoutine calls it when its wait ends.
    /// </summary>
    public void ExpandCashout()
    {
        cashoutBtn.gameObject.SetActive(true);
        cashoutBtn.interactable = true;
        anim.SetBool("open", true);

        // MAIN_CABINET_ACCESS is held only while the button is expanded; RetreatCashout exits it.
        // A button press in this context opens the cashout screen.
        if (!hardwareControl.containsAny(ControlContext.MAIN_CABINET_ACCESS))
            hardwareControl.contextEnter(ControlContext.MAIN_CABINET_ACCESS, OntTiltConfirmationControlEvent);
    }

    /// <summary>
    /// Handler for MAIN_CABINET_ACCESS while the button is out. State updates re-check the button,
    /// any button press opens the cashout screen, and the operator key opens the operator menu.
    /// </summary>
    private void OntTiltConfirmationControlEvent(ControlEvent evt)
    {
        switch (evt.type)
        {
            case ControlEventType.STATE_UPDATE:
                if (canCashout())
                {
                    if (!cashoutBtn.interactable && expandCashoutRoutine == null)
                    {
                        expandCashoutRoutine = StartCoroutine(ExpandCashoutRoutine(DEFAULT_CASHOUT_EXPAND_TIME));
                    }
                }
                else
                {
                    if (expandCashoutRoutine != null)
                    {
                        StopCoroutine(expandCashoutRoutine);
                        expandCashoutRoutine = null;
                    }

                    RetreatCashout();
                }
                break;
            
            case ControlEventType.BUTTON_DOWN:
                EnableCashoutScreen();
                break;
                
            case ControlEventType.KEY_ON:
                CabinetHelpers.goToOperatorMenu();
                break;
        }
    }
    
    /// <summary>
    /// Undoes ExpandCashout and can be called repeatedly; CashOutScreen also calls it when a
    /// cashout is confirmed.
    /// </summary>
    public void RetreatCashout()
    {
        if (hardwareControl.containsAny(ControlContext.MAIN_CABINET_ACCESS))
            hardwareControl.contextExit(ControlContext.MAIN_CABINET_ACCESS);
        
        cashoutBtn.gameObject.SetActive(false);
        cashoutBtn.interactable = false;
        anim.SetBool("open", false);
    }

    public void CallAttendant()
    {
        callAttendant.SetBool("on", true);
    }

    public void EnableCashoutScreen()
    {
        if (cashoutScreen.IsActive) return;
        cashoutScreen.Activate();
    }

    /// <summary>
    /// The guard means Disable, and the close event it raises back into DoWhenTiltsUpdated, runs
    /// only when the screen is open.
    /// </summary>
    public void DisableCashoutScreen()
    {
        if (!cashoutScreen.IsActive) return;

        cashoutScreen.Disable();
    }

    /// <summary>
    /// Stores the reason and shows a fixed title with GetDisplayMessage's text, then lets
    /// CheckIfShouldDisabledScreenBeActive open or close the overlay.
    /// </summary>
    public void SetDisabledReason(CabinetDisableReason reason)
    {
        logger.DEBUG(LogCategory.GAMELOGIC_CABINET, "Disabled: ", reason.type);
        logger.PLAYER_DEBUG(LogCategory.GAMELOGIC_CABINET, "Setting Disable reason: ", reason.type);
        
        disableReasons.Add(reason);
        const string title = "Dispositivo desabilitado";
        var message = GetDisplayMessage(reason);
        SetTitle(title);
        SetMessage(message);
      
        CheckIfShouldDisabledScreenBeActive();
    }

    public void SetUpdatingNewInformation()
    {
        SetTitle("Dispositivo aguardando");
        SetMessage("Atualizando informações do servidor");
        gameController?.GameInfoController.ToggleHelpScreen(false);
        
        CheckIfShouldDisabledScreenBeActive();
    }

    public bool canCashout()
    {
        return false;
    }

    /// <summary>
    /// Maps the given reason to text, then appends each tilt reason with comma separators.
    /// CHECK_PASSWORD, MISSING_JACKPOT, TERMINAL_DISABLED, TICKETPRINTER_ERROR and unlisted types
    /// add no text of their own.
    /// </summary>
    private string GetDisplayMessage(CabinetDisableReason reason)
    {
        var message = string.Empty;

        switch (reason.type)
        {
            case CabinetDisableReasonType.CHECK_PASSWORD:
                break;
            case CabinetDisableReasonType.OFFLINE_ERROR:
            case CabinetDisableReasonType.AUTHORIZATION_ERROR:
                message = "Server não encontrado";
                break;
            case CabinetDisableReasonType.QUARTER_NOT_OPEN_ERROR:
                message = "Trimestre não aberto";
                break;
            case CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR:
                message = "Local não encontrado";
                break;
            case CabinetDisableReasonType.GENERIC_SERVER_ERROR:
                message = "Servidor Indisponível.";
                break;
            case CabinetDisableReasonType.DEVICE_NOT_ENROLLED:
                message = ActivationMessage;
                break;
            case CabinetDisableReasonType.PIX_SYNC_ERROR:
                message = "FALHA DE COMUNICAÇÃO.\nCHAME UM OPERADOR.";
                break;
            case CabinetDisableReasonType.INVALID_VERSION:
                message = reason.message;
                break;
            case CabinetDisableReasonType.MISSING_JACKPOT:
                break;
            case CabinetDisableReasonType.TERMINAL_DISABLED:
                break;
            case CabinetDisableReasonType.TICKETPRINTER_ERROR:
                break;
        }

        var tiltErrorsToDisplayOnDisableScreen = tiltController.GetDisabledTiltReasons();

        var hasServerMessage = !string.IsNullOrEmpty(message);
        // Counts the pieces already in the message, so a separator goes only between pieces: with
        // no reason text and tilts A and B, the result is "A, B".
        var showingServerMessages = string.IsNullOrEmpty(message) ? 0 : 1;
        
        foreach (var error in tiltErrorsToDisplayOnDisableScreen)
        {
            // SEARCHING PRINTER is dropped only when there is reason text. For example,
            // QUARTER_NOT_OPEN_ERROR with tilts SEARCHING PRINTER and A gives "Trimestre não
            // aberto, A".
            if (error.Equals("SEARCHING PRINTER") && hasServerMessage)
            {
                logger.DEBUG(LogCategory.GAMELOGIC_GAMELOGICMANAGER, "Avoiding server message stack with searching printer");
                continue;
            }
            
            message = $"{message}{(showingServerMessages == 0 ? "" : ", ")}{error}";
            showingServerMessages++;
        }
        
        logger.DEBUG(LogCategory.GAMELOGIC_GAMELOGICMANAGER,"Updating Disabled message to " + message);
        
        return message;
    }
    
    /// <summary>
    /// Text for Cabinet.status.currentDisabledReason rather than the reason passed to
    /// SetDisabledReason. Two texts differ from GetDisplayMessage: LOCATION_NOT_OPEN_ERROR gives
    /// "Local fechado", and INVALID_VERSION gives a fixed text instead of reason.message.
    /// DoWhenTiltsUpdated uses this, so a tilt update can replace what SetDisabledReason showed.
    /// </summary>
    private string CheckMainReason()
    {
        var reason = Cabinet.status.currentDisabledReason;
        if (reason == null) return string.Empty;
        switch (reason.type)
        {
            case CabinetDisableReasonType.OFFLINE_ERROR:
            case CabinetDisableReasonType.AUTHORIZATION_ERROR:
                return "Server não encontrado";
            case CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR:
                return "Local fechado";
            case CabinetDisableReasonType.QUARTER_NOT_OPEN_ERROR:
                return "Trimestre não aberto";
            case CabinetDisableReasonType.PIX_SYNC_ERROR:
                return "FALHA DE COMUNICAÇÃO.\nCHAME UM OPERADOR.";
            case CabinetDisableReasonType.GENERIC_SERVER_ERROR:
                return "Servidor Indisponível.";
            case CabinetDisableReasonType.DEVICE_NOT_ENROLLED:
                return ActivationMessage;
            case CabinetDisableReasonType.INVALID_VERSION:
                return "Versão inválida.";
            default:
                return string.Empty;
        }
    }

    public void DoWhenTiltsUpdated()
    {
        if (checkOperatorMenuRoutine != null) return;

        // While the operator menu is open, the refresh is deferred. If the overlay is up, a
        // coroutine re-runs it once the menu closes; otherwise the call is dropped.
        if (operatorMenuScreen.IsActive)
        {
            if (!isActiveAndEnabled) return;
            
            checkOperatorMenuRoutine = StartCoroutine(WaitForOperatorMenuClose());
            return;
        }
        
        // The background is hidden while the jackpot or cashout screen sits on top, and jackpot
        // confirmation is allowed only with every door closed.
        background.SetActive(!(jackpotScreen.IsActive || cashoutScreen.IsActive));
        jackpotScreen.EnableConfirmButton(!tiltController.hasDoorsOpen());

        cashoutBtn.interactable = cashoutBtn.isActiveAndEnabled && !cashoutScreen.IsActive  && !jackpotScreen.IsActive;
        
        var mainReason = CheckMainReason();

        var hasServerMessage = !string.IsNullOrEmpty(mainReason);
        var tiltErrorsToDisplayOnDisableScreen = tiltController.GetDisabledTiltReasons();
        var showingServerMessages = string.IsNullOrEmpty(mainReason) ? 0 : 1;
                
        // Here SEARCHING PRINTER is not skipped. For example, "Server não encontrado" with tilts A
        // and B gives "Server não encontrado, A, B"; an empty result keeps the message already
        // shown.
        foreach (var error in tiltErrorsToDisplayOnDisableScreen)
        {
            mainReason = $"{mainReason}{(showingServerMessages == 0 ? "" : ", ")}{error}";
            showingServerMessages++;
        }

        logger.DEBUG(LogCategory.GAMELOGIC_GAMELOGICMANAGER,"Tilt received: Updating Disabled message to " + mainReason);
        
        if (!string.IsNullOrEmpty(mainReason))
        {
            SetMessage(mainReason);
        }
        else
        {
            // With nothing to show, TERMINAL_DISABLED entries are removed from the set.
            disableReasons.RemoveWhere(r => r.type == CabinetDisableReasonType.TERMINAL_DISABLED);
        }

        // A server-side reason keeps the overlay up: only the cashout button is re-checked, and
        // the cashout screen is closed if cashout is not allowed.
        if (hasServerMessage)
        {
            CheckCashoutOnTiltUpdated();
            
            if (isActiveAndEnabled && !canCashout())
            {
                DisableCashoutScreen();
            }
            return;
        }
        
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (!canCashout())
        {
            DisableCashoutScreen();
        }
        
        // A scale of 0 with no door open, which is what ActivateOverlay leaves after doors opened
        // during play are closed, closes the overlay.
        if (Time.timeScale == 0f && !tiltController.hasDoorsOpen())
        {
            Disable();
            return;
        }

        if (tiltErrorsToDisplayOnDisableScreen.Count == 0 && !tiltController.hasDoorsOpen() &&
            Cabinet.hardwareControl.containsAny(ControlContext.CASHOUT_PEPE_CAN_FLIP))
        {
            Disable();
            return;
        }

        CheckCashoutOnTiltUpdated();
    }

    /// <summary>
    /// Same retract-or-expand decision as ActivateOverlay, but an expand starts only while the
    /// object is active.
    /// </summary>
    private void CheckCashoutOnTiltUpdated()
    {
        var cashout = canCashout();

        if (!cashout)
        {
            if (expandCashoutRoutine != null)
            {
                StopCoroutine(expandCashoutRoutine);
                expandCashoutRoutine = null;
            }
            
            RetreatCashout();
        }
        
        if (cashout)
        {
            if (expandCashoutRoutine != null)
                return;
            
            if (cashoutBtn.interactable)
                return;
            
            if (gameObject.activeSelf)
            {
                expandCashoutRoutine = StartCoroutine(ExpandCashoutRoutine(DEFAULT_CASHOUT_EXPAND_TIME));
            }
            
        }
    }

    /// <summary>
    /// Waits, then expands the button and clears the handle so a later check can start another
    /// expand.
    /// </summary>
    private IEnumerator ExpandCashoutRoutine(float time)
    {
        yield return WaitForSecondsCustom.Get(time, true, false);
        ExpandCashout();
        expandCashoutRoutine = null;
    }

    /// <summary>
    /// The handle is cleared before the refresh so the guard at the top of DoWhenTiltsUpdated lets
    /// it run.
    /// </summary>
    private IEnumerator WaitForOperatorMenuClose()
    {
        yield return new WaitWhile(() => operatorMenuScreen.IsActive);
        checkOperatorMenuRoutine = null;
        DoWhenTiltsUpdated();
    }

    /// <summary>
    /// Runs after every Update, so the forced scale overrides changes made earlier in the frame.
    /// While the operator menu is open, the scale is left alone.
    /// </summary>
    private void LateUpdate()
    {
        if (!operatorMenuScreen.IsActive && forceTimeScale)
        {
            Time.timeScale = currentTimeScale;
        }
    }
}
