namespace core.models
{
    /// <summary>
    /// One winning line of a sample ticket's play, as the ticket's "prizes" list holds it.
    /// </summary>
    public class TicketPrizeModel
    {
        public int prize;
    }
}
