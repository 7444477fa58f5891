/*
 * Data holder for business-day bounds; no conversion between its time fields happens here.
 */
namespace com.telbeno.cabinet.network {
    public class BusinessDay {
        public string timezone;
        public int start_time_seconds;
        public long start_time;
        public long finish_time;
        public string date;
    }
    
}
