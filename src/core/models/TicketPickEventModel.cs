namespace core.models
{
    /// <summary>
    /// The pick event of a ticket's gameplay. A field the ticket does not carry stays null, so an
    /// absent count is told apart from zero.
    /// </summary>
    public class TicketPickEventModel
    {
        public int? init_picks;
        public int? end_picks;
        public int? init_slots;
        public int? end_slots;
        public int[] prize_options;
        public int[] extra_pick_options;
        public int[] extra_slot_options;
    }
}
