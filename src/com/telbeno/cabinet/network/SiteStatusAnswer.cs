using System.Text.Json.Serialization;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Open state of the site. open is 1 while the location is open, 0 while it is closed.
    /// </summary>
    public class SiteStatusAnswer
    {
        public int id_site_status;
        public int id_site;
        public int open;
        public long? open_timestamp;
        public long? create_timestamp;
        public long? update_timestamp;

        [JsonIgnore] public bool locationOpen => open == 1;
    }
}
