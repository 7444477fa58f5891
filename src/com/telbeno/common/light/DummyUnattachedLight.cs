/*
 * A light device that ignores frames, enable requests, reset, attach and detach. Unlike the other
 * dummy lights, it reports isAttached false, even after attach.
 */
using System;
using com.telbeno.common.io;

namespace com.telbeno.common.light
{
    public class DummyUnattachedLight : ILight
    {
        public Type configClass => typeof(object);

        public object selectedConfigItem { get; private set; }

        public int getSchema()
        {
            return 0;
        }
        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
        }

        public void detach(bool waitForDispose = false) { }
        public void reset() { }

        public void writeFrame(ref Byte[][] rgbvalues)
        {
        }
        public void setEnabled(bool enabled) { }

        public bool isAttached => false;

        public void attach() { }
    }
}
