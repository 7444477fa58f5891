/*
 * Clock with no hardware behind it: reads return the current UTC time, writes are dropped, and it
 * always reports itself attached.
 */
using System;
using com.telbeno.common.hal;
using com.telbeno.common.io;

namespace com.telbeno.common.clock {

    public class DummyErrorClock : IClock
    {
        public Type configClass => typeof(System.Object);

        public object selectedConfigItem { get; private set;}

        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
        }

        public DateTime getCurrentDatetime()
        {
            // GlobalClock compares this with local DateTime.Now; outside UTC, the time zone offset
            // counts as skew.
            return DateTime.UtcNow;
        }

        public void setCurrentDateTime(DateTime dt)
        {
        }

        public void reset() { }

        public void detach(bool waitForDispose=false) { }
        
        public bool isAttached => true;
        
        public void attach() { }
    }
}
