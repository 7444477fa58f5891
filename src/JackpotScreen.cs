/*
 * Jackpot overlay. On first opening it pauses game time and raises the open callback. Every
 * opening sets the shared jackpot-open flag and clears user confirmation. It then waits for a
 * confirm from the button or from hardware CASHOUT, PLAY or SPIN, or clicks confirm itself when
 * the site status reports open == 0. Confirming sets the confirmed flag, switches the button to
 * printing text and dispatches ASK_JACKPOT_PRINTING. endJackpot leaves the JACKPOT control
 * context, restores time scale, hides the screen, takes a game recall and raises the close
 * callback.
 */
using System;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet;
using com.telbeno.common.model;
using com.telbeno.cabinet.events;
using UnityEngine;
using UnityEngine.UI;

public class JackpotScreen : GameTerminalScreen<JackpotScreen>
{
    [SerializeField] private Button ConfirmButton;
    Text confirmButtonText;

    const string CONFIRM_TEXT = "Confirmando";
    string PRINTING_TEXT = "Imprimindo...";

    public Action onJackpotScreenOpen;
    public Action onJackpotScreenClose;

    /// <summary>
    /// Stores the time scale from just before Pause so that Unpause can restore it. It starts at 1.
    /// </summary>
    private float timeScaleWhenPaused = 1;
    /// <summary>
    /// resetJackpotScreenOrdering restores this value; sendScreenToBack lowers it to 30.
    /// </summary>
    private int defaultSortOrder = 9002;

    void Awake()
    {
        confirmButtonText = ConfirmButton.GetComponentInChildren<Text>();
    }

    public override void ActivateOverlay()
    {
        // Checked before base.ActivateOverlay shows the object. Pausing only on the first opening
        // keeps a repeat call from saving a scale of 0 and leaving time stopped after Unpause.
        bool wasInactiveBefore = !(IsActive);
        base.ActivateOverlay();
        if (wasInactiveBefore)
        {
            Pause();
        }
        Cabinet.status.jackpotScreenOpened = true;
        Cabinet.model.isJackpotConfirmedByUser = false;

        if (wasInactiveBefore)
        {
            onJackpotScreenOpen?.Invoke();
        }

        /* When the site is not open the confirmation is skipped by pressing the "Confirm" button programmatically */
        bool canSkipConfirmationBalance = Cabinet.model.siteStatus != null && Cabinet.model.siteStatus.siteStatus != null && Cabinet.model.siteStatus.siteStatus.open == 0;

        if (!canSkipConfirmationBalance)
        {
            ResetConfirmButton();
        }
        else
        {
            // Runs the button's click listeners directly. In this path ResetConfirmButton is not
            // called, so the hardware callback is not registered.
            ConfirmButton.onClick.Invoke();
        }
    }

    public void OnConfirmClick()
    {
        // Open doors, an earlier confirmation or automatic processing cause the click to be
        // ignored, so printing is asked for at most once per opening.
        if (gameTerminal.screenController.tiltScreen.hasDoorsOpen())
        {
            return;
        }

        if (Cabinet.model.isJackpotConfirmedByUser)
        {
            return;
        }

        if(Cabinet.model.isJackpotProcessingAutomatically)
        {
            return;
        }

        // The flag is set before the dispatch, so a second press during printing returns at the
        // check above.
        Cabinet.model.isJackpotConfirmedByUser = true;
        SetConfirmButtonClicked();
        Cabinet.gameEvents.dispatch(GameEventType.ASK_JACKPOT_PRINTING);
    }

    public void endJackpot()
    {
        // Disable also plays the jackpot sound and clears the open and confirmed flags before the
        // recall is taken.
        GameTerminal.Instance.hardwareControl.contextExit(ControlContext.JACKPOT);
        Unpause();
        Disable();
        TakeJackpotGameRecall("Final Balance");
        onJackpotScreenClose?.Invoke();
    }

    public void sendScreenToBack()
    {
        GetComponent<Canvas>().sortingOrder = 30;
    }

