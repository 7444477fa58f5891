using System.Net;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Reply to an ICMP probe: who answered, with what TTL, and the ICMP message it carried.
    /// </summary>
    public class IPMessage
    {
        public IPAddress SourceAddress;
        public int Ttl;
        public IcmpMessage IcmpMessage = new IcmpMessage();
    }

    /// <summary>
    /// Type is the ICMP type: 0 an echo reply from the target, 11 a time exceeded from a router on
    /// the way.
    /// </summary>
    public class IcmpMessage
    {
        public int Type;
        public int DataLength;
    }
}
