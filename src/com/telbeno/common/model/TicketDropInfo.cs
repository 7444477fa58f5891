/*
 * Holds the text lines of a drop ticket, given as separate arguments or as an array.
 */
namespace com.telbeno.common.model
{
    public class TicketDropInfo
    {
        public string[] lines;

        public TicketDropInfo(params string[] lines)
        {
            this.lines = lines;
        }
    }
}
