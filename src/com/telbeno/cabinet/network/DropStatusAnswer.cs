/*
 * Data holder for drop status; the timestamps are nullable, so null means a value is absent,
 * unlike the int ids, which default to 0.
 */
namespace com.telbeno.cabinet.network {
    public class DropStatusAnswer {
        public int id_drop { get; set; }
        public int id_site { get; set; }
        public int id_quarter { get; set; }
        public long? start_timestamp { get; set; }  // timestamp unix
        public long? end_timestamp { get; set; }    // timestamp unix
        public long? start_drop_timestamp { get; set; }    // timestamp unix
        public long? create_timestamp { get; set; }   // timestamp unix
        public long? update_timestamp { get; set; }    // timestamp unix

    }
}
