/*
 * Stands in for battery hardware that is in fault. It reports a single battery named "DUMMY" whose
 * status is always ERROR, whatever battery number is asked for. The config passed to initialize is
 * kept only so selectedConfigItem can return it. Attach, detach and reset do nothing, and the
 * device always claims to be attached.
 */
using System;
using com.telbeno.common.io;

namespace com.telbeno.common.battery
{
    public class DummyErrorBattery : IBattery
    {

        #region HALInterface
        public Type configClass => typeof(object);

        public object selectedConfigItem { get; private set; }
        public void initialize(IOEventManager manager, object cfg)
        {
            this.selectedConfigItem = cfg;
        }

        public Int32 getBatteryCount()
        {
            return 1;
        }
        public String getBatteryName(Int32 batteryNumber)
        {
            return "DUMMY";
        }

        public BatteryStatus getBatteryStatus(Int32 batteryNumber)
        {
            return BatteryStatus.ERROR;
        }
        public void reset() { }

        public void detach(bool waitForDispose = false) { }
        public void attach() { }
        public bool isAttached => true;

        #endregion
    }
}
