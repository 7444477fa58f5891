/*
 * Simulates a settable clock as an offset from system time. Setting it to a whole second announces
 * TIME_UPDATED at once; otherwise the announcement waits for the next whole second.
 */
using System;
using System.Timers;
using com.telbeno.common.hal;
using com.telbeno.common.io;

namespace com.telbeno.common.clock {
    
    public class MockClock : IClock
    {
        private TimeSpan span;
        private IOEventManager eventmanager;

        public Type configClass => typeof(System.Object);

        public object selectedConfigItem { get; private set;}

        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
            eventmanager = eventManager;
        }

        public DateTime getCurrentDatetime()
        {
            return DateTime.Now + span;
        }

        public void setCurrentDateTime(DateTime dt)
        {
            // Stores only the offset, so later reads advance with system time.
            span = dt - DateTime.Now;
            // For dt at 12:00:00.400, a timer fires after 600 ms and sets 12:00:01.000, whose 0 ms
            // passes this check and dispatches; initialize must have run first.
            if (dt.Millisecond > 30)
            {
                Timer timer = new Timer(1000 - dt.Millisecond);
                timer.Elapsed += delegate(object sender, ElapsedEventArgs e)
                {
                    (sender as Timer).Stop();
                    DateTime now = dt.AddMilliseconds(1000 - dt.Millisecond);
                    setCurrentDateTime(now);

                };
                timer.Enabled = true;
            }
            else
            {
                eventmanager.dispatch(IOEventType.TIME_UPDATED, dt);
            }
        }

        public void reset() { }

        public void detach(bool waitForDispose=false) {}
        
        public bool isAttached => true;
        
        public void attach() { }
    }

}
