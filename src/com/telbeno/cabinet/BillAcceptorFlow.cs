/*
 * Drives the acknowledgement of each bill or voucher the acceptor takes in, using the shared
 * Cabinet.model.currentBillState as a small state machine. Each SenderLoop pass reads that state.
 * For ESCROW or STACKED it sends the matching insert or stack message to the server and moves the
 * status to the corresponding _SENT value with a fresh timestamp. While the status stays at a
 * _SENT value, the same message is re-sent once more than five seconds have passed. This class
 * never moves the state out of a _SENT status itself, and every type other than BILL takes the
 * voucher path.
 */
using com.telbeno.cabinet.network;
using com.telbeno.common.log;
using com.telbeno.common.model;
using System;
using System.Threading;

namespace com.telbeno.cabinet {
    public class BillAcceptorFlow : Sender {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(BillAcceptorFlow));
        /// <summary>
        /// Resend interval in milliseconds for a state held at INSERT_CONFIRMATION_SENT. The check
        /// is strictly greater, so a state exactly 5000 ms old is not re-sent yet.
        /// </summary>
        private const int INSERT_CONFIRMATION_TIMEOUT = 5 * 1000;
        private const int STACK_CONFIRMATION_TIMEOUT = 5 * 1000;

        public static BillAcceptorFlow instance = new BillAcceptorFlow();

        public BillAcceptorFlow()
        {
            threadName = "Bill Acceptor Flow Thread";
        }

        /// <summary>
        /// Status, type and timestamp are set and stored before the network call. If billInserted
        /// throws, SenderLoop logs it, but the state is already INSERT_CONFIRMATION_SENT, so the
        /// next attempt waits out the timeout instead of firing on the next pass.
        /// </summary>
        private void sendBillInsertConfirmation(BillState billState)
        {
            billState.status = BillState.BillStateStatus.INSERT_CONFIRMATION_SENT;
            billState.type = BillState.BillStateType.BILL;
            billState.timestamp = DateTime.Now;

            Cabinet.model.currentBillState.Value = billState;

            Cabinet.network.billInserted(billState.amount.ToString(), billState.guid.ToString());
        }

        private void sendBillStackConfirmation(BillState billState)
        {
            billState.status = BillState.BillStateStatus.STACK_CONFIRMATION_SENT;
            billState.type = BillState.BillStateType.BILL;
            billState.timestamp = DateTime.Now;

            // Records only the first stack-confirmation attempt; while the model holds a value,
            // later resends leave it untouched.
            if (!Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer.HasValue)
            {
                Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer = DateTime.Now;
            }

            Cabinet.model.currentBillState.Value = billState;

            Cabinet.network.billStacked(billState.amount.ToString(), billState.guid.ToString());
        }

        private void sendVoucherInsertConfirmation(BillState billState)
        {
            billState.status = BillState.BillStateStatus.INSERT_CONFIRMATION_SENT;
            billState.type = BillState.BillStateType.VOUCHER;
            billState.timestamp = DateTime.Now;

            Cabinet.model.currentBillState.Value = billState;

            Cabinet.network.voucherInserted(billState.barcode);
        }

        private void sendVoucherStackConfirmation(BillState billState)
        {
            billState.status = BillState.BillStateStatus.STACK_CONFIRMATION_SENT;
            billState.type = BillState.BillStateType.VOUCHER;
            billState.timestamp = DateTime.Now;

            if (!Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer.HasValue)
            {
                Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer = DateTime.Now;
            }

            Cabinet.model.currentBillState.Value = billState;
            // Unlike the bill path, the voucher is identified to the server only by its barcode,
            // with a fixed true flag.
            Cabinet.network.voucherStacked(true, billState.barcode);
        }

        public override void SenderLoop()
        {
            // The 50 ms pause paces the passes; with no bill state, the method does nothing else.
            Thread.Sleep(50);
            var billState = Cabinet.model.currentBillState.Value;
            if (billState != null)
            {
                try
                {
                    switch (billState.status)
                    {
                        case BillState.BillStateStatus.ESCROW:
                            if (billState.type == BillState.BillStateType.BILL)
                            {
                                sendBillInsertConfirmation(billState);
                            }
                            else
                            {
                                sendVoucherInsertConfirmation(billState);
                            }
                            break;
                        case BillState.BillStateStatus.INSERT_CONFIRMATION_SENT:
                            // Example: a message sent at t and checked on a pass at t+5.01 s gives
                            // 5010 > 5000, so it is re-sent, and the new timestamp restarts the
                            // five-second window.
                            if ((DateTime.Now - billState.timestamp).TotalMilliseconds > INSERT_CONFIRMATION_TIMEOUT)
                            {
                                if (billState.type == BillState.BillStateType.BILL)
                                {
                                    sendBillInsertConfirmation(billState);
                                }
                                else
                                {
                                    sendVoucherInsertConfirmation(billState);
                                }
                            }
                            break;
                        case BillState.BillStateStatus.STACKED:
                            if (billState.type == BillState.BillStateType.BILL)
                            {
                                sendBillStackConfirmation(billState);
                            }
                            else
                            {
                                sendVoucherStackConfirmation(billState);
                            }
                            break;
                        case BillState.BillStateStatus.STACK_CONFIRMATION_SENT:
                            if ((DateTime.Now - billState.timestamp).TotalMilliseconds > STACK_CONFIRMATION_TIMEOUT)
                            {
                                if (billState.type == BillState.BillStateType.BILL)
                                {
                                    sendBillStackConfirmation(billState);
                                }
                                else
                                {
                                    sendVoucherStackConfirmation(billState);
                                }
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    // The state keeps whatever status the send method had already set before the
                    // failure. The one-second pause slows retries after an exception.
                    logger.EXCEPTION(LogCategory.STACK, e);
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
