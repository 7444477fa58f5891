namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Generic notifications of the site server, read from GenericNotification.name.
    /// </summary>
    public enum GenericNotificationType
    {
        START_DROP,
        COMPLETE_DROP,
        FORCE_LOGOUT,
        SITE_OPEN,
        SITE_CLOSED,
        PLAYER_SESSION_CHANGE,
        GET_LOBBY_INFO,
        QUARTER_OPENING
    }
}
