using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.telbeno.cabinet;
using System.IO;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.log;
using com.telbeno.common.persistence;
using UnityEngine;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Cabinet
{
    /// <summary>
    /// One cabinet for the whole run, as the player starts one: CabinetMain on a GameObject whose
    /// build settings point the server URL at a loopback listener, the game side's FSM beside it,
    /// and the HAL started by the diagnostic state from the HAL file part 001 ships.
    /// </summary>
    public static class CabinetFixture
    {
        static readonly object gate = new object();
        static bool started;
        static HttpListener listener;

        public static string ServerUrl { get; private set; }
        public static CabinetMain Main { get; private set; }

        /// <summary>Game events the cabinet dispatched, in order.</summary>
        public static readonly ConcurrentQueue<GameEventType> GameEvents = new ConcurrentQueue<GameEventType>();

        /// <summary>Requests the server received, as "METHOD path body".</summary>
        public static readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

        /// <summary>Replies by path prefix (after /pt); a path with none gets 500.</summary>
        public static readonly ConcurrentDictionary<string, string> Replies = new ConcurrentDictionary<string, string>();

        public static void Start()
        {
            lock (gate)
            {
                // Another test may have cleared the registry key the persister held.
                Cab.persister = new RegistryPersister();
                if (started) return;
                started = true;
                if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                    Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestSupport.NewFolder());
                // CabinetMain configures the log under the persistent data, the one configure of the run.
                if (LoggerFactory.logDirectory != null)
                    throw new InvalidOperationException("The log is configured before the cabinet starts: the cabinet's tests run first.");
                // The install folder and the persistent data apart, as in a player.
                Environment.SetEnvironmentVariable("UNITY_DATA_DIR", TestSupport.NewFolder());
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_DIR", TestSupport.NewFolder());
                string profiles = Path.Combine(Application.streamingAssetsPath, "profiles");
                Directory.CreateDirectory(profiles);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "StreamingAssets", "profiles", "hal_devel.json"),
                    Path.Combine(profiles, "hal_devel.json"), true);
                StartServer();
                // The hardware simulator the HAL file's simulator devices talk to.
                _ = Common.FakeSimulator.Shared;
                // A fresh cabinet: the HAL file's secure storage folder (under the working folder) of an earlier run is not carried over.
                if (Directory.Exists("SecureStorage")) Directory.Delete("SecureStorage", true);

                var go = new GameObject("Cabinet");
                go.SetActive(false);
                Main = go.AddComponent<CabinetMain>();
                // A hacks build whose audio check setting skips the checksum of the install folder.
                Main.gameBuildSettings = new GameBuildSettings { serverURL = ServerUrl, hacksEnabled = true, deploy = "devel", bundlesBaseURLs = new string[0] };
                go.SetActive(true);
                Cab.model.audioCheck.Value = true;
                Cab.gameFSM = GameFSM.AddToScene(go.transform);
                Cab.gameEvents.registerCallback(e => GameEvents.Enqueue(e.EventType));
                // GameTerminal.Start's signal, which starts the diagnostic.
                Cab.gameEvents.dispatch(GameEventType.GAME_ENABLED_READY_TO_INIT);
                RunUntil(() => GameEvents.Contains(GameEventType.GAME_START_HAL_SUCCEEDED) || GameEvents.Contains(GameEventType.GAME_START_HAL_ERROR));
            }
        }

        static void StartServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ServerUrl = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(ServerUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        static void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                string path = context.Request.Url.AbsolutePath;
                Requests.Enqueue(context.Request.HttpMethod + " " + path + " " + body);
                string unprefixed = path.StartsWith("/pt") ? path.Substring(3) : path;
                var reply = Replies.Where(r => unprefixed.StartsWith(r.Key)).Select(r => r.Value).FirstOrDefault();
                byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "failure");
                context.Response.StatusCode = reply != null ? 200 : 500;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The cabinet with its network set up against the loopback server (an empty stored URL takes
        /// the build settings' one) and a session token.
        /// </summary>
        public static void StartOnline()
        {
            Start();
            Cab.model.serverUrl.Value = "";
            Cab.network.configure();
            Cab.networkCallbacks.configure();
            Cab.model.session_token = "tok";
        }

        /// <summary>
        /// Runs frames for half a second, so the cabinet takes the answers still on their way: the
        /// network managers share one queue of answers, and other tests run theirs.
        /// </summary>
        public static void Settle()
        {
            TestSupport.WaitFor(() => { PlayerLoopDriver.Step(); return false; }, 500);
        }

        /// <summary>Runs frames until the condition holds or about five seconds pass.</summary>
        public static bool RunUntil(Func<bool> condition)
        {
            return TestSupport.WaitFor(() => { PlayerLoopDriver.Step(); return condition(); });
        }
    }
}
