/*
 * Status values for the bill acceptor and ticket printer. The first member of each, NONE and
 * READY, is what an unset field of that type holds.
 */
namespace com.telbeno.common.io {

    public enum BillAcceptorStatus
    {
        NONE,
        INITIALIZING,
        DISABLED,
        ENABLED,
        ACCEPTING,
        ESCROW,

        BUSY,
        ERROR_JAM,
        REJECTING,
        RETURNING,
        ERROR_STACKER_FULL,
        ERROR_STACKER_OPEN,
        /// <summary>
        /// DummyErrorBillAcceptor reports this value for every status.
        /// </summary>
        ERROR_GENERIC,

        FAILURE,
        COMMUNICATION_ERROR,
        COMMUNICATION_REESTABLISHED,
        READY_TO_ENABLE,
        CONNECTED,
        CHEATED,
        DETACHED
    }

    public enum TicketPrinterStatusType
    {
        READY,
        NOT_READY,
        SEARCHING_PRINTER,
        ERROR_PAPER_LOW,
        ERROR_OUT_OF_PAPER,
        ERROR_PAPER_JAM,
        ERROR_GENERIC,
        OUT_OF_HEAD,
        UNKNOWN
    }

}
