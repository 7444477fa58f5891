/*
 * Tracks one inserted bill or voucher through its processing states, with amount, barcode, time
 * and a per-instance id.
 */
using System;

namespace com.telbeno.common.model
{
    public class BillState
    {
        public enum BillStateStatus
        {
            ESCROW,
            INSERT_CONFIRMATION_SENT,
            STACKING,
            STACKED,
            STACK_CONFIRMATION_SENT,
            CASHIN_TIMEOUT,
            RETURNED
        };

        public enum BillStateType
        {
            BILL,
            VOUCHER,
        }

        public BillStateStatus status;
        public BillStateType type;
        public int amount;
        /// <summary>
        /// Each new instance gets a fresh random Guid at construction.
        /// </summary>
        public Guid guid = Guid.NewGuid();
        public long barcode;
        public DateTime timestamp;
    }
}
