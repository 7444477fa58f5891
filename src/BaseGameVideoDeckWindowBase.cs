/*
 * Links a base game's controller and layout to the deck's wager toggles, cash and win texts, and a
 * menu button slaved to the main button bar. Start hooks the layout's output events and the
 * game-ready event. Once the game is ready, it pushes the current texts, hooks the remaining
 * controller events and toggle presses, and builds the toggles from the wager amounts. Pressing a
 * toggle either selects its wager or, when it is already selected, triggers play, and losing
 * interactivity grays out the wager and menu groups.
 */
using UnityEngine;
using System.Linq;
using com.telbeno.common.log;
using TMPro;


public class BaseGameVideoDeckWindowBase<GAMECONTROLLER, GAMELAYOUT, BUTTONBAR, POPUP> : GameVideoDeckWindowBase<GAMECONTROLLER, GAMELAYOUT, BUTTONBAR> where GAMECONTROLLER : AbstractGameController
                                                                                                                                       where GAMELAYOUT : AbstractGameLayout
                                                                                                                                       where BUTTONBAR : MainButtonBar
{
    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(BaseGameVideoDeckWindowBase<GAMECONTROLLER, GAMELAYOUT, BUTTONBAR, POPUP>));

    [Header("Button Bar")]
    [SerializeField] GenericButton                    menuButton;
    [SerializeField] WagerDeckToggleBase[]            wagerToggles;
    [SerializeField] TMP_Text                         cashText;
    [SerializeField] TMP_Text                         winText;
    [SerializeField] TMP_Text                         lastWinText;

    [Header("Groups")]
    [SerializeField] CanvasGroup                      wagerButtonsGroup;
    [SerializeField] CanvasGroup                      menuButtonGroup;

    [Header("Options")]
    [SerializeField] GenericButton                    hideSensitiveInfoButton;
        
    int                                    currentPrize;

    protected override void Start()
    {
        base.Start();

        lastWinText?.SetText(string.Empty);
        menuButton?.SetSlaveMode(buttonBar.MenuButton);

        gameLayout.OnCashOutputChangedEvent += GameLayout_OnCashOutputChangedEvent;
        gameLayout.OnWinOutputChangedEvent += GameLayout_OnWinOutputChangedEvent;

        hideSensitiveInfoButton?.onClick?.AddListener(OnTogglePrivateMode);

        // Controller events other than game-ready are hooked only in
        // GameController_OnGameReadyEvent, so changes that happen before the game is ready are not
        // seen here.
        gameController.OnGameReadyEvent += GameController_OnGameReadyEvent;
    }

    protected virtual void GameController_OnInputModeChangedEvent(InputMode inputMode)
    {
        UpdateWagerButtons();
    }

    void GameController_OnPlayStartEvent()
    {
        if (currentPrize > 0)
        {
            lastWinText?.SetText(currentPrize.FormatCash(false));
        }
    }

    /// <summary>
    /// Shows the stored prize, then stores this rollup's win. For wins of 50 and then 20, the first
    /// rollup shows nothing (the prize is still 0) and stores 50. The next play start and the
    /// second rollup both show 50, and then 20 is stored.
    /// </summary>
    void GameController_OnRollupEndedEvent()
    {
        if (currentPrize > 0)
        {
            lastWinText?.SetText(currentPrize.FormatCash(false));
        }
        currentPrize = gameLayout.currentWinValue;
    }

    void GameController_OnGameReadyEvent()
    {
        // Pulls the layout's current values so the texts are correct before any change event
        // arrives.
        this.GameLayout_OnWinOutputChangedEvent(gameLayout.winTextValue);
        this.GameLayout_OnCashOutputChangedEvent(gameLayout.cashTextValue);

        gameController.OnRollupEndedEvent += GameController_OnRollupEndedEvent;
        gameController.OnPlayStartEvent += GameController_OnPlayStartEvent;
        gameController.OnInputModeChangedEvent += GameController_OnInputModeChangedEvent;
        gameController.OnWagerChangeEvent += GameController_OnWagerChangeEvent;
        gameController.OnGameIdleEvent += GameController_OnGameIdleEvent;

        for (int i = 0; i < wagerToggles.Length; i++)
        {
            wagerToggles[i].OnWagerButtonPressed += OnWagerButtonPressed;
        }

        UpdateWagerButtons();
    }

    void GameController_OnGameIdleEvent()
    {
        // Only the first toggle found in the PLAYING state goes back to SELECTED.
        for (int i = 0; i < wagerToggles.Length; i++)
        {
            var wagerToggle = wagerToggles[i];

            if (wagerToggle.state == EButtonState.PLAYING)
            {
                wagerToggle.SetState(EButtonState.SELECTED);
                break;
            }
        }
    }

    protected virtual void GameController_OnWagerChangeEvent(int wager)
    {
        // A wager change resets the win text to a formatted zero and rebuilds the toggles.
        winText.SetText(0.FormatCash(false));
        this.UpdateWagerButtons();
    }

    /// <summary>
    /// Every toggle except the pressed one is reset to DEFAULT. If the pressed toggle is already
    /// SELECTED or PLAYING, it simulates a play click when the button bar allows one and becomes
    /// PLAYING. Otherwise it becomes SELECTED, plays its sound, and sets the wager index to the
    /// first position of its value in WagerAmounts.
    /// </summary>
    protected virtual void OnWagerButtonPressed(WagerDeckToggleBase pressedWagerButton)
    {
        for (int i = 0; i < wagerToggles.Length; i++)
        {
            WagerDeckToggleBase button = wagerToggles[i];

            if (pressedWagerButton != button)
            {
                button.SetState(EButtonState.DEFAULT);

                continue;
            }

            if (button == pressedWagerButton && (button.state == EButtonState.SELECTED || button.state == EButtonState.PLAYING))
            {
                if (buttonBar.CanExecutePlayButton())
                {
                    logger.PLAYER_DEBUG(GameLogCategory.VIDEO_DECK, "Clicked on video deck selected wager button, will excecute play");
                    buttonBar.ExecutePlaySimulateClick();
                    button.SetState(EButtonState.PLAYING);
                }

                continue;
            }

            logger.PLAYER_DEBUG(GameLogCategory.VIDEO_DECK, "Clicked on video deck wager button, will change wager");

            button.SetState(EButtonState.SELECTED);
            button.ExecuteWagerSound();

            // Array.IndexOf returns -1 when the value is not in WagerAmounts, and that -1 is
            // passed on unchanged.
            int wagerIndex = System.Array.IndexOf(gameController.WagerAmounts, button.wagerValue);

            gameController.ChangeWagerIndex(wagerIndex);
        }
    }

    protected override void OnInteractableValidationStateChange(bool interactionState)
    {
        base.OnInteractableValidationStateChange(interactionState);
        
        // The buttons are grayed out whenever the combined interactable and context state is
        // false.
        SetWagerButtonsGrayedOutState(!interactionState);
    }

    protected virtual void OnTogglePrivateMode()
    {
        SensitiveInfoManager.Instance?.TogglePrivateMode();
    }

    protected virtual void GameLayout_OnWinOutputChangedEvent(string value)
    {
        winText?.SetText(value);
    }

    protected virtual void GameLayout_OnCashOutputChangedEvent(string value)
    {
        cashText?.SetText(value);
    }
    
    /// <summary>
    /// Shows as many toggles as there are distinct wager amounts. Each shown toggle gets an amount,
    /// the highest prize from the paytable at that amount's index, and SELECTED if the amount
    /// equals the current wager.
    /// </summary>
    protected virtual void UpdateWagerButtons()
    {
        var lastAssignedWager = -1;

        int currentWager = gameController.CurrentWager;
        int count = gameController.WagerAmounts.Distinct().Count();

        for (int i = 0; i < this.wagerToggles.Length; i++)
        {
            this.wagerToggles[i].gameObject.SetActive(i < count);
        }

        for (int i = 0; i < this.wagerToggles.Length; i++)
        {
            WagerDeckToggleBase button = this.wagerToggles[i];
            
            // The first loop activates a leading run of toggles, so the first inactive toggle
            // marks the end of the run.
            if (!button.gameObject.activeSelf)
            {
                break;
            }

            button.SetValues(0, 0);
            button.SetEnabled(false);

            int wager = 0;

            for (int j = 0; j < gameController.WagerAmounts.Length; j++)
            {
                wager = gameController.WagerAmounts[j];
                // lastAssignedWager carries the last amount handed out, so toggles
                // receive ascending amounts. For example, amounts {1, 2, 2, 5} give toggles 1, 2
                // and 5.
                if (button.wagerValue == 0 && wager > lastAssignedWager)
                {
                    // Paytables is indexed by the same position j as WagerAmounts.
                    var prize = gameController.Paytables[j].GetHighestPrizeValue();
                    button.SetValues(wager, prize);
                    button.SetEnabled(true);
                    lastAssignedWager = wager;
                }
            }

            button.SetState((button.wagerValue == currentWager ? EButtonState.SELECTED : EButtonState.DEFAULT));
        }
    }

    protected virtual void SetWagerButtonsGrayedOutState(bool grayed)
    {
        wagerButtonsGroup.alpha = grayed ? 0.5f : 1;
        menuButtonGroup.alpha = grayed ? 0.5f : 1;
    }
}
