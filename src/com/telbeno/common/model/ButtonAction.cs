namespace com.telbeno.common.model
{
    public enum ButtonAction
    {
        /// <summary>
        /// NONE is 0, so it is also default(ButtonAction).
        /// </summary>
        NONE,
        CASHOUT,
        SELECT,
        PLAY,
        OPERATOR,
        WAGER_CHANGE,
        MENU,
        GAMEINFO,
        // The screens' other inputs (knob, gestures, touch bar, other panels); no button config names them.
        BET_CYCLE,
        Start,
        PlayAgainButton,
        SPIN,
        HOLD,
        RIGHT,
        HOME,
        CANCEL,
        FORWARD,
        STOP,
        BACKWARD,
        CASH_IN,
        COLLECT,
        COLLECT_PRIMARY,
        COLLECT_SECONDARY,
        GAMBLE,
        // The WFD game's (006) popups close on these
        CONTINUE,
        ENTER,
        pressStart,
        pressEnd
    }
}
