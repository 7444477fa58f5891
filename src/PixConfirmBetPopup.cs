/*
 * Confirmation popup that holds the PIX_CONFIRM_BET hardware context while open and exposes
 * whether a non-empty message was set since the popup was last opened.
 */
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using UnityEngine;
using UnityEngine.UI;

public class PixConfirmBetPopup : GameTerminalScreen<PixConfirmBetPopup>
{
    [Header("Action buttons")]
    [SerializeField]
    private Button confirmButton;

    private bool willTrigger;

    public bool WillTrigger
    {
        get
        {
            return willTrigger;
        }
    }

    private void Awake()
    {
        confirmButton.onClick.AddListener(() => OnConfirmClick());
    }

    public override void Activate()
    {
        base.Activate();
        // The flag is cleared after base.Activate, so a message set before Activate does not leave
        // WillTrigger true.
        willTrigger = false;

        GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.PIX_CONFIRM_BET, OnHardwareButtonCallback);
    }

    public override void Disable()
    {
        base.Disable();
        willTrigger = false;

        GameTerminal.Instance.hardwareControl.contextExit(ControlContext.PIX_CONFIRM_BET);
    }

    public override void SetMessage(string message)
    {
        base.SetMessage(message);
        if (!string.IsNullOrEmpty(message))
        {
            willTrigger = true;
        }
    }

    private void OnHardwareButtonCallback(ControlEvent obj)
    {
        // Presses of cash in, collect or gamble act as the confirm button by invoking its onClick,
        // which runs OnConfirmClick and so closes the popup and leaves the context.
        if (obj.type == ControlEventType.BUTTON_DOWN && (obj.action == ButtonAction.CASH_IN || obj.action == ButtonAction.COLLECT || obj.action == ButtonAction.GAMBLE))
        {
            confirmButton.onClick.Invoke();
        }
    }

    public void OnConfirmClick()
    {
        Disable();
    }
}
