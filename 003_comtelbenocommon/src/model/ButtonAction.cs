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
        GAMEINFO
    }
}
