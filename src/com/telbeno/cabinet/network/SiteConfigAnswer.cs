/*
 * Site settings as plain string properties plus the tito integer; nothing here parses or checks
 * them, so empty or null values pass through unchanged.
 */
namespace com.telbeno.cabinet.network {
    public class SiteConfigAnswer {
        public string site_name { get; set; }
        public string site_address { get; set; }
        public string site_city { get; set; }
        public string site_state { get; set; }
        public string site_zip { get; set; }
        public string site_phone { get; set; }
        public string voucher_line1 { get; set; }
        public string timezone { get; set; }
        public string charity_name { get; set; }
        public int tito { get; set; }
        
    }


}
