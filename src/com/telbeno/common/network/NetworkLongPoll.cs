/*
 * Runs a long-poll loop driven by repeated processPoll calls. configurePollCallback must come
 * first to set the URL template and callbacks; StartPolling then fills the template and turns
 * polling on. Each processPoll checks the pending request and hands either a parsed reply to
 * onReceive or an error to onNetworkError. While polling is on and Connected is true, it also
 * sends the next request. The notification ids from each reply are acknowledged by appending them
 * to the next request's URL.
 */
using com.telbeno.common.log;
using com.telbeno.common.utils;
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Profiling;

namespace com.telbeno.common.network
{
    /// <summary>
    /// Error details passed to the onNetworkError callback; httpCode stays 0 unless the failure was
    /// an HTTP status error.
    /// </summary>
    public class HttpError
    {
        public bool networkError;
        public long httpCode;
    }

    public class NetworkLongPoll : MonoBehaviour
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(NetworkLongPoll));

        private Action<LongPollResponse> onReceive;
        private Action<HttpError> onNetworkError;

        /// <summary>
        /// While this is false no new poll is sent, but a request already pending is still checked
        /// and delivered.
        /// </summary>
        public bool Connected { get; set; } = true;

        private bool pollingEnabled;
        public bool PoolingEnabled { get { return pollingEnabled; } }

        private string pollUrl;

        private string formattedUrl;

        public enum PollStatus
        {
            POLL_REQUEST_NETWORK_ERROR = 0,
            START_POLL_REQUEST = 1,
            WAITING_POLL_REQUEST = 2
        }

        public PollStatus status = PollStatus.START_POLL_REQUEST;

        private NetworkRequestState state;

        /// <summary>
        /// Holds the ids of the notifications in the last delivered reply. They are kept across a
        /// failed request, so the retry acknowledges them again.
        /// </summary>
        private List<int> idsToRemove = new List<int>();

        public JsonSerializerOptions options = new JsonSerializerOptions() { IncludeFields = true };



        /// <summary>
        /// The parameters are name/value pairs: ("site", "4") replaces "{site}" in the poll URL
        /// with "4". An odd count throws at the last index.
        /// </summary>
        public void StartPolling(params string[] parameters)
        {
            pollingEnabled = true;

            StringFormatter emptyFormattedUrl = new StringFormatter(pollUrl);
            for (int i = 0; i < parameters.Length; i += 2)
            {
                emptyFormattedUrl.Set("{" + parameters[i] + "}", parameters[i + 1]);
            }
            formattedUrl = emptyFormattedUrl.ToString();
            logger.INFO(LogCategory.UNIT, "Start ", formattedUrl);
        }

        public void StopPolling()
        {
            pollingEnabled = false;

            if (state != null)
            {
                state.abort();
                state = null;
            }

            // Resetting to START_POLL_REQUEST lets a later StartPolling send a request on its next
            // processPoll call.
            this.status = PollStatus.START_POLL_REQUEST;

            logger.INFO(LogCategory.UNIT, "Stopped polling");
        }

        public void configurePollCallback(string pollUrl, Action<LongPollResponse> onReceive, Action<HttpError> onNetworkError)
        {
            this.pollUrl = pollUrl;
            this.onReceive = onReceive;
            this.onNetworkError = onNetworkError;
        }

        public void processPoll()
        {
            if (status == PollStatus.WAITING_POLL_REQUEST && state != null && state.result != null && state.result.isDone)
            {
                if (state.result.isNetworkError || state.result.isHttpStatusError)
                {
                    // The error status blocks a new request in this call. The last block below
                    // turns it back into START_POLL_REQUEST, so the next processPoll call sends
                    // the request again.
                    status = PollStatus.POLL_REQUEST_NETWORK_ERROR;
                    int RETRY_IN_SECONDS = 5;
                    logger.ERROR(LogCategory.UNIT, "[networkerror: ", state.result.networkStatus, " - httpCode: ", state.result.httpStatus, "] Will retry in ", RETRY_IN_SECONDS, " seconds.");
                    checkNetworkError();
                }
                else
                {
                    idsToRemove.Clear();
                    string data = state.result.data;
                    // A body containing "No messages waiting" is treated as empty and is never
                    // deserialized.
                    if (!data.Contains("No messages waiting"))
                    {
                        logger.DEBUG(LogCategory.UNIT, "Received", data.Trim());
                        LongPollResponse response = JsonSerializer.Deserialize<LongPollResponse>(data, options);
                        onReceive(response);
                        
                        
                        if(response.answer != null)
                            foreach(Notification n in response.answer)
                                idsToRemove.Add(n.id_notification);
                        
                        
                    }
                    else
                    {
                        logger.DEBUG(LogCategory.UNIT, "NO MESSAGE");
                    }
                    status = PollStatus.START_POLL_REQUEST;
                }
            }

            if (pollingEnabled && status == PollStatus.START_POLL_REQUEST && Connected)
            {
                logger.DEBUG(LogCategory.UNIT, "poll request active");
                
                // With ids 3 and 8 from the last reply, the URL gets "/3/8" appended; with none,
                // it is sent unchanged.
                String idsToRemoveStr = string.Join("/", idsToRemove);
                // By the same argument order as NetworkManager's GET call, the first three
                // arguments are the url, a read/write timeout of 75000 and 2 retries.
                this.state = StableNetworkManager.instance.httpGet(this.formattedUrl + (idsToRemove.Count == 0 ? "" : "/" + idsToRemoveStr), 75000, 2, 100000);
                CustomSampler.Create("Poll Request");
                this.state.call(); 
                
                this.status = PollStatus.WAITING_POLL_REQUEST;
            }

            if (status == PollStatus.POLL_REQUEST_NETWORK_ERROR)
            {
                this.status = PollStatus.START_POLL_REQUEST;
            }
        }

        private void checkNetworkError()
        {
            HttpError response = new HttpError();

            if (state != null && state.result != null)
            {
                response.networkError = state.result.isNetworkError;
                if (state.result.isHttpStatusError)
                {
                    response.httpCode = (long)state.result.httpStatus;
                }
            }

            // Exceptions thrown by the callback are caught and logged, so polling can go on.
            try
            {
                this.onNetworkError(response);
            }
            catch (Exception e)
            {
                logger.ERROR(LogCategory.UNIT, "could not call callback");
            }
        }
    }
}
