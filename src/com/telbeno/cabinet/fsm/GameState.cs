namespace com.telbeno.cabinet.fsm
{
    /// <summary>
    /// States of the game FSM (Cabinet.gameFSM). SimpleFSM finds a state by value, so each other
    /// name a caller uses for a registered state is given that state's value.
    /// </summary>
    public enum GameState
    {
        GAMEINIT = 0,
        GAMEENROLLMENT = 1,
        LOBBY = 2,
        CASHOUT = 3,
        DROP = 4,
        OPERATOR_MENU = 5,
        INVALID = 6,
        IN_GAME = 7,
        PREPARE_BUNDLES = 8,
        BASE_GAME_IDLE = 9,
        BASE_GAME_PLAYING = 10,
        BONUS_PLAYING = 11,

        INIT = GAMEINIT,
        INIT_TO_LOBBY = LOBBY,
        DOOR = DROP,
        OPERATOR = OPERATOR_MENU,
        PRE_OPERATOR_MENU = OPERATOR_MENU,
        INVALID_STATE = INVALID,
        INGAME_ENABLED = IN_GAME,
        PLAY = IN_GAME,
        DOWNLOAD_BUNDLE = PREPARE_BUNDLES,
        GAME_PREPARE_BUNDLES = PREPARE_BUNDLES,
        GSIdle = BASE_GAME_IDLE
    }
}
