/*
 * An event source that does nothing: it keeps the config given to initialize for
 * selectedConfigItem, ignores reset, attach and detach, and always reports itself attached.
 */
using System;
using com.telbeno.common.io;
namespace com.telbeno.common.events
{
    public class DummyErrorEvents : IEvent
    {
        public Type configClass => typeof(object);

        public object selectedConfigItem { get; private set; }
        public void initialize(IOEventManager eventManager, object cfg)
        {
            this.selectedConfigItem = cfg;
        }

        public void reset() { }
        public void detach(bool waitForDispose = false) { }
        public bool isAttached => true;
        public void attach() { }
    }
}
