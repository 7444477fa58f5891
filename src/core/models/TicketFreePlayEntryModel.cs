namespace core.models
{
    /// <summary>
    /// One free play awarded by a ticket's play.
    /// </summary>
    public class TicketFreePlayEntryModel
    {
        public SampleTicketModel.PlayData play;
    }
}
