/*
 * Runs HTTP GET, JSON POST and multipart POST requests over HttpWebRequest, each on its own
 * background thread with retries. StableNetworkManager builds an unstarted NetworkRequestState.
 * The caller attaches headers and callbacks, then calls call() or callAndWaitForEnd(). The worker
 * thread calls the matching StableNetwork method up to maxRetries + 1 times, until the network
 * status counts as OK. It then stores the NetResult, releases waiters and, unless the request was
 * aborted, runs the callbacks. Every StableNetwork request logs its total duration into one static
 * timing buffer under a lock, which getResultsAndClearBuffer drains.
 */
using System;
using System.Net;
using System.Threading;
using System.Net.Http;
using com.telbeno.common.log;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using com.telbeno.cabinet.data_structures;
using System.Text.Json;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.Profiling;
using System.Linq;

namespace com.telbeno.common.network
{
    /// <summary>
    /// Outcome of one request: network and HTTP status, body text, attempt count and timings. The
    /// status predicates below combine these.
    /// </summary>
    public class NetResult
    {
        /// <summary>
        /// WebExceptionStatus.Success is the enum's zero value, so a new NetResult starts as
        /// Success. httpGet relies on this and never sets Success itself.
        /// </summary>
        public WebExceptionStatus networkStatus;
        public HttpStatusCode httpStatus;
        public string data;
        public HttpWebResponse webResponse;
        public int retries;
        public DateTime startTime;
        public TimeSpan connectionDuration;
        public TimeSpan totalDuration;
        public bool isDone;

        //some network statuses can be treated as OK
        public bool isNetworkOK
        {
            get
            {
                // A 401 comes back from HttpWebRequest as a WebException with ProtocolError.
                // Counting it as OK keeps the retry loop from repeating it, while other HTTP error
                // codes such as 500 are still retried.
                return networkStatus == WebExceptionStatus.Success ||
                       (
                            networkStatus == WebExceptionStatus.ProtocolError && httpStatus == HttpStatusCode.Unauthorized //here protocol error is considered success, because HTTP 401 (access denied) is kind of OK
                        );
            }
        }

        public bool isNetworkError
        {
            get
            {
                return !isNetworkOK;
            }
        }

        public bool isHttpStatusOK
        {
            get
            {
                // Only exactly 200 counts; 201 or 204 report as HTTP errors. httpStatus is 0 when
                // no response arrived.
                return httpStatus == HttpStatusCode.OK;
            }
        }

        public bool isHttpStatusError
        {
            get
            {
                return !isHttpStatusOK;
            }
        }

        public bool isNetworkErrorOrHttpError
        {
            get
            {
                return isNetworkError || isHttpStatusError;
            }
        }

        public bool isAllOK
        {
            get
            {
                return isNetworkOK && isHttpStatusOK;
            }
        }

        public T deserialize<T>()
        {
            // data is null when no body was read, for example after a network failure, so check
            // the status before deserializing.
            return JsonSerializer.Deserialize<T>(data);
        }
    }

    /// <summary>
    /// One request's settings, its result and its completion signal. It is configured fluent-style
    /// on the caller's thread, then run by threadJob on a worker thread.
    /// </summary>
    public class NetworkRequestState
    {
        static readonly ILog logger = LoggerFactory.getLogger(typeof(NetworkRequestState));

        public readonly string url;
        public readonly int readwritetimeout; //timeout between send bytes, if response is not getting data for longer than this, then cancel it
        public readonly int timeout; //timeout for getting the response (100 seconds is default in .NET)
        /// <summary>
        /// Number of extra attempts after the first; a negative value is clamped to 0 in the
        /// constructor.
        /// </summary>
        public readonly int maxRetries;

        public HttpMethod method;
        public string jsonPostData;
        /// <summary>
        /// Set by threadJob once result is final; callAndWaitForEnd blocks on it.
        /// </summary>
        ManualResetEvent evt = new ManualResetEvent(false);
        public NetResult result = null;
        public NameValueCollection values = null;
        public NameValueCollection files = null;
        public Dictionary<string, string> headers = null;
        public List<Action<NetResult>> callbacks = null;

        private class AbortException : Exception
        {
            public AbortException()
            {

            }
        }

