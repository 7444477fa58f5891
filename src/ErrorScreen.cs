/*
 * Error screen that shows the credit meter, can switch into a hardware-error layout with retry
 * buttons, and turns button presses into game events for other systems to act on.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.events;
using com.telbeno.common.utils;
using com.telbeno.cabinet.network;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ErrorScreen : GameTerminalScreen<ErrorScreen> {
    [SerializeField] Text submessage;
    [SerializeField] public TextMeshProUGUI credits;
    [SerializeField] Text retry;
    string initialRetryText;

    [Header("Buttons")]
    public GameObject buttonPanel;
    public Button retryStartHAL;
    public Button retryActivate;
    public Button performOfflineCashout;

    /// <summary>
    /// The retry label is captured on enable and restored on disable, so text changed while shown
    /// does not carry over.
    /// </summary>
    void OnEnable() {
        initialRetryText = retry.text;
    }

    void OnDisable() {
        retry.text = initialRetryText;
    }

    public void SetSubMessage(string msg) {
        submessage.text = msg;
    }

    /// <summary>
    /// Credits are filled before the base activation, formatted from cents by MoneyUtils.
    /// </summary>
    public override void Activate() {
        credits.text = "Créditos\n" + MoneyUtils.centsToDollarString(Cabinet.model.credit_meter);
        base.Activate();
    }

    public void ActivateAsHardwareError(string submsg, string title = "Falha na inicialização do hardware") {
        // The title argument becomes the message line; the screen title comes from the
        // capitalizing helper, with an empty string if it returns null.
        this.SetTitle(ErrorMessages.CapitalizeFirstLetter("erro") ?? "");
        this.SetMessage(title);
        this.SetSubMessage(submsg);
        EnableButtonPanel(true);
        base.Activate();
    }

    public void EnableButtonPanel(bool state) {
        buttonPanel.SetActive(state);
    }

    /// <summary>
    /// Hands off to the startup screen and then disables this one.
    /// </summary>
    public void OnRetryStartHAL() {
        Cabinet.gameEvents.dispatch(GameEventType.RETRY_START_HARDWARE);
        GameTerminal.Instance.screenController.startupScreen.Activate();
        Disable();
    }
    
    public void OnRetryStartSystem()
    {
        Cabinet.gameEvents.dispatch(GameEventType.RETRY_START_SYSTEM);
    }

    public void TryAutomaticRecover() {
        Cabinet.gameEvents.dispatch(GameEventType.HARDWARE_TRY_AUTO_RECOVER);
    }

    public void OnOfflineCashoutSucceeded()
    {
        Title.text = "Saque offline";
        status.text = "Saque offline realizado com sucesso";
        performOfflineCashout.gameObject.SetActive(false);
    }

    public void OnPerformCashout() {
        com.telbeno.cabinet.Cabinet.gameEvents.dispatch(GameEventType.TICKET_PRINT_REQUESTED);
    }

    public void OnPerformOfflineCashout() {
        com.telbeno.cabinet.Cabinet.gameEvents.dispatch(GameEventType.TICKET_PRINT_REQUESTED);
    }
}
