/*
 * Plain data holder for an enrollment reply; it has the activation reply's fields minus its access
 * token and image-count fields.
 */
namespace com.telbeno.cabinet.network {
    public class EnrollAnswer {
        public string session_token;
        public string security_key;
        public int id_site;
        public int id_gaming_device_installation;
        public string bundle_url;
        public int voucher_in_timeout;
        public string pos_website_url;
        public string alias;
    }
    
}
