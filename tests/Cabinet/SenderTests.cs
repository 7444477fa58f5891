/*
 * Checks MetersSender, which posts meter readings from its own thread. The test sets a meter,
 * makes the network count as available through a successful site status request, and asks the
 * sender to post while the fixture refuses /send_meters/. It waits for retries, switches the reply
 * to ok and checks that a further post carries the meter and the reason. After stop, another
 * sendMeters call must add no request.
 */
using System.Linq;
using com.telbeno.cabinet;
using com.telbeno.common.meters;
using Xunit;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Cabinet
{
    public class SenderTests : System.IDisposable
    {
        public void Dispose() => CabinetFixture.Settle();

        [Fact]
        public void MetersSenderPostsTheMetersOnItsThreadAndRetriesWhatTheServerRefuses()
        {
            CabinetFixture.Start();
            // The URL is emptied before configure so requests go to the fixture's server.
            Cab.model.serverUrl.Value = "";
            Cab.network.configure();
            Cab.model.session_token = "tok";
            IMeterAPI meters = Cab.ramManager.Meters;
            meters.setMeterValue(SecureStorageKey.DOOR_MAIN_OPEN, 3);
            // With no canned reply for /send_meters/, the fixture refuses the post, which the
            // retry wait below relies on.
            CabinetFixture.Replies.TryRemove("/send_meters/", out _);
            // The network counts as available once a request has gone through.
            Cab.networkCallbacks.configure();
            CabinetFixture.Replies["/get_site_status/"] = "{\"status\":\"ok\",\"answer\":[{}]}";
            Cab.network.getSiteStatus();
            Assert.True(CabinetFixture.RunUntil(() => Cab.network.networkManager.isNetworkAvailable));

            // The diagnostic state started the sender with the HAL.
            try
            {
                MetersSender.instance.sendMeters(meters, NDConst.MeterReason.ENROLLED);
                // Refused (500) at first: the reading stays queued and goes again.
                Assert.True(TestSupport.WaitFor(() => CabinetFixture.Requests.Count(r => r.StartsWith("POST /pt/send_meters/tok")) >= 2));
                CabinetFixture.Replies["/send_meters/"] = "{\"status\":\"ok\"}";
                // A count taken after the reply changed, so the next wait needs a post sent since
                // then.
                int sent = CabinetFixture.Requests.Count(r => r.Contains("/send_meters/"));
                Assert.True(TestSupport.WaitFor(() => CabinetFixture.Requests.Count(r => r.Contains("/send_meters/")) > sent));
                var body = CabinetFixture.Requests.Last(r => r.StartsWith("POST /pt/send_meters/tok"));
                // The main door meter, set to 3 above, appears in the body as mainDoorOpen.
                Assert.Contains("\"mainDoorOpen\":3", body);
                Assert.Contains("ENROLLED", body);
            }
            finally
            {
                MetersSender.instance.stop();
            }
            // Stopped: nothing more goes out once the current pass ends.
            System.Threading.Thread.Sleep(1500);
            int after = CabinetFixture.Requests.Count(r => r.Contains("/send_meters/"));
            MetersSender.instance.sendMeters(meters, NDConst.MeterReason.ENROLLED);
            System.Threading.Thread.Sleep(600);
            // An unchanged count means the call after stop sent nothing within 600 ms.
            Assert.Equal(after, CabinetFixture.Requests.Count(r => r.Contains("/send_meters/")));
        }
    }
}
