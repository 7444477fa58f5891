/*
 * Simulates a ticket printer by sending print and reset requests to the external simulator through
 * HardwareSimulatorBridge. It turns the simulator's replies into IOEvents and a tracked status. A
 * print arms a timer, a "ticket_printed" or "ticket_failed" reply stops it, and if the timer fires
 * first the print is reported as failed. Replies arrive on the bridge's receiver thread and the
 * timer fires on a thread-pool thread. The file also defines the status struct and helpers that
 * sort statuses into hard, soft and intermediate states.
 */
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.ticketprinter;
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace com.telbeno.common.io {
    public class TicketPrinterSimulator : ITicketPrinter
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(TicketPrinterSimulator));
        private String deviceName = "ticketprinter";
        private IOEventManager _eventManager;

        private Timer printTimer;
        /// <summary>
        /// The last status reported. It starts READY with code 0 and is replaced by most replies
        /// from the simulator.
        /// </summary>
        private TicketPrinterStatus currentStatus = new TicketPrinterStatus(TicketPrinterStatusType.READY, 0);
        private Action<String> _debugStatusCallback;

        #region HALInterface
        /// <summary>
        /// Runs a bridge call and turns any exception into the given failure event, with the
        /// exception as payload, so the exception does not reach the caller.
        /// </summary>
        private void handleIO(Action action, IOEventType fail)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                _eventManager.dispatch(fail, e);
            }
        }
        public Type configClass => typeof(object);

        public String capturePort => "";

        public object selectedConfigItem { get; private set; }

        /// <summary>
        /// Only the event manager is kept, and selectedConfigItem stays null. This must run before
        /// replies arrive, since they dispatch through _eventManager.
        /// </summary>
        public void initialize(IOEventManager eventManager, object cfg)
        {
            _eventManager = eventManager;
        }

        /// <summary>
        /// Each reply starts from a READY, code 0 status. Unless a case returns early, that status
        /// replaces currentStatus, so an unrecognised command head also resets the status to READY.
        /// </summary>
        public void onReceiveCommand(String[] command)
        {
            TicketPrinterStatus status = new TicketPrinterStatus(TicketPrinterStatusType.READY, 0);
            switch (command[0])
            {
                case "ticket_printed":
                    {
                        stopTimer();
                        status.type = TicketPrinterStatusType.READY;
                        status.code = 0;
                        _eventManager.dispatch(IOEventType.TICKET_PRINTED, null);
                        break;
                    }
                // Returns early, so currentStatus is kept and sent as the failure payload.
                case "ticket_failed":
                    {
                        stopTimer();
                        _eventManager.dispatch(IOEventType.TICKET_PRINT_FAILED, currentStatus);
                        return;
                    }
                case "receipt_printed":
                    {
                        status.type = TicketPrinterStatusType.READY;
                        status.code = 0;
                        _eventManager.dispatch(IOEventType.RECEIPT_PRINTED, null);
                        break;
                    }
                case "receipt_failed":
                    {
                        status.type = TicketPrinterStatusType.READY;
                        status.code = 0;
                        _eventManager.dispatch(IOEventType.RECEIPT_PRINT_FAILED, null);
                        break;
                    }
                case "status":
                {
                        // command[1] must be an exact TicketPrinterStatusType name, for example
                        // "status|ERROR_PAPER_JAM". An unknown name makes Enum.Parse throw; the
                        // receiver logs it, and currentStatus stays unchanged. The code becomes
                        // the enum's numeric value, except that ERROR_GENERIC gets a fixed code
                        // and message.
                        string state = command[1];
                        TicketPrinterStatusType statusType = (TicketPrinterStatusType)Enum.Parse(typeof(TicketPrinterStatusType), state);
                        status = new TicketPrinterStatus(statusType, (long)statusType);
                        if (statusType == TicketPrinterStatusType.ERROR_GENERIC)
                        {
                            status.code = 81;
                            status.errorMessage = "SYSTEM,VOLTAGE";
                        }
                        break;
                    }
            }
            // The debug callback fires only when the status type changes, not when only the code
            // does.
            if (currentStatus.type != status.type) {
                _debugStatusCallback?.Invoke(status.ToString());
            }
            currentStatus = status;
        }

        public void reset() {
            handleIO(() => {
                HardwareSimulatorBridge.instance.sendCommand(deviceName, "reset" , currentStatus.ToString());
            }, IOEventType.TICKET_RESET_FAILED);
        }

        /// <summary>
        /// Runs on a thread-pool thread when no reply came in time. The timer is stopped because
        /// System.Timers.Timer repeats by default, then a generic error with code -1 is dispatched.
        /// </summary>
        private void cancelTimeout(Object sender, ElapsedEventArgs e) {
            logger.INFO( LogCategory.TicketPrinter, "CANCELING PRINT TIMEOUT");
            stopTimer();
            _eventManager.dispatch(IOEventType.TICKET_PRINT_FAILED, new TicketPrinterStatus(TicketPrinterStatusType.ERROR_GENERIC, -1, "SYSTEM"));
        }

        private void stopTimer() {
            printTimer.Stop();
        }

        /// <summary>
        /// attach must run before print, since it creates printTimer and registers onReceiveCommand
        /// for "ticketprinter" replies.
        /// </summary>
        public void attach()
        {
            HardwareSimulatorBridge.instance.connect(deviceName, onReceiveCommand);
            printTimer = new Timer();
            printTimer.Elapsed += new ElapsedEventHandler(cancelTimeout);
        }

        /// <summary>
        /// Stops and drops the timer so a pending timeout cannot fire after detaching. print needs
        /// attach again after this.
        /// </summary>
        public void detach(bool waitForDispose = false)
        {
            if (printTimer != null) {
                printTimer.Stop();
                printTimer = null;
            }
            HardwareSimulatorBridge.instance.close(deviceName);
        }

        /// <summary>
        /// The timer starts before the send; with the default 30000 ms, no reply within 30 seconds
        /// ends in TICKET_PRINT_FAILED. If the send throws, internalPrint stops the timer and
        /// handleIO dispatches the failure instead.
        /// </summary>
        public void print(TicketPrinterOptions options, TicketInfo info)
        {
            printTimer.Interval = options.printTimeout;
            printTimer.Start();
            handleIO(() => {
                internalPrint("NORMAL", info, options);
            }, IOEventType.TICKET_PRINT_FAILED);
        }

        /// <summary>
        /// Packs the ticket into one field, for example "TYPE:NORMAL -
        /// BARCODE:42,AMOUNT:500,TIMESTAMP:&lt;time&gt;,Duplicate:False". On a send error the timer
        /// is stopped before rethrowing, so no timeout event follows.
        /// </summary>
        private void internalPrint(String type, TicketInfo info, TicketPrinterOptions options) {
                try
                {
                    HardwareSimulatorBridge.instance.sendCommand(deviceName, "print_ticket",
                        "TYPE:" + type +
                        " - BARCODE:" + info.barcode +
                        ",AMOUNT:" + info.amountInCents +
                        ",TIMESTAMP:" + info.timestamp +
                        ",Duplicate:" + info.reprint
                    );
                }
                catch (Exception e)
                {
                    stopTimer();
                    throw e;
                }           
        }

        public TicketPrinterStatus status()
        {
            // Returns a copy, since TicketPrinterStatus is a struct; later replies do not change a
            // value already returned.
            return currentStatus;
        }

        public void printReceipt(TicketPrinterOptions options, TicketDropInfo info)
        {
            handleIO(() =>
            {
                // Each receipt line becomes its own '|'-separated field after "print_receipt".
                HardwareSimulatorBridge.instance.sendCommand(deviceName, "print_receipt", "" + String.Join("|", info.lines));
            }, IOEventType.RECEIPT_PRINT_FAILED);
        }

        public void printPassFail(TicketPrinterOptions options, params String[] lines)
        {
            handleIO(() =>
            {
                HardwareSimulatorBridge.instance.sendCommand(deviceName, "print_receipt", "" + String.Join("|", lines));
            }, IOEventType.RECEIPT_PRINT_FAILED);
        }

        public String getVersion()
        {
            return "Simulator Version";
        }

        public void setDebugStatusCallback(Action<string> debugStatusCallback)
        {
            _debugStatusCallback = debugStatusCallback;
        }

        /// <summary>
        /// Sends a fixed test ticket with barcode 0 and amount 0. Unlike print, it arms no timeout,
        /// so only a reply reports the result.
        /// </summary>
        public void printTest(TicketPrinterOptions options)
        {
            TicketInfo info = new TicketInfo();
            info.barcode = 0L;
            info.amountInCents = 0;
            info.timestamp = DateTime.Now;
            info.reprint = false;
            handleIO(() => {
                internalPrint("TEST_TICKET", info, options);
            }, IOEventType.TICKET_PRINT_FAILED);
        }

        public void setDebugStatusCallback(Action<DateTime, string> action) {
        }

        public bool isAttached => true;
        #endregion

    }


    /// <summary>
    /// A value type, so each assignment copies type, code and message.
    /// </summary>
    public struct TicketPrinterStatus
    {
        public TicketPrinterStatusType type;
        public long code;
        public string errorMessage;

        public TicketPrinterStatus(TicketPrinterStatusType type, long code, string errorMessage = null)
        {
            this.type = type;
            this.code = code;
            this.errorMessage = errorMessage;
        }

        public override string ToString()
        {
            // Gives, for example, "status:ERROR_PAPER_LOW code:" followed by the code;
            // errorMessage is left out.
            return "status:" + Enum.GetName(typeof(TicketPrinterStatusType), type) + " code:" + code;
        }

        /// <summary>
        /// Paper low still allows printing; every other type, NOT_READY included, does not.
        /// </summary>
        public bool CanPrint { get => (type == TicketPrinterStatusType.READY || type == TicketPrinterStatusType.ERROR_PAPER_LOW); }
    }

    public class TicketPrinterStatusUtils
    {
        public static bool isHardError(TicketPrinterStatus status)
        {
            return (status.type == TicketPrinterStatusType.ERROR_OUT_OF_PAPER
                || status.type == TicketPrinterStatusType.ERROR_PAPER_JAM
                || status.type == TicketPrinterStatusType.ERROR_GENERIC);
        }

        /// <summary>
        /// Paper low is the only soft error, and CanPrint is still true for it.
        /// </summary>
        public static bool isSoftError(TicketPrinterStatus status)
        {
            return (status.type == TicketPrinterStatusType.ERROR_PAPER_LOW);
        }

        public static bool isSoftOrHardError(TicketPrinterStatus status)
        {
            return isSoftError(status) || isHardError(status);
        }

        /// <summary>
        /// These two types count as neither ready nor an error.
        /// </summary>
        public static bool isIntermediateState(TicketPrinterStatus status)
        {
            return (status.type == TicketPrinterStatusType.NOT_READY
                || status.type == TicketPrinterStatusType.SEARCHING_PRINTER);

        }
    }
}
