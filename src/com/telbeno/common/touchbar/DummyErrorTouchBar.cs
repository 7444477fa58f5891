/*
 * Touch bar that does nothing. enable is ignored, isEnabled always returns false, and detach,
 * reset and attach are empty. initialize only keeps the config for selectedConfigItem, and
 * isAttached reports true.
 */
using System;
using com.telbeno.common.hal;
using com.telbeno.common.io;

namespace com.telbeno.common.touchbar
{
    public class DummyErrorTouchBar: ITouchBar
    {
        public Type configClass => typeof(Object);
        
        public void detach(bool waitForDispose = false)
        {
        }

        public void enable(bool value)
        {
        }
        public object selectedConfigItem { get; private set; }
        
        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
        }
        
        public bool isEnabled()
        {
            return false;
        }

        public void reset()
        {
        }

        public bool isAttached => true;
        public void attach()
        {
        }
    }
}
