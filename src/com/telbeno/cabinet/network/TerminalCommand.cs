namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Remote commands of RequestSoftwareCommandNotification.command.
    /// </summary>
    public enum TerminalCommand
    {
        /// <summary>
        /// No explicit values, so numbering follows declaration order; inserting a member renumbers
        /// every later one.
        /// </summary>
        START,
        STOP,
        RESTART,
        REPRINT_LAST_TICKET,
        RESET_PRINTER,
        RESET_BILLACCEPTOR,
        REBOOT_OS,
        UPLOAD_DEBUG_LOGS,
        TAKE_METER_SNAPSHOT,
        KILL_CONNECTION,
        GAME_PLAY_RESULTS,
        SCREEN_SNAPSHOT
    }
}
