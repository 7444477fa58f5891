/*
 * Shows a yes/no confirmation for cashing out the terminal's credits, driven by touch through the
 * inspector handlers or by cabinet buttons through the CASHOUT control context. Activate fills in
 * the amount and enters that context only when there are credits and no cash-in or Pix QR code
 * context is held. Disable exits the context and raises onCashoutScreenClose. Confirming puts the
 * Pix QR screen in pay-out mode and moves the cabinet state machine to Pix_Cashout, while
 * cancelling dispatches SERVER_CASHOUT_FAILED. While the screen is open, Update pulses the outline
 * of the selected button.
 */
using com.telbeno.common.model;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using UnityEngine;
using UnityEngine.UI;
using System;

public class CashOutScreen : GameTerminalScreen<CashOutScreen>
{
    [SerializeField] public Text funds;
    [field: SerializeField] public ImageButton yesButton { get; private set; }
    [field: SerializeField] public ImageButton noButton { get; private set; }

    /// <summary>
    /// Direction of the outline pulse. outlineAlpha moves by 2 per scaled second, so a fade from 1
    /// to 0 takes half a second, and the pulse freezes while Time.timeScale is 0.
    /// </summary>
    private bool outlineFadingIn = false;
    float outlineAlpha = 1;
    private ImageButton currentButton;
    /// <summary>
    /// Set by a STATE_UPDATE that finds no credits left, so the screen closes on the next Update
    /// instead of inside the control callback.
    /// </summary>
    private bool disableAfterUpdate;
    public Action onCashoutScreenOpen;
    public Action onCashoutScreenClose;
    
    private void Start()
    {
        yesButton.SetImageAlpha(0);
        noButton.SetImageAlpha(0);
    }

    public override void Activate()
    {
        // Read before base.Activate so onCashoutScreenOpen fires only on the inactive-to-active
        // change; calling Activate on an open screen just refreshes the amount.
        var wasInactive = !IsActive;
        var hasCreditsToCashout = Cabinet.model.credit_meter > 0;
        var isInCashInContext = hardwareControl.containsAny(ControlContext.CASHIN);
        var isInPixQrCodeContext = hardwareControl.containsAny(ControlContext.PIX_QRCODE);
        
        // If any check fails, nothing happens and an already open screen stays as it is.
        if (hasCreditsToCashout && !isInCashInContext && !isInPixQrCodeContext)
        {
            disableAfterUpdate = false;
            var cashoutCredits = gameTerminal.GetCashoutCredits();
            funds.text = PulltabsUtility.FormatCash(cashoutCredits, false);
            PulltabsPlayer.Instance.SetCashAmount(cashoutCredits);

            base.Activate();
            Cabinet.gameEvents.dispatch(GameEventType.REFRESH_ALL_MONEY_TEXT_REQUESTED, null);
            setCurrentOutline(yesButton);
            
            // Entered after the screen is shown; Disable always exits CASHOUT, including when
            // the screen is closed by a door change.
            hardwareControl.contextEnter(ControlContext.CASHOUT, new Action<ControlEvent>(OnControlEvent));

            if (wasInactive)
            {
                onCashoutScreenOpen?.Invoke();
            }
        }
    }

    private void OnControlEvent(ControlEvent evt)
    {
        var credits = 0;
        switch (evt.type)
        {
            case ControlEventType.BUTTON_DOWN:
                // RIGHT toggles between the two buttons, SELECT presses the highlighted one, and
                // HOME confirms regardless of the highlight.
                if (evt.action == ButtonAction.RIGHT) changeCurrentSelection(); 
                if (evt.action == ButtonAction.SELECT) clickCurrentSelection();
                if (evt.action == ButtonAction.HOME) OnConfirmClick();
                break;
            case ControlEventType.STATE_UPDATE:
                // The screen is closed here, but the amount text below is still refreshed.
                if (hardwareControl.containsAny(ControlContext.PIX_QRCODE))
                {
                    Disable();
                }

                credits = gameTerminal.GetCashoutCredits();
                funds.text = PulltabsUtility.FormatCash(credits, false);
                if (credits <= 0)
                {
                    disableAfterUpdate = true;
                    return;
                }
                break;
        }
    }

    private void clickCurrentSelection()
    {
        currentButton.DoSimulateClick();
    }

    private void changeCurrentSelection()
    {
        // The old button's outline is hidden before switching; the new one starts fully visible
        // and then follows the shared pulse value.
        setOutlineAlpha(0);
        if (currentButton == yesButton)
            currentButton = noButton;
        else
            currentButton = yesButton;

        setCurrentOutline(currentButton);
    }

    private void setCurrentOutline(ImageButton button)
    {
        if (currentButton != null)
        {
            currentButton.SetImageAlpha(0);
        }

        currentButton = button;
        currentButton.SetImageAlpha(1);
    }

    public void Update()
    {
        if (disableAfterUpdate)
        {
            Disable();
            return;
        }
        
        if (outlineFadingIn)
        {
            outlineAlpha += Time.deltaTime * 2;
            if ( outlineAlpha > 1)
            {
                outlineFadingIn = false;
                outlineAlpha = 1;
            }

            setOutlineAlpha(outlineAlpha);
        }
        else
        {
            outlineAlpha -= Time.deltaTime * 2;
            if ( outlineAlpha < 0)
            {
                outlineFadingIn = true;
                outlineAlpha = 0;
            }

            setOutlineAlpha(outlineAlpha);
        }
    }

    private void setOutlineAlpha(float value)
    {
        currentButton.SetImageAlpha(value);
    }
    
    #region  inspector_events
    public void OnConfirmClick()
    {
        // The Pix screen is switched to pay-out mode before the state machine enters Pix_Cashout.
        if (gameTerminal.GetCashoutCredits() > 0 && !hardwareControl.containsAny(ControlContext.PIX_QRCODE))
        {
            GameTerminal.Instance.screenController.pixQRCodeScreen.SetModePixOut();
            Cabinet.FSM.Go(CabinetState.Pix_Cashout);
        }
        else 
        {
            logger.PLAYER_INFO(GameLogCategory.GAME_TERMINAL,"Trying to execute cashout operation without credits or in cashin context. Halting cashout to avoid errors");
        }

        // Whether or not a cashout started, the disabled screen's cashout button is retracted and
        // this screen closes.
        gameTerminal.screenController.disabledScreen.RetreatCashout();
        Disable();
    }

    public void OnCancelClick()
    {
        Disable();
        Cabinet.gameEvents.dispatch(GameEventType.SERVER_CASHOUT_FAILED, null);
    }
    #endregion

    public override void Disable()
    {
        base.Disable();
        disableAfterUpdate = false;
        hardwareControl.contextExit(ControlContext.CASHOUT);
        onCashoutScreenClose?.Invoke();
    }
}
