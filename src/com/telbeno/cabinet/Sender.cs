/*
 * Runs background workers: start launches InnerSenderLoop on a background thread, which calls the
 * subclass's SenderLoop over and over until stop clears running. Subclasses set threadName, do one
 * unit of work per SenderLoop call and pace themselves. The helpers report replies and network
 * failures to the state machine.
 */
using System;
using System.Threading;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.clock;
using com.telbeno.common.meters;
using com.telbeno.common.network;
using UnityEngine.Profiling;

namespace com.telbeno.cabinet
{
    public abstract class Sender
    {
        protected string threadName = "custom sender thread";

        Thread thread;
        bool running;

        CustomSampler sampler;

        public abstract void SenderLoop();

        public void start()
        {
            sampler = CustomSampler.Create("MyCustomSampler");
            this.running = true;
            this.thread = new Thread(InnerSenderLoop);
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        public void stop()
        {
            this.running = false;
        }

        /// <summary>
        /// Exceptions escaping SenderLoop are swallowed with a 1 s pause so the thread keeps
        /// running; stop takes effect only after the current SenderLoop call returns.
        /// </summary>
        void InnerSenderLoop()
        {
            while (this.running)
            {
                try
                {
                    SenderLoop();
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                }
            }

            Profiler.EndThreadProfiling();
        }

        public bool isOK(Response response)
        {
            return response.resultStatus == Status.ok;
        }

        protected void DispatchEventInStates(CabinetStateEventType eventType, object data, Guid id)
        {
            Cabinet.FSM.DispatchInAllStates(new CabinetStateEvent(eventType, data, id));
        }

        /// <summary>
        /// Dispatches two events: first eventType carrying an error Response marked OFFLINE, so a
        /// state waiting on that reply sees a failure, then NETWORK_FAILED carrying eventType
        /// itself as data.
        /// </summary>
        protected void networkFailed(CabinetStateEventType eventType, Guid id)
        {
            Response response = new Response();
            response.current_time = GlobalClock.Now();
            response.message = response.error_description = CabinetErrorReason.OFFLINE;
            response.status = "error";

            this.DispatchEventInStates(eventType, response, id);
            this.DispatchEventInStates(CabinetStateEventType.NETWORK_FAILED, eventType, id);
        }
    }

    public class SenderUtils
    {
        /// <summary>
        /// True only when the network manager reports the network available and the model does not
        /// flag the session token as invalid.
        /// </summary>
        public static bool canSendData
        {
            get
            {
                return Cabinet.network.networkManager.isNetworkAvailable && !Cabinet.model.isInvalidSessionToken;
            }
        }
    }
}
