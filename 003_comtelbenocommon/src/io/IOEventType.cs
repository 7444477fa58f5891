namespace com.telbeno.common.io {

    /// <summary>
    /// Values are implicit, so inserting a member shifts the number of every later one wherever
    /// event types are stored or compared as numbers.
    /// </summary>
    public enum IOEventType
    {
        TICKET_PRINTED,
        TICKET_PRINT_FAILED,
        RECEIPT_PRINTED,
        RECEIPT_PRINT_FAILED,
        TEST_TICKET_PRINTED,
        TEST_TICKET_PRINT_FAILED,
        TICKET_RESET_FAILED,
        TICKET_STATUS_FAILED,

        BILL_ACCEPTING_EVENT,
        BILL_REJECTING_EVENT,
        BILL_ESCROW_EVENT,
        BILL_STACKED_EVENT,
        BILL_RETURNED_EVENT,
        BILL_REJECTED_EVENT,
        BILL_STACKED_DURING_POWERUP,
        BILL_ACCEPT_ESCROW_EVENT,
        BILL_ACCEPT_ESCROW_FAILED,
        BILL_RETURN_FAILED,

        /// <summary>
        /// The dummy acceptor sends a BillAcceptorStatus as this event's payload.
        /// </summary>
        BILL_STATUS_CHANGED,

        BUTTON_DOWN,
        BUTTON_UP,

        DOOR_OPENED_NOW,
        DOOR_CLOSED_NOW,
        DOOR_OPENED_EVENT,
        DOOR_CLOSED_EVENT,

        PORT_STATE_CHANGED,

        INTRUSION_CLOSED_EVENT,
        INTRUSION_OPEN_EVENT,

        /// <summary>
        /// MockClock sends the DateTime that was set as this event's payload.
        /// </summary>
        TIME_UPDATED,

        TIME_SKEW,

        BATTERY_STATUS_CHANGED,

        TEMPERATURE_WARNING,

        POWERFAIL_DETECTED,

        HARDWARE_RESET,

        SECURE_STORAGE_CORRUPTED,

        TOUCHBAR_ACTIVATE_DISPLAY,
        TOUCHBAR_ENABLED,
        TOUCHBAR_DISABLED,

        VOUCHER_STACKED_DURING_POWERUP,
        VOUCHER_ESCROW_EVENT,
        VOUCHER_STACKED_EVENT,

        EVENT_WD_TIMER_RESET,
        EVENT_WAKEUP_SYSTEM,

        BILLACCEPTOR_RETURN_ESCROWED_BILL,
        BILLACCEPTOR_CASHBOX_OPEN,
        BILLACCEPTOR_CASHBOX_REMOVED,

        PROGRESSIVE_JACKPOT_HALT_UPDATED,
        PROGRESSIVE_JACKPOT_TILT_UPDATED,

        IO_ROM_ERROR_TILT_ERASED,

        MEDIALAB,

        /// <summary>
        /// A HardwareEvent that is no reset: a tamper the cabinet's board reports.
        /// </summary>
        HARDWARE_EVENT,

        // The names the cabinet's states (009) read the bill acceptor's and the printer's events
        // under: the same events the drivers send, with the same data.
        BILLACCEPTOR_ESCROWED = BILL_ESCROW_EVENT,
        BILLVALIDATOR_CASHIN = BILL_ESCROW_EVENT,
        ASSET_DATA_BILL_INSERTED = BILL_ESCROW_EVENT,
        TICKET_IN = VOUCHER_ESCROW_EVENT,
        ASSET_DATA_TICKET_INSERTED = VOUCHER_ESCROW_EVENT,
        BILL_ACCEPTOR_EVENT_STATE_CHANGE = BILL_STATUS_CHANGED,
        BILLACCEPTOR_STATUS = BILL_STATUS_CHANGED,
        BILLACCEPTOR_STACKED = BILL_STACKED_EVENT,
        BILLACCEPTOR_BILL_IN_STACKER = BILL_STACKED_DURING_POWERUP,
        BILLACCEPTOR_VOUCHER_IN_STACKER = VOUCHER_STACKED_DURING_POWERUP,
        BILLACCEPTOR_BILL_IN_RETURN = BILL_RETURNED_EVENT,
        TICKETPRINTER_SUCCESS = TICKET_PRINTED,
        TICKETPRINTER_ERROR = TICKET_PRINT_FAILED,
        TICKET_PRINTER_CONFIRM_TICKET_PRINTED = TICKET_PRINTED,
        TICKET_PRINTER_TICKET_PRINTING_FAILED = TICKET_PRINT_FAILED
    }

}
