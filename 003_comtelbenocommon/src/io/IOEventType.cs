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
        HARDWARE_EVENT
    }

}
