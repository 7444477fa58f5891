using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Sends ICMP echo probes to one address through the system's ping.
    /// </summary>
    public class IcmpClient : IDisposable
    {
        private readonly IPAddress address;
        private readonly Ping ping = new Ping();

        public IcmpClient(IPAddress address)
        {
            this.address = address;
        }

        public IcmpClient(IPEndPoint endPoint) : this(endPoint.Address) { }

        /// <summary>
        /// Fills message with the reply's source, size and TTL and gives the round trip; a probe
        /// with no answer gives TimeSpan.MaxValue. A probe whose TTL runs out on the way is answered
        /// by the router where it ran out (ICMP type 11).
        /// </summary>
        public TimeSpan Ping(int timeout, ushort buffersize, bool dontFragment, short ttl, ref IPMessage message)
        {
            var watch = Stopwatch.StartNew();
            PingReply reply = ping.Send(address, timeout, new byte[buffersize], new PingOptions(ttl, dontFragment));
            watch.Stop();
            if (reply.Status != IPStatus.Success && reply.Status != IPStatus.TtlExpired)
            {
                return TimeSpan.MaxValue;
            }

            message = message ?? new IPMessage();
            message.SourceAddress = reply.Address;
            message.Ttl = reply.Options?.Ttl ?? ttl;
            message.IcmpMessage.Type = reply.Status == IPStatus.Success ? 0 : 11;
            message.IcmpMessage.DataLength = reply.Buffer?.Length ?? 0;
            return reply.Status == IPStatus.Success ? TimeSpan.FromMilliseconds(reply.RoundtripTime) : watch.Elapsed;
        }

        public void Dispose()
        {
            ping.Dispose();
        }
    }
}