        /// <summary>
        /// Headers are not passed here; they come from withHeaders. timeout only reaches the GET
        /// path, because the POST calls in threadJob use createRequest's default.
        /// </summary>
        public NetworkRequestState(HttpMethod method, string url, string jsonPostData = null, NameValueCollection values = null, NameValueCollection files = null, int readwritetimeout = 5000, int maxRetries = 2, int timeout = 100 * 1000)
        {
            this.url = url;
            this.readwritetimeout = readwritetimeout;
            this.timeout = timeout;

            this.maxRetries = Math.Max(maxRetries, 0);
            this.method = method;
            this.jsonPostData = jsonPostData;
            this.values = values;
            this.files = files;
        }

        public NetworkRequestState call()
        {
            // Returns at once. result stays null until the worker finishes, and the thread is a
            // background thread, so it does not keep the process alive.
            new Thread(threadJob)
            {
                IsBackground = true
            }.Start();
            return this;
        }

        public NetworkRequestState withHeaders(Dictionary<string, string> headers)
        {
            this.headers = headers;
            return this;
        }

        /// <summary>
        /// Callbacks are read only after the request completes, so register them before call() to
        /// be sure they run.
        /// </summary>
        public NetworkRequestState then(Action<NetResult> callback)
        {
            if (callbacks == null)
                callbacks = new List<Action<NetResult>>();
            callbacks.Add(callback);

            return this;
        }

        public void threadJob()
        {
            result = null;

            CustomSampler requestSampler = CustomSampler.Create("Request " + url);
            try
            {
                NetResult res = null;
                int retries;
                // maxRetries 2 gives up to three attempts. The loop stops at the first result
                // whose network status counts as OK, so a 200 or a 401 ends it. After the last
                // failure, that failed result is kept.
                for (retries = 0; retries < maxRetries + 1; retries++)
                {
                    if (method == HttpMethod.Get)
                    {
                        res = StableNetwork.httpGet(url, headers, readwritetimeout, timeout);
                    }
                    else if (method == HttpMethod.Post)
                    {
                        if (jsonPostData != null)
                        {
                            res = StableNetwork.httpPostString(url, headers, "application/json", jsonPostData, readwritetimeout);
                        }
                        else if (values != null)
                        {
                            res = StableNetwork.httpPostMultipart(url, headers, values, files, readwritetimeout);
                        }
                    }
                    else
                    {
                        throw new NotSupportedException("Method not supported");
                    }

                    res.retries = retries;

                    // Abort is checked only between attempts, so a request already in progress
                    // still runs to its end first.
                    if (abortFlag)
                    {
                        throw new AbortException();
                    }

                    if (res.isNetworkOK)
                    {
                        break;
                    }
                    else
                    {
                        logger.ERROR(LogCategory.NETWORK, "Failed call, attempt ", retries, ", http status: ", res.httpStatus, ", network status: ", res.networkStatus, ", url: ", url);
                    }
                }
                // Reached only when the loop finishes. After an abort or an exception, result
                // keeps the null set at the start.
                result = res;
            }
            catch (AbortException)
            {
                logger.DEBUG(LogCategory.NETWORK, "aborted ", url);
            }
            catch (Exception)
            {
                logger.ERROR(LogCategory.NETWORK, "FAILED NETWORK CALL ", url);
            }

            // Signalled before the callbacks run, so callAndWaitForEnd can return while callbacks
            // are still running on this thread.
            evt.Set();

            if (!abortFlag)
            {
                if (callbacks != null)
                {
                    foreach (Action<NetResult> callback in callbacks)
                    {
                        // Callbacks run on this worker thread in the order they were added, and
                        // receive null if an exception ended the job.
                        callback?.Invoke(result);
                    }
                }
            }
            Profiler.EndThreadProfiling();
        }

        private bool abortFlag = false;

        /// <summary>
        /// Only sets the flag. threadJob then drops the result and skips the callbacks.
        /// </summary>
        public void abort()
        {
            abortFlag = true;
        }

        /// <summary>
        /// Starts the request and blocks the calling thread until threadJob signals. The event is
        /// disposed afterwards, so this method is for a single use.
        /// </summary>
        public NetworkRequestState callAndWaitForEnd()
        {
            call();
            evt.WaitOne();
            evt.Dispose();
            return this;
        }
    }

