namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// One event log entry as sent to the server. create_timestamp is Unix milliseconds.
    /// </summary>
    public class GDLog
    {
        public long id_log;
        public string type;
        public string code;
        public string description;
        public long create_timestamp;
    }
}
