namespace core.models
{
    /// <summary>
    /// One prize of a ticket's play, as the server sends it: its amount in cents, its kind (e.g.
    /// CASH_WIN, MAJOR, GRAND) and, for a linked prize, the amounts per reel and row.
    /// </summary>
    public class TicketPrizeModel
    {
        public int prize;
        public string kind;

        /// <summary>
        /// For a linked prize, true on the cells it counts, per reel and row.
        /// </summary>
        public bool[][] symbols;

        public int[][] values;
    }
}