    /// <summary>
    /// Synchronous request helpers that always return a NetResult rather than throwing. Every
    /// exception is turned into status fields, and every call records its duration.
    /// </summary>
    public class StableNetwork
    {
        static readonly ILog logger = LoggerFactory.getLogger(typeof(StableNetwork));
        static int connectionLimit = 20;

        /// <summary>
        /// Shared by all worker threads, so it is only touched inside lock(lockObj).
        /// </summary>
        static CircularBuffer<TimeSpan> networkTiming = new CircularBuffer<TimeSpan>(1000);

        static string lockObj = "";

        static bool initialized = false;

        /// <summary>
        /// Sets the process-wide ServicePointManager defaults: no 100-continue handshake, and at
        /// most connectionLimit connections per endpoint.
        /// </summary>
        public static void configureDefaults()
        {
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.DefaultConnectionLimit = connectionLimit;
            if (!initialized)
            {
                //if any other default network configuration (like proxy, etc) is needed, give it here too
                initialized = true;
            }
        }

        /// <summary>
        /// Builds a request that closes its connection after each response (KeepAlive false) and
        /// sends TCP keep-alive probes every 1000 ms while it is open. Header pairs are added one
        /// by one. A restricted header such as Content-Type makes Headers.Add throw, and the
        /// caller's generic catch reports this as UnknownError.
        /// </summary>
        private static HttpWebRequest createRequest(string url, Dictionary<string, string> headers, int readwritetimeout, int timeout = 100 * 1000)
        {
            HttpWebRequest webreq = WebRequest.Create(url) as HttpWebRequest;
            webreq.ServicePoint.ConnectionLimit = connectionLimit;
            // Applied per service point as well, so endpoints created before configureDefaults
            // also skip the 100-continue wait before the body is sent.
            webreq.ServicePoint.Expect100Continue = false;

            logger.DEBUG(LogCategory.NETWORK, string.Format("Current active connections: {0}", webreq.ServicePoint.CurrentConnections));

            webreq.KeepAlive = false;
            webreq.ServicePoint.SetTcpKeepAlive(true, 1000, 1000);
            webreq.ReadWriteTimeout = readwritetimeout;
            webreq.Timeout = timeout;

            if (headers != null)
            {
                foreach (string key in headers.Keys)
                {
                    webreq.Headers.Add(key, headers[key]);
                }
            }

            return webreq;
        }

        /// <summary>
        /// Blocking GET. Success leaves networkStatus at its default of Success. On a failure, the
        /// WebException's Status is copied, along with the HTTP code when a response came back.
        /// </summary>
        public static NetResult httpGet(string url, Dictionary<string, string> headers, int readwritetimeout = 5000, int timeout = 100000)
        {
            NetResult res = new NetResult();
            res.startTime = DateTime.Now;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            HttpWebResponse response = null;
            res.connectionDuration = stopwatch.Elapsed;

            try
            {
                HttpWebRequest webreq = createRequest(url, headers, readwritetimeout, timeout);
                // HttpWebRequest throws a WebException for non-success HTTP codes, so 4xx and 5xx
                // replies end up in the catch below, not here.
                response = webreq.GetResponse() as HttpWebResponse;

                res.webResponse = response;
                res.httpStatus = response.StatusCode;

                using (Stream responseStream = response.GetResponseStream())
                {
                    StreamReader reader = new StreamReader(responseStream);
                    res.data = reader.ReadToEnd();
                }
            }
            catch (System.Net.WebException e)
            {
                logger.EXCEPTION(LogCategory.NETWORK, e, "Request to url: " + url + " thrown an exception:");
                HttpWebResponse resp = e.Response as HttpWebResponse; //not every WebException has an HTTP response
                if (resp != null)
                {
                    res.httpStatus = resp.StatusCode;
                    resp.Close();
                }
                res.networkStatus = e.Status;
            }
            catch (System.Exception e)
            {
                logger.EXCEPTION(LogCategory.NETWORK, e, "Request to url: " + url + " thrown an exception:");
                res.networkStatus = WebExceptionStatus.UnknownError;
            }
            finally
            {
                // The response is closed on every path, so res.webResponse refers to a closed
                // response once this method returns.
                if (response != null)
                    response.Close();
            }

            res.totalDuration = stopwatch.Elapsed;
            stopwatch.Stop();
            res.isDone = true;

            // Each attempt is recorded separately, including failed ones and retries.
            addTimingResult(res.totalDuration);

            return res;
        }

