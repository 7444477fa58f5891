/*
 * Enumerates the control contexts passed to hardwareControl.contextEnter and contextExit. For
 * example, CABINET_INVALID_STATE is entered with the invalid state, and PROCESSING_CASHOUT is
 * exited when a printed ticket ends a cashout. Every member after DEFAULT is written as the member
 * above it plus one, so each value comes from that chain and not from a literal. Because the base
 * type is int, a cast such as (int)ControlContext.DROP yields the chained number, 13 in that case.
 */
namespace com.telbeno.cabinet.context
{
    /// <summary>
    /// Each value is the previous one plus one, from DEFAULT = 0 to CUP_HOLDER = 82. Inserting
    /// a value in the middle shifts every later number.
    /// </summary>
    public enum ControlContext : int
    {
        DEFAULT = 0,
        /// <summary>
        /// Each expression names the member directly above, so ACTIVATION is 1 and ENROLLMENT is 2.
        /// Renaming or removing a member leaves the next member's expression broken until it is
        /// updated.
        /// </summary>
        ACTIVATION = ControlContext.DEFAULT + 1,
        ENROLLMENT = ControlContext.ACTIVATION + 1,
        /// <summary>
        /// CABINET_INVALID_STATE resolves to 3, LOBBY_IDLE to 4 and GAME_LOADING to 5.
        /// </summary>
        CABINET_INVALID_STATE = ControlContext.ENROLLMENT + 1,
        LOBBY_IDLE = ControlContext.CABINET_INVALID_STATE + 1,
        GAME_LOADING = ControlContext.LOBBY_IDLE + 1,
        GAME_IDLE = ControlContext.GAME_LOADING + 1,
        GAME_INFO = ControlContext.GAME_IDLE + 1,
        CABINET_ENABLED = ControlContext.GAME_INFO + 1,
        PLAYING = ControlContext.CABINET_ENABLED + 1,
        /// <summary>
        /// OPERATOR is 10, OPERATOR_DIAGNNOSTICS is 11 and OPERATOR_TOUCH is 12.
        /// </summary>
        OPERATOR = ControlContext.PLAYING + 1,
        OPERATOR_DIAGNNOSTICS = ControlContext.OPERATOR + 1,
        OPERATOR_TOUCH = ControlContext.OPERATOR_DIAGNNOSTICS + 1,
        DROP = ControlContext.OPERATOR_TOUCH + 1,
        BONUS_SELECT_PLAY_BUTTONS = ControlContext.DROP + 1,
        BONUS_PLAY_BUTTON = ControlContext.BONUS_SELECT_PLAY_BUTTONS + 1,
        /// <summary>
        /// TILT is 16 and TILT_CONFIRMATION is 17.
        /// </summary>
        TILT = ControlContext.BONUS_PLAY_BUTTON + 1,
        TILT_CONFIRMATION = ControlContext.TILT + 1,
        DOWNLOADING = ControlContext.TILT_CONFIRMATION + 1,
        /// <summary>
        /// JACKPOT is 19, JACKPOT_LOCKED is 20, CASHOUT is 21 and PROCESSING_CASHOUT is 22.
        /// </summary>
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
        /// PIX_IN is 31, PIX_QRCODE is 32 and PIX_CONFIRM_BET is 33, the last member before SELECT
        /// at 34.
        /// </summary>
        PIX_IN = ControlContext.REQUESTED_LOBBY + 1,
        PIX_QRCODE = ControlContext.PIX_IN + 1,
        PIX_CONFIRM_BET = ControlContext.PIX_QRCODE + 1,
        /// <summary>
        /// Contexts the game scripts (012) enter, exit and test; HardwareControl never makes them the
        /// owner.
        /// </summary>
        SELECT = ControlContext.PIX_CONFIRM_BET + 1,
        /// <summary>
        /// The chain continues from SELECT, so LOBBY_BUTTON is 35, and this run reaches CONTINUE at
        /// 76.
        /// </summary>
        LOBBY_BUTTON = ControlContext.SELECT + 1,
        INPUT_SUBSTITUTE = ControlContext.LOBBY_BUTTON + 1,
        CASHOUT_PEPE_CAN_FLIP = ControlContext.INPUT_SUBSTITUTE + 1,
        LOCAL_GAMEPLAY = ControlContext.CASHOUT_PEPE_CAN_FLIP + 1,
        NOT_COMPATIBLE_GAME_TERMINAL_ACCESS = ControlContext.LOCAL_GAMEPLAY + 1,
        GENERIC_USER_INPUT = ControlContext.NOT_COMPATIBLE_GAME_TERMINAL_ACCESS + 1,
        UI = ControlContext.GENERIC_USER_INPUT + 1,
        GIS_PROMPT = ControlContext.UI + 1,
        GAME = ControlContext.GIS_PROMPT + 1,
        BACK = ControlContext.GAME + 1,
        BONUS = ControlContext.BACK + 1,
        GAME_OVER = ControlContext.BONUS + 1,
        FREE_PLAY = ControlContext.GAME_OVER + 1,
        DEBUG = ControlContext.FREE_PLAY + 1,
        BLINDS_SLOT = ControlContext.DEBUG + 1,
        BLINDS_WAGER_OFFER = ControlContext.BLINDS_SLOT + 1,
        BONUS_WHEEL = ControlContext.BLINDS_WAGER_OFFER + 1,
        DOUBLE_CARDS = ControlContext.BONUS_WHEEL + 1,
        HIGH_CARD = ControlContext.DOUBLE_CARDS + 1,
        JOIN_GAME = ControlContext.HIGH_CARD + 1,
        MEA_GIFTING = ControlContext.JOIN_GAME + 1,
        PICK_GAMES = ControlContext.MEA_GIFTING + 1,
        /// <summary>
        /// PIX is 57, a separate value from PIX_IN (31) and the other PIX_ members.
        /// </summary>
        PIX = ControlContext.PICK_GAMES + 1,
        PRINTER_FAIL = ControlContext.PIX + 1,
        NEXT_PLAY = ControlContext.PRINTER_FAIL + 1,
        DOOR = ControlContext.NEXT_PLAY + 1,
        GAMESTART = ControlContext.DOOR + 1,
        VOLATILE = ControlContext.GAMESTART + 1,
        PERSISTENT = ControlContext.VOLATILE + 1,
        /// <summary>
        /// SPIN is 64, STOP is 65 and COLLECT is 66.
        /// </summary>
        SPIN = ControlContext.PERSISTENT + 1,
        STOP = ControlContext.SPIN + 1,
        COLLECT = ControlContext.STOP + 1,
        REVEALSINGLE = ControlContext.COLLECT + 1,
        REVEALALL = ControlContext.REVEALSINGLE + 1,
        MODE = ControlContext.REVEALALL + 1,
        AUTOPLAY = ControlContext.MODE + 1,
        INFO_BUTTON_ONLY = ControlContext.AUTOPLAY + 1,
        BUTTONS_FUNCTIONAL_ONLY = ControlContext.INFO_BUTTON_ONLY + 1,
        ANY_WITHIN_RUNNING = ControlContext.BUTTONS_FUNCTIONAL_ONLY + 1,
        ABSTRACT_PLAYER_MANAGER = ControlContext.ANY_WITHIN_RUNNING + 1,
        BUTTON_PANEL = ControlContext.ABSTRACT_PLAYER_MANAGER + 1,
        CONTINUE = ControlContext.BUTTON_PANEL + 1,
        /// <summary>
        /// Contexts the WFD game (006) enters while one of its popups waits for a tap.
        /// </summary>
        POPUP = ControlContext.CONTINUE + 1,
        /// <summary>
        /// FIRE_DRAGON_INTERACT follows POPUP (77) as 78, and ATTRACT_MODE is 79.
        /// </summary>
        FIRE_DRAGON_INTERACT = ControlContext.POPUP + 1,
        ATTRACT_MODE = ControlContext.FIRE_DRAGON_INTERACT + 1,
        /// <summary>
        /// Contexts the tilt screen (012's DisabledScreen) and the bundle download state
        /// (GamePrepareBundlesBehavior) enter; HardwareControl never makes them the owner.
        /// </summary>
        BUTTON_SELECT_ACCESS = ControlContext.ATTRACT_MODE + 1,
        /// <summary>
        /// MAIN_CABINET_ACCESS is 81, one after BUTTON_SELECT_ACCESS (80).
        /// </summary>
        MAIN_CABINET_ACCESS = ControlContext.BUTTON_SELECT_ACCESS + 1,
        /// <summary>
        /// A member appended after CUP_HOLDER and written as CUP_HOLDER + 1 would take 83 without
        /// shifting any existing value.
        /// </summary>
        CUP_HOLDER = ControlContext.MAIN_CABINET_ACCESS + 1
    }
}
