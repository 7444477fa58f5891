/*
 * Numbers the drop phases with fixed codes, from NONE = 0 through WAIT_DROP_END = 5.
 */
namespace com.telbeno.cabinet
{
    public enum DropPhase
    {
        NONE=0,
        DROP_MODE_CHECK = 1,
        SESSION_CASHOUT = 2,
        WAIT_STACKER_OPEN = 3,
        PRINT_RECEIPT = 4,
        WAIT_DROP_END = 5
    }
}