        /// <summary>
        /// Blocking POST of a text body. networkStatus starts as UnknownError and becomes Success
        /// only after the whole response body has been read.
        /// </summary>
        public static NetResult httpPostString(string url, Dictionary<string, string> headers, string contentType, string data, int readwritetimeout = 5000)
        {
            NetResult res = new NetResult();
            res.startTime = DateTime.Now;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            HttpWebResponse response = null;
            res.networkStatus = WebExceptionStatus.UnknownError; //default is error, then when is ok, set Success
            res.connectionDuration = stopwatch.Elapsed;

            try
            {
                HttpWebRequest webreq = createRequest(url, headers, readwritetimeout);
                webreq.Method = "POST";
                webreq.ContentType = contentType;

                // Disposing the writer flushes and closes the request stream, which must happen
                // before GetResponse sends the request.
                using (StreamWriter writer = new StreamWriter(webreq.GetRequestStream()))
                {
                    writer.Write(data);
                }

                response = webreq.GetResponse() as HttpWebResponse;

                res.webResponse = response;
                res.httpStatus = response.StatusCode;

                using (Stream responseStream = response.GetResponseStream())
                {
                    StreamReader reader = new StreamReader(responseStream);
                    res.data = reader.ReadToEnd();
                }
                res.networkStatus = WebExceptionStatus.Success;
            }
            catch (System.Net.WebException e)
            {
                logger.EXCEPTION(LogCategory.NETWORK, e, "Request to url: " + url + " thrown an exception:");
                HttpWebResponse resp = e.Response as HttpWebResponse; //not every WebException has an HTTP response
                if (resp != null)
                {
                    res.httpStatus = resp.StatusCode;
                    resp.Close();
                }
                res.networkStatus = e.Status;
            }
            catch (System.Exception e)
            {
                logger.EXCEPTION(LogCategory.NETWORK, e, "Request to url: " + url + " thrown an exception:");
                res.networkStatus = WebExceptionStatus.UnknownError;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }

            res.totalDuration = stopwatch.Elapsed;
            stopwatch.Stop();
            res.isDone = true;
            addTimingResult(res.totalDuration);

            return res;
        }

        /// <summary>
        /// Blocking multipart/form-data POST. It writes all text fields first, then each file that
        /// exists, then the closing boundary.
        /// </summary>
        public static NetResult httpPostMultipart(string url, Dictionary<string, string> headers, NameValueCollection values, NameValueCollection files = null, int readwritetimeout = 5000)
        {
            NetResult res = new NetResult();
            res.startTime = DateTime.Now;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Taking the boundary from the current tick count, in hex, gives each request its own
            // separator.
            string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] boundaryBuffer = System.Text.Encoding.UTF8.GetBytes(("\r\n--" + boundary + "\r\n"));
            byte[] closingBoundary = System.Text.Encoding.UTF8.GetBytes(("\r\n--" + boundary + "--\r\n"));

            byte[] contenttypeBoundary = System.Text.Encoding.ASCII.GetBytes(("--" + boundary + "\r\n"));

            HttpWebResponse response = null;
            res.networkStatus = WebExceptionStatus.UnknownError; //default is error, then when is ok, set Success
            res.connectionDuration = stopwatch.Elapsed;

