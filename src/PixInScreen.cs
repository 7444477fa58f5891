/*
 * Two-page pix in popup. On the add-value page the amount is built up through AddToValue, the
 * confirmation page repeats it, and a final confirm passes the amount to the QR code screen and
 * moves the cabinet state machine on. It holds the PIX_IN hardware context while open. Both value
 * texts show the same formatted currentValue because every change goes through UpdateCashValue.
 */
using com.telbeno.cabinet;
using System;
using UnityEngine;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.fsm;
using UnityEngine.UI;

public class PixInScreen : GameTerminalScreen<PixInScreen>
{
    [Header("Action buttons popup add value")]
    [SerializeField]
    private Button confirmPopupAddValueButton;

    [SerializeField]
    private Button cancelPopupAddValueButton;

    [SerializeField]
    private Button clearPopupAddValueButton;

    [Header("Action buttons popup confirmation")]
    [SerializeField]
    private Button confirmPopupConfirmationButton;

    [SerializeField]
    private Button cancelPopupConfirmationButton;

    [Header("Value text references")]
    [SerializeField]
    private Text valueTextPopupAddValue;

    [SerializeField]
    private Text valueTextPopupConfirmation;

    [Header("Pages")]
    [SerializeField]
    private GameObject pageAddValue;

    [SerializeField]
    private GameObject pageConfirmation;

    private int currentValue;

    private void Awake()
    {
        // Fills both value texts with the zero amount before the first activation.
        UpdateCashValue(0);

        pageAddValue.SetActive(false);
        pageConfirmation.SetActive(false);

        confirmPopupAddValueButton.onClick.AddListener(() => OnConfirmPopupAddValueClick());
        cancelPopupAddValueButton.onClick.AddListener(() => OnCancelPopupAddValueClick());
        clearPopupAddValueButton.onClick.AddListener(() => OnClearPopupAddValueClick());
        confirmPopupConfirmationButton.onClick.AddListener(() => OnConfirmPopupConfirmationClick());
        cancelPopupConfirmationButton.onClick.AddListener(() => OnCancelPopupConfirmationClick());
    }

    // Open the pix in popup
    public override void Activate()
    {
        base.Activate();
        gameTerminal.hardwareControl.contextEnter(ControlContext.PIX_IN);
        // Each opening starts from zero on the add-value page.
        UpdateCashValue(0);

        pageAddValue.SetActive(true);
        pageConfirmation.SetActive(false);
    }

    // close the pix in popup
    public override void Disable()
    {
        base.Disable();
        gameTerminal.hardwareControl.contextExit(ControlContext.PIX_IN);

        pageAddValue.SetActive(false);
        pageConfirmation.SetActive(false);
    }

    // Confirm adding a new value to the cash
    public void OnConfirmPopupAddValueClick()
    {
        // A zero or negative amount keeps the user on the add-value page.
        if (currentValue <= 0)
        {
            return;
        }

        pageAddValue.SetActive(false);
        pageConfirmation.SetActive(true);
    }

    // Cancel adding a new value to the cash
    public void OnCancelPopupAddValueClick()
    {
        Disable();
        ClearCurrentValue();
    }

    // Reset the cash value to zero.
    public void OnClearPopupAddValueClick()
    {
        ClearCurrentValue();
    }

    // Confirm the new cash value
    public void OnConfirmPopupConfirmationClick()
    {
        Disable();
        // currentValue is passed to the QR screen before the state machine goes to
        // VALORE_TERMINAL, and it is kept until the next Activate or clear.
        gameTerminal.screenController.pixQRCodeScreen.SetModePixIn(currentValue);
        Cabinet.FSM.Go(CabinetState.VALORE_TERMINAL);
    }

    // Cancel the new cash value
    public void OnCancelPopupConfirmationClick()
    {
        // Returns to the add-value page and keeps the amount.
        pageAddValue.SetActive(true);
        pageConfirmation.SetActive(false);
    }

    // Helper method for formating the value
    private string FormatCash(int value)
    {
        // Inserts a space after the first character of the string that PulltabsUtility formats.
        return PulltabsUtility.FormatCash(value, false).Insert(1, " ");
    }

    private void ClearCurrentValue()
    {
        UpdateCashValue(0);
    }

    public void AddToValue(int value)
    {
        // Values add up: adding 500 and then 1000, starting from zero, gives 1500, shown on both
        // pages.
        UpdateCashValue(currentValue + value);
    }

    // Helper for updating all texts reflecting new cash value
    private void UpdateCashValue(int value)
    {
        currentValue = value;
        var formattedValue = FormatCash(currentValue);
        valueTextPopupAddValue.text = formattedValue;
        valueTextPopupConfirmation.text = formattedValue;
    }
}
