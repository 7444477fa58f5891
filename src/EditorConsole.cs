/*
 * Drives the in-game debug console panel. Once the game controller reports ready, Setup_Routine
 * fills three ModeSelectors (input mode, feature filter, local ticket) and hooks their change
 * events, and each selection is pushed to the game controller and summarized in previewOutput.
 * Changing input mode resets autoplay's last-ticket flag, hides the per-mode widgets and hands
 * DemoMode to the LocalSampleController as LocalSamples with a demo flag. Other buttons show or
 * hide the panel and its content, page the log text by half its height, toggle the autoplay panel
 * and the Graphy FPS meter, add test cash, and pin autoplay to the local ticket id while the
 * play-sample toggle is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using _Core._Scripts.Utility;


using com.telbeno.common.log;

using Tayx.Graphy;

using UnityEngine;
using UnityEngine.UI;

public class EditorConsole : Singleton<EditorConsole>
{
    private readonly ILog logger = LoggerFactory.getLogger(typeof(EditorConsole));

    [Header("Toggling")]
    [SerializeField] CanvasGroup group;
    [SerializeField] CanvasGroup toggle;
    [SerializeField] CanvasGroup content;

    [Header("Checkers")]
    [SerializeField] ModeSelector inputSelector;
    [SerializeField] ModeSelector featureFilter;
    [SerializeField] ModeSelector ticketSelector;
    [SerializeField] GameObject featureFilterTitle;
    [SerializeField] GameObject ticketSelectorTitle;

    [SerializeField] LocalSampleController localSampleController;

    [field: Header("SubHacks")]
    [field:SerializeField] public HackCustomEntryEditor CustomEntryEditor { get; private set; }
    [SerializeField] TicketJSONViewerController jsonViewerController;

    [Header("Outputs")]
    [SerializeField] Text previewOutput;
    [SerializeField] Text logOutput;
    [SerializeField] RectTransform logOutputRect;
    [SerializeField] GameObject scrollDownButton;
    [SerializeField] GameObject scrollUpButton;
    [SerializeField] GameObject scrollToTopButton;

    [SerializeField] Button playSampleButton;
    [SerializeField] Toggle playSampleToggle;

    float startHeight;
    float scrollAmount;

    TextAsset[] localTickets;
    AutoplayTerminal autoplayTerminal;
    GraphyManager graphyManager;

    AbstractGameController gameController => Singleton<AbstractGameController>.Instance;

    public bool IsHackWindowOpened { get; private set; }

    void Start()
    {
        // startHeight is the lowest allowed scroll position and scrollAmount is half the log rect
        // height, so a 400-unit rect moves 200 per step.
        startHeight = logOutputRect.anchoredPosition.y;
        scrollAmount = logOutputRect.sizeDelta.y / 2;

        // Setup waits for the game-ready event, since the selectors are filled from game
        // controller data.
        gameController.OnGameReadyEvent += GameController_OnGameReadyEvent;
    }

    private void GameController_OnGameReadyEvent()
    {
        StartCoroutine(Setup_Routine());
    }

    /// <summary>
    /// Warnings are skipped; exceptions drop the stack trace, and other types append it in
    /// parentheses on a new line.
    /// </summary>
    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Warning) return;

        if (type == LogType.Exception)
        {
            stackTrace = "";
        }
        else
        {
            stackTrace = "\n(" + stackTrace + ")";
        }

        Log(string.Format("[{0}] {1} {2}", type, condition, stackTrace));
    }    

    IEnumerator Setup_Routine()
    {
        string[] names = Enum.GetNames(typeof(InputMode));
        inputSelector.Setup(names);

        names = null;
        // Polls each frame until AllFeatures is non-null; the wait follows the read, so even a
        // ready list costs one end-of-frame wait.
        while (names == null)
        {
            names = gameController.LocalTicketController.AllFeatures;
            yield return YieldInstructionUtility.WaitForEndOfFrame;
        }

        featureFilter.Setup(names);

        localTickets = gameController.LocalTicketsSamples;
        names = new string[localTickets.Length];
        for (int i = 0; i < localTickets.Length; i++)
        {
            names[i] = localTickets[i].name;
        }
        ticketSelector.Setup(names);

        // Listeners are attached only after all three selectors have their options.
        SubscribeToCallbacks();

        inputSelector.SetMode((int)gameController.SelectedInputMode);

        List<TextAsset> localTicketsAsList = localTickets.ToList();
        TextAsset dummyTicket = gameController.DummyTicket;

        // Preselects the controller's dummy ticket when it is one of the samples (for example
        // index 2), and falls back to index 0 otherwise.
        int index = localTicketsAsList.Contains(dummyTicket) ? localTicketsAsList.IndexOf(dummyTicket) : 0;
        ticketSelector.SetMode(index);

        gameController.LocalTicketController.OnUpdate += changeTicket;
    }

    private void SubscribeToCallbacks()
    {
        inputSelector.onSelectionChange.AddListener(OnInputModeChange);
        featureFilter.onSelectionChange.AddListener(OnFilterChange);
        ticketSelector.onSelectionChange.AddListener(OnTicketChange);
    }

    void OnInputModeChange(int index)
    {
        InputMode mode = (InputMode)index;

        logger.DEBUG(LogCategory.GAME,  $"Setting game mode to: ", mode);

        Singleton<AutoplayTerminal>.Instance.WasOnLastTicket = false;

        // DemoMode is passed on as LocalSamples plus an isDemoMode flag, so SetInputMode here
        // never receives DemoMode.
        bool isDemoMode = false;
        if(mode == InputMode.DemoMode)
        {
            isDemoMode = true;
            mode = InputMode.LocalSamples;
        }
        // Every mode change hides the play-sample widgets and clears any autoplay ticket pin, and
        // only TicketDummy shows the ticket selector.
        playSampleToggle.gameObject.SetActive(false);
        playSampleButton.gameObject.SetActive(false);
        setFixedTicketOnAutoplay(false);
        localSampleController.onInputModeChange(mode, isDemoMode);

        featureFilterTitle.SetActive(false);
        featureFilter.gameObject.SetActive(false);
        jsonViewerController.SetActive(false);
        ticketSelectorTitle.SetActive(mode == InputMode.TicketDummy);
        ticketSelector.gameObject.SetActive(mode == InputMode.TicketDummy);

        gameController.SetInputMode(mode);
        UpdatePreview();
    }

    void OnFilterChange(int value)
    {
        // value indexes AllFeatures directly, which works because the filter options were built
        // from that same array in Setup_Routine.
        gameController.LocalTicketController.featureFilter = gameController.LocalTicketController.AllFeatures[value];
        UpdatePreview();
    }

    //ticket selector
    void OnTicketChange(int value)
    {
        // With no sample tickets, only the preview is refreshed.
        if (localTickets != null && localTickets.Length > 0)
        {
            gameController.SetDummyTicket(localTickets[value]);
        }

        UpdatePreview();
    }

    void UpdatePreview()
    {
        // Reads the selector rather than the game controller, so the preview can still show Demo
        // Mode.
        InputMode mode = (InputMode)inputSelector.SelectedIndex;

        previewOutput.text = mode switch
        {
            InputMode.Server => "Server - " + featureFilter.Selected,
            InputMode.LocalSamples => $"Local Samples (As3 Sample Checker)",
            InputMode.DemoMode => $"Demo Mode (Using Local Samples)",
            InputMode.TicketDummy => $"Ticket - " + ticketSelector.Selected,
            _ => "",
        };
    }    

    public void Toggle()
    {
        bool blockRaycasts = !group.blocksRaycasts;
        group.blocksRaycasts = blockRaycasts;
        // Each open or close sets content to match the window, so opening also restores content
        // hidden by ToggleContent.
        content.blocksRaycasts = group.blocksRaycasts;
        group.alpha = blockRaycasts ? 1 : 0;

        //needs to apply to left bar as well
        content.alpha = group.alpha;
        toggle.alpha = group.alpha;

        IsHackWindowOpened = blockRaycasts;
    }

    public void ToggleContent()
    {
        bool blockRaycasts = !content.blocksRaycasts;
        content.blocksRaycasts = blockRaycasts;
        content.alpha = blockRaycasts ? 1 : 0;
    }

    public void ScrollLogOutput(int value)
    {
        // Moves by scrollAmount times value, refuses any position below startHeight, then looks
        // one step further to show or hide the up buttons. Example: with startHeight 0, a step of
        // 200 and y at 200, value -1 moves to 0, and the lookahead of -200 hides both buttons.
        float newPos = logOutputRect.anchoredPosition.y + scrollAmount * value;

        //prevent
        if (newPos < startHeight)
        {
            return;
        }

        logOutputRect.anchoredPosition = new Vector2(logOutputRect.anchoredPosition.x, newPos);

        newPos = logOutputRect.anchoredPosition.y + scrollAmount * value;

        scrollUpButton.SetActive(newPos >= startHeight);
        scrollToTopButton.SetActive(newPos >= startHeight);
    }

    public void ScrollLogOutputToTop()
    {
        logOutputRect.anchoredPosition = new Vector2(logOutputRect.anchoredPosition.x, startHeight);
        scrollUpButton.SetActive(false);
        scrollToTopButton.SetActive(false);
    }

    public void ToggleAutoplay()
    {
        if (autoplayTerminal == null)
        {
            // Looked up once and cached, so later calls reuse the reference.
            autoplayTerminal = FindObjectOfType<AutoplayTerminal>();
        }
        autoplayTerminal?.Toggle();
    }

    public void ToggleFPSMeter()
    {
        if (graphyManager == null)
        {
            graphyManager = FindObjectOfType<GraphyManager>();
        }
        graphyManager?.ToggleActive();
    }

    public void AddCabinetCash()
    {
        string value = string.Empty;

        // With cabinet integration the cash goes to the cabinet whatever the input mode; otherwise
        // only LocalSamples and TicketDummy add cash to the player.
        if (GameTerminal.Instance.cabinetIntegration)
        {
            GameTerminal.Instance.addAutoplayCash(5000);
            return;
        }

        InputMode inputMode = gameController.SelectedInputMode;

        if (inputMode == InputMode.LocalSamples || inputMode == InputMode.TicketDummy)
        {
            value = $"Adding $50 to {inputMode} cash.";
            PulltabsPlayer.Instance.AddCashAmount(5000);
        }
    }

    public static void Log(string message)
    {
    }

    public void setFixedTicketOnAutoplay(bool fixedTicket)
    {
        // Searched on every call. Fixing parses idText into TicketId and leaves the previous value
        // when the text is empty, while unfixing clears it; Convert.ToInt32 throws on non-numeric
        // text.
        AutoplayTerminal autoplayTerminal = FindObjectOfType<AutoplayTerminal>();
        if(autoplayTerminal != null)
        {
            if (fixedTicket)
            {
                string idText = gameController.LocalTicketController.idText;
                if (!string.IsNullOrEmpty(idText))
                {
                    autoplayTerminal.TicketId = Convert.ToInt32(idText);
                }
            }
            else
            {
                autoplayTerminal.TicketId = null;
            }
        }
    }

    public void playLocalTicket()
    {
        // Convert.ToInt32 returns 0 for a null id and throws for empty or non-numeric text.
        gameController.PlayLocalGame(Convert.ToInt32(gameController.LocalTicketController.idText));
    }

    public void changeTicket()
    {
        // Re-pins autoplay on each ticket update only while the play-sample toggle is active and
        // enabled.
        if (playSampleToggle.isActiveAndEnabled)
        {
            setFixedTicketOnAutoplay(playSampleToggle.isOn);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // gameController reads the singleton afresh, so unsubscribing is skipped when the
        // controller is already gone.
        if (gameController != null)
        {
            gameController.OnGameReadyEvent -= GameController_OnGameReadyEvent;
            gameController.LocalTicketController.OnUpdate -= changeTicket;
        }
    }
}
