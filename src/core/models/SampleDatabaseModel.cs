namespace core.models
{
    /// <summary>
    /// A local ticket database of one form: its sample tickets grouped by prize entry.
    /// </summary>
    public class SampleDatabaseModel
    {
        public Entry[] answer;

        public class Entry
        {
            public string form;

            /// <summary>
            /// Prize of the entry, in cents.
            /// </summary>
            public int value;

            /// <summary>
            /// Number of samples the entry stands for.
            /// </summary>
            public int samples;

            /// <summary>
            /// Bonus feature of the entry; null for base prizes.
            /// </summary>
            public string bonus;
            public SampleTicketModel[] plays;
        }
    }
}
