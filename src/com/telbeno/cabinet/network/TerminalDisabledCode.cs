namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// The server's disable_code of a TerminalDisableNotification. 0 is no code and reads as
    /// "INVALID".
    /// </summary>
    public enum TerminalDisabledCode
    {
        MANUAL = 1,
        DROP = 2,
        SYSTEM = 3
    }
}
