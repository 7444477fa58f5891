/*
 * Reply shapes for the long poll; NetworkLongPoll acknowledges the id_notification of each entry
 * in answer on its next request.
 */
namespace com.telbeno.common.network
{
    public class Notification
    {
        public int id_notification;
        public string class_name;
        public int id_site;
        public int id_gaming_device_installation;
        public int id_pos;
        public string payload;
        public long create_timestamp;
        public long update_timestamp;
    }

    public class LongPollResponse : Response
    {
        public Notification[] answer;
    }
}
