/*
 * Shows the result of a Pix withdraw request. Activate enters the PIX hardware context, resets the
 * view to a loading message with every button hidden, and calls Cabinet.network.pixWithdraw. The
 * answer comes back through WithdrawSucceded or WithdrawFailed, which decide which buttons appear.
 * From the loaded view the player can return to the lobby, open the change-key screen prepared
 * from the answer, or move on to the cash-out screen.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.network;
using com.telbeno.common.fsm;
using UnityEngine;
using UnityEngine.UI;

public class PixWithdrawScreen : GameTerminalScreen<PixWithdrawScreen>
{
    [Header("Value text references")]
    [SerializeField] Text subtitleText;
    [SerializeField] Text changeKeyButtonText;

    [Header("Action buttons")]
    [SerializeField] Button changeKeyButton;
    [SerializeField] Button backButton;
    [SerializeField] Button cashoutButton;

    private void Awake()
    {
        backButton.onClick.AddListener(() =>
        {
            OnBackClick();
        });

        changeKeyButton.onClick.AddListener(() =>
        {
            OnChangeKeyClick();
        });

        cashoutButton.onClick.AddListener(() =>
        {
            OnCashoutClick();
        });
    }


    public void WithdrawSucceded(PixWithdrawAnswer data)
    {
        SetTitle(data.title);
        SetMessage(data.GetMessagesWithLineBreaks());

        subtitleText.text = data.subtitle;
        subtitleText.gameObject.SetActive(true);

        backButton.gameObject.SetActive(true);
        changeKeyButton.gameObject.SetActive(true);
        cashoutButton.gameObject.SetActive(true);

        // Only the first entry of bntname is used. Its title labels the button, and its qrcodelink
        // with Cabinet.model.pixToken appended becomes the change-key screen's URL before that
        // screen is activated.
        changeKeyButtonText.text = data.bntname[0].title;
        gameTerminal.screenController.pixChangeKeyScreen.SetURL(data.bntname[0].qrcodelink + Cabinet.model.pixToken);
    }

    public void WithdrawFailed()
    {
        SetTitle("Error");
        SetMessage("Não foi possivel efetuar o saque, por favor tente novamente.");

        backButton.gameObject.SetActive(true);

        subtitleText.gameObject.SetActive(false);
        // On failure only the back button stays, so the lobby is the player's one way out.
        changeKeyButton.gameObject.SetActive(false);
        cashoutButton.gameObject.SetActive(false);
    }

    public override void Activate()
    {
        base.Activate();
        gameTerminal.hardwareControl.contextEnter(ControlContext.PIX, null);

        SetTitle("");
        subtitleText.text = "";
        subtitleText.gameObject.SetActive(true);
        backButton.gameObject.SetActive(false);

        SetMessage("Carregando...");

        changeKeyButton.gameObject.SetActive(false);
        cashoutButton.gameObject.SetActive(false);

        Cabinet.network.pixWithdraw();
    }

    public override void Disable()
    {
        // Disabling here does not change the cabinet state; OnBackClick does that itself after
        // Disable.
        base.Disable();

        gameTerminal.hardwareControl.contextExit(ControlContext.PIX);
    }

    public void OnBackClick()
    {
        Disable();

        Cabinet.FSM.Go(CabinetState.LOBBY);
    }

    public void OnChangeKeyClick()
    {
        // This screen is not disabled first, so the change-key screen opens while it is still
        // active.
        gameTerminal.screenController.pixChangeKeyScreen.Activate();
    }

    public void OnCashoutClick()
    {
        Disable();

        // Disable runs first, so the PIX context is exited before the cash-out screen takes over.
        gameTerminal.screenController.cashOutScreen.Activate();
    }
}
