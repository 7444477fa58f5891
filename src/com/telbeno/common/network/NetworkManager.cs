/*
 * Queues HTTP requests, starts them through StableNetworkManager and delivers each reply to the
 * callback registered for its route. Setup goes configureEndpoint, configureRoute,
 * configureRouteCallback, and only then CALL. processRequests, called repeatedly, starts queued
 * requests and collects finished ones. It either calls back at once or hands the raw JSON to a
 * background thread, whose parsed results come back through callbackQueue. Every delivered reply
 * updates currentStatus and raises networkStatusChanged when the status flips.
 */
using com.telbeno.common.log;
using com.telbeno.common.utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using UnityEngine;
using UnityEngine.Profiling;
using Object = System.Object;

namespace com.telbeno.common.network
{
    public class NetworkManager : MonoBehaviour
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(NetworkManager));

        private static bool quitting = false;

        public NetworkEndpoints endpoints = new NetworkEndpoints();//IP or DNS
        /// <summary>
        /// Keyed by the NetworkRouteConfig object itself, which has no equality override. Calling
        /// configureRoute again for a key therefore needs a new configureRouteCallback for the new
        /// config object.
        /// </summary>
        private Dictionary<NetworkRouteConfig, Action<RequestResponse>> _callbackMap = new Dictionary<NetworkRouteConfig, Action<RequestResponse>>();
        public NetworkStatus currentStatus { get; private set; } = NetworkStatus.ONLINE;
        public bool isNetworkAvailable { get; set; }
        public Dictionary<String, NetworkRouteConfig> routeConfigs = new Dictionary<string, NetworkRouteConfig>();

        /// <summary>
        /// Holds requests added by CALL that processRequests has not started yet.
        /// </summary>
        private List<Request> requests = new List<Request>();
        private List<Request> operationsToRetry = new List<Request>();
        /// <summary>
        /// Holds started requests waiting for their result; processRequests removes each one once
        /// its result is done.
        /// </summary>
        private List<Operation> operations = new List<Operation>();

        /// <summary>
        /// IncludeFields lets the public fields of reply classes such as Response be read. Null
        /// values are left out when writing.
        /// </summary>
        private static JsonSerializerOptions options = new JsonSerializerOptions() { IncludeFields = true, MaxDepth = 20, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

        /// <summary>
        /// Milliseconds the deserializer thread sleeps before each parse; 0 turns the sleep off.
        /// </summary>
        public static int simulatedNetworkDelay = 0;

        /// <summary>
        /// Each instance has its own queues, shared only with its own deserializer thread, so a
        /// response is delivered by the manager whose callbacks it was sent with.
        /// </summary>
        private BlockingCollection<RequestResponse> deserializeQueue = new BlockingCollection<RequestResponse>();
        /// <summary>
        /// Filled by the deserializer thread and drained by processRequests, one item per call.
        /// </summary>
        private ConcurrentQueue<RequestResponse> callbackQueue = new ConcurrentQueue<RequestResponse>();

        private static Thread deserializerThread;

        private static Char[] bytes = new Char[2048 * 15];
        private static Char[] targetBytes = new Char[2048 * 15];

        public Action<NetworkStatus> networkStatusChanged;

        private int callCount;

        public void configureEndpoint(String entpointKey, String url)
        {
            endpoints.config(entpointKey, url);
        }

        public void configureRoute(String routeConfigKey, RequestMethod method, String route)
        {
            routeConfigs[routeConfigKey] = new NetworkRouteConfig(method, route);
        }

        public static NetworkManager AddToScene(Transform parent = null)
        {
            //bypasses DNS caching
            ServicePointManager.DnsRefreshTimeout = 0;
            GameObject gameObject = new GameObject("NetworkManager");
            gameObject.transform.SetParent(parent);
            NetworkManager networkManager = gameObject.AddComponent<NetworkManager>();
            // Each AddToScene call starts the consumer of the new instance's queue. As a
            // background thread, it doesn't keep the process alive.
            deserializerThread = new Thread(networkManager.OnDeserialize);
            deserializerThread.IsBackground = true;
            deserializerThread.Start();
            Application.quitting += Application_quitting;
            return networkManager;
        }

        private static void Application_quitting()
        {
            quitting = true;
        }

        /// <summary>
        /// Blocks on Take until a reply is queued, then parses it into request.responseType. The
        /// loop has no exit and ends only with its background thread.
        /// </summary>
        private void OnDeserialize()
        {
            CustomSampler.Create("Deserialize");
            while (true)
            {
                RequestResponse requestResponse = deserializeQueue.Take();
                // Names the profiler sample after the reply type and its first generic argument,
                // as in "ResponseWithAnswer`1(Notification)".
                CustomSampler.Create("Deserialize " + requestResponse.request.responseType.Name + (requestResponse.request.responseType.IsGenericType ? "(" + requestResponse.request.responseType.GetGenericArguments()[0].Name + ")" : ""));

                try
                {
                    if (simulatedNetworkDelay > 0)
                    {
                        Thread.Sleep(simulatedNetworkDelay);
                    }

                    // On entry requestResponse.data holds the raw JSON string; on success it holds the typed
                    // object.
                    String data = (String)requestResponse.data;
                    requestResponse.data = JsonSerializer.Deserialize(data, requestResponse.request.responseType, options);

                    callbackQueue.Enqueue(requestResponse);
                }
                catch (Exception e)
                {
                    // A failed deserialization is logged, and its callback runs as for a request
                    // with no reply, with data set to null.
                    logger.EXCEPTION(LogCategory.NETWORK, e, "FAILED DESERIALING");
                    requestResponse.data = null;
                    requestResponse.wasReceived = false;
                    callbackQueue.Enqueue(requestResponse);
                }
            }
        }

        /// <summary>
        /// The route key must already be configured through configureRoute; otherwise the lookup
        /// throws KeyNotFoundException.
        /// </summary>
        public void configureRouteCallback(String routeConfigKey, Action<RequestResponse> action)
        {
            _callbackMap[routeConfigs[routeConfigKey]] = action;
        }

        /// <summary>
        /// Drops queued and started requests without aborting them. A dropped operation is no
        /// longer checked, so its callback never runs.
        /// </summary>
        public void cancellAllOperations()
        {
            lock (requests)
            {
                requests.Clear();
            }

            lock (operations)
            {
                operations.Clear();
            }
        }

        List<Request> requestsToRemove = new List<Request>();
        List<Operation> operationstoRemove = new List<Operation>();

        public void processRequests()
        {
            // A request that fails to start is logged and still removed, so it is dropped rather
            // than retried.
            if (requests.Count > 0)
            {
                foreach (Request r in requests)
                {
                    try
                    {
                        this.scheduleRequestToExecuteNow(r);
                    }
                    catch (Exception e)
                    {
                        logger.EXCEPTION(LogCategory.NETWORK, e);
                    }
                    requestsToRemove.Add(r);
                }

                // Removing in a second pass keeps the list unchanged while it is enumerated. Only
                // the requests handled above are removed.
                lock (requests)
                {
                    foreach (Request r in requestsToRemove)
                    {
                        requests.Remove(r);
                    }
                }

                requestsToRemove.Clear();
            }

            if (operations.Count > 0)
            {
                // Looping over a copy lets a callback, run inside this loop, clear operations
                // through the cancel methods without breaking the enumeration.
                foreach (Operation o in operations.ToList())
                {
                    NetworkRequestState state = o.operation;
                    // An operation cancelled by an earlier callback of this loop is skipped.
                    if (state.result != null && state.result.isDone && operations.Contains(o))
                    {
                        RequestResponse response = new RequestResponse();

                        // Set from each finished operation, so the last one handled in this call
                        // decides the value.
                        isNetworkAvailable = state.result.isNetworkOK;

                        // On a network error no body is kept. data stays null, and error holds the
                        // WebExceptionStatus name of the failure.
                        if (state.result.isNetworkError)
                        {
                            response.wasReceived = false;
                            response.request = o.request;
                            response.code = (long)state.result.httpStatus;
                            response.response = state.result.webResponse;
                            response.error = Enum.GetName(typeof(WebExceptionStatus), state.result.networkStatus);

                            logger.ERROR(LogCategory.NETWORK, "NETWORK ERROR ", state.method.ToString(), " t:", (int)state.result.totalDuration.TotalMilliseconds, " c:", (int)state.result.connectionDuration.TotalMilliseconds, "  r:", state.result.retries, " - ", state.url, " - ", (state.result.data == null ? "" : state.result.data));
                        }
                        else
                        {
                            // A reply with a status other than 200 still counts as received here;
                            // checkConnectivity later marks it OFFLINE.
                            response.wasReceived = true;
                            response.request = o.request;
                            response.code = (long)state.result.httpStatus;
                            response.data = state.result.data;
                            response.response = state.result.webResponse;

                            logger.DEBUG(LogCategory.NETWORK, "RESPONSE ", state.method.ToString(), " t:", (int)state.result.totalDuration.TotalMilliseconds, " c:", (int)state.result.connectionDuration.TotalMilliseconds, "  r:", state.result.retries, " - ", state.url, " - ", (state.result.data == null ? "" : state.result.data));
                        }

                        operationstoRemove.Add(o);

                        executeCallback(o.request, response);
                    }
                }


                lock (operations)
                {
                    foreach (Operation o in operationstoRemove)
                    {
                        operations.Remove(o);
                    }
                }

                operationstoRemove.Clear();

            }

            // if there's requests to retry, put it on the queue again!
            if (operationsToRetry.Count > 0)
            {
                lock (requests)
                {
                    foreach (Request r in operationsToRetry)
                    {
                        requests.Add(r);
                    }
                }
                operationsToRetry.Clear();
            }

            // Only one parsed reply is delivered per call, so three queued replies need three
            // processRequests calls.
            if (!callbackQueue.IsEmpty)
            {
                RequestResponse requestResponse = null;
                if (callbackQueue.TryDequeue(out requestResponse))
                {
                    checkConnectivity(requestResponse);
                    // This also needs a callback registered for the route, looked up by its config
                    // object.
                    _callbackMap[requestResponse.request.route.config](requestResponse);
                }
            }
        }

        private void checkConnectivity(RequestResponse response)
        {
            if (response != null)
            {
                // Only a received reply with code 200 counts as ONLINE; a received 404 or a
                // network error gives OFFLINE.
                NetworkStatus newStatus = (response.wasReceived && response.code == 200) ? NetworkStatus.ONLINE : NetworkStatus.OFFLINE;

                // The event fires only when the status changes, not on every reply.
                if (newStatus != currentStatus)
                {
                    currentStatus = newStatus;
                    networkStatusChanged?.Invoke(currentStatus);
                }
            }
        }

        /// <summary>
        /// Has the same effect as cancellAllOperations, plus a debug log of how many requests were
        /// dropped.
        /// </summary>
        public void cancelAllActiveAndScheduledRequests()
        {
            if (requests.Count > 0 || operations.Count > 0)
            {
                logger.DEBUG(LogCategory.NETWORK, "Cancelled ", requests.Count, " network requests and ", operations.Count, " operations");
            }
            lock (requests)
            {
                requests.Clear();
            }

            lock (operations)
            {
                operations.Clear();
            }
        }

        /// <summary>
        /// Chooses how a reply reaches its callback. Requests typed String get the raw body at
        /// once. Other types go to the deserializer thread only when the code is 200 and a body
        /// exists. Otherwise the callback runs at once, so data may then be a raw string body or
        /// null rather than the typed object. Exceptions, including those thrown by the callback,
        /// are logged to both the Unity console and the logger.
        /// </summary>
        private void executeCallback(Request request, RequestResponse response)
        {
            try
            {

                if (response.request.responseType == typeof(String))
                {
                    checkConnectivity(response);
                    _callbackMap[response.request.route.config](response);
                }
                else
                {
                    if (response.code == 200 && response.data != null)
                    {
                        deserializeQueue.Add(response);
                    }
                    else
                    {
                        checkConnectivity(response);
                        _callbackMap[response.request.route.config](response);
                    }

                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                logger.EXCEPTION(LogCategory.NETWORK, e);
            }
        }

        public String getUrlFor(string endpointKey, NetworkRoute route)
        {
            return endpoints.to(endpointKey, route);
        }

        /// <summary>
        /// Starts the request and records it as an Operation for processRequests to watch. GET
        /// ignores any body. POST sends postData as a multipart form if present, else jsonData as
        /// JSON, else an empty multipart form. Only GET passes request.timeout. Any other method
        /// throws NotImplementedException, which processRequests logs before dropping the request.
        /// </summary>
        private void scheduleRequestToExecuteNow(Request request)
        {
            NetworkRequestState state;
            String url = getUrlFor(request.endpointKey, request.route);
            // postBody is used only for the debug log.
            String postBody = request.jsonData == null ? "" : request.jsonData;
            logger.DEBUG(LogCategory.NETWORK, request.route.config.method.ToString(), " ", url, " - ", postBody);

            if (request.route.config.method == RequestMethod.GET)
            {
                state = StableNetworkManager.instance.httpGet(url, request.readWriteTimeout, request.maxRetries, timeout: request.timeout).withHeaders(request.headers);
                state.call();
            }
            else if (request.route.config.method == RequestMethod.POST)
            {
                if (request.postData != null)
                {
                    NameValueCollection postData = new NameValueCollection();
                    foreach (String key in request.postData.Keys)
                    {
                        postData.Add(key, request.postData[key]);
                    }
                    state = StableNetworkManager.instance.httpPostMultipart(url, postData, null, request.readWriteTimeout, request.maxRetries);
                    state.withHeaders(request.headers).call();
                }
                else if (request.jsonData != null)
                {
                    state = StableNetworkManager.instance.httpPostJson(url, request.jsonData, request.readWriteTimeout, request.maxRetries).withHeaders(request.headers);
                    state.call();
                }
                else
                {
                    NameValueCollection postData = new NameValueCollection();
                    state = StableNetworkManager.instance.httpPostMultipart(url, postData, null, request.readWriteTimeout, request.maxRetries);
                    state.withHeaders(request.headers).call();
                }
            }
            else
            {
                throw new NotImplementedException("unknown method type");
            }

            Operation o = new Operation();
            o.operation = state;
            o.request = request;
            lock (operations)
            {
                operations.Add(o);
            }
        }


        /// <summary>
        /// Fills each {key} placeholder of the route with its value, and a null value becomes an
        /// empty string. A failing entry is logged and the rest are still applied. An unknown
        /// routeConfigKey throws.
        /// </summary>
        public NetworkRoute getRouteFor(String routeConfigKey, Dictionary<String, String> routeParams = null)
        {
            NetworkRoute route = routeConfigs[routeConfigKey].create();


            if (routeParams != null)
            {
                foreach (KeyValuePair<String, String> entry in routeParams)
                {
                    try
                    {
                        route.SET(entry.Key, (entry.Value == null ? "" : entry.Value));
                    }
                    catch (Exception e)
                    {
                        logger.EXCEPTION(LogCategory.NETWORK, e);
                    }
                }
            }

            return route;
        }

        /// <summary>
        /// Reads the public properties of routeParams, not its fields: new { id = 7 } sets "{id}"
        /// to "7". Each property is tried separately and any failure is logged.
        /// </summary>
        public NetworkRoute getRouteFor(String routeConfigKey, Object routeParams = null)
        {
            NetworkRoute route = routeConfigs[routeConfigKey].create();


            if (routeParams != null)
            {
                foreach (System.Reflection.PropertyInfo field in routeParams.GetType().GetProperties())
                {
                    try
                    {
                        if (route == null || field == null || field.GetValue(routeParams) == null)
                            Debug.Log("field: " + field.GetValue(routeParams)?.ToString());
                        
                        object val = field.GetValue(routeParams);
                        route.SET(field.Name, (val == null ? "" : val.ToString()));
                    }
                    catch (Exception e)
                    {
                        logger.EXCEPTION(LogCategory.NETWORK, e);
                    }
                }
            }

            return route;
        }

        /// <summary>
        /// Only builds and queues the request; the next processRequests call starts it. T sets the
        /// type the reply is parsed into, and String keeps the raw body. Returns the request's id.
        /// </summary>
        public Guid CALL<T>(string endpointKey, String routeConfigKey, Dictionary<String, String> routeParams = null, Dictionary<string, String> headers = null, Dictionary<String, String> postData = null, String jsonData = null, int maxRetries = 2, int readWriteTimeout = 5000, int timeout = 100000)
        {
            NetworkRoute route = getRouteFor(routeConfigKey, routeParams);

            Request request = new Request();
            request.endpointKey = endpointKey;
            request.route = route;
            request.headers = headers;
            request.postData = postData;
            request.jsonData = jsonData;
            request.responseType = typeof(T);
            request.maxRetries = maxRetries;
            request.readWriteTimeout = readWriteTimeout;
            request.timeout = timeout;
            return CALL(request);
        }

        /// <summary>
        /// The lock is shared with processRequests and the cancel methods, which also change
        /// requests.
        /// </summary>
        public Guid CALL(Request request)
        {
            lock (requests)
            {
                requests.Add(request);
            }

            return request.id;
        }

        public class Request
        {
            /// <summary>
            /// Each Request gets a new Guid, which CALL returns to the caller.
            /// </summary>
            public Guid id = Guid.NewGuid();
            public String endpointKey;
            public NetworkRoute route;
            public Type responseType;
            public Dictionary<String, String> headers;
            public Dictionary<String, String> postData;
            public String jsonData;
            public int maxRetries;
            public int readWriteTimeout = 5000;
            public int timeout = 100000;
        }

        /// <summary>
        /// Pairs a started request state with the Request it came from.
        /// </summary>
        class Operation
        {
            public NetworkRequestState operation;
            public Request request;
        }


        /// <summary>
        /// data holds the raw body string until the deserializer replaces it with the typed object.
        /// It is null after a network error or a failed parse.
        /// </summary>
        public class RequestResponse
        {
            public Request request;
            public HttpWebResponse response;
            public bool wasReceived;
            public long code;
            public String error;
            public Object data;
        }

        public enum NetworkStatus
        {
            OFFLINE = 0, ONLINE = 1
        }
    }
}
