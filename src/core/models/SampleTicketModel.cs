namespace core.models
{
    /// <summary>
    /// One sample ticket of a local ticket database, as the server would send it: the ticket's
    /// id, the play it draws and, once loaded, its position among all samples of the form.
    /// </summary>
    public class SampleTicketModel
    {
        public TicketData ticket;
        public PlayData play;

        /// <summary>
        /// 1-based position over all samples of the loaded form, in sorted order; set when the
        /// samples are loaded, not read from the file.
        /// </summary>
        public int total_index;

        public class TicketData
        {
            public int id;
        }

        public class PlayData
        {
            /// <summary>
            /// Name of the bonus feature the play enters; null for a base play.
            /// </summary>
            public string bonus;
            public GameplayData gameplay;

            /// <summary>
            /// The grid's symbol names, one array per reel.
            /// </summary>
            public string[][] symbols;
            public TicketPrizeModel[] prizes;
            public TicketPrizeModel[] linked_prizes;

            /// <summary>
            /// The free plays the play awards, each with its own play.
            /// </summary>
            public TicketFreePlayEntryModel[] freeplays;
        }

        public class GameplayData
        {
            public string bonus;

            /// <summary>
            /// Present only on plays that show an expectation (a near win).
            /// </summary>
            public object almost_win;
        }
    }
}
