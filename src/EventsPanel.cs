/*
 * Shows the cabinet's event logs one filter at a time, with 44 rows per page. Each side-menu
 * button activates the sub-panel at the same index in panels and runs the filter action at that
 * index, which sets selectedType and resets paging. DisplayCurrentPage fetches the slice for the
 * current page, and InnerDisplayCurrentPage rebuilds the rows under holder. Voucher logs are
 * fetched whole as one page. Historical logs are read from LogHelper into historicalLogs and paged
 * from that array.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using com.telbeno.cabinet;
using com.telbeno.cabinet.log;

public class EventsPanel : OperatorPanel
{
    [SerializeField] private OperatorSideMenu mainSideMenu;
    [SerializeField] private OperatorSideMenu thisSideMenu;

    [Header("Vertical Side Menu Buttons - Assign in order")]
    public List<Button> buttons;
    /// <summary>
    /// Filter actions in the same order as buttons, so index i of each list belongs to the same
    /// menu entry.
    /// </summary>
    List<System.Action> buttonActions;

    //filter panels
    [Header("Filter Subpanels - Assign in order")]
    public List<OperatorPanel> panels;
    /* 
        -Security
        -Cash
        -Bill Validator
        -Ticket Printer
        -Log & Vouchers
        -Hardware
        -Historical
     */

    [Header("Events:")]
    [SerializeField] private Transform holder;
    [SerializeField] private TextMeshProUGUI loading;
    EventLog[] displayingEvents;
    /// <summary>
    /// Sized for six log groups.
    /// </summary>
    EventLog[][] events = new EventLog[6][];
    EventLog.LogType selectedType;

    [Header("Pagination")]
    [SerializeField] private Button pageLeft;
    [SerializeField] private Button pageRight;
    [SerializeField] private TextMeshProUGUI paginationLabel;
    int currentPage = 0;
    int totalPages = 0;
    /// <summary>
    /// Also sets the offset step, so page n starts at event n * 44.
    /// </summary>
    int LINES_PER_PAGE => 44;

    [Header("Content display")]
    [SerializeField] private TextMeshProUGUI infoDisplay;
    /// <summary>
    /// Restored on every filter change, so details from a previous filter are not left on screen.
    /// </summary>
    const string DEFAULT_DISPLAY_MESSAGE = "Click on any line to show detailed content";

    [Header("Prefabs")]
    [SerializeField] private GameObject logHeader;
    [SerializeField] private GameObject logLine;

    [Header("Prefabs (One Column)")]
    [SerializeField] private GameObject logHeaderOneColumn;
    [SerializeField] private GameObject logLineOneColumn;

    /// <summary>
    /// Filled by SelectHistoricalLog and paged by DisplayCurrentPage in place of the cabinet's own
    /// logs.
    /// </summary>
    EventLog[] historicalLogs;

    private void Awake()
    {
        AddButtonsListeners();
    }

    private void AddButtonsListeners()
    {
        buttonActions = new List<System.Action>() { OnSecurityFilter, OnCashFilter, OnBillValidatorFilter, OnTicketPrinterFilter, OnLogVoucherFilter, OnHardwareFilter, OnHistoricalFilter };
        for (int i = 0; i < buttons.Count; i++)
        {
            // The lambda needs its own copy of the index, since a for-loop variable is shared by
            // every closure and would read as buttons.Count once the loop ends.
            int iLambda = i;
            buttons[iLambda].onClick.AddListener(() => 
            { 
                OnMenuButtonClick(buttons[iLambda]);
                buttonActions[iLambda]?.Invoke();
            });
        }

        pageLeft.onClick.AddListener(OnPageLeft);
        pageRight.onClick.AddListener(OnPageRight);
    }

    public void OnMenuButtonClick(Button btn)
    {
        OperatorMenuScreen.playBtnSound();
        SelectButton(btn);
        DisableAllPanels();
        infoDisplay.text = DEFAULT_DISPLAY_MESSAGE;
        // panels must follow the same order as buttons, because the button's index in buttons
        // picks the panel.
        panels[buttons.IndexOf(btn)].Activate();
    }

    void SelectButton(Button btn)
    {
        UnselectAllButtons();
        btn.image.color = new Color(1, 1, 1, 1);
    }

    void UnselectAllButtons()
    {
        foreach(Button b in buttons)
        {
            b.image.color = new Color(1, 1, 1, 0);
        }
    }

    public void DisableAllPanels()
    {
        foreach (OperatorPanel p in panels)
        {
            p.Disable();
        }
    }

    void ShowEventsMenu()
    {
        thisSideMenu.gameObject.SetActive(true);
        mainSideMenu.gameObject.SetActive(false);
    }

    public void OnBackClick()
    {
        OperatorMenuScreen.playBtnSound();
        thisSideMenu.Hide();

        // Deferred through InvokeAlternatives.Invoke, so the events menu is swapped back to the
        // main menu only after the hide has started.
        InvokeAlternatives.Invoke(this, 0.2f, () => 
        {
            ShowMainMenu();
        });
    }

    void ShowMainMenu()
    {
        thisSideMenu.gameObject.SetActive(false);
        mainSideMenu.gameObject.SetActive(true);
    }

    public override void Activate()
    {
        base.Activate();

        // This only highlights the first button and activates its panel, because the listener's
        // filter action does not run on a direct call, so the security logs are loaded explicitly
        // below.
        OnMenuButtonClick(buttons[0]);

        // The main menu is hidden first, and the events menu is shown after the 0.2 delay.
        mainSideMenu.Hide();

        InvokeAlternatives.Invoke(this, 0.2f, () => 
        {
            ShowEventsMenu();
        });

        OnSecurityFilter();
    }

    public override void Disable()
    {
        // Restores the main menu immediately, with no delay, so leaving the panel never leaves
        // both menus hidden.
        mainSideMenu.gameObject.SetActive(true);
        thisSideMenu.gameObject.SetActive(false);
        base.Disable();
    }

    public void OnSecurityFilter()
    {
        SelectLogType(EventLog.LogType.SECURITY);
    }

    public void OnCashFilter()
    {
        SelectLogType(EventLog.LogType.CASH);
    }

    public void OnBillValidatorFilter()
    {
        SelectLogType(EventLog.LogType.BILL_VALIDATOR);
    }

    public void OnTicketPrinterFilter()
    {
        SelectLogType(EventLog.LogType.TICKET_PRINTER);
    }

    public void OnLogVoucherFilter()
    {
        SelectVoucherLog();
    }

    public void OnHardwareFilter()
    {
        SelectLogType(EventLog.LogType.HARDWARE);
    }

    public void OnHistoricalFilter()
    {
        SelectHistoricalLog();
    }

    void SelectLogType(EventLog.LogType type)
    {
        loading.gameObject.SetActive(true);
        selectedType = type;

        var eventCount = Cabinet.eventLogs.eventLogsCountForType(selectedType);
        // Always counts at least one page. For example, 100 events give floor(100 / 44) + 1 = 3
        // pages.
        totalPages = Mathf.FloorToInt(eventCount / LINES_PER_PAGE) + 1;
        currentPage = 0;

        DisplayCurrentPage();
    }

    void SelectVoucherLog()
    {
        loading.gameObject.SetActive(true);
        selectedType = EventLog.LogType.VOUCHER;

        totalPages = 1;
        currentPage = 0;
        // Skips DisplayCurrentPage and its offset, because the whole voucher list is shown as a
        // single page.
        InnerDisplayCurrentPage(Cabinet.eventLogs.listVoucherAuditLogs());
    }

    void SelectHistoricalLog()
    {
        loading.gameObject.SetActive(true);
        selectedType = EventLog.LogType.HISTORICAL;

        List<string> lines = LogHelper.readHistoricalLog();
        historicalLogs = new EventLog[lines.Count];
        for (int i = 0; i < lines.Count; i++)
        {
            int currentIndex = lines.Count - 1 - i;
            historicalLogs[currentIndex] = new EventLog();
            historicalLogs[currentIndex].message = lines[i];
            historicalLogs[currentIndex].type = selectedType;
        }
        lines.Clear();

        // Length is an int, so the division already truncates. For example, 50 lines give 50 / 44
        // = 1, so 2 pages.
        totalPages = Mathf.FloorToInt(historicalLogs.Length / LINES_PER_PAGE) + 1;
        currentPage = 0;

        DisplayCurrentPage();
    }

    void ClearHolder()
    {
        foreach (Transform t in holder)
        {
            Destroy(t.gameObject);
        }
    }

    void DisplayCurrentPage()
    {
        bool isTypeHistorical = selectedType == EventLog.LogType.HISTORICAL;
        // The historical branch pages the local array, and every other type asks the cabinet by
        // type. Both use offset currentPage * 44, so page index 2 starts at event 88.
        EventLog[] logs = isTypeHistorical ? Cabinet.eventLogs.getEventLogs(historicalLogs, LINES_PER_PAGE, currentPage * LINES_PER_PAGE) : Cabinet.eventLogs.getEventLogs(selectedType, LINES_PER_PAGE, currentPage * LINES_PER_PAGE);
        InnerDisplayCurrentPage(logs);
    }

    void InnerDisplayCurrentPage(EventLog[] logs)
    {
        // Kept in a field so the current rows stay reachable after the method returns.
        displayingEvents = logs;

        ClearHolder();
        //spawn header
        bool isTypeHistorical = selectedType == EventLog.LogType.HISTORICAL;
        GameObject headerPrefab = !isTypeHistorical ? logHeader : logHeaderOneColumn;
        GameObject linePrefab = !isTypeHistorical ? logLine : logLineOneColumn;
        Instantiate(headerPrefab, holder);

        for (int i = 0; i < displayingEvents.Length; i++)
        {
            EventLog eventLog = displayingEvents[i];
            // Every row is subscribed to UpdateInfoDisplay, so clicking a line puts its message
            // into infoDisplay. ClearHolder destroys these rows on the next render.
            LogLine thisLogLine = Instantiate(linePrefab, holder).GetComponent<LogLine>();
            thisLogLine.onButtonClickEvent += UpdateInfoDisplay;
            thisLogLine.LoadWithEventLog(eventLog);
            // Passes 0 or 1 in turn, so adjacent rows get alternating colour types.
            thisLogLine.SetLineColorType(i % 2);
        }

        // Hidden only after every row is spawned, matching the SetActive(true) that each select
        // method makes first.
        loading.gameObject.SetActive(false);

        UpdatePaginationLabel();
    }

    private void UpdateInfoDisplay(string message)
    {
        infoDisplay.text = message;
    }

    public void OnFirstPage()
    {
        OperatorMenuScreen.playBtnSound();
        currentPage = 0;
        DisplayCurrentPage();
    }

    public void OnLastPage()
    {
        OperatorMenuScreen.playBtnSound();
        // Clamps to page 0 when no page count is set yet.
        currentPage = totalPages > 0 ? totalPages - 1 : 0;
        DisplayCurrentPage();
    }

    public void OnPageLeft()
    {
        OperatorMenuScreen.playBtnSound();
        // Stops at page 0, but the current page is still redrawn.
        if (currentPage - 1 >= 0) { currentPage--; }
        DisplayCurrentPage();
    }

    public void OnPageRight()
    {
        OperatorMenuScreen.playBtnSound();
        // Moves only while the next index currentPage + 1 is below totalPages. With 3 pages, index
        // 1 moves to 2, and at index 2 the check 4 <= 3 fails.
        if (currentPage + 2 <= totalPages) { currentPage++; }
        DisplayCurrentPage();
    }

    public void UpdatePaginationLabel()
    {
        // currentPage is zero-based, so one is added for display, and page index 0 of 3 reads "1 /
        // 3".
        paginationLabel.text = (currentPage + 1).ToString() + " / " + totalPages.ToString();
    }
}
