/*
 * Common fields of service replies, plus a generic subclass whose answer array holds typed
 * results.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace com.telbeno.common.network
{
    public class Response
    {
        public String status;
        public DateTime current_time;
        public String command;
        public String version;
        public String message;
        public String error_description;

        /// <summary>
        /// Kept out of JSON. Any status other than exactly "ok", null included, reads as error.
        /// </summary>
        [JsonIgnore]
        public Status resultStatus
        {
            get
            {
                return status == "ok" ? Status.ok : Status.error;
            }
        }

        /// <summary>
        /// Copies only the base fields, so the answer arrays of subclasses are left unchanged.
        /// </summary>
        public void copyResponse(Response resp)
        {
            status = resp.status;
            current_time = resp.current_time;
            command = resp.command;
            version = resp.version;
            message = resp.message;
            error_description = resp.error_description;
        }
    }

    public class ResponseWithAnswer<T> : Response
    {
        public T[] answer;
    }
}
