namespace com.telbeno.cabinet.context
{
    /// <summary>
    /// Each value is the previous one plus one, from DEFAULT = 0 to BONUS = 38. Inserting
    /// a value in the middle shifts every later number.
    /// </summary>
    public enum ControlContext : int
    {
        DEFAULT = 0,
        ACTIVATION = ControlContext.DEFAULT + 1,
        ENROLLMENT = ControlContext.ACTIVATION + 1,
        CABINET_INVALID_STATE = ControlContext.ENROLLMENT + 1,
        LOBBY_IDLE = ControlContext.CABINET_INVALID_STATE + 1,
        GAME_LOADING = ControlContext.LOBBY_IDLE + 1,
        GAME_IDLE = ControlContext.GAME_LOADING + 1,
        GAME_INFO = ControlContext.GAME_IDLE + 1,
        CABINET_ENABLED = ControlContext.GAME_INFO + 1,
        PLAYING = ControlContext.CABINET_ENABLED + 1,
        OPERATOR = ControlContext.PLAYING + 1,
        OPERATOR_DIAGNNOSTICS = ControlContext.OPERATOR + 1,
        OPERATOR_TOUCH = ControlContext.OPERATOR_DIAGNNOSTICS + 1,
        DROP = ControlContext.OPERATOR_TOUCH + 1,
        BONUS_SELECT_PLAY_BUTTONS = ControlContext.DROP + 1,
        BONUS_PLAY_BUTTON = ControlContext.BONUS_SELECT_PLAY_BUTTONS + 1,
        TILT = ControlContext.BONUS_PLAY_BUTTON + 1,
        TILT_CONFIRMATION = ControlContext.TILT + 1,
        DOWNLOADING = ControlContext.TILT_CONFIRMATION + 1,
        JACKPOT = ControlContext.DOWNLOADING + 1,
        JACKPOT_LOCKED = ControlContext.JACKPOT + 1,
        CASHOUT = ControlContext.JACKPOT_LOCKED + 1,
        PROCESSING_CASHOUT = ControlContext.CASHOUT + 1,
        GROWING_WIN = ControlContext.PROCESSING_CASHOUT + 1,
        GROWING_WIN_SKIP_BUTTON = ControlContext.GROWING_WIN + 1,
        CASHIN = ControlContext.GROWING_WIN_SKIP_BUTTON + 1,
        FAST_PLAY_ENABLED = ControlContext.CASHIN + 1,
        CASHOUT_OFFLINE = ControlContext.FAST_PLAY_ENABLED + 1,
        BONUS_FLASH_PLAY_BUTTON = ControlContext.CASHOUT_OFFLINE + 1,
        BONUS_FLASH_SELECT_PLAY_BUTTONS = ControlContext.BONUS_FLASH_PLAY_BUTTON + 1,
        REQUESTED_LOBBY = ControlContext.BONUS_FLASH_SELECT_PLAY_BUTTONS + 1,
        /// <summary>
        /// Appending new values after the last one keeps all existing numbers unchanged.
        /// </summary>
        PIX_IN = ControlContext.REQUESTED_LOBBY + 1,
        PIX_QRCODE = ControlContext.PIX_IN + 1,
        PIX_CONFIRM_BET = ControlContext.PIX_QRCODE + 1,
        ABSTRACT_GAME_CONTROLLER = ControlContext.PIX_CONFIRM_BET + 1,
        ABSTRACT_PLAYER_MANAGER = ControlContext.ABSTRACT_GAME_CONTROLLER + 1,
        BUTTON_PANEL = ControlContext.ABSTRACT_PLAYER_MANAGER + 1,
        CONTINUE = ControlContext.BUTTON_PANEL + 1,
        BONUS = ControlContext.CONTINUE + 1
    }
}