            try
            {
                HttpWebRequest webreq = createRequest(url, headers, readwritetimeout);
                webreq.Method = "POST";
                webreq.ContentType = "multipart/form-data; boundary=" + boundary;

                using (Stream input = webreq.GetRequestStream())
                {
                    // values must not be null. Each field is a "\r\n--boundary\r\n" separator
                    // followed by its Content-Disposition header, a blank line and the value.
                    foreach (string key in values.Keys)
                    {
                        byte[] buffer = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}", key, values[key]));

                        input.Write(boundaryBuffer, 0, boundaryBuffer.Length);
                        input.Write(buffer, 0, buffer.Length);
                    }

                    if (files != null)
                    {
                        foreach (string key in files.Keys)
                        {
                            // Paths that do not exist are skipped without a log entry. The full
                            // path is sent as the filename, and the file is streamed in 2048-byte
                            // chunks.
                            if (System.IO.File.Exists(files[key]))
                            {
                                int bytesRead = 0;
                                byte[] buffer = new byte[2048];
                                byte[] formitem = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", key, files[key]));

                                input.Write(boundaryBuffer, 0, boundaryBuffer.Length);
                                input.Write(formitem, 0, formitem.Length);

                                using (FileStream fileStream = new FileStream(files[key], FileMode.Open, FileAccess.Read))
                                {
                                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                                    {
                                        input.Write(buffer, 0, bytesRead);
                                    }
                                    fileStream.Close();
                                }
                            }
                        }
                    }

                    // The terminating "--boundary--" marks the end of the form; the server needs
                    // it to know the last part is complete.
                    input.Write(closingBoundary, 0, closingBoundary.Length);
                }

                response = webreq.GetResponse() as HttpWebResponse;

                res.httpStatus = response.StatusCode;
                res.webResponse = response;
                using (Stream responseStream = response.GetResponseStream())
                {
                    StreamReader reader = new StreamReader(responseStream);
                    res.data = reader.ReadToEnd();
                }
                res.networkStatus = WebExceptionStatus.Success;
            }
            catch (System.Net.WebException e)
            {
                logger.EXCEPTION(LogCategory.NETWORK, e, "Request to url: " + url + " thrown an exception:");
                HttpWebResponse resp = e.Response as HttpWebResponse; //not every WebException has an HTTP response
                if (resp != null)
                {
                    res.httpStatus = resp.StatusCode;
                    resp.Close();
                }
                res.networkStatus = e.Status;
            }
            catch (System.Exception e)
            {
                logger.EXCEPTION(LogCategory.NETWORK, e, "Request to url: " + url + " thrown an exception:");
                res.networkStatus = WebExceptionStatus.UnknownError;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }

            res.totalDuration = stopwatch.Elapsed;
            stopwatch.Stop();
            res.isDone = true;

            addTimingResult(res.totalDuration);

            return res;
        }

        /// <summary>
        /// Called from several worker threads at once; the lock serializes the buffer writes.
        /// </summary>
        private static void addTimingResult(TimeSpan span)
        {
            lock (lockObj)
            {
                networkTiming.addItem(span);
            }
        }

        /// <summary>
        /// The copy and the clear happen under the same lock, so no timing added between them is
        /// lost or counted twice.
        /// </summary>
        public static TimeSpan[] getResultsAndClearBuffer()
        {
            TimeSpan[] results = null;

            lock (lockObj)
            {
                results = networkTiming.getItems().ToArray();
                networkTiming.clear();
            }

            return results;
        }
    }

    /// <summary>
    /// Entry point for creating requests. Each method returns a NetworkRequestState that has not
    /// started yet; the caller must call call() or callAndWaitForEnd().
    /// </summary>
    public class StableNetworkManager
    {
        /// <summary>
        /// Created when the type is first used, which runs configureDefaults. Every new instance
        /// applies those global defaults again.
        /// </summary>
        public static StableNetworkManager instance = new StableNetworkManager();

        public StableNetworkManager()
        {
            StableNetwork.configureDefaults();
        }

        public NetworkRequestState httpGet(string url, int readwritetimeout = 5000, int maxRetries = 2, int timeout = 100 * 1000)
        {
            return new NetworkRequestState(HttpMethod.Get, url, null, null, null, readwritetimeout, maxRetries, timeout);
        }

        public NetworkRequestState httpPostJson(string url, string jsonPostData, int readwritetimeout = 5000, int maxRetries = 2)
        {
            return new NetworkRequestState(HttpMethod.Post, url, jsonPostData, null, null, readwritetimeout, maxRetries);
        }

        public NetworkRequestState httpPostMultipart(string url, NameValueCollection values, NameValueCollection files = null, int readwritetimeout = 5000, int maxRetries = 2)
        {
            return new NetworkRequestState(HttpMethod.Post, url, null, values, files, readwritetimeout, maxRetries);
        }
    }

}
