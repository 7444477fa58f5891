/*
 * Queues event logs for upload and sends them to the server one at a time. scheduleToSend enqueues
 * and signals the event, so a waiting SenderLoop wakes at once instead of after its 250 ms wait.
 * Each pass then drains the queue while SenderUtils.canSendData holds, posting every log as a
 * one-element GDLogs payload tagged with the cabinet serial number. A log whose post fails or
 * throws is put back at the tail, behind any logs queued since.
 */
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.network;
using com.telbeno.common.log;
using com.telbeno.common.network;
using com.telbeno.common.utils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace com.telbeno.cabinet {
    public class EventLogSender : Sender {
        private static readonly ILog logger = LoggerFactory.getLogger (typeof (EventLogSender));
        public static EventLogSender instance = new EventLogSender ();
        ConcurrentQueue<EventLog> logsToSend = new ConcurrentQueue<EventLog>();
        AutoResetEvent holder = new AutoResetEvent(false);
        public EventLogSender()
        {
            threadName = "Event Log Sender Thread";
        }

        public void scheduleToSend(EventLog log)
        {
            logsToSend.Enqueue(log);
            holder.Set();
        }

        public override void SenderLoop()
        {
            holder.WaitOne(250);
            // A log that keeps failing is requeued and retried within this same pass, as long as
            // canSendData stays true.
            while (SenderUtils.canSendData && !logsToSend.IsEmpty)
            {
                EventLog log;
                if (logsToSend.TryDequeue(out log))
                {
                    List<GDLog> logs = new List<GDLog>();
                    GDLog gdLog = new GDLog();
                    gdLog.id_log = log.id_log;
                    gdLog.type = log.type.ToString();
                    gdLog.code = log.getCodeString();
                    gdLog.description = log.message;
                    // DateTimeOffset reads a local or unspecified DateTime with the local offset,
                    // so the server gets an absolute instant in Unix milliseconds.
                    gdLog.create_timestamp = new System.DateTimeOffset(log.loggedDate).ToUnixTimeMilliseconds();
                    logs.Add(gdLog);

                    // The route is rebuilt for each log, so it carries whatever session token the
                    // model holds at that moment.
                    var route = Cabinet.network.networkManager.getRouteFor(CabinetNetwork.SEND_LOGS_ROUTE, new Dictionary<string, string> {
                    { "session_token", Cabinet.model.session_token }});
                    string url = Cabinet.network.networkManager.getUrlFor(CabinetNetwork.SERVER_ENDPOINT, route);

                    try
                    {
                        var logsPayload = new GDLogs()
                        {
                            serial_number = Cabinet.model.serial_number.Value,
                            logs = logs.ToArray()
                        };

                        var json = logsPayload.asJson();
                        
                        logger.DEBUG(LogCategory.CONNECTION, "Sending ", logs.Count, " eventlogs: ", url, " - ", json);
                        if (!StableNetworkManager.instance.httpPostJson(url, json, 5000, 2).callAndWaitForEnd().result.isAllOK)
                        {
                            logger.DEBUG(LogCategory.CONNECTION, "Failed to send events to server.");
                            logsToSend.Enqueue(log);
                        }
                        // A short pause follows every post, whether or not it succeeded; a thrown
                        // failure waits five seconds instead.
                        Thread.Sleep(100);
                    }
                    catch (System.Exception e)
                    {
                        logger.ERROR(LogCategory.CONNECTION, "Failed to send ", logs.Count, " eventlogs, will retry in 5 seconds");
                        logger.EXCEPTION(LogCategory.CONNECTION, e);
                        logsToSend.Enqueue(log);
                        Thread.Sleep(5000);
                    }
                }
            }
        }
    }
}
