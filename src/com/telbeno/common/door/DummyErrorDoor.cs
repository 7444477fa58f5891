/*
 * Stands in for door sensors by reporting every door closed and never changed since the last call,
 * so no door change is ever seen from it. initialize only keeps the config for selectedConfigItem.
 */
using System;
using com.telbeno.common.io;
using com.telbeno.common.model;

namespace com.telbeno.common.door
{
    public class DummyErrorDoor : IDoorsInput
    {
        public Type configClass => typeof(object);

        public object selectedConfigItem { get; private set; }

        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
        }

        public bool isOpen(DoorType door)
        {
            return false;
        }

        public void reset() { }

        public void detach(bool waitForDispose = false)
        {
        }

        public bool changedSinceLastCall()
        {
            return false;
        }

        public bool isAttached => true;

        public void attach() { }
    }
}
