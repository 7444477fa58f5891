/*
 * Polls the hardware layer for bill acceptor, printer and door states and tells the game when any
 * of them changes. A static background thread calls InnerCheck every 250 ms while checking is
 * enabled. Each check compares a fresh reading with the stored one and sets dirty on a change.
 * When something changed, InnerCheck builds a TiltStatus from the stored fields, stores it in
 * Cabinet.status.tilts and passes both old and new values to the game. stopChecker only pauses
 * polling; the thread itself never ends.
 */
using System;
using System.Threading;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using UnityEngine.Profiling;

namespace com.telbeno.cabinet
{
    public class TiltsHelper
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(TiltsHelper));
        /// <summary>
        /// Created by the first startChecker call; later calls only re-enable checking.
        /// </summary>
        private static Thread statusChecker;

        public static BillAcceptorStatus lastBillAcceptorStatus;
        /// <summary>
        /// True while a stacking bill has waited over 5 s for server confirmation; refreshed by
        /// checkBillacceptorTilts and copied into each TiltStatus.
        /// </summary>
        public static bool billStackedNotConfirmedInServer;

        private static TicketPrinterStatus lastPrinterStatus;

        private static bool checkEnabled = true;

        /// <summary>
        /// Set by any of the three checks when a reading changes and cleared after the new
        /// TiltStatus is sent, so unchanged polls send nothing.
        /// </summary>
        private static bool dirty = false;

        private static bool openDoorBelly;

        private static bool openDoorCashbox;

        private static bool openDoorLogic;

        private static bool openDoorMain;

        public static void startChecker()
        {
            // Runs one check on the caller's thread so the tilt status reflects the hardware
            // before the background thread's first pass.
            InnerCheck();
            if (statusChecker == null)
            {
                statusChecker = new Thread(OnCheck);
                statusChecker.IsBackground = true;
                statusChecker.Start();
            }

            checkEnabled = true;
        }

        public static void OnCheck()
        {
            CustomSampler sampler = CustomSampler.Create("Tilts Helper");
            // Never exits; while disabled it idles in 150 ms sleeps, so checking resumes within
            // that delay after startChecker.
            while (true)
            {
                if (checkEnabled)
                {
                    InnerCheck();
                    Thread.Sleep(250);
                }
                else
                {
                    Thread.Sleep(150);
                }
            }
        }

        public static void InnerCheck()
        {
            checkDoorTilts();
            checkPrinterTilts();
            checkBillacceptorTilts();

            if (dirty)
            {
                // The previous status is captured before it is replaced so the game receives both
                // values.
                TiltStatus lastTiltStatus = Cabinet.status.tilts;
                TiltStatus newTiltStatus = createTiltStatus();
                Cabinet.status.tilts = newTiltStatus;

                //Envia, sincronamente, os eventos
                BaseBehaviour.sendTiltStatusToGame(lastTiltStatus, newTiltStatus.clone());

                dirty = false;
            }
        }

        public static void stopChecker()
        {
            checkEnabled = false;
        }

        private static TiltStatus createTiltStatus()
        {   
            // Each bill acceptor and printer flag is true only when the stored status equals that
            // exact value, so at most one of the four acceptor status flags and one printer type
            // flag is set.
            return new TiltStatus
            {
                billStackedNotConfirmedInServer = billStackedNotConfirmedInServer,
                billAcceptorJam = (lastBillAcceptorStatus == BillAcceptorStatus.ERROR_JAM),
                billAcceptorStackerFull = (lastBillAcceptorStatus == BillAcceptorStatus.ERROR_STACKER_FULL),
                billAcceptorStackerOpen = (lastBillAcceptorStatus == BillAcceptorStatus.ERROR_STACKER_OPEN),
                billAcceptorError = (lastBillAcceptorStatus == BillAcceptorStatus.ERROR_GENERIC),

                printerPaperJam = (lastPrinterStatus.type == TicketPrinterStatusType.ERROR_PAPER_JAM),
                printerPaperLow = (lastPrinterStatus.type == TicketPrinterStatusType.ERROR_PAPER_LOW),
                printerPaperOut = (lastPrinterStatus.type == TicketPrinterStatusType.ERROR_OUT_OF_PAPER),
                printerNotReady = (lastPrinterStatus.type == TicketPrinterStatusType.NOT_READY),
                printerSearching = (lastPrinterStatus.type == TicketPrinterStatusType.SEARCHING_PRINTER),
                printerError = (lastPrinterStatus.type == TicketPrinterStatusType.ERROR_GENERIC),
                printerErrorMessage = (lastPrinterStatus.errorMessage),

                openDoorBelly = openDoorBelly,
                openDoorCashbox = openDoorCashbox,
                openDoorLogic = openDoorLogic,
                openDoorMain = openDoorMain
            };
        }

        public static bool isWaitingStackConfirmation()
        {
            var currentBillState = Cabinet.model.currentBillState.Value;
            // Example: a STACKING bill whose first confirmation attempt was 3 s ago gives false;
            // at 6 s, or with no attempt recorded, it gives true.
            return currentBillState != null && currentBillState.status == BillState.BillStateStatus.STACKING
                && (!Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer.HasValue || DateTime.Now - Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer.Value > TimeSpan.FromSeconds(5));
        }

        private static void checkBillacceptorTilts()
        {
            // Errors reading a device are swallowed so the remaining checks still run; the stored
            // values stay as they were.
            try
            {
                var newBillAcceptorStatus = Cabinet.HAL.billacceptor.status();
                var waitingStackConfirmation = isWaitingStackConfirmation();
                // A new acceptor status or a change in the confirmation wait marks the status
                // dirty; both stored values are updated together.
                if (lastBillAcceptorStatus != newBillAcceptorStatus || billStackedNotConfirmedInServer != waitingStackConfirmation)
                {
                    dirty = true;
                    lastBillAcceptorStatus = newBillAcceptorStatus;
                    billStackedNotConfirmedInServer = waitingStackConfirmation;
                }
            }
            catch (System.Exception)
            { }
        }

        private static void checkPrinterTilts()
        {
            try
            {
                var newPrinterStatus = Cabinet.HAL.ticketprinter.status();
                // Only the status type is compared, so a change in errorMessage alone neither
                // marks dirty nor updates the stored status.
                if (lastPrinterStatus.type != newPrinterStatus.type)
                {
                    dirty = true;
                    lastPrinterStatus = newPrinterStatus;

                    // Called only on a type change, and on the polling thread.
                    BaseBehaviour.handlePrinterStatusChanged(newPrinterStatus);
                }
            }
            catch (System.Exception)
            { }
        }

        private static void checkDoorTilts()
        {

            try
            {
                // The four doors are re-read only when the door layer reports a change since its
                // previous call.
                var somethingChanged = Cabinet.HAL.doors.changedSinceLastCall();

                if (somethingChanged)
                {
                    openDoorBelly = Cabinet.HAL.doors.isOpen(DoorType.BELLY);
                    openDoorCashbox = Cabinet.HAL.doors.isOpen(DoorType.CASHBOX);
                    openDoorLogic = Cabinet.HAL.doors.isOpen(DoorType.LOGIC);
                    openDoorMain = Cabinet.HAL.doors.isOpen(DoorType.MAIN);

                    dirty = true;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
