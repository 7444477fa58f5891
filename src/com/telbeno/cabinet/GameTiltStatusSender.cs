/*
 * Reports cabinet status to the server from a queue of snapshots. sendTiltStatus captures the
 * hardware status at call time, stamps lastTimeSent and signals SenderLoop, which drains the queue
 * while sending is allowed. A snapshot is requeued after a network or HTTP error, with a
 * one-second pause, or after an exception, with a five-second pause. After draining,
 * automaticStatusSend queues a fresh snapshot when nothing is pending and six hours have passed
 * since the last one was queued.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.network;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.network;
using com.telbeno.common.utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;


namespace com.telbeno.cabinet {

    public class GameTiltStatusSender : Sender {
        private static readonly ILog logger = LoggerFactory.getLogger (typeof (GameTiltStatusSender));
        public static GameTiltStatusSender instance = new GameTiltStatusSender ();
        ConcurrentQueue<CabinetStatusAnswer> statuses = new ConcurrentQueue<CabinetStatusAnswer>();
        AutoResetEvent holder = new AutoResetEvent(false);
        /// <summary>
        /// Holds when the last snapshot was queued, not when the server accepted it. Before any
        /// send it is DateTime.MinValue, so the first idle check sees a huge TotalHours and queues
        /// a status at once.
        /// </summary>
        public DateTime lastTimeSent;

        public GameTiltStatusSender()
        {
            threadName = "Game TiltStatus Sender Thread";
        }
        public void sendTiltStatus()
        {
            lastTimeSent = DateTime.Now;
            var status = new CabinetStatusAnswer();
            status.fillData(Cabinet.HAL, true);
            statuses.Enqueue(status);
            holder.Set();
        }

        public override void SenderLoop()
        {
            holder.WaitOne(250);
            while (SenderUtils.canSendData && statuses.Count > 0) {
                CabinetStatusAnswer status;
                if (statuses.TryDequeue(out status))
                {
                    try
                    {
                        var json = status.asJson();
                        logger.DEBUG(LogCategory.LOGIC, "Sending status ", json);

                        var route = Cabinet.network.networkManager.getRouteFor(CabinetNetwork.SET_STATUS_ROUTE, new Dictionary<string, string> {
                        { "session_token", Cabinet.model.session_token }});
                        string url = Cabinet.network.networkManager.getUrlFor(CabinetNetwork.SERVER_ENDPOINT, route);
                        var statusRequest = StableNetworkManager.instance.httpPostJson(url, json, 5000, 2).callAndWaitForEnd();
                        // Only a network or HTTP error triggers a retry; any other result counts
                        // as delivered.
                        if (statusRequest.result.isNetworkErrorOrHttpError)
                        {
                            logger.ERROR(LogCategory.LOGIC, "Server not accepted status: ", statusRequest.result.networkStatus, " ", statusRequest.result.httpStatus, " ", statusRequest.result.data);
                            statuses.Enqueue(status);
                            Thread.Sleep(1000);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.ERROR(LogCategory.LOGIC, "Failed to send status: ", e.Message);
                        statuses.Enqueue(status);
                        Thread.Sleep(5000);
                    }
                }
            }
            automaticStatusSend();
        }

        public void automaticStatusSend()
        {
            if (statuses.IsEmpty)
            {
                // Example: a status queued at hour 0 is followed by an automatic one on the first
                // pass at or after hour 6.0 with an empty queue. A pass at 5.99 hours sends
                // nothing.
                if ((DateTime.Now - lastTimeSent).TotalHours >= 6)
                {
                    logger.DEBUG(LogCategory.LOGIC, "Sending automatic status every 6 hours");
                    sendTiltStatus();
                }
            }
        }
    }
}
