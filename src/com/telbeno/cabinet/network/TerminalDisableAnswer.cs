namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Answer of the terminal-disable request: enabled is 1 while the server lets the terminal play.
    /// </summary>
    public class TerminalDisableAnswer
    {
        public int enabled;
    }
}
