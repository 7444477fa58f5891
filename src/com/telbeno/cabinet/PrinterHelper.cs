/*
 * Builds, stores, prints and confirms voucher tickets for cashouts and jackpots.
 * configureLastTicket works out the barcode and amount, builds the ticket with createTicket from
 * the site config, and stores it both as the last ticket and as a type-specific copy, all marked
 * unconfirmed in the server. printLastTicket then audit-logs and prints it, and
 * updateSuccessPrintStats or updateFailedPrintStats record the outcome.
 * confirmToServerTicketWasPrinted and confirmLastPrintedTicket report the print and set the
 * confirmed flags, while checkAndUpdatePendingTicket decides which stored ticket to reinstate when
 * one is pending. The reprint flag, set after a successful print, makes later prints skip the
 * voucher audit log.
 */
using System;
using com.telbeno.cabinet.context;
using com.telbeno.common.clock;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.ticketprinter;
using com.telbeno.common.utils;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.network;
using com.telbeno.cabinet.compliance;

namespace com.telbeno.cabinet {
    public class PrinterHelper {
        private static readonly ILog logger = LoggerFactory.getLogger (typeof (PrinterHelper));
        /// <summary>
        /// Extra characters passed as allowed to StringUtil.onlyAlphanumeric: space, hyphen, comma
        /// and period.
        /// </summary>
        private static char[] allowedChars = new char[] { ' ', '-', ',', '.' };

        /// <summary>
        /// Requires currentSiteConfig.Value to be set, which configureLastTicket checks before
        /// calling. Serial number and alias go through StringUtil.padStringToSize(12, ...) before
        /// sanitizing, and city, state and zip are joined as city/state/zip. A null or blank
        /// voucher_line1 falls back to the fixed void-after-business-day text. Every ticket gets
        /// ticketNumber 1 and the GlobalClock time.
        /// </summary>
        public static TicketInfo createTicket (TicketType type, TicketLayout layout, long barcode, int amountInCents) {
            DateTime timeLocal = GlobalClock.Now ();

            SiteConfigAnswer currentSiteConfig = Cabinet.model.currentSiteConfig.Value;
            string charity_name = sanitizeForJsonAndPrinter (currentSiteConfig.charity_name) ?? "";
            string serialNumber = sanitizeForJsonAndPrinter (StringUtil.padStringToSize (12, Cabinet.model.serial_number.Value));
            string alias = sanitizeForJsonAndPrinter (StringUtil.padStringToSize (12, Cabinet.model.alias.Value));
            string site_name = sanitizeForJsonAndPrinter (currentSiteConfig.site_name) ?? "";
            string site_location = sanitizeForJsonAndPrinter (currentSiteConfig.site_city) + "/" + sanitizeForJsonAndPrinter (currentSiteConfig.site_state) + "/" + sanitizeForJsonAndPrinter (currentSiteConfig.site_zip);
            string voucher_line1 = (currentSiteConfig.voucher_line1 == null || string.IsNullOrEmpty (currentSiteConfig.voucher_line1.Trim ())) ? "Ticket Void after business day" : sanitizeForJsonAndPrinter (currentSiteConfig.voucher_line1);

            return new TicketInfo (
                type,
                layout,
                ticketNumber: 1,
                alias,
                site_name,
                site_location,
                charity_name,
                serialNumber,
                voucher_line1,
                barcode: barcode,
                _amountInCents: amountInCents,
                timestamp: timeLocal);
        }

        private static string sanitizeForJsonAndPrinter (string text) {
            //Used to avoid problems to send to JSON and also to use with printer
            return StringUtil.onlyAlphanumeric (text, allowedChars);
        }

        /*This is here because unity does not have an specific context for FSM.context.ShowCall. If we implement it of the main ScreenContext.cs, then it needs to
         * be added in CollectLogic which uses the inputCollector each frame. Instead, we do it this way to process it immediately in main thread.*/
        internal static void showTicketPrintInScreen () {


            Cabinet.gameEvents.dispatch (GameEventType.GAME_SHOW_UNPRINTED_TICKET, Cabinet.model.lastTicketPrinted.Value);

        }

