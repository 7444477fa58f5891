/*
 * Status dashboard, refreshed repeatedly while enabled. Each pass hides every log line and writes
 * the fixed status fields: power-on count, bill acceptor, drop door, printer and the four doors.
 * For each fault found, it looks up the latest matching event log and shows its date and text on
 * the next free line. Faults are a low battery, an open door, a jammed, cheated, detached or
 * failed bill acceptor, or a listed printer fault. statusText holds the fixed fields indexed by
 * the STATUS constants. statusTexts is a pool of log lines filled in order through statusCount.
 */
using com.telbeno.common.meters;
using UnityEngine;
using com.telbeno.cabinet;
using com.telbeno.cabinet.log;
using TMPro;

public class GeneralSubpanel : OperatorPanel
{
    IMeterAPI meterApi;

    /// <summary>
    /// Indexed by STATUS_POWER_ON through STATUS_DROP_DOOR, so it needs eight entries.
    /// </summary>
    public TextMeshProUGUI[] statusText;

    //Logs
    [SerializeField]
    private TextLabel[] statusTexts;
    /// <summary>
    /// Counts the log lines filled in the current pass. ClearStatusTexts resets it to 0.
    /// </summary>
    private int statusCount;

    const int STATUS_POWER_ON = 0;
    const int STATUS_BV = 1;
    const int STATUS_PRINTER = 2;
    const int STATUS_MAIN_DOOR = 3;
    const int STATUS_LOGIC_DOOR = 4;
    const int STATUS_BELLY_DOOR = 5;
    const int STATUS_CASHBOX_DOOR = 6;
    const int STATUS_DROP_DOOR = 7;

    com.telbeno.cabinet.network.CabinetStatusAnswer status;

    UnityEngine.Coroutine updateRoutine;

    void Awake()
    {
        meterApi = Cabinet.ramManager.Meters;
        // Clearing in Awake hides every pooled line before the first refresh.
        ClearStatusTexts();
    }

    void OnEnable()
    {
        updateRoutine = InvokeAlternatives.InvokeRepeating(this, 0, 0.3f, UpdateStatusMeters);
    }

    void OnDisable()
    {
        StopCoroutine(updateRoutine);
    }

