/*
 * Sends requests through the cabinet network layer to the fixture's stub server, then checks both
 * the requests it receives and what the model keeps from the replies. Answers arrive off the
 * calling thread, so each test waits with RunUntil or WaitFor, or steps the player loop, before it
 * asserts.
 */
using System.Linq;
using com.telbeno.cabinet.network;
using Xunit;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Cabinet
{
    public class CabinetNetworkTests : System.IDisposable
    {
        public void Dispose() => CabinetFixture.Settle();

        [Fact]
        public void SiteStatusIsAskedOfTheSettingsServerAndItsAnswerKeptInTheModel()
        {
            CabinetFixture.StartOnline();
            // An empty stored URL takes the build settings' one, which is then stored.
            Assert.Equal(CabinetFixture.ServerUrl, Cab.model.serverUrl.Value);
            CabinetFixture.Replies["/get_site_status/"] =
                "{\"status\":\"ok\",\"answer\":[{\"siteStatus\":{\"id_site\":4,\"open\":1},\"dropStatus\":null}]}";
            // Clearing the field makes RunUntil wait for this request's answer rather than an
            // older one.
            Cab.model.siteStatus = null;

            Cab.network.getSiteStatus();

            Assert.True(CabinetFixture.RunUntil(() => Cab.model.siteStatus != null));
            // The reply's open value of 1 is read as locationOpen true.
            Assert.True(Cab.model.siteStatus.siteStatus.locationOpen);
            Assert.Contains(CabinetFixture.Requests, r => r.StartsWith("GET /pt/get_site_status/tok"));
        }

        [Fact]
        public void AnErrorAnswerLeavesTheModelAsItWas()
        {
            CabinetFixture.StartOnline();
            CabinetFixture.Replies["/get_site_status/"] = "{\"status\":\"error\",\"message\":\"Location not found\",\"answer\":[]}";
            Cab.model.siteStatus = new SiteStatusMsgAnswer();
            // The count is taken before the request, so RunUntil can wait for exactly one new
            // request.
            int requests = CabinetFixture.Requests.Count;

            Cab.network.getSiteStatus();

            Assert.True(CabinetFixture.RunUntil(() => CabinetFixture.Requests.Count > requests));
            // Ten frames give any main-thread handling of the error answer a chance to run before
            // the check.
            for (int i = 0; i < 10; i++) UnityEngine.PlayerLoopDriver.Step();
            // The model keeps the empty answer that was set before the request, because the error
            // reply does not replace it.
            Assert.Null(Cab.model.siteStatus.siteStatus);
        }

        [Fact]
        public void AnUploadedSnapshotFileIsClosedOnceTheServerAnswers()
        {
            CabinetFixture.Start();
            // A new folder for each run, so the file holds no handle left over from earlier runs.
            string file = System.IO.Path.Combine(TestSupport.NewFolder(), "snapshot.zip");
            System.IO.File.WriteAllText(file, "snapshot");
            System.Net.Http.HttpResponseMessage answer = null;

            NetworkUtils.upload(CabinetFixture.ServerUrl + "/upload/", file, r => answer = r);

            Assert.True(TestSupport.WaitFor(() => answer != null));
            // Only a file nobody holds open can be opened unshared.
            new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None).Dispose();
        }

        [Fact]
        public void LongPollAsksForNotificationsUnderTheSessionToken()
        {
            CabinetFixture.StartOnline();
            CabinetFixture.Replies["/async_poll/"] = "{\"status\":\"ok\",\"answer\":[]}";
            // Configured before polling starts; the token travels under the name "session_token".
            Cab.networkPoll.configure();
            Cab.networkPoll.StartPolling("session_token", Cab.model.session_token);

            // Unlike the other requests, the poll path has no "/pt" prefix.
            Assert.True(CabinetFixture.RunUntil(() => CabinetFixture.Requests.Any(r => r.StartsWith("GET /async_poll/tok"))));
            Cab.networkPoll.StopPolling();
        }
    }
}
