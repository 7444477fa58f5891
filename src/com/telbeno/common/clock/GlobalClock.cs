/*
 * Keeps a hardware clock in step with system time and gives the rest of the program the current
 * time. configure stores the clock and writes system time into it. A background task then waits
 * until just past a second boundary, writes it again and arms a timer that rechecks every ten
 * minutes. A check that finds more than 500 ms of drift repeats that write-and-rearm path, and a
 * check within tolerance resets the count of consecutive corrections. Now and its variants read
 * system time, not the hardware clock.
 */
using com.telbeno.common.io;
using com.telbeno.common.log;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace com.telbeno.common.clock
{
    public static class GlobalClock
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GlobalClock));

        public static IClock clockImpl;
        private static IOEventManager _eventManager;
        private static readonly TimeSpan frequency = TimeSpan.FromHours(1);
        private static Timer skewDetectionTimer = null;
        /// <summary>
        /// Counts consecutive clock writes; from the third in a row, changeRTCClock logs the
        /// hardware offset.
        /// </summary>
        private static UInt16 skewUpdateCouter = 0;
        
        private static int _clockSkewTimeInMillis = 100;
        private static bool hardwareNotified = false;
        
        public enum TimeChangeReason
        {
            INIT,
            ACTIVATION,
            SKEW,
            GAME_REQUEST
        }

        public static void configure(IOEventManager eventManager, IClock clock, int clockSkewTimeInMillis = 100)
        {
            clockImpl = clock;
            _eventManager = eventManager;
            _clockSkewTimeInMillis = clockSkewTimeInMillis;
            
            changeRTCClock(TimeChangeReason.INIT);
            Task.Run(scheduleRecurrentRealtimeSynchronization);
        }

        private static async Task scheduleRecurrentRealtimeSynchronization() {
            DateTime currentTime = DateTime.Now;
            // Milliseconds to the next whole second, 0 when already on one; at .300 this is 700,
            // so the 1702 ms delay lands 2 ms past the second after next.
            int tillNextSecond = (1000 - currentTime.Millisecond) % 1000;
            await Task.Delay(1000 + tillNextSecond + 2);

            changeRTCClock(TimeChangeReason.SKEW);
            adjustClockSyncFrequency();
        }

        private static void adjustClockSyncFrequency() {
            DateTime currentTime = DateTime.Now;
            int tillNextSecond = (1000 - currentTime.Millisecond) % 1000;
            // With the default skew setting of 100, the first check fires 100 ms past a second
            // boundary, about 1.1 to 2.1 s from now.
            int dueTime = 1000 + tillNextSecond + _clockSkewTimeInMillis;
            
            // Rearming the existing timer keeps repeated resyncs from stacking up timers.
            if (skewDetectionTimer != null) {
                skewDetectionTimer.Change(TimeSpan.FromMilliseconds(dueTime), TimeSpan.FromSeconds(600));
            } else {
                skewDetectionTimer = new Timer(syncronizeRealtimeClockWithSystemTime, TimeChangeReason.SKEW, TimeSpan.FromMilliseconds(dueTime), TimeSpan.FromSeconds(600));
            }
        }

        private static void syncronizeRealtimeClockWithSystemTime(object reason) {
            syncronizeRealtimeClockWithSystemTime((TimeChangeReason)reason);
        }

        public static void syncronizeRealtimeClockWithSystemTime(TimeChangeReason reason)
        {
            var rtcDateTime = clockImpl.getCurrentDatetime();
            // Drift beyond 500 ms in either direction triggers a full resync on a pool thread
            // instead of in the timer callback.
            if(Math.Abs((rtcDateTime - DateTime.Now).TotalMilliseconds) > 500)
            {
                Task.Run(scheduleRecurrentRealtimeSynchronization);
            }
            else
            {
                skewUpdateCouter = 0;
            }
            
        }

        private static void changeRTCClock(TimeChangeReason reason)
        {
            clockImpl.setCurrentDateTime(DateTime.Now);
            
            logger.DEBUG(LogCategory.GLOBAL_CLOCK, "SYNC "+clockImpl.getCurrentDatetime().ToString("o")+ " TO " +DateTime.Now.ToString("o"), " - REASON: ", reason);
            if (skewUpdateCouter < 2)
            {
                skewUpdateCouter++;
                return;
            }
            
            logger.DEBUG(LogCategory.GLOBAL_CLOCK, string.Format("HARDWARE CLOCK WAS OFFSET FOR MORE THAN 0.5s ({0}) !", (clockImpl.getCurrentDatetime() - DateTime.Now).TotalSeconds));
            hardwareNotified = true;
        }

        public static DateTime Now()
        {
            return DateTime.Now;
        }

        public static long NowAsTimestamp() {
            return new DateTimeOffset(Now()).ToUnixTimeMilliseconds();
        }

        public static string NowISO8601()
        {
            return Now().ToString("o");
        }
    }
}
