/*
 * Port input that reports no ports. Reads return 0 or false, writes are ignored, both port counts
 * are zero, and attach, detach and reset do nothing. initialize only keeps the config, so
 * selectedConfigItem returns it.
 */
using System;
using com.telbeno.common.hal;

namespace com.telbeno.common.io
{
    public class DummyErrorPort: IPortInput
    {
        public Type configClass => typeof(Object);
        public object selectedConfigItem { get; private set;}
        
        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
        }
        
        public byte readByte(int port)
        {
            return 0;
        }

        public bool readBit(int port, int bit)
        {
            return false;
        }

        public void writeByte(int port, byte b)
        {
        }

        public int getNumberInputPorts()
        {
            return 0;
        }

        public int getNumberWritePorts()
        {
            return 0;
        }

        public void reset()
        {
        }

        public void detach(bool waitForDispose = false)
        {
        }

        public byte readIntrusionPorts()
        {
            return 0;
        }

        /// <summary>
        /// Reports attached even though attach does nothing.
        /// </summary>
        public bool isAttached => true;
        public void attach()
        {
        }
    }
}
