/*
 * Drives the main game's button bar. Clicks on the play, wager, menu, help and autoplay buttons
 * become public events for other code to handle. The bar also keeps each button's Disabled and
 * Interactable flags in step with the wager range, the player's cash, play state and autoplay.
 * Awake fills the base buttons list with the menu, wager and help buttons and subscribes to ticket
 * events from GameTerminal, and Start adds the click listeners and the wager-change hook. The
 * play, autoplay and stop buttons stay out of that list and are handled by name in the overrides
 * and toggles.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using com.telbeno.cabinet;

public class MainButtonBar : ButtonBarBase
{
    [Header("General buttons references")]
    [SerializeField] protected GenericButton playButton;
    [SerializeField] protected GenericButton menuButton;
    [SerializeField] protected GenericButton increaseWagerButton;
    [SerializeField] protected GenericButton decreaseWagerButton;
    [SerializeField] protected GenericButton gameInfoButton;
    [SerializeField] protected GenericButton autoPlayButton;
    [SerializeField] protected GenericButton stopAutoPlayButton;

    public TextMeshProUGUI CurrentTicketId;

    [Header("Misc")]
    [SerializeField] protected GameObject[] fakeButtonGOs;
    [SerializeField] protected float buttonActiveStatusDelay;

    #region events
    public event System.Action OnPlayActionEvent;
    public event System.Action OnStopActionEvent;
    public event System.Action OnReturnToLobbyActionEvent;
    public event System.Action OnIncreaseWagerActionEvent;
    public event System.Action OnDecreaseWagerActionEvent;
    public event System.Action OnToggleHelpScreenActionEvent;

    #endregion

    public GenericButton MenuButton => menuButton;

    private bool isAutoPlayOn = false;

    public bool IsAutoPlayOn => isAutoPlayOn;

    public bool IsPlaying { get; private set; }

    /// <summary>
    /// Only the first MainButtonBar to run Awake becomes the instance; later ones still work but
    /// cannot be reached through it.
    /// </summary>
    public static MainButtonBar instance { get; private set; }

    private const string TICKET = "BILHETE: ";

    private bool isServer = false;

    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        // Play, autoplay and stop-autoplay are not added, so the base-class loops never touch
        // them.
        buttons.Add(menuButton);
        buttons.Add(increaseWagerButton);
        buttons.Add(decreaseWagerButton);
        buttons.Add(gameInfoButton);

        // Subscribing here needs GameTerminal.Instance to exist already; OnDestroy removes the
        // same three handlers.
        GameTerminal.Instance.OnServerTicketIdRecieved += SetCurrentTicketId;
        GameTerminal.Instance.OnLocalServerTicketRecieved += SetLocalServerTicketId;
        GameTerminal.Instance.OnLocalTicketIdRecieved += SetCurrentLocalTicketId;
    }

    private void SetCurrentTicketId()
    {
        var ticket = Newtonsoft.Json.Linq.JObject.Parse(GameTerminal.Instance.currentTicket)["ticket"];
        var ticketObject = Newtonsoft.Json.Linq.JObject.Parse(ticket?.ToString());
        string ticketId = ticketObject["id"]?.ToString();
        CurrentTicketId.text = TICKET + com.telbeno.cabinet.Cabinet.model.pixCurrentTicketID;

    }

    private void SetCurrentLocalTicketId()
    {
        CurrentTicketId.text = TICKET + GameTerminal.Instance.CurrentLocalTicketId.ToString();
    }
    private void SetLocalServerTicketId(string ticketId)
    {
        CurrentTicketId.text = TICKET + ticketId;
    }

    protected override void Start()
    {
        base.Start();
        // Hooked only when a game controller exists; the wager argument is ignored, and
        // UpdateWagerButtons rereads the state from the controller.
        AbstractGameController.IfInstanceNotNull(gameController => gameController.OnWagerChangeEvent += UpdateWagerButtons);
        // Autoplay starts off, so the fake buttons start hidden.
        SetFakeButtonGameobjectsActiveState(false);

        playButton?.onClick.AddListener(OnPlayAction);
        increaseWagerButton?.onClick.AddListener(IncreaseWager);
        decreaseWagerButton?.onClick.AddListener(DecreaseWager);
        menuButton?.onClick.AddListener(ReturnToLobby);
        gameInfoButton?.onClick.AddListener(ToggleHelpScreen);
        autoPlayButton?.onClick.AddListener(OnAutoPlayButtonClick);
        stopAutoPlayButton?.onClick.AddListener(OnStopAutoPlayButtonClick);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameTerminal.Instance.OnServerTicketIdRecieved -= SetCurrentTicketId;
        GameTerminal.Instance.OnLocalServerTicketRecieved -= SetLocalServerTicketId;
        GameTerminal.Instance.OnLocalTicketIdRecieved -= SetCurrentLocalTicketId;
        AbstractGameController.IfInstanceNotNull(gameController => gameController.OnWagerChangeEvent -= UpdateWagerButtons);
    }

    /// <summary>
    /// Disables decrease at the lowest wager, and disables increase at the highest wager or when
    /// the next wager costs more than the cash. Example with WagerAmounts {1, 2, 5, 10} and
    /// CashAmount 4: index 0 disables decrease; index 1 checks WagerAmounts[2] = 5 &gt; 4, so
    /// increase is disabled too; index 3 disables increase outright.
    /// </summary>
    protected virtual void UpdateWagerButtons(int wager = 0)
    {
        var gameController = AbstractGameController.Instance;
        var wagerIndex = gameController.WagerIndex;
        var lastWagerIndex = gameController.WagerAmounts.Length - 1;
        decreaseWagerButton.Disabled = wagerIndex == 0;
        if (wagerIndex == lastWagerIndex)
        {
            increaseWagerButton.Disabled = true;
            return;
        }
        increaseWagerButton.Disabled = gameController.WagerAmounts[wagerIndex + 1] >  AbstractGameController.Instance.CashAmount;
    }

    public override void SetButtonsEnabled(bool value)
    {
        for (var i = 0; i < buttons.Count; i++)
        {
            var button = buttons[i];
            if (button == null) { continue; }

            // Enabling hands the wager buttons to UpdateWagerButtons so the range and cash limits
            // still apply; disabling forces both off.
            if (button == decreaseWagerButton || button == increaseWagerButton)
            {
                if (value)
                {
                    UpdateWagerButtons();
                }
                else
                {
                    button.Disabled = true;
                }
            }
            else
            {
                button.Disabled = !value;
            }
        }
        if (!value)
        {
            // Play and autoplay are not in the list, so they are disabled through ToggleButtons,
            // which also clears IsPlaying; enabling leaves them as they are.
            ToggleButtons(false);
        }
        if (menuButton != null)
        {
            // With only one available game the menu stays disabled even when value is true,
            // matching the early return in ReturnToLobby.
            if (Cabinet.model.TotalAvaiableGames == 1)
            {
                menuButton.Disabled = true;
            }
        }
    }

    protected override void SetButtonsIteractable(bool value)
    {
        // The play button is handled here because it is not in the base list.
        if (playButton != null)
        {
            playButton.Interactable = value;
        }
        base.SetButtonsIteractable(value);
    }

    protected virtual void ToggleHelpScreen()
    {
        OnToggleHelpScreenActionEvent?.Invoke();
    }

    protected virtual void ReturnToLobby()
    {
        if (Cabinet.model.TotalAvaiableGames == 1)
        {
            return;
        }
        OnReturnToLobbyActionEvent?.Invoke();
    }

    protected virtual void IncreaseWager()
    {
        // GetComponent must find a WorldButtonBase on the button, or the PlaySfx call throws.
        increaseWagerButton?.GetComponent<WorldButtonBase>().PlaySfx();
        OnIncreaseWagerActionEvent?.Invoke();
    }

    protected virtual void DecreaseWager()
    {
        decreaseWagerButton?.GetComponent<WorldButtonBase>().PlaySfx();
        OnDecreaseWagerActionEvent?.Invoke();
    }

    protected virtual void OnPlayAction()
    {
        logger.PLAYER_DEBUG(GameLogCategory.BUTTON_BAR, "Processing OnPlayAction");
        // IsPlaying becomes true after the listeners run; it blocks ExecutePlaySimulateClick until
        // ToggleButtons(false) or DisableAutoPlay clears it.
        OnPlayActionEvent?.Invoke();
        playButton?.GetComponent<WorldButtonBase>().PlaySfx();
        IsPlaying = true;
    }

    protected void OnStopButtonClick()
    {
        OnStopActionEvent?.Invoke();
    }

    public virtual void ToggleButtons(bool value)
    {
        if (playButton != null)
        {
            playButton.Disabled = !value;
            if (!value)
            {
                IsPlaying = false;
            }
        }
        if (autoPlayButton != null)
        {
            autoPlayButton.Disabled = !value;
        }
        _ = PulltabsPlayer.Instance.CashAmount;
    }

    public void SetServerStatus(bool value)
    {
        isServer = value;
    }

    public virtual void ExecutePlaySimulateClick()
    {
        // Prevents a second simulated play click while a play is still in progress.
        if (IsPlaying)
        {
            return;
        }

        if (playButton != null)
        {
            logger.PLAYER_DEBUG(GameLogCategory.BUTTON_BAR, "Executing Play button simulate click");
            playButton.DoSimulateClick();
        }
    }

    public bool CanExecutePlayButton()
    {
        // Needs playButton to be assigned; returns true only when the button is both interactable
        // and not disabled.
        return playButton.Interactable == true && playButton.Disabled == false;
    }

    protected void OnAutoPlayButtonClick()
    {
        // Switches to the autoplay state first, then simulates a click on the play button.
        ToggleAutoPlayButtons(true);
        playButton.DoSimulateClick();
    }

    protected void OnStopAutoPlayButtonClick()
    {
        ToggleAutoPlayButtons(false);
    }

    private void ToggleAutoPlayButtons(bool isAutoPlayClicked)
    {
        if (CanExecutePlayButton())
        {
            // The autoplay button's Disabled flag follows the argument only while play is
            // currently possible; otherwise it keeps its state.
            autoPlayButton.Disabled = isAutoPlayClicked;
        }
        SetFakeButtonGameobjectsActiveState(isAutoPlayClicked);
        stopAutoPlayButton.gameObject.SetActive(isAutoPlayClicked);
        // The flag flips on every call, whatever the argument. DisableAutoPlay calls this only
        // while the flag is true, so that call leaves it false.
        isAutoPlayOn = !isAutoPlayOn;
    }
    public void DisableAutoPlay()
    {
        // Clearing IsPlaying lets ExecutePlaySimulateClick run again.
        if (IsPlaying)
        {
            IsPlaying = false;
        }
        if (isAutoPlayOn)
        {
            ToggleAutoPlayButtons(false);
        }
    }

    private void SetFakeButtonGameobjectsActiveState(bool value)
    {
        foreach (var obj in fakeButtonGOs)
        {
            obj.SetActive(value);
        }
    }

    internal void TogglePlayButton(bool enabled)
    {
        playButton.Disabled = !enabled;
    }
}
