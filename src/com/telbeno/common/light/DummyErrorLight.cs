/*
 * A light device that does nothing: frames, enable requests, reset and detach are all ignored. It
 * reports schema 0, always claims to be attached, and keeps the config from initialize only for
 * selectedConfigItem.
 */
using System;
using com.telbeno.common.io;

namespace com.telbeno.common.light
{
    public class DummyErrorLight : ILight
    {
        public Type configClass => typeof(object);

        public object selectedConfigItem { get; private set; }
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

        public int getSchema()
        {
            return 0;
        }
        public bool isAttached => true;

        public void attach() { }
    }
}
