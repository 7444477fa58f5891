/*
 * Queues meter snapshots and posts them to the server from a background loop. sendMeters captures
 * the current meters with a timestamp and reason, enqueues them and signals holder. SenderLoop
 * runs repeatedly on the Sender base thread. It wakes on that signal or after 250 ms and drains
 * the queue while SenderUtils.canSendData holds. A failed snapshot goes back to the tail, so later
 * snapshots can be sent before it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.network;
using com.telbeno.common.clock;
using com.telbeno.common.log;
using com.telbeno.common.meters;
using com.telbeno.common.network;
using com.telbeno.common.utils;
using UnityEngine;

namespace com.telbeno.cabinet
{
    public class MetersSender : Sender
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(MetersSender));

        public static MetersSender instance = new MetersSender();
        
        ConcurrentQueue<CabinetMeterAnswer> meters = new ConcurrentQueue<CabinetMeterAnswer>();

        /// <summary>
        /// Set by sendMeters so a waiting SenderLoop wakes at once instead of at its 250 ms
        /// timeout.
        /// </summary>
        AutoResetEvent holder = new AutoResetEvent(false);

        public MetersSender() 
        { 
            this.threadName = "Meters Sender Thread";
        }

        public void sendMeters(IMeterAPI meterAPI, NDConst.MeterReason reason)
        {
            CabinetMeterAnswer meterObject = new CabinetMeterAnswer();
            meterObject.fillMeters(meterAPI);
            meterObject.create_timestamp = GlobalClock.NowAsTimestamp();
            meterObject.reason = reason.ToString();

            meters.Enqueue(meterObject);
            holder.Set();
        }

        public override void SenderLoop()
        {
            // Returns on signal or timeout, so snapshots left queued while sending was blocked are
            // retried within 250 ms once it is allowed again.
            this.holder.WaitOne(250);

            // canSendData is checked before each item, so losing the network or session token
            // mid-drain leaves the remaining snapshots queued.
            while (SenderUtils.canSendData && meters.Count > 0)
            {
                if (meters.TryDequeue(out CabinetMeterAnswer meterObject))
                {
                    try
                    {
                        string jsonMeterObject = meterObject.asJson();
                        logger.DEBUG(LogCategory.METERS, "Sending status ", jsonMeterObject);

                        NetworkRoute route = Cabinet.network.networkManager
                       .getRouteFor(CabinetNetwork.SEND_METERS_ROUTE, new Dictionary<string, string>() { { "session_token", Cabinet.model.session_token } });
                        string url = Cabinet.network.networkManager.getUrlFor(CabinetNetwork.SERVER_ENDPOINT, route);

                        var requestState = StableNetworkManager.instance.httpPostJson(url, jsonMeterObject, 5000, 2).callAndWaitForEnd();
                        if (requestState.result.isNetworkErrorOrHttpError)
                        {
                            logger.ERROR(LogCategory.METERS, "Server not accepted meter: ", requestState.result.networkStatus, " ", requestState.result.httpStatus);
                            // Re-enqueueing puts the snapshot at the tail; the 1 s pause keeps a
                            // rejecting server from being hit in a tight loop.
                            meters.Enqueue(meterObject);
                            Thread.Sleep(1000);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.EXCEPTION(LogCategory.METERS, e, "Failed to send meters");
                        // Any exception, including one while building the JSON or route, re-queues
                        // the snapshot and backs off for 5 s.
                        meters.Enqueue(meterObject);
                        Thread.Sleep(5000);
                    }
                }


            }

        }

    }
}
