/*
 * Holds one snapshot of door, printer and bill acceptor fault flags and derives from it whether
 * the cabinet is tilted and what text to show. Hard tilts are open doors, printer errors and bill
 * acceptor errors. Paper low is a soft tilt and is kept out of hasTilts. clone copies a snapshot,
 * and LogHelper.addHistoricalLog compares two snapshots field by field to log what changed.
 */
using System.Collections.Generic;

namespace com.telbeno.cabinet
{
    public class TiltStatus
    {
        public bool openDoorBelly = false;
        public bool openDoorCashbox = false;
        public bool openDoorLogic = false;
        public bool openDoorMain = false;
        public bool printerPaperOut = false;
        public bool printerPaperLow = false;
        public bool printerPaperJam = false;
        public bool printerNotReady = false;
        public bool printerSearching = false;
        public bool printerError = false;
        public bool billAcceptorJam = false;
        public bool billAcceptorStackerFull = false;
        public bool billAcceptorStackerOpen = false;
        public bool billAcceptorError = false;
        public bool billStackedNotConfirmedInServer = false;

        /// <summary>
        /// Text that LogHelper.addHistoricalLog writes when printerError becomes set.
        /// </summary>
        public string printerErrorMessage = "";

        public bool hasOpenDoors
        {
            get
            {
                return this.openDoorCashbox || this.openDoorLogic || this.openDoorMain || this.openDoorBelly;
            }
        }

        public bool hasBillAcceptorErrors
        {
            get
            {
                return this.billAcceptorJam || this.billAcceptorStackerFull || this.billAcceptorStackerOpen || this.billAcceptorError || this.billStackedNotConfirmedInServer;
            }
        }

        public bool hasPrinterErrors
        {
            get
            {
                // printerSearching counts as a hard printer error; paper low does not.
                return this.printerError || this.printerPaperJam || this.printerPaperOut || this.printerNotReady || this.printerSearching;
            }
        }

        public bool hasPrinterSorftErrors
        {
            get
            {
                return this.printerPaperLow;
            }
        }

        public bool hasTilts
        {
            get
            {
                return this.hasOpenDoors || this.hasPrinterErrors || this.hasBillAcceptorErrors;
            }
        }

        public bool hasSoftTilts
        {
            get
            {
                return this.hasPrinterSorftErrors;
            }
        }

        /// <summary>
        /// Each of the three groups (doors, printer, bill acceptor) adds at most one line, so the
        /// list holds at most three entries. Within a group, the first set flag in if-else order
        /// wins. Paper out together with paper low gives only "PRINTER OUT OF PAPER". Paper low
        /// alone still gives "PRINTER PAPER LOW" through the soft-error test. With no flags set the
        /// list is empty.
        /// </summary>
        public List<string> errorDescriptions()
        {
            List<string> list = new List<string>();
            if (this.hasOpenDoors)
            {
                list.Add("DOOR OPEN");
            }

            if (this.hasPrinterErrors || this.hasPrinterSorftErrors)
            {
                if (this.printerError)
                {
                    list.Add("PRINTER ERROR");
                }
                else if (this.printerPaperJam)
                {
                    list.Add("PRINTER PAPER JAM");
                }
                else if (this.printerPaperOut)
                {
                    list.Add("PRINTER OUT OF PAPER");
                }
                else if (this.printerNotReady)
                {
                    list.Add("PRINTER NOT READY");
                }
                else if (this.printerSearching)
                {
                    list.Add("SEARCHING PRINTER");
                }
                else if (this.printerPaperLow)
                {
                    list.Add("PRINTER PAPER LOW");
                }
            }

            if (this.hasBillAcceptorErrors)
            {
                if (this.billAcceptorJam)
                {
                    list.Add("BILL ACCEPTOR JAM");
                }
                else if (this.billAcceptorStackerFull)
                {
                    list.Add("BILL ACCEPTOR STACKER FULL");
                }
                else if (this.billAcceptorStackerOpen)
                {
                    list.Add("BILL ACCEPTOR STACKER OR CASSETTE REMOVED");
                }
                else if (this.billAcceptorError)
                {
                    list.Add("BILL ACCEPTOR ERROR");
                }
                else if (this.billStackedNotConfirmedInServer)
                {
                    list.Add("BILL NOT CONFIRMED IN SERVER");
                }
            }

            return list;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every field is a bool or an immutable string, so
        /// setting a field on the clone does not affect the original.
        /// </summary>
        public TiltStatus clone()
        {
            return (TiltStatus)MemberwiseClone();
        }
    }
}