    void UpdateStatusMeters()
    {
        // Clearing first restarts statusCount at 0, so lines from the previous pass don't remain
        // or push new ones down.
        ClearStatusTexts();

        statusText[STATUS_POWER_ON].text = meterApi.getMeterValue(SecureStorageKey.POWER_ON).ToString();

        for (int i = 0; i < Cabinet.HAL.battery.getBatteryCount(); i++)
        {
            if (Cabinet.HAL.battery.getBatteryStatus(i) != com.telbeno.common.battery.BatteryStatus.CORRECT)
            {
                // Batteries are shown 1-based: index 0 becomes "1" and "BATTERY 1 LOW".
                int batteryNumber = i + 1;
                SetNextStatusText(EventLog.LogType.HARDWARE, EventLog.LogCode.BATTERY_LOW,
                    string.Format("{0}", batteryNumber),
                    string.Format("BATTERY {0} LOW", batteryNumber));
            }
        }

        // The call order sets the order of door lines in the pool: belly, cashbox, logic, main.
        // They come after any battery lines.
        addDoorStatus(com.telbeno.common.model.DoorType.BELLY, STATUS_BELLY_DOOR);
        addDoorStatus(com.telbeno.common.model.DoorType.CASHBOX, STATUS_CASHBOX_DOOR);
        addDoorStatus(com.telbeno.common.model.DoorType.LOGIC, STATUS_LOGIC_DOOR);
        addDoorStatus(com.telbeno.common.model.DoorType.MAIN, STATUS_MAIN_DOOR);

        var billAcceptorStatus = Cabinet.HAL.billacceptor.status();
        statusText[STATUS_BV].text = LogHelper.billacceptorScreenMessage(billAcceptorStatus);
        if (billAcceptorStatus == com.telbeno.common.io.BillAcceptorStatus.ERROR_JAM ||
            billAcceptorStatus == com.telbeno.common.io.BillAcceptorStatus.CHEATED ||
            billAcceptorStatus == com.telbeno.common.io.BillAcceptorStatus.DETACHED ||
            billAcceptorStatus == com.telbeno.common.io.BillAcceptorStatus.FAILURE)
        {
            string message = LogHelper.billacceptorLogMessage(billAcceptorStatus);
            SetNextStatusText(EventLog.LogType.BILL_VALIDATOR, EventLog.LogCode.BILL_VALIDATOR_ERROR, message, "BILLACCEPTOR " + message);
        }

        // The drop door field is taken from the bill acceptor state: DETACHED shows OPENED, and
        // any other state shows CLOSED.
        bool isDetached = billAcceptorStatus == com.telbeno.common.io.BillAcceptorStatus.DETACHED;
        statusText[STATUS_DROP_DOOR].text = isDetached ? "OPENED" : "CLOSED";

        var printerStatus = Cabinet.HAL.ticketprinter.status();
        statusText[STATUS_PRINTER].text = PrinterHelper.printerStatusScreenMessage(printerStatus);

        // Only these printer states add a log line. Other states only update the printer field.
        switch (printerStatus.type)
        {
            case com.telbeno.common.io.TicketPrinterStatusType.SEARCHING_PRINTER:
            case com.telbeno.common.io.TicketPrinterStatusType.NOT_READY:
            case com.telbeno.common.io.TicketPrinterStatusType.OUT_OF_HEAD:
            case com.telbeno.common.io.TicketPrinterStatusType.ERROR_PAPER_JAM:
            case com.telbeno.common.io.TicketPrinterStatusType.UNKNOWN:
            case com.telbeno.common.io.TicketPrinterStatusType.ERROR_GENERIC:
                {
                    string printerMessage = PrinterHelper.printerStatusLogMessage(printerStatus, true);
                    SetNextStatusText(EventLog.LogType.TICKET_PRINTER, EventLog.LogCode.PRINTER_TILT, printerMessage, printerMessage);
                }
                break;
        }
    }

    void addDoorStatus(com.telbeno.common.model.DoorType doorType, int doorStatusTextIndex)
    {
        bool isOpen = Cabinet.HAL.doors.isOpen(doorType);
        if (isOpen)
        {
            // The text uses the string form of doorType, for example "MAIN DOOR OPEN". The same
            // text is used for the log lookup and for the label.
            string doorOpenText = doorType + " DOOR OPEN";
            SetNextStatusText(EventLog.LogType.SECURITY, EventLog.LogCode.DOOR_OPEN, doorOpenText, doorOpenText);
        }
        statusText[doorStatusTextIndex].text = isOpen ? "OPEN" : "CLOSED";
    }

    void ClearStatusTexts()
    {
        for (int i = 0; i < statusTexts.Length; i++)
        {
            statusTexts[i].gameObject.SetActive(false);
        }
        statusCount = 0;
    }

    void SetNextStatusText(EventLog.LogType logType, EventLog.LogCode code, string containinig, string status)
    {
        // Asks the event log for the latest entry matching the type, code and text. If none is
        // found, no line is added, so a fault with no logged event stays off the list.
        EventLog lastStatusLog = Cabinet.eventLogs.getLastEventTypeContaining(logType, code, containinig);
        if (lastStatusLog != null)
        {
            // Month/day, 24-hour time and an AM/PM designator, uppercased.
            string date = lastStatusLog.loggedDate.ToString("MM/dd HH:mm tt").ToUpper();

            // Fills the next free line and advances the counter, so the next fault found in this
            // pass goes below it.
            statusTexts[statusCount].SetLabelDesc(date, status);

            statusTexts[statusCount].gameObject.SetActive(true);
            statusCount++;
        }
    }
}
