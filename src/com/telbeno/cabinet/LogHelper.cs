/*
 * Turns cabinet hardware, printer, bill validator and voucher events into log records, and keeps a
 * daily historical text log. Most entry points build one message and send it to two places.
 * saveAuditLogEvent stamps an EventLog with the next id from nextIdLog and passes it to
 * Cabinet.ramManager. saveHistoricalLog appends a timestamped line to the current day's file. Cash
 * and voucher messages also get a second, bill validator audit record, and door changes also
 * update meters through MetersHelper. initializeHistoricalLog must open the writer before
 * historical lines can be written, and readHistoricalLog returns the lines of every historical
 * file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using com.telbeno.common.utils;
using com.telbeno.common.io;
using com.telbeno.common.events;
using com.telbeno.common.model;
using com.telbeno.common.meters;
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.io;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.common.clock;
using com.telbeno.common.log;

namespace com.telbeno.cabinet
{
    public static class LogHelper
    {
        /// <summary>
        /// Updates the door meter first, then writes one SECURITY audit record. The message is the
        /// door name plus the state: BELLY and open give "BELLY DOOR OPEN". A door type outside the
        /// four cases leaves just "OPEN" or "CLOSED".
        /// </summary>
        private static void logDoorStatusChange(DoorType doorType, bool open)
        {
            MetersHelper.incrementDoorsMeter(doorType, open);

            String doorStr = open ? "OPEN" : "CLOSED";
            EventLog.LogCode logCode = open ? EventLog.LogCode.DOOR_OPEN : EventLog.LogCode.DOOR_CLOSED;
            switch (doorType)
            {
                case DoorType.MAIN:
                    doorStr = "MAIN DOOR " + doorStr;
                    break;
                case DoorType.BELLY:
                    doorStr = "BELLY DOOR " + doorStr;
                    break;
                case DoorType.CASHBOX:
                    doorStr = "CASHBOX DOOR " + doorStr;
                    break;
                case DoorType.LOGIC:
                    doorStr = "LOGIC DOOR " + doorStr;
                    break;
            }

            saveAuditLogEvent(EventLog.LogType.SECURITY, logCode, doorStr);
        }

        /// <summary>
        /// Upper-cases the text before parsing, so "belly" maps to DoorType.BELLY. Anything
        /// Enum.TryParse rejects falls back to MAIN, so an unrecognised door is logged and metered
        /// as the main door.
        /// </summary>
        private static DoorType getDoorType(string doorTypeString)
        {
            DoorType res;
            if (Enum.TryParse(doorTypeString.ToUpper(), out res))
            {
                return res;
            }

            return DoorType.MAIN;
        }

        /// <summary>
        /// Routes an IOEvent by type. ioEvent.Data is read as a different type in each case: a door
        /// name via ToString, a HardwareEvent, a DateTime or a BatteryStatusChangeEvent. A Data
        /// object of another type throws at the cast. Event types not listed here are ignored.
        /// </summary>
        public static void processHardwareEventLogs(IOEvent ioEvent)
        {
            switch (ioEvent.EventType)
            {
                case IOEventType.DOOR_OPEN:
                    logDoorStatusChange(getDoorType(ioEvent.Data.ToString()), true);
                    break;

                case IOEventType.DOOR_CLOSED:
                    logDoorStatusChange(getDoorType(ioEvent.Data.ToString()), false);
                    break;


                case IOEventType.POWER_FAIL:
                    saveAuditLogEvent(EventLog.LogType.HARDWARE, EventLog.LogCode.HARDWARE_MISC, " A POWERFAIL CONDITION WAS MET");
                    saveHistoricalLog("POWERFAIL CONDITION HAPPENED");
                    break;

                case IOEventType.OVER_UNDER_TEMPERATURE:
                    saveAuditLogEvent(EventLog.LogType.HARDWARE, EventLog.LogCode.OVER_UNDER_TEMPERATURE, "IT WAS DETECTED AN ABNORMAL TEMPERATURE IN THE HARDWARE");
                    saveHistoricalLog("IT WAS DETECTED AN ABNORMAL TEMPERATURE IN THE HARDWARE");
                    break;

                case IOEventType.RESET:
                    HardwareEvent evet = (HardwareEvent)ioEvent.Data;
                    // Every reset gets an audit record. Only the three subtypes below also reach
                    // the historical log, stamped with the hardware's own eventTime rather than
                    // the current clock.
                    saveAuditLogEvent(EventLog.LogType.HARDWARE, EventLog.LogCode.RESET, "THE HARDWARE WAS RESET: " + evet.ToString());
                    switch (evet.eventType)
                    {
                        case HardwareEvent.HardwareEventType.RESET_POWERDOWN:
                            saveHistoricalLog("MACHINE POWER DOWN", evet.eventTime);
                            break;
                        case HardwareEvent.HardwareEventType.RESET_POWERUP:
                            saveHistoricalLog("MACHINE POWER UP", evet.eventTime);
                            break;
                        case HardwareEvent.HardwareEventType.IDLP_RESET:
                            saveHistoricalLog("MACHINE INTRUSION DETECTION SYSTEM RESET", evet.eventTime);
                            break;
                    }

                    break;

                case IOEventType.TIME_CHANGED:
                    DateTime newTime = (DateTime)ioEvent.Data;
                    // Audited only; no historical line is written for a time change.
                    saveAuditLogEvent(EventLog.LogType.SECURITY, EventLog.LogCode.TIME_CHANGED, "TIME CHANGED TO " + newTime.ToString());
                    break;

                case IOEventType.BATTERY_CHANGED:
                    BatteryStatusChangeEvent evt = (BatteryStatusChangeEvent)ioEvent.Data;
                    string statusMessage = "BATTERY " + evt.batteryNumber + " IS " + evt.status.ToString().ToUpper();
                    // Any status other than CORRECT is recorded with the BATTERY_LOW code.
                    EventLog.LogCode logCode = evt.status == BatteryStatus.CORRECT ? EventLog.LogCode.BATTERY_CORRECT : EventLog.LogCode.BATTERY_LOW;
                    saveAuditLogEvent(EventLog.LogType.HARDWARE, logCode, statusMessage);

                    // The tilt status is resent between the audit and historical writes whenever a
                    // battery changes state, whether it became correct or not.
                    GameTiltStatusSender.instance.sendTiltStatus();

                    saveHistoricalLog($"BATTERY {evt.batteryNumber} STATE CHANGED TO {evt.status.ToString().ToUpper()}");
                    break;
            }
        }

        /// <summary>
        /// Returns the stored id and stores id + 1, so ids rise by one per audit event. The lock
        /// makes the read and increment atomic only against other code locking the same object.
        /// </summary>
        public static int nextIdLog()
        {
            lock (Cabinet.model.currentIdLog)
            {
                int val = Cabinet.model.currentIdLog.Value;
                Cabinet.model.currentIdLog.Value = val + 1;
                return val;
            }
        }

        /// <summary>
        /// A reprint is logged as a duplicate and dated with reprintTimestamp; an original print
        /// uses ticket.timestamp. Either way the text is "PRINTED [DUPLICATE ]&lt;barcode&gt;:
        /// (&lt;amount&gt;)", with the amount from MoneyUtils.centsToDollarString upper-cased, and
        /// it goes to both logs through savePrinterLog.
        /// </summary>
        public static void saveTicketSuccessfullyPrintedLogs(TicketInfo ticket)
        {
            if (ticket.reprint)
            {
                savePrinterLog(string.Format("PRINTED DUPLICATE {0}: ({1})",
                    ticket.barcode,
                    MoneyUtils.centsToDollarString(ticket.amountInCents).ToUpper()),
                    ticket.reprintTimestamp);
            }
            else
            {
                savePrinterLog(string.Format("PRINTED {0}: ({1})",
                    ticket.barcode,
                    MoneyUtils.centsToDollarString(ticket.amountInCents).ToUpper()),
                    ticket.timestamp);
            }
        }

        /// <summary>
        /// Writes the same text to the historical log and as a TICKET_PRINTER audit record with the
        /// PRINTER_TILT code, both dated by the current clock.
        /// </summary>
        public static void savePrinterErrorLog(string errorMessage)
        {
            saveHistoricalLog(errorMessage);
            saveAuditLogEvent(EventLog.LogType.TICKET_PRINTER, EventLog.LogCode.PRINTER_TILT, errorMessage);
        }

        public static void savePrinterLog(string message)
        {
            savePrinterLog(message, GlobalClock.Now());
        }

        /// <summary>
        /// Both records share loggedDate. A caller-supplied time, such as a ticket's print time,
        /// therefore appears in the historical line and in the audit record alike.
        /// </summary>
        public static void savePrinterLog(string message, DateTime loggedDate)
        {
            saveHistoricalLog(message, loggedDate);
            saveAuditLogEvent(EventLog.LogType.TICKET_PRINTER, EventLog.LogCode.TICKET_PRINTER, message, loggedDate);
        }

        /// <summary>
        /// One bill produces three records: a CASH audit record, a historical line and a
        /// BILL_VALIDATOR audit record, so it consumes two audit ids. The stacked flag only changes
        /// the wording; stacked gives "BILL STACKED (&lt;amount&gt;)".
        /// </summary>
        public static void addBillValidatorCashInLog(int billValue, bool stacked = false)
        {
            string billOperation = "BILL " + (stacked ? "STACKED" : "INSERTED") + " (" + MoneyUtils.centsToDollarString(billValue).ToUpper() + ")";
            saveAuditLogEvent(EventLog.LogType.CASH, EventLog.LogCode.CASH_IN, billOperation);
            saveHistoricalLog(billOperation);
            saveBillValidatorAuditLog(billOperation);
        }

        public static void addBillOrVoucherInsertedLog()
        {
            addVoucherEventLog("BILL OR VOUCHER INSERTED");
        }

        public static void addBillOrVoucherRejectedLog()
        {
            addVoucherEventLog("BILL OR VOUCHER REJECTED");
        }

        public static void addVoucherNotConfirmedLog(string reason)
        {
            addVoucherEventLog("VOUCHER CONFIRM FAILED (" + reason + ")");
        }

        public static void addVoucherNotStackedLog(string reason)
        {
            addVoucherEventLog("VOUCHER STACK FAILED (" + reason + ")");
        }

        public static void addVoucherEscrowLog(long barcode)
        {
            addVoucherEventLog(string.Format("VOUCHER ESCROW ({0})", barcode));
        }

        public static void addVoucherStackedLog(int amount)
        {
            addVoucherEventLog("VOUCHER STACKED (" + MoneyUtils.centsToDollarString(amount).ToUpper() + ")");
        }

        /// <summary>
        /// Shared sink for the voucher and bill-or-voucher messages above. The same text goes to a
        /// CASH/CASH_IN audit record, then the historical log, then a BILL_VALIDATOR audit record.
        /// </summary>
        public static void addVoucherEventLog(string message)
        {
            saveAuditLogEvent(EventLog.LogType.CASH, EventLog.LogCode.CASH_IN, message);
            saveHistoricalLog(message);
            saveBillValidatorAuditLog(message);
        }

        /// <summary>
        /// Validator errors reach only the audit log here, prefixed "BILLACCEPTOR"; ERROR_JAM gives
        /// "BILLACCEPTOR JAM".
        /// </summary>
        public static void addBillValidatorErrorLog(BillAcceptorStatus status)
        {
            string msg = billacceptorLogMessage(status);
            saveAuditLogEvent(EventLog.LogType.BILL_VALIDATOR, EventLog.LogCode.BILL_VALIDATOR_ERROR, "BILLACCEPTOR " + msg);
        }

        /// <summary>
        /// Four error states get short labels, and any other status falls back to its enum member
        /// name. A value that names no member yields an empty string, because Enum.GetName returns
        /// null for it.
        /// </summary>
        public static string billacceptorLogMessage(BillAcceptorStatus status)
        {
            switch (status)
            {
                case BillAcceptorStatus.ERROR_GENERIC:
                    return "ERROR";
                case BillAcceptorStatus.ERROR_JAM:
                    return "JAM";
                case BillAcceptorStatus.ERROR_STACKER_FULL:
                    return "STACKER FULL";
                case BillAcceptorStatus.ERROR_STACKER_OPEN:
                    return "STACKER OPEN";
            }

            return Enum.GetName(typeof(BillAcceptorStatus), status) ?? "";
        }

        /// <summary>
        /// Collapses the status for display. The eight working states show "OK", the four error
        /// states reuse billacceptorLogMessage, and any other value shows "INVALID".
        /// </summary>
        public static string billacceptorScreenMessage(BillAcceptorStatus status)
        {
            switch (status)
            {
                case BillAcceptorStatus.ESCROW:
                case BillAcceptorStatus.BUSY:
                case BillAcceptorStatus.REJECTING:
                case BillAcceptorStatus.DISABLED:
                case BillAcceptorStatus.ENABLED:
                case BillAcceptorStatus.ACCEPTING:
                case BillAcceptorStatus.INITIALIZING:
                case BillAcceptorStatus.RETURNING:
                    return "OK";
                case BillAcceptorStatus.ERROR_JAM:
                case BillAcceptorStatus.ERROR_STACKER_FULL:
                case BillAcceptorStatus.ERROR_STACKER_OPEN:
                case BillAcceptorStatus.ERROR_GENERIC:
                    return billacceptorLogMessage(status);
            }

            return "INVALID";
        }

        public static void saveBillValidatorAuditLog(string message)
        {
            saveAuditLogEvent(EventLog.LogType.BILL_VALIDATOR, EventLog.LogCode.BILL_VALIDATOR, message);
        }

        /// <summary>
        /// open=true means the stacker was taken out and is logged with STACKER_OPEN; false logs
        /// STACKER_CLOSED. No historical line is written.
        /// </summary>
        public static void saveBillValidatorStackerAuditLog(bool open)
        {
            string message = open ? "BILL ACCEPTOR STACKER OR CASSETTE REMOVED" : "BILL ACCEPTOR STACKER REPLACED";
            EventLog.LogCode code = open ? EventLog.LogCode.STACKER_OPEN : EventLog.LogCode.STACKER_CLOSED;
            saveAuditLogEvent(EventLog.LogType.BILL_VALIDATOR, code, message);
        }

        /// <summary>
        /// Logged under CASH/CASH_IN with the amount from MoneyUtils.centsToDollarString; no
        /// historical line is written.
        /// </summary>
        public static void saveBillValidatorRejectedByTimeoutAuditLog(int bill)
        {
            saveAuditLogEvent(EventLog.LogType.CASH, EventLog.LogCode.CASH_IN, "Bill validator rejected " + MoneyUtils.centsToDollarString(bill) + " because the server has timeout");
        }

        public static void saveVoucherRejectedByTimeoutAuditLog(long barcode)
        {
            saveAuditLogEvent(EventLog.LogType.CASH, EventLog.LogCode.CASH_IN, string.Format("VOUCHER {0} rejected because the server has timeout", barcode));
        }

        public static void saveAuditLogEvent(EventLog.LogType logType, EventLog.LogCode code, String message)
        {
            saveAuditLogEvent(logType, code, message, GlobalClock.Now());
        }

        /// <summary>
        /// Each call takes a fresh id from nextIdLog, so ids follow call order even when loggedDate
        /// is earlier than now. The record goes only to Cabinet.ramManager.auditLogEvent, not to
        /// the historical file.
        /// </summary>
        public static void saveAuditLogEvent(EventLog.LogType logType, EventLog.LogCode code, string message, DateTime loggedDate)
        {
            EventLog auditLog = new EventLog();
            auditLog.id_log = nextIdLog();
            auditLog.type = logType;
            auditLog.code = code;
            auditLog.message = message;
            auditLog.loggedDate = loggedDate;

            Cabinet.ramManager.auditLogEvent(auditLog);
        }

        #region Historical Log

        public class HistoricalLog
        {
            public DateTime timestamp;
            public string message;
        }

        /// <summary>
        /// saveHistoricalLog holds this around the day check, any reopen and the write. Concurrent
        /// callers therefore do not interleave lines or roll the file over twice.
        /// </summary>
        static object historicalLock = new object();

        /// <summary>
        /// Time at which the open historical file was created. saveHistoricalLog compares its day
        /// of year with the clock to decide when to start a new file.
        /// </summary>
        static DateTime historicalLogDate { get; set; }
        static StreamWriter historicalLogWriter { get; set; }

        /// <summary>
        /// Records the current time and opens a new "historical" file for it through
        /// FileUtils.createLogFile. saveHistoricalLog calls this again on a day change, after
        /// closing the previous writer.
        /// </summary>
        public static void initializeHistoricalLog()
        {
            historicalLogDate = GlobalClock.Now();
            var writerStream = FileUtils.createLogFile("historical", historicalLogDate);
            historicalLogWriter = new StreamWriter(writerStream);
        }

        /// <summary>
        /// Does nothing when no writer has been opened yet; errors from Close are swallowed.
        /// </summary>
        public static void closeHistoricalLog()
        {
            if (historicalLogWriter != null)
            {
                try
                {
                    historicalLogWriter.Close();
                }
                catch (Exception e)
                {
                    //ignored
                }
            }
        }

        public static void saveHistoricalLog(string message)
        {
            saveHistoricalLog(message, GlobalClock.Now());
        }

        /// <summary>
        /// The file is chosen by the current clock, while the line carries the caller's timestamp.
        /// A line dated yesterday but written after midnight therefore lands in today's file. Any
        /// exception, including one from a writer that was never opened, is caught, so the message
        /// is dropped rather than thrown to the caller.
        /// </summary>
        public static void saveHistoricalLog(string message, DateTime timestamp)
        {
            lock (historicalLock)
            {
                try
                {
                    DateTime now = GlobalClock.Now();
                    // Only the day of year is compared. A file opened on day 120 rolls over on the
                    // first write of day 121.
                    if (historicalLogDate.DayOfYear != now.DayOfYear)
                    {
                        closeHistoricalLog();
                        initializeHistoricalLog();
                    }

                    // Lines read "MM/dd/yyyy - HH:mm:ss.fff - message": month first, 24-hour time,
                    // milliseconds.
                    var log = timestamp.ToString("MM/dd/yyyy - HH:mm:ss.fff");
                    historicalLogWriter.WriteLine(log + " - " + message);
                    // Flushing after every line puts it on disk at once, so readHistoricalLog sees
                    // it while the writer stays open.
                    historicalLogWriter.Flush();
                }
                catch (Exception e)
                {
                    //ignored
                }
            }
        }

        /// <summary>
        /// Concatenates every file in LoggerFactory.logDirectory whose name starts with
        /// "historical", sorted by path. Lines come out in file-name order, and each file keeps its
        /// own line order. No matching files give an empty list.
        /// </summary>
        public static List<string> readHistoricalLog()
        {
            List<string> lines = new List<string>();

            var filePaths = Directory.GetFiles(LoggerFactory.logDirectory, "historical*.*").ToList();
            filePaths.Sort();

            foreach (var filePath in filePaths)
            {
                var fileLines = FileUtils.ReadAllLinesSharedSafe(filePath);
                lines.AddRange(fileLines);
            }

            return lines;
        }

        /// <summary>
        /// Compares statuses[0] (previous) with statuses[1] (current) and writes one historical
        /// line for each compared field that changed, worded from the current value. The array
        /// needs at least two elements, and printerSearching and billStackedNotConfirmedInServer
        /// are not compared. For example, main door false to true plus paper low true to false
        /// gives "MAIN DOOR OPENED", then "PRINTER PAPER LOW CLEARED".
        /// </summary>
        public static void addHistoricalLog(TiltStatus[] statuses)
        {
            if (statuses[0].openDoorBelly != statuses[1].openDoorBelly)
            {
                saveHistoricalLog("BELLY DOOR " + (statuses[1].openDoorBelly ? "OPENED" : "CLOSED"));
            }

            if (statuses[0].openDoorCashbox != statuses[1].openDoorCashbox)
            {
                saveHistoricalLog("CASHBOX DOOR " + (statuses[1].openDoorCashbox ? "OPENED" : "CLOSED"));
            }

            if (statuses[0].openDoorLogic != statuses[1].openDoorLogic)
            {
                saveHistoricalLog("LOGIC DOOR " + (statuses[1].openDoorLogic ? "OPENED" : "CLOSED"));
            }

            if (statuses[0].openDoorMain != statuses[1].openDoorMain)
            {
                saveHistoricalLog("MAIN DOOR " + (statuses[1].openDoorMain ? "OPENED" : "CLOSED"));
            }

            if (statuses[0].printerNotReady != statuses[1].printerNotReady)
            {
                saveHistoricalLog("PRINTER " + (statuses[1].printerNotReady ? "NOT READY" : "READY"));
            }

            if (statuses[0].printerPaperLow != statuses[1].printerPaperLow)
            {
                saveHistoricalLog("PRINTER PAPER " + (statuses[1].printerPaperLow ? "LOW" : "LOW CLEARED"));
            }

            if (statuses[0].printerPaperJam != statuses[1].printerPaperJam)
            {
                saveHistoricalLog("PRINTER PAPER " + (statuses[1].printerPaperJam ? "JAM" : "JAM CLEARED"));
            }

            if (statuses[0].printerPaperOut != statuses[1].printerPaperOut)
            {
                saveHistoricalLog("PRINTER PAPER " + (statuses[1].printerPaperOut ? "OUT" : "OUT CLEARED"));
            }

            // Clearing printerError writes nothing; only the change to true is logged, together
            // with printerErrorMessage.
            if (statuses[1].printerError && statuses[0].printerError != statuses[1].printerError)
            {
                saveHistoricalLog("PRINTER ERROR: " + statuses[1].printerErrorMessage);
            }

            if (statuses[0].billAcceptorError != statuses[1].billAcceptorError)
            {
                saveHistoricalLog("BILL ACCEPTOR " + (statuses[1].billAcceptorError ? "HAS AN ERROR" : "ERROR CLEARED"));
            }

            if (statuses[0].billAcceptorJam != statuses[1].billAcceptorJam)
            {
                saveHistoricalLog("BILL ACCEPTOR " + (statuses[1].billAcceptorJam ? "IS JAMMED" : "JAM CLEARED"));
            }

            if (statuses[0].billAcceptorStackerFull != statuses[1].billAcceptorStackerFull)
            {
                saveHistoricalLog("BILL ACCEPTOR STACKER " + (statuses[1].billAcceptorStackerFull ? "FULL" : "EMPTY"));
            }

            if (statuses[0].billAcceptorStackerOpen != statuses[1].billAcceptorStackerOpen)
            {
                saveHistoricalLog("BILL ACCEPTOR STACKER " + (statuses[1].billAcceptorStackerOpen ? "REMOVED" : "REPLACED"));
            }
        }
        #endregion


    }
}
