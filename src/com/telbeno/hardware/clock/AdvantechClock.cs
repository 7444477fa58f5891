/*
 * Reads and writes the board's real-time clock through libdpci. getCurrentDatetime caches the
 * hardware value and refreshes it only when more than 100 ms have passed since the last read, so
 * frequent callers do not call the native library each time. setCurrentDateTime writes only near a
 * second boundary and uses a one-shot timer to defer the write when it is not near one.
 * internalSetTime performs the native write and then dispatches EVENT_DATE_TIME_CHANGED through
 * the manager stored by initialize, so initialize must run before any write.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using com.telbeno.common.clock;
using com.telbeno.common.hal;
using com.telbeno.common.io;

namespace com.telbeno.hardware.clock
{
    public class AdvantechClock : IClock, HALInterface
    {
        /// <summary>
        /// Starts one second in the past so the first getCurrentDatetime call always passes the 100
        /// ms check and reads the hardware.
        /// </summary>
        public DateTime lastSystemTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(1.0));
        public DateTime lastHardwareTime = new DateTime();

        public Type configClass => typeof(object);
        public object selectedConfigItem { get; private set; }
        private IOEventManager eventManager;

        [DllImport("libdpci.dll", EntryPoint = "dpci_id_setdate")]
        private static extern unsafe int dpci_id_setdate(IDLPEvent* pdatetime);

        [DllImport("libdpci.dll", EntryPoint = "dpci_id_getdate")]
        private static extern unsafe int dpci_id_getdate(IDLPEvent* pdatetime);

        public unsafe DateTime getCurrentDatetime()
        {
            var now = DateTime.Now;
            // Inside the window the stored value is returned unchanged, not advanced by the
            // elapsed time. Example: calls at 0, 50 and 120 ms read the hardware on the first and
            // third only. A failed read throws before either cache field changes, so the next call
            // tries again.
            if ((now - lastSystemTime).TotalMilliseconds > 100)
            {
                IDLPEvent idlpEvent = new IDLPEvent();

                if (dpci_id_getdate(&idlpEvent) != 0)
                    throw new Exception("date time could not be retrieved");

                lastSystemTime = now;
                lastHardwareTime = HardwareUtils.convertToDateTime(idlpEvent);
            }

            return lastHardwareTime;
        }

        public void setCurrentDateTime(DateTime dt)
        {
            // Writes only near a second boundary. Above 30 ms, it waits out the rest of the second
            // and then writes dt advanced to that next second boundary. For example, 400 ms waits
            // 600 ms.
            if (dt.Millisecond > 30)
            {
                var timer = new System.Timers.Timer(1000 - dt.Millisecond);
                timer.Elapsed += (sender, e) =>
                {
                    (sender as System.Timers.Timer).Stop();
                    // target always has Millisecond 0, so the recursive call below takes the
                    // direct branch and writes at once. Example: dt at 12:00:00.400 gives
                    // 12:00:01.000.
                    DateTime target = dt.AddMilliseconds(1000 - dt.Millisecond);
                    setCurrentDateTime(target);
                };
                // AutoReset false makes the timer fire once, and the handler's Stop repeats that
                // guard.
                timer.AutoReset = false;
                timer.Enabled = true;
            }
            else
            {
                internalSetTime(dt);
            }
        }

        private unsafe void internalSetTime(DateTime dt)
        {
            IDLPEvent updateRTC = HardwareUtils.convertToIDLPEvent(dt);
            var code = dpci_id_setdate(&updateRTC);

            if (code != 0)
            {
                throw new Exception("The date time was persisted wrongly");
            }

            // Dispatched only after a successful write, and it carries the value that was written.
            eventManager.dispatch(IOEventType.EVENT_DATE_TIME_CHANGED, dt);
        }

        public void initialize(IOEventManager eventManager, object cfg)
        {
            this.selectedConfigItem = cfg;
            this.eventManager = eventManager;
            // Primes the cache, so an unreadable clock makes initialize throw.
            getCurrentDatetime();
        }

        public void reset()
        {
        }

        public void detach(bool waitForDispose = false)
        {
        }

        public bool isAttached => true;

        public void attach()
        {
        }
    }
}