        /// <summary>
        /// lastTicketPrinted must already hold a ticket. A zero-amount ticket is refused with
        /// TICKET_PRINT_FAIL. Otherwise the audit log and the optional scheduled-to-print event go
        /// out before the printer call, so they are recorded even if printing then fails.
        /// </summary>
        public static void printLastTicket (bool showTicketInfo = true) {
            var ticket = Cabinet.model.lastTicketPrinted.Value;
            if (ticket.amountInCents == 0) {
                //we should NEVER allow same amount to be printed
                logger.ERROR (LogCategory.TICKET, "TRIED TO PRINT A 0 DOLAR TICKET! ", ticket);
                Cabinet.ioEvents.dispatch (IOEventType.TICKET_PRINT_FAIL);
                return;
            }
            savePrintAuditLog (showTicketInfo);

            logger.DEBUG (LogCategory.PRINTER, "PRINTING", ticket);
            Cabinet.HAL.ticketprinter.print (new TicketPrinterOptions (), ticket);
        }

        /// <summary>
        /// Returns false without touching the model for an unsupported type, a jackpot without a
        /// jackpot play summary, or missing site config. Example: CASHOUT with credit_meter 1250
        /// gives a 1250-cent ticket under nextVoucherToken. JACKPOT with balance[1] 500 and
        /// balance[2] 2500 gives 2000 cents under nextJackpotVoucherToken.
        /// </summary>
        public static bool configureLastTicket (TicketType ticketType, int creditsToAdd = 0) {
            logger.DEBUG (LogCategory.PRINTER, "Ticket print scheduled.");
            long barcode = 0;
            int amount = 0;
            if (ticketType == TicketType.CASHOUT) {
                barcode = Cabinet.model.nextVoucherToken.Value;
                amount = Cabinet.model.credit_meter;
            } else if (ticketType == TicketType.JACKPOT) {
                if (Cabinet.model.lastPlaySummary != null && Cabinet.model.lastPlaySummary.Value.Jackpot == true) {
                    barcode = Cabinet.model.nextJackpotVoucherToken.Value;
                    amount = Cabinet.model.lastPlaySummary.Value.balance[2] - Cabinet.model.lastPlaySummary.Value.balance[1];
                } else {
                    string json = Cabinet.model.lastPlaySummary != null ? JsonUtils.toJson (Cabinet.model.lastPlaySummary.Value) : "";
                    logger.ERROR (LogCategory.PRINTER, "Invalid ticket: " + json);
                    return false;
                }
            } else {
                logger.ERROR (LogCategory.PRINTER, "UNSUPPORTED TYPE");
                return false;
            }

            if (Cabinet.model.siteConfig == null || Cabinet.model.currentSiteConfig.Value == null) {
                logger.ERROR (LogCategory.PRINTER, "No Site config information");
                return false;
            }

            TicketLayout layout = TicketLayout.FULL_PAPER;

            var ticket = createTicket (ticketType, layout, barcode, amount);
            // creditsToAdd is applied after createTicket, so it raises the amount for either type;
            // with the default 0 the amount is unchanged.
            ticket.amountInCents = ticket.amountInCents + creditsToAdd;
            if (ticketType == TicketType.CASHOUT) {

                Cabinet.model.lastCashoutTicketPrinted.Value = ticket;
                Cabinet.model.lastCashoutTicketPrintedConfirmedInServer.Value = false;
            } else {

                Cabinet.model.lastJackpotTicketPrinted.Value = ticket;
                Cabinet.model.lastJackpotTicketPrintedConfirmedInServer.Value = false;
            }
            // Both the type-specific copy and lastTicketPrinted start unconfirmed;
            // confirmLastPrintedTicket sets them back by barcode match.
            Cabinet.model.lastTicketPrinted.Value = ticket;
            Cabinet.model.lastTicketPrintedConfirmedInServer.Value = false;
            return true;
        }

