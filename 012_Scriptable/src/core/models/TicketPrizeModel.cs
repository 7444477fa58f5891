namespace core.models
{
    /// <summary>
    /// One prize of a ticket's play: what it pays and which cells pay it. symbols and values are
    /// indexed [column][row], like the play's symbols.
    /// </summary>
    public class TicketPrizeModel
    {
        public string kind;
        public int prize;

        /// <summary>
        /// True on the cells the prize counts.
        /// </summary>
        public bool[][] symbols;

        /// <summary>
        /// The value each cell shows.
        /// </summary>
        public int[][] values;
    }
}
