namespace com.telbeno.cabinet.fsm
{
    /// <summary>
    /// States of the cabinet FSM, one a registered behaviour. NONE (0) is never entered: the FSM
    /// reads 0 as no pending transition. The FSM compares states by value, so the names the game
    /// side uses for the same state are given that state's value.
    /// </summary>
    public enum CabinetState
    {
        NONE = 0,
        DIAGNOSTIC = 1,
        ENROLLMENT = 2,
        ACTIVATION = 3,
        PREPARE_TO_ENABLE = 4,
        PENDING_TICKET_CONFIRMATION = 5,
        CABINET_ENABLED = 6,
        CASHOUT = 7,
        CASHOUT_OFFLINE = 8,
        CABINET_DISABLED = 9,
        DROP = 10,
        OPERATOR = 11,
        CABINET_INVALID_STATE = 12,
        JACKPOT_LOCKED = 13,
        PIX_OPERATION = 14,

        // Tutorial states have no cabinet behaviour: the cabinet is never in them.
        TutorialPlaying = 15,
        TutorialCashOut = 16,
        TutorialError = 17,

        LOBBY = CABINET_ENABLED,
        INPUT_ENABLED = CABINET_ENABLED,
        Disabled = CABINET_DISABLED,
        DISABLE_ERROR = CABINET_DISABLED,
        GAME_CLOSED = DROP,
        JACKPOT_ERROR = JACKPOT_LOCKED,
        FORCED_JACKPOT_WAIT = JACKPOT_LOCKED,
        PIX_TICKET_OUT = PIX_OPERATION,
        Pix_Cashout = PIX_OPERATION,
        CASHOUT_ERROR = PIX_OPERATION,
        VALORE_TERMINAL = PIX_OPERATION
    }
}
