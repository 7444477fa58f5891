/*
 * Network diagnostics and file upload helpers for the cabinet. Ping and Trace each copy their
 * settings into a small per-run object and start a background thread on its run method, so the
 * call returns at once; all output, and a final onFinished, arrives through callbacks on that
 * thread. NetworkInfo prints adapter details synchronously. The upload helpers either post a
 * stream asynchronously with HttpClient, or zip a file or directory next to its source and post it
 * synchronously as a multipart form, then return or log the server's reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Threading;
using com.telbeno.common.log;
using com.telbeno.common.utils;
using com.telbeno.common.network;
using System.Collections.Generic;
using System.Linq;

namespace com.telbeno.cabinet.network
{
    public static class NetworkUtils
    {
        /// <summary>
        /// Shared by every helper here for INFO, DEBUG and ERROR logging.
        /// </summary>
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(NetworkUtils));

        public static class Ping
        {
            /// <summary>
            /// Sends 10 probes of 32 bytes with a 5000 ms timeout and TTL 128. Each call gets its
            /// own PingThreadData, so concurrent pings don't share counters. IsBackground lets the
            /// process exit without waiting for the thread.
            /// </summary>
            public static void ping(string host, Action<string> outputCallback, Action onFinished)
            {
                Ping.PingThreadData threadData = new Ping.PingThreadData
                {
                    host = host,
                    outputCallback = outputCallback,
                    onFinished = onFinished,
                    buffersize = 32,
                    timeout = 5000,
                    ttl = 128,
                    sentCount = 10,
                    notRecievedAnswersCount = 0,
                    latencies = new List<TimeSpan>()
                };
                new Thread(new ThreadStart(threadData.run))
                    { IsBackground = true }.Start();
            }

            /// <summary>
            /// Lost percent is rounded: 3 lost of 10 gives 30. The min, max and average lines print
            /// only if at least one reply arrived, since Min and Max throw on an empty list.
            /// </summary>
            private static void PrintStatistics(
                IPAddress host,
                int totalCount,
                int notRecieved,
                List<TimeSpan> latencies,
                Action<string> outputCallback)
            {
                outputCallback(string.Format("Statistics ping for {0}:\n\tPackets: sent = {1}, recieved = {2}, lost = {3}",
                    host, totalCount, totalCount - notRecieved, notRecieved));
                outputCallback(string.Format("\t({0}% lost)", Math.Round(notRecieved / (double) totalCount * 100.0)));
                if (latencies.Count <= 0)
                    return;
                outputCallback("Approximate time:");
                outputCallback(string.Format("\tMinimal = {0} ms,", Math.Round(latencies.Min<TimeSpan>(
                    timeSpan => timeSpan.TotalMilliseconds))) +
                               string.Format(" Maximal = {0} ms,", Math.Round(latencies.Max<TimeSpan>(
                                   timeSpan => timeSpan.TotalMilliseconds))) +
                               string.Format(" Average = {0} ms", Math.Round(latencies
                                   .Average<TimeSpan>(timeSpan => timeSpan.TotalMilliseconds))));
            }

            /// <summary>
            /// Holds the settings and the mutable results of one ping run; run reads and updates
            /// these fields, so one instance serves a single run.
            /// </summary>
            internal sealed class PingThreadData
            {
                public string host;
                public Action<string> outputCallback;
                public Action onFinished;
                public ushort buffersize;
                public int sentCount;
                public int timeout;
                public short ttl;
                /// <summary>
                /// Filled by reference by each successful Ping and read right after it to print the
                /// reply's source, size and TTL.
                /// </summary>
                public IPMessage recievedMessage;
                public int notRecievedAnswersCount;
                public List<TimeSpan> latencies;

                public void run()
                {
                    IPAddress address;
                    try
                    {
                        // Uses the first resolved address; an empty result throws an index error,
                        // which is handled like any resolve failure.
                        address = Dns.GetHostAddresses(host)[0];
                    }
                    catch
                    {
                        outputCallback("Unable to resolve the specified hostname.");
                        onFinished();
                        return;
                    }

                    try
                    {
                        // The bracketed address is shown only when host was a name rather than the
                        // literal address string.
                        if (host.Equals(address.ToString()))
                        {
                            outputCallback("Pinging " + host + " with " + buffersize + " bytes of data:");
                        }
                        else
                        {
                            outputCallback("Pinging " + host + " [" + address + "] with " + buffersize + " bytes of data:");
                        }

                        using (IcmpClient client = new IcmpClient(address))
                        {
                            for (int remaining = sentCount; remaining > 0; remaining--)
                            {
                                try
                                {
                                    // TimeSpan.MaxValue marks a timeout; any other value is the
                                    // round-trip time.
                                    TimeSpan latency = client.Ping(timeout, buffersize, false, ttl, ref recievedMessage);
                                    if (latency.Equals(TimeSpan.MaxValue))
                                    {
                                        notRecievedAnswersCount++;
                                        outputCallback("Request timed out.");
                                    }
                                    else
                                    {
                                        latencies.Add(latency);
                                        outputCallback(string.Format("Reply from {0}: bytes={1},", recievedMessage.SourceAddress, recievedMessage.IcmpMessage.DataLength) +
                                                       string.Format(" time={0} ms, TTL={1}", Math.Round(latency.TotalMilliseconds), recievedMessage.Ttl));
                                    }

                                    // Spaces probes about one second apart: a 40 ms reply leads to
                                    // a 960 ms sleep. A timeout's MaxValue is never under 1000 ms,
                                    // so no sleep follows it.
                                    if (latency.TotalMilliseconds < 1000.0)
                                    {
                                        Thread.Sleep(1000 - (int) latency.TotalMilliseconds);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one probe is reported with its full exception
                                    // text, and the loop goes on to the next probe without the
                                    // pacing sleep.
                                    outputCallback("Network error: " + ex.Message);
                                    outputCallback(ex.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Covers failures outside the per-probe catch, such as creating or
                        // disposing the client; the statistics and onFinished still follow.
                        outputCallback("Error while pinging the specified host.");
                    }

                    // Counts are based on sentCount, so 10 sent with 2 timeouts reports 8 received
                    // and 2 lost. Both the resolve-failure path and this path end with onFinished.
                    PrintStatistics(address, sentCount, notRecievedAnswersCount, latencies, outputCallback);
                    outputCallback("Ping completed.");
                    onFinished();
                }
            }
        }

        /// <summary>
        /// async void, so the caller cannot await this or catch its failures, and it returns before
        /// the POST completes. The stream goes out as the "file" part and is closed after it. Without
        /// a callback the status is only logged.
        /// </summary>
        public static async void upload(string url, Stream stream, Action<HttpResponseMessage> responseMessage = null)
        {
            logger.INFO(LogCategory.GAMETERMINAL|LogCategory.CABINET, " uploading stream to the server");
            
            var httpClient = new HttpClient();
            var form = new MultipartFormDataContent();
            form.Add(new StreamContent(stream), "file");
            form.Headers.ContentType = new MediaTypeHeaderValue("application/zip");

            HttpResponseMessage response;
            // Disposing the form closes the stream, once the POST has sent it or failed.
            using (form)
            {
                response = await httpClient.PostAsync(url, form);
            }
            
            logger.INFO(LogCategory.GAMETERMINAL|LogCategory.CABINET, "It was used: " + response.RequestMessage.Method.Method + " on " + response.RequestMessage.RequestUri);
            
            if (responseMessage != null)
            {
                responseMessage(response);
            }
            else
            {
                logger.INFO(LogCategory.GAMETERMINAL|LogCategory.CABINET, "status: " + response.StatusCode.ToString() + " - message: " + response.ReasonPhrase + " content: " + response.Content.ToString());
            }
        }

        /// <summary>
        /// Reads the whole file into memory and posts it through FormUpload as the "file" part,
        /// named after the file and typed application/zip. It returns the response body, or null
        /// after logging if any exception occurs, including a missing file.
        /// </summary>
        public static string uploadMultipart(string url, string filename)
        {
            logger.INFO(LogCategory.GAMETERMINAL|LogCategory.CABINET, " uploading stream to the server: " + url);
            
            try
            {
                var webClient = new WebClient();
                Dictionary<string, object> formData = new Dictionary<string, object>();
                byte[] fileData = File.ReadAllBytes(filename);

                formData.Add("file", new FormUpload.FileParameter(fileData, Path.GetFileName(filename), "application/zip"));
                string userAgent = "Northwind Terminal";
                HttpWebResponse webResponse = FormUpload.MultipartFormPost(url, userAgent, formData);
                string responseString = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();

                webResponse.Close();

                logger.INFO(LogCategory.GAMETERMINAL|LogCategory.CABINET, "Response: " + responseString);

                return responseString;
            }
            catch (Exception ex)
            {
                // A WebException can carry a server response; closing it releases that response's
                // connection.
                logger.ERROR(LogCategory.GAMETERMINAL|LogCategory.CABINET, ex, "Error on upload file");
                (ex as WebException)?.Response?.Close();

                return null;
            }
        }

        /// <summary>
        /// Opens the file and hands the stream to the async upload, which closes it once the post
        /// is done; this method returns before then. A missing file throws here, synchronously,
        /// from FileMode.Open.
        /// </summary>
        public static void upload(string url, string snapshotFilename, Action<HttpResponseMessage> responseCallback = null)
        {
            logger.DEBUG(LogCategory.GAMETERMINAL|LogCategory.CABINET, "uploading " + snapshotFilename + " to " + url);
            
            FileStream stream = new FileStream(snapshotFilename, FileMode.Open);
            upload(url, stream, responseCallback);
        }

        /// <summary>
        /// Writes the zip beside the source, replacing its extension: "logs/app.txt" becomes
        /// "logs/app.zip", and a name without an extension just gets ".zip" appended. It then posts
        /// the zip synchronously with uploadMultipart, where a null response means the upload
        /// failed.
        /// </summary>
        public static void compressAndUpload(string filename, string targetURL, bool includeDirs = false)
        {
            FileInfo file = new FileInfo(filename);
            string extension = file.Extension;

            string zipFileName = filename.Substring(0, filename.Length - extension.Length) + ".zip";
            
            logger.INFO(LogCategory.GAMETERMINAL|LogCategory.CABINET, "Compressing ", filename, " into ", zipFileName);
            
            // With includeDirs the full given path is passed as the second argument; otherwise
            // only the file name, such as "app.txt".
            if (includeDirs)
            {
                ZipUtils.compressFile(filename, filename, zipFileName, 9);
            }
            else
            {
                ZipUtils.compressFile(filename, file.Name, zipFileName, 9);
            }
            
            string response = uploadMultipart(targetURL, zipFileName);
            
            logger.DEBUG(LogCategory.GAMETERMINAL|LogCategory.CABINET, "response: " + response);
        }

        /// <summary>
        /// Derives the zip name the same way as compressAndUpload. A directory path without a dot
        /// has an empty Extension, so "data/logs" gives "data/logs.zip", while "data/logs.v2" also
        /// gives "data/logs.zip".
        /// </summary>
        public static void compressAndUploadDrectory(string directory, string targetURL)
        {
            FileInfo file = new FileInfo(directory);
            string extension = file.Extension;

            string zipFileName = directory.Substring(0, directory.Length - extension.Length) + ".zip";
            
            logger.INFO(LogCategory.GAMETERMINAL|LogCategory.CABINET, "Compressing ", directory, " into ", zipFileName);
            
            ZipUtils.compressDirectory(directory, zipFileName, 9);
            
            string response = uploadMultipart(targetURL, zipFileName);
            
            logger.INFO(LogCategory.GAMETERMINAL|LogCategory.CABINET, "response: ", response);
        }

        public class Trace
        {
            /// <summary>
            /// Allows up to 30 hops with 3 probes per hop, a 1000 ms timeout and a 32-byte payload;
            /// port only goes into the IPEndPoint handed to the client. Like ping, it runs on its
            /// own background thread.
            /// </summary>
            public static void trace(string hostname, Action<string> outputCallback, Action onFinished)
            {
                Trace.TraceThreadData traceThreadData = new Trace.TraceThreadData()
                {
                    hostname = hostname,
                    outputCallback = outputCallback,
                    onFinished = onFinished,
                    maxHops = 30,
                    timeout = 1000,
                    buffersize = 32,
                    pingAttemts = 3,
                    port = 33434
                };
                new Thread(new ThreadStart(traceThreadData.run))
                    { IsBackground = true }.Start();
            }

            /// <summary>
            /// Settings for one trace run; unlike ping, run keeps its results in locals.
            /// </summary>
            internal sealed class TraceThreadData
            {
                public string hostname;
                public Action<string> outputCallback;
                public Action onFinished;
                public int port;
                public ushort buffersize;
                public int maxHops;
                public int timeout;
                public int pingAttemts;

                public void run()
                {
                    IPAddress address;
                    try
                    {
                        address = Dns.GetHostAddresses(hostname)[0];
                    }
                    catch
                    {
                        outputCallback("Unable to resolve specified hostname.");
                        onFinished();
                        return;
                    }

                    IPEndPoint endPoint = new IPEndPoint(address, port);
                    try
                    {
                        if (hostname.Equals(address.ToString()))
                        {
                            outputCallback("Tracing to " + hostname + " with " + buffersize + " bytes of data");
                        }
                        else
                        {
                            outputCallback("Tracing to " + hostname + " [" + address + "] with " + buffersize + " bytes of data");
                        }
                        outputCallback(string.Format("maximum hops: {0}", maxHops));

                        using (IcmpClient client = new IcmpClient(endPoint))
                        {
                            IPMessage message = new IPMessage();
                            // -1 only lets the loop start. After each hop that gets a reply, it
                            // holds that reply's ICMP type, and 0, an echo reply from the target
                            // itself, ends the loop.
                            int messageType = -1;
                            // The hop number is the TTL for that hop's probes, so probes with TTL
                            // 1 expire at the first router, TTL 2 at the second, and so on.
                            for (short hop = 1; messageType != 0 && hop <= maxHops; hop++)
                            {
                                List<TimeSpan> replies = new List<TimeSpan>();
                                for (int attempt = 0; attempt < pingAttemts; attempt++)
                                {
                                    replies.Add(client.Ping(timeout, buffersize, true, hop, ref message));
                                }

                                // When all three probes time out, only the hop number is printed
                                // and messageType stays unchanged, so tracing continues.
                                if (replies.All(reply => reply.Equals(TimeSpan.MaxValue)))
                                {
                                    outputCallback(string.Format("{0}\tRequest timed out.", hop));
                                }
                                else
                                {
                                    // The statistics cover only answered probes: replies of 12 ms,
                                    // a timeout and 20 ms print 12, 20 and 16 ms, each truncated
                                    // to an int.
                                    replies = replies.FindAll(reply => !reply.Equals(TimeSpan.MaxValue));
                                    outputCallback(string.Format("{0}", hop) +
                                                   string.Format("\t{0} ms", (int) replies.Min().TotalMilliseconds) +
                                                   string.Format("\t{0} ms", (int) replies.Max().TotalMilliseconds) +
                                                   string.Format("\t{0} ms\t", (int) replies.Average(reply => reply.TotalMilliseconds)));

                                    // Starts as an empty entry whose HostName is null, so a failed
                                    // reverse lookup (SocketException) falls through to printing
                                    // the bare address.
                                    IPHostEntry hostEntry = new IPHostEntry();
                                    try
                                    {
                                        hostEntry = Dns.GetHostEntry(message.SourceAddress);
                                    }
                                    catch (System.Net.Sockets.SocketException)
                                    {
                                    }

                                    if (hostEntry.HostName != null)
                                    {
                                        outputCallback(string.Format("{0} [{1}]", hostEntry.HostName, message.SourceAddress));
                                    }
                                    else
                                    {
                                        outputCallback(message.SourceAddress.ToString());
                                    }

                                    messageType = message.IcmpMessage.Type;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any other failure, including lookup errors that are not SocketException,
                        // ends the trace early; the completion line and onFinished still follow.
                        outputCallback("Some error occured while tracing the specified host.");
                    }

                    outputCallback("Tracing completed.");
                    onFinished();
                }
            }
        }

        public static class NetworkInfo
        {
            /// <summary>
            /// Runs synchronously on the caller's thread and reports only interfaces of type
            /// Ethernet; every other type is skipped. Each adapter's block ends with a dashed
            /// separator.
            /// </summary>
            public static void info(Action<string> outputCallback)
            {
                foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        outputCallback("Network adapter name: " + networkInterface.Name);
                        outputCallback("Network adapter identifier: " + networkInterface.Id);
                        outputCallback("");
                        outputCallback("Adapter connection status: " + networkInterface.OperationalStatus.ToString().ToUpper());
                        outputCallback("");
                        outputCallback("MAC address: ");
                        outputCallback("    " + networkInterface.GetPhysicalAddress().ToString());
                        outputCallback("");
                        IPInterfaceProperties interfaceProperties = networkInterface.GetIPProperties();
                        outputCallback("IP address: ");
                        foreach (UnicastIPAddressInformation unicastAddress in interfaceProperties.UnicastAddresses)
                        {
                            // Any address family other than InterNetwork is labeled IPv6.
                            string type = unicastAddress.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? "IPv4" : "IPv6";
                            // IPv4Mask?.ToString() yields null when there is no mask, which
                            // concatenates as empty text.
                            outputCallback("    " + type + ": " + unicastAddress.Address.ToString() + "     Subnet Mask: " + unicastAddress.IPv4Mask?.ToString());
                        }
                        outputCallback("");
                        // Only the first gateway is shown, and the heading is left out when there
                        // is none.
                        if (interfaceProperties.GatewayAddresses.Count > 0)
                        {
                            outputCallback("Default Gateway: ");
                            outputCallback("    " + interfaceProperties.GatewayAddresses[0].Address.ToString());
                        }
                        outputCallback("");
                        int count = interfaceProperties.DnsAddresses.Count;
                        outputCallback("DNS server address: ");
                        // The DNS heading prints even when there are no servers; the list under it
                        // is then empty.
                        if (count > 0)
                        {
                            for (int index = 0; index < count; ++index)
                            {
                                outputCallback("    " + interfaceProperties.DnsAddresses[index].ToString());
                            }
                        }
                        outputCallback("");
                        // Speed is in bits per second, and integer division gives whole megabits,
                        // so 100,000,000 prints as "100.0Mbps".
                        long speedMbps = networkInterface.Speed / 1000000L;
                        outputCallback("Network interface speed: " + speedMbps.ToString("0.0") + "Mbps ");
                        outputCallback("Interface description: " + networkInterface.Description);
                        outputCallback("Does this interface only receive data packets: " + networkInterface.IsReceiveOnly.ToString());
                        // Each statistic line calls GetIPv4Statistics again, so the values are
                        // read at slightly different moments.
                        outputCallback("The number of bytes received by this interface: " + networkInterface.GetIPv4Statistics().BytesReceived.ToString());
                        outputCallback("The number of bytes sent by this interface: " + networkInterface.GetIPv4Statistics().BytesSent.ToString());
                        outputCallback("The number of incoming packets dropped by this interface: " + networkInterface.GetIPv4Statistics().IncomingPacketsDiscarded.ToString());
                        outputCallback("The number of outgoing packets dropped by this interface: " + networkInterface.GetIPv4Statistics().OutgoingPacketsDiscarded.ToString());
                        outputCallback("The number of incoming packets with errors on this interface: " + networkInterface.GetIPv4Statistics().IncomingPacketsWithErrors.ToString());
                        outputCallback("The number of outgoing packets with errors on this interface: " + networkInterface.GetIPv4Statistics().OutgoingPacketsWithErrors.ToString());
                        outputCallback("The number of data packets whose interface protocol is unknown: " + networkInterface.GetIPv4Statistics().IncomingUnknownProtocolPackets.ToString());
                        outputCallback("---------------- -------------------------------------------------- ---");
                    }
                }
            }
        }
    }
}
