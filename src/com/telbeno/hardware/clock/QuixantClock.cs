/*
 * Reads and writes the real-time clock through the Quixant library, with the same 100 ms cache as
 * the Advantech clock: a hardware read happens only when more than 100 ms have passed since the
 * last one. Every native call runs under QuixantPortWrapper.quixantGlobalLock, the lock
 * QuixantEvent.initialize also takes. initialize sets up the wrapper before the first read and
 * stores the event manager that writes report to.
 */
using System;
using com.telbeno.common.clock;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.hardware.port;

namespace com.telbeno.hardware.clock
{
    public class QuixantClock : IClock, HALInterface
    {
        private IOEventManager eventManager;
        public DateTime lastSystemTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(1.0));
        public DateTime lastHardwareTime = new DateTime();

        public Type configClass => typeof(object);
        public object selectedConfigItem { get; private set; }

        public void initialize(IOEventManager eventManager, object cfg)
        {
            this.selectedConfigItem = cfg;
            this.eventManager = eventManager;
            QuixantPortWrapper.initialize();
            // Primes the cache, so a failed first read makes initialize throw.
            getCurrentDatetime();
        }


        public void attach()
        {
        }

        public void dispose()
        {
        }

        public DateTime getCurrentDatetime()
        {
            // The lock also makes the check and update of the two cache fields one step for
            // concurrent callers.
            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                var now = DateTime.Now;
                if ((now - lastSystemTime).TotalMilliseconds > 100)
                {
                    DateTime dt;
                    if (!Quixant.LibQxt.LPComponent.LoggingProcessor.qxt_rtc_getdate(out dt, 1))
                        throw new Exception("date time could not be retrieved");

                    lastSystemTime = now;
                    lastHardwareTime = dt;
                }

                return lastHardwareTime;
            }
        }

        public void reset()
        {
        }

        public void setCurrentDateTime(DateTime dt)
        {
            // Unlike the Advantech clock, the write is immediate with no second alignment. The
            // change event is dispatched while the lock is still held, and only after the write
            // succeeds.
            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                if (!Quixant.LibQxt.LPComponent.LoggingProcessor.qxt_rtc_setdate(dt, 1))
                    throw new Exception("date time could not be persisted");
                eventManager.dispatch(IOEventType.EVENT_DATE_TIME_CHANGED, dt);
            }
        }

        public void detach(bool waitForDispose = false)
        {
        }

        public bool isAttached => true;
    }
}
