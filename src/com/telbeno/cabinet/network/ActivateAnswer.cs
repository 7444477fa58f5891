/*
 * Plain data holder for an activation reply: public fields only, with no logic, so each value is
 * whatever the deserializer or caller sets.
 */
namespace com.telbeno.cabinet.network {
    public class ActivateAnswer {
        public string session_token;
        public string security_key;
        public int id_site;
        public int id_gaming_device_installation;
        public string dropbox_accesstoken;
        public int max_game_play_images;
        public string bundle_url;
        public int voucher_in_timeout;
        public string pos_website_url;
        public string alias;
    }
    
}
