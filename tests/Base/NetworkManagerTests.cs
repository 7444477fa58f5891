/*
 * Tests NetworkManager against a real HTTP server on the loopback interface, run by a background
 * thread for the life of each test instance. The constructor picks a free port, starts an
 * HttpListener on it and launches Serve, and Dispose closes the listener, which ends that thread.
 * Each test sets up an endpoint named "server" and one route, then sends a GET with id 7. It then
 * pumps processRequests until the route callback has received a RequestResponse, and asserts on
 * its code, data and the manager's network status.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.telbeno.common.network;
using Xunit;

namespace Program.Tests.Base
{
    public class NetworkManagerTests : IDisposable
    {
        /// <summary>
        /// Shared by the constructor, Serve and Dispose; closing it is what stops Serve.
        /// </summary>
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Scheme, loopback address and port with no trailing slash, so route paths such as
        /// "/ok/{id}" append directly.
        /// </summary>
        readonly string baseUrl;

        public NetworkManagerTests()
        {
            Assert.NotNull(TestSupport.LogFolder);
            // Binding a TcpListener to port 0 makes the OS choose an unused port; stopping it
            // frees that port for the HttpListener below.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = "http://127.0.0.1:" + port;
            // HttpListener requires each prefix to end with "/".
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            // A background thread does not keep the test process alive if it is still blocked in
            // GetContext.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>/ok/{id} answers 200 with the id in a JSON body; every other path answers 500.</summary>
        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose has closed the listener, and the loop returns
                // rather than spinning.
                try { context = listener.GetContext(); } catch { return; }
                var path = context.Request.Url.AbsolutePath;
                var ok = path.StartsWith("/ok/");
                // Substring(4) drops "/ok/", so a request for /ok/7 gets {"id":"7"}, which is what
                // Reply deserializes.
                var body = Encoding.UTF8.GetBytes(ok ? "{\"id\":\"" + path.Substring(4) + "\"}" : "failure");
                context.Response.StatusCode = ok ? 200 : 500;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Public field named to match the "id" key in Serve's JSON body.
        /// </summary>
        public class Reply { public string id; }

        /// <summary>
        /// The callback is registered before CALL so the reply cannot arrive unobserved;
        /// processRequests is pumped inside WaitFor because the callback only fires from it.
        /// </summary>
        NetworkManager.RequestResponse Call<T>(NetworkManager manager, string route, object routeParams)
        {
            NetworkManager.RequestResponse received = null;
            manager.configureRouteCallback(route, r => received = r);
            manager.CALL<T>("server", route, new System.Collections.Generic.Dictionary<string, string> { { "id", "7" } });
            // The assertion fails the test if WaitFor's timeout passes without any response.
            Assert.True(TestSupport.WaitFor(() => { manager.processRequests(); return received != null; }));
            return received;
        }

        [Fact]
        public void ReplyIsDeserializedAndHandedToTheRouteCallback()
        {
            var manager = NetworkManager.AddToScene();
            manager.configureEndpoint("server", baseUrl);
            manager.configureRoute("ok", RequestMethod.GET, "/ok/{id}");

            var response = Call<Reply>(manager, "ok", null);

            Assert.True(response.wasReceived);
            Assert.Equal(200, response.code);
            Assert.Equal("7", ((Reply)response.data).id);
            Assert.Equal(NetworkManager.NetworkStatus.ONLINE, manager.currentStatus);
        }

        [Fact]
        public void ErrorStatusReachesTheCallbackRawAndMarksTheNetworkOffline()
        {
            var manager = NetworkManager.AddToScene();
            manager.configureEndpoint("server", baseUrl);
            // "/fail/7" does not start with "/ok/", so Serve answers 500 with the non-JSON body
            // "failure".
            manager.configureRoute("fail", RequestMethod.GET, "/fail/{id}");
            NetworkManager.NetworkStatus? changed = null;
            // Records the status passed to networkStatusChanged so the test can see the change to
            // OFFLINE.
            manager.networkStatusChanged = s => changed = s;

            var response = Call<Reply>(manager, "fail", null);

            Assert.Equal(500, response.code);
            Assert.Equal(NetworkManager.NetworkStatus.OFFLINE, changed);
        }

        [Fact]
        public void ReplyThatDoesNotDeserializeReachesTheCallbackAsAFailure()
        {
            var manager = NetworkManager.AddToScene();
            manager.configureEndpoint("server", baseUrl);
            manager.configureRoute("ok", RequestMethod.GET, "/ok/{id}");

            // The body {"id":"7"} cannot deserialize into int, so the response arrives with
            // wasReceived false and null data, even though the server answered 200.
            var response = Call<int>(manager, "ok", null);

            Assert.False(response.wasReceived);
            Assert.Null(response.data);
        }

        [Fact]
        public void EachManagerDeliversOnlyItsOwnDeserializedReplies()
        {
            var sender = NetworkManager.AddToScene();
            var other = NetworkManager.AddToScene();
            foreach (var manager in new[] { sender, other })
            {
                manager.configureEndpoint("server", baseUrl);
                manager.configureRoute("ok", RequestMethod.GET, "/ok/{id}");
            }
            // The other manager gets a callback that ignores its input, so only the sender's
            // callback can set received.
            other.configureRouteCallback("ok", r => { });

            // The other manager runs its loop too while the sender's reply is deserialized.
            NetworkManager.RequestResponse received = null;
            sender.configureRouteCallback("ok", r => received = r);
            sender.CALL<Reply>("server", "ok", new System.Collections.Generic.Dictionary<string, string> { { "id", "7" } });
            // Pumping the other manager first in each round gives it the chance to take or consume
            // the sender's reply before the sender processes it.
            Assert.True(TestSupport.WaitFor(() => { other.processRequests(); sender.processRequests(); return received != null; }));

            Assert.Equal("7", ((Reply)received.data).id);
        }

        public void Dispose()
        {
            // Closing makes GetContext throw in Serve and releases the port.
            listener.Close();
        }
    }
}
