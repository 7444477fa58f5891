/*
 * Operator menu overlay: it pauses the game and shows a side menu whose buttons each open the
 * panel at the same index, and it handles hardware and game events for leaving. ActivateOverlay
 * saves and zeroes Time.timeScale, opens the first panel and enters the operator control context.
 * Disable exits that context and, if the menu is active, restores the time scale and closes the
 * panels. The cashout button, a panel's exit action or an active jackpot event can close the menu,
 * but the cashout button and the jackpot event do nothing while any panel reports an operation
 * that blocks exit.
 */
using System.Collections.Generic;
using com.telbeno.cabinet;
using com.telbeno.cabinet.events;
using com.telbeno.common.button;
using com.telbeno.common.io;
using com.telbeno.common.model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OperatorMenuScreen : GameTerminalScreen<OperatorMenuScreen>
{
    public static OperatorMenuScreen OperatorMenu { get; set; }

    [SerializeField] private TextMeshProUGUI systemTime;
    
    [SerializeField]
    private OperatorSideMenu sideMenu;
    [Header("Vertical Side Menu Buttons - Assign in order")]
    public List<Button> buttons;

    [Header("Screens - Assign in order")]
    public List<OperatorPanel> panels;

    [Header("Warning screen to toogle with messages")]
    [SerializeField] private WarningScreen warningScreen;

    [Header("Audio")]
    [SerializeField]
    private AudioSource audioSrc;

    public AudioClip generalButton;

    private void Awake()
    {
        // The static reference must be set before playBtnSound is called, since that method goes
        // through it.
        OperatorMenu = this;
        OperatorMenu.audioSrc.ignoreListenerVolume = true;
        AddButtonsListeners();
    }

    void OnEnable()
    {
        Cabinet.gameEvents.registerCallback(OnGameEvent);
        GameTerminal.Instance.screenController.jackpotScreen.sendScreenToBack();
        // Buttons whose name contains Point of Sale are shown only when a POS website URL is
        // configured; null and empty both hide them.
        if (Cabinet.model.pos_website_url == null || Cabinet.model.pos_website_url == string.Empty)
        {
            foreach (var button in buttons)
            {
                if (button.name.Contains("Point of Sale"))
                {
                    button.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            foreach (var button in buttons)
            {
                if (button.name.Contains("Point of Sale"))
                {
                    button.gameObject.SetActive(true);
                }
            }
        }
    }

    private void OnGameEvent(GameEvent gameEvent)
    {
        switch (gameEvent.EventType)
        {
            case GameEventType.ActiveJackpot:
                // An active jackpot is forwarded as OperatorBackToActiveJackpot with the same
                // data, which the case below handles by running each panel's exit handling.
                if (!shouldBlockMenuOperatorexit())
                {
                    Cabinet.gameEvents.dispatch(GameEventType.OperatorBackToActiveJackpot, gameEvent.Data);
                }
                break;
            case GameEventType.OperatorBackToActiveJackpot:
                handleExitOperatorMenu();
                break;
        }
    }

    private void handleExitOperatorMenu()
    {
        foreach (var panel in panels)
        {
            panel.handleExitFromOperatorMenu();
        }
    }

    void OnDisable()
    {
        Cabinet.gameEvents.unregisterCallback(OnGameEvent);
    }
 
    void AddButtonsListeners()
    {
        for (var i = 0; i < buttons.Count; i++)
        {
            // A per-iteration copy of i is needed: the lambdas would otherwise share the loop
            // variable and all see buttons.Count, indexing past the end.
            var iLambda = i;
            buttons[iLambda].onClick.AddListener(() =>
            {
                OnMenuButtonClick(buttons[iLambda]);
            });
        }
    }

    public override void ActivateOverlay()
    {
        CabinetUtils.UpdateEnrolledFlag();
        GameTerminal.Instance.screenController.enrollmentScreen.DisableEnrollPanel();
        lastTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        
        if (Cabinet.model.isJackpotProcessingAutomatically || Cabinet.status.jackpotScreenOpened)
        {
            // When a jackpot is processing or its screen is open, the time scale restored on exit
            // is taken from the jackpot screen instead of the value read above.
            lastTimeScale = GameTerminal.Instance.screenController.jackpotScreen.getTimeBeforePause();
        }
        
        base.ActivateOverlay();
        // Opens the first panel, so buttons and panels must not be empty.
        OnMenuButtonClick(buttons[0]);
        sideMenu.Show();
        LogHelper.saveHistoricalLog("OPERATOR MENU OPENED");
        hardwareControl.contextEnter(com.telbeno.cabinet.context.ControlContext.OPERATOR, OnControlEvent);
    }

    private void OnControlEvent(com.telbeno.cabinet.context.ControlEvent controlEvent)
    {
        if (controlEvent.type == com.telbeno.cabinet.context.ControlEventType.BUTTON_DOWN && controlEvent.action == ButtonAction.CASHOUT)
        {
            // Cashout is ignored while any panel has an operation that blocks exit.
            if (shouldBlockMenuOperatorexit())
            {
                return;
            }

            OnLogoutClick();
        }
    }

    private bool shouldBlockMenuOperatorexit()
    {
        foreach (var panel in panels)
        {
            if (panel.checkRunningOperationThatBlocksOperatorMenuExit())
            {
                return true;
            }
        }
        return false;
    }

    public void SetNewWarning(string warningMessage)
    {
        warningScreen?.SetWarning(warningMessage);
    }
 
    public override void Disable()
    {
        // The context is exited even when the menu is not active; the rest runs only for an active
        // menu.
        hardwareControl.contextExit(com.telbeno.cabinet.context.ControlContext.OPERATOR);
        if (IsActive)
        {
            Time.timeScale = lastTimeScale;
            DisableAllPanels();
            base.Disable();
            LogHelper.saveHistoricalLog("OPERATOR MENU CLOSED");
        }
    }
 
    private System.DateTime? lastTime = null;
    void Update()
    {
        var time = Cabinet.HAL.clock.getCurrentDatetime();
        // The label is rewritten only when the minute changes, or on the first frame.
        if (lastTime == null || time.Minute != lastTime.Value.Minute) {
            systemTime.text = time.ToString("MM/dd HH:mm");
            lastTime = time;
        }
        
        if (warningScreen.HasWarning)
        {
            warningScreen.ShowWarning();
        }
    }
 
    private float lastTimeScale;
 
    public static void playBtnSound()
    {
        OperatorMenu.audioSrc.PlayOneShot(OperatorMenu.generalButton);
    }
 
    public void OnMenuButtonClick(Button btn)
    {
        playBtnSound();
        SelectButton(btn);
        DisableAllPanels();
        
        // Buttons and panels are paired by index, so the lists must be in the same order; a button
        // missing from the list gives -1, and panels[-1] throws.
        var targetPanelIndex = buttons.IndexOf(btn);
        panels[targetPanelIndex].Activate();
        // true closes the menu without dispatching; false goes through OnLogoutClick, which also
        // dispatches OperatorBackToActiveJackpot.
        panels[targetPanelIndex].exitAction = (exitWithoutDispatchActions) =>
        {
            if (exitWithoutDispatchActions)
            {
                ExitWithoutDispatchActions();
            }
            else
            {
                OnLogoutClick();
            }
        };
    }
 
    public void OnLogoutClick()
    {
        ExitWithoutDispatchActions();
        Cabinet.gameEvents.dispatch(GameEventType.OperatorBackToActiveJackpot);
    }
    
    private void ExitWithoutDispatchActions()
    {
        playBtnSound();
        Disable();
    }
 
    public void DisableAllPanels()
    {
        foreach (OperatorPanel pnl in panels)
            pnl.Disable();
    }
 
    //Visualy deselects all the buttons to reset them with SelectButton()
    void UnselectAllButtons()
    {
        foreach (Button btn in buttons)
            btn.image.color = new Color(1, 1, 1, 0);
    }
 
    //Visualy selects the selecting button
    void SelectButton(Button target)
    {
        UnselectAllButtons();
        // Selected is opaque white, while unselected buttons are fully transparent.
        target.image.color = new Color(1, 1, 1, 1);
        
    }
}