    public void resetJackpotScreenOrdering()
    {
        GetComponent<Canvas>().sortingOrder = defaultSortOrder;
    }

    public float getTimeBeforePause()
    {
        return timeScaleWhenPaused;
    }

    public void TakeJackpotGameRecall(string context)
    {
        // The Guid stays default-constructed when there is no current play.
        Guid gameId = new Guid();
        if (Cabinet.model.currentPlay != null)
        {
            gameId = Cabinet.model.currentPlay.guid;
        }

        gameTerminal.TakeGameRecall(new GameRecallEvent(context, 0, gameId));
    }

    public override void Disable()
    {
        // The sound plays on every Disable call, even when the screen is already hidden.
        GameTerminal.Instance.PlayJackpotSFX();
        base.Disable();
        Cabinet.status.jackpotScreenOpened = false;
        Cabinet.model.isJackpotConfirmedByUser = false;
    }

    #region Confirmacao do Jackpot
    private void ResetConfirmButton()
    {
        confirmButtonText.text = CONFIRM_TEXT;
        ConfirmButton.interactable = true;
        // Registers this screen's hardware callback for the JACKPOT context, so cabinet buttons
        // reach it while it waits for a confirm.
        GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.JACKPOT, OnHardwareButtonCallback);

        // Auto-confirm applies only with hacks enabled and an active autoplay terminal; the click
        // is scheduled after 1 second.
        if (GameTerminal.Instance.isHacksEnabled == false)
        {
            return;
        }
        
        if (AutoplayTerminal.Instance != null && AutoplayTerminal.Instance.Active)
            InvokeAlternatives.Invoke(this, 1f, () =>
            {
                ConfirmButton.onClick.Invoke();
            });
    }

    private void OnHardwareButtonCallback(ControlEvent controlEvent)
    {
        if (controlEvent.type == ControlEventType.BUTTON_DOWN)
        {
            // Only button-down events for CASHOUT, PLAY or SPIN act as a confirm.
            if (controlEvent.action == ButtonAction.CASHOUT || controlEvent.action == ButtonAction.PLAY || controlEvent.action == ButtonAction.SPIN)
            {
                ConfirmButton.onClick.Invoke();
            }
        }

        // Because the cabinet is in the jackpot context, we need to handle the operator key case
        // so the user can access the system setup menu
        // The cabinet doesn't go through the main handlers functions in those cases
        if (!Cabinet.model.isJackpotProcessingAutomatically && !Cabinet.model.isJackpotConfirmedByUser)
        {
            // Once the jackpot is confirmed or processing automatically, control events are no
            // longer passed on here.
            CabinetHelpers.defaultOperatorKeyHandler(controlEvent);
        }
    }

    private void SetConfirmButtonClicked()
    {
        ConfirmButton.interactable = false;
        confirmButtonText.text = PRINTING_TEXT;
    }
    #endregion

    /* Pause & Unpause */
    private void Pause()
    {
        timeScaleWhenPaused = Time.timeScale;
        // A scale of 0 stops all scaled time in the scene until Unpause.
        Time.timeScale = 0f;
    }

    private void Unpause()
    {
        Time.timeScale = timeScaleWhenPaused;
    }

    public void JackpotRoutineWithDrop()
    {
        /*Because of the Big Win and Major UI Overlay we needed to check if JackpotScrenn was active*/
        if (IsActive == false)
        {
            // This path enters the JACKPOT context without a button callback, unlike
            // ResetConfirmButton.
            Pause();
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.JACKPOT);
        }

        Cabinet.gameEvents.dispatch(GameEventType.ASK_JACKPOT_PRINTING);
    }

    /// <summary>
    /// Unlike endJackpot, this takes no game recall and raises no close callback.
    /// </summary>
    public void ForceJackpotFinishWithDrop()
    {
        Unpause();
        Disable();
        GameTerminal.Instance.hardwareControl.contextExit(ControlContext.JACKPOT);
    }

    public void EnableConfirmButton(bool enable)
    {
        ConfirmButton.interactable = enable;
    }
}