        /// <summary>
        /// If the last ticket is already confirmed, the pending one must be an unconfirmed cashout
        /// copy or, failing that, an unconfirmed jackpot copy, which becomes lastTicketPrinted
        /// again. If neither qualifies, the cabinet enters the secure-storage-corrupted state and
        /// false is returned. An unconfirmed last ticket is kept as it is.
        /// </summary>
        public static bool checkAndUpdatePendingTicket () {
            if (Cabinet.model.hasPendingTicket) {
                //If we lost connection and the Ticket was not saved by the server
                //we should printed again and even at this moment I don't know
                //if the voucher set with false on server
                if (Cabinet.model.lastTicketPrintedConfirmedInServer.Value) {
                    if (!Cabinet.model.lastCashoutTicketPrintedConfirmedInServer.Value && Cabinet.model.lastCashoutTicketPrinted.Value != null) {
                        Cabinet.model.lastTicketPrinted.Value = Cabinet.model.lastCashoutTicketPrinted.Value;
                    } else if (!Cabinet.model.lastJackpotTicketPrintedConfirmedInServer.Value && Cabinet.model.lastJackpotTicketPrinted.Value != null) {
                        Cabinet.model.lastTicketPrinted.Value = Cabinet.model.lastJackpotTicketPrinted.Value;
                    } else {
                        ComplianceChecks.goToSecureStorageCorruptedState ("invalid last ticket stored");
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Voucher audit entries are written only while reprint is false. updateSuccessPrintStats
        /// sets it to true, so a print that fails before any success leaves it false, and the next
        /// attempt audits again.
        /// </summary>
        private static void savePrintAuditLog (bool showTicketInfo = true) {
            var ticket = Cabinet.model.lastTicketPrinted.Value;
            if (!ticket.reprint) {
                Cabinet.ramManager.auditLogVoucher (ticket);
            }

            if (showTicketInfo) {
                Cabinet.gameEvents.dispatch (GameEventType.GAME_TICKET_SCHEDULED_TO_PRINT, ticket);
            }
        }

        /// <summary>
        /// Sends the barcode and amount of lastTicketPrinted with the current session token and
        /// returns the Guid from the network call. The confirmed flags are set separately by
        /// confirmLastPrintedTicket.
        /// </summary>
        public static Guid confirmToServerTicketWasPrinted () {
            logger.DEBUG (LogCategory.PRINTER, "PENDING Confirming pending ticket in server.");
            var ticket = Cabinet.model.lastTicketPrinted.Value;
            return Cabinet.network.sendPrintTicketConfirmation (
                sessionToken: Cabinet.model.session_token,
                barcode: ticket.barcode,
                amount: ticket.amountInCents);
        }

        /// <summary>
        /// Marks the printed ticket as reprint, along with whichever type-specific copy has the
        /// same type and barcode, so a later printLastTicket of it skips the voucher audit log. The
        /// historical log line is written only for a ticket that was already a reprint.
        /// </summary>
        public static void updateSuccessPrintStats () {
            var ticket = Cabinet.model.lastTicketPrinted.Value;
            LogHelper.saveTicketSuccessfullyPrintedLogs (ticket);

            if (ticket.reprint) {
                logger.DEBUG (LogCategory.PRINTER, "Ticket already printed before, will not add to statistics");
            }

            if (ticket.reprint) {
                LogHelper.saveHistoricalLog (string.Format ("{0} TICKET {1}: ({2}", ticket.reprint ? "REPRINTED" : "PRINTED", ticket.barcode, MoneyUtils.centsToDollarString (ticket.amountInCents).ToUpper ()));
            }

            if (ticket.type == TicketType.CASHOUT && Cabinet.model.lastCashoutTicketPrinted.Value != null && Cabinet.model.lastCashoutTicketPrinted.Value.barcode == ticket.barcode) {
                var cashoutTicket = Cabinet.model.lastCashoutTicketPrinted.Value;
                cashoutTicket.reprint = true;
                Cabinet.model.lastCashoutTicketPrinted.Value = cashoutTicket;
            } else if (ticket.type == TicketType.JACKPOT && Cabinet.model.lastJackpotTicketPrinted.Value != null && Cabinet.model.lastJackpotTicketPrinted.Value.barcode == ticket.barcode) {
                var jackpotTicket = Cabinet.model.lastJackpotTicketPrinted.Value;
                jackpotTicket.reprint = true;
                Cabinet.model.lastJackpotTicketPrinted.Value = jackpotTicket;
            }
            ticket.reprint = true;
            Cabinet.model.lastTicketPrinted.Value = ticket;
        }

        /// <summary>
        /// Matches by barcode against the cashout copy first, then the jackpot copy. If neither
        /// matches, only the general flag is set.
        /// </summary>
        public static void confirmLastPrintedTicket () {
            Cabinet.model.lastTicketPrintedConfirmedInServer.Value = true;
            if (Cabinet.model.lastCashoutTicketPrinted.Value != null && Cabinet.model.lastCashoutTicketPrinted.Value.barcode == Cabinet.model.lastTicketPrinted.Value.barcode) {
                Cabinet.model.lastCashoutTicketPrintedConfirmedInServer.Value = true;
            } else if (Cabinet.model.lastJackpotTicketPrinted.Value != null && Cabinet.model.lastJackpotTicketPrinted.Value.barcode == Cabinet.model.lastTicketPrinted.Value.barcode) {
                Cabinet.model.lastJackpotTicketPrintedConfirmedInServer.Value = true;
            }
        }

        /// <summary>
        /// The error is always logged and saved to the printer error log; only the tilt status
        /// report is skipped when offline.
        /// </summary>
        public static void updateFailedPrintStats (TicketPrinterStatus status, bool offline = false) {
            var log = printerStatusLogMessage (status, true);
            logger.ERROR (LogCategory.PRINTER, "TicketPrinter: ", log);

            if (!offline) {
                GameTiltStatusSender.instance.sendTiltStatus ();
            }
            LogHelper.savePrinterErrorLog (log);
        }

        /// <summary>
        /// Every branch returns text starting with "PRINTER ", which printerStatusScreenMessage
        /// relies on. Unlisted types use the enum member name, and ERROR_GENERIC appends the
        /// printer's message in parentheses when showPrinterErrorMessage is true.
        /// </summary>
        public static string printerStatusLogMessage (TicketPrinterStatus status, bool showPrinterErrorMessage) {
            switch (status.type) {
            case TicketPrinterStatusType.SEARCHING_PRINTER:
                return "PRINTER SEARCH";
            case TicketPrinterStatusType.NOT_READY:
                return "PRINTER NOT READY";
            case TicketPrinterStatusType.ERROR_OUT_OF_PAPER:
                return "PRINTER OUT OF PAPER";
            case TicketPrinterStatusType.ERROR_PAPER_LOW:
                return "PRINTER PAPER LOW";
            case TicketPrinterStatusType.ERROR_PAPER_JAM:
                return "PRINTER PAPER JAM";
            case TicketPrinterStatusType.ERROR_GENERIC:
                return "PRINTER ERROR " + (showPrinterErrorMessage ? "(" + status.errorMessage + ")" : "");
            default:
                return "PRINTER " + Enum.GetName (typeof (TicketPrinterStatusType), status.type);
            }
        }

        public static string printerStatusScreenMessage (TicketPrinterStatus status) {
            // Drops the eight-character "PRINTER " prefix, e.g. "PRINTER PAPER JAM" becomes "PAPER
            // JAM".
            return printerStatusLogMessage (status, true).Substring ("PRINTER ".Length);
        }
    }
}
