/*
 * Simulates batteries from the BatteryConfigs object handed to initialize, which holds one name
 * and status string per battery. The getters read that array, and setStatus rewrites a status in
 * place, so later getBatteryStatus calls see the change. initialize must run before any other
 * call, since every method dereferences configs.
 */
using System;
using com.telbeno.common.io;

namespace com.telbeno.common.battery
{
    public class MockBattery : IBattery
    {

        #region HALInterface
        private IOEventManager _manager;
        private BatteryConfigs configs;
        public Type configClass => typeof(BatteryConfigs);

        public object selectedConfigItem => configs;
        public void initialize(IOEventManager manager, object cfg)
        {
            this._manager = manager;
            this.configs = (BatteryConfigs)cfg;
        }

        /// <summary>
        /// Takes a 1-based battery number, so battery 1 writes element 0. It stores "OK" for
        /// CORRECT and "LOW" for any other status.
        /// </summary>
        public void setStatus(int batteryNumber, model.BatteryStatus status) {
            configs.batteries[batteryNumber-1].status = status == model.BatteryStatus.CORRECT ? "OK" : "LOW";
        }

        public Int32 getBatteryCount()
        {
            return configs.batteries.Length;
        }
        public String getBatteryName(Int32 batteryNumber)
        {
            return configs.batteries[batteryNumber].name;
        }

        public BatteryStatus getBatteryStatus(Int32 batteryNumber)
        {
            // The number indexes the array directly, so here 0 is the first battery. Only the
            // exact string "OK" maps to CORRECT; anything else, null included, reads as LOW.
            string status = configs.batteries[batteryNumber].status;
            if (status == "OK") {
                return BatteryStatus.CORRECT;
            }
            return BatteryStatus.LOW;
        }
        public void reset() { }

        public void detach(bool waitForDispose = false) { }

        public bool isAttached => true;

        public void attach() { }
        #endregion

        /// <summary>
        /// This is the config shape that configClass names: one BatteryConfig per simulated
        /// battery.
        /// </summary>
        public class BatteryConfigs {
            public BatteryConfig[] batteries;
        }

        public class BatteryConfig
        {
            public String name;
            public String status;
        }
    }
}
